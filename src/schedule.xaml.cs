/*
 * A modal page that draws one month as a calendar grid, with a cell per day and a coloured button
 * on each day where the next shift of the schedule starts. The constructor walks the days and the
 * Shifts array together, so shifts are taken in array order and only those sorted by start day,
 * one per day, get a button. Tapping a button moves one shared border onto it and shows that
 * shift's name and times; the exit button pops the modal.
 */
namespace MauiTest;

public partial class web_schedule : ContentPage
{
	/// <summary>
	/// Values equal the 1-12 month number, so casting the month gives the name shown in the title.
	/// </summary>
	private enum Mesec
	{
		Januar = 1,
		Februar = 2,
		Mart = 3,
		April = 4,
		Maj = 5,
		Jun = 6,
		Jul = 7,
		Avgust = 8,
		Septembar = 9,
		Oktobar = 10,
		Novembar = 11,
		Decembar = 12
	}
	private hr_schedule instance;
	/// <summary>
	/// The button currently wrapped by the border; null until the first tap.
	/// </summary>
	private Button selected;

	private Border border;
	/// <summary>
	/// Replaces each colour byte with 255 minus itself and keeps alpha, the last byte on the
	/// little-endian phone: 0xFF336699 becomes 0xFFCC9966.
	/// </summary>
	private uint invert_color(uint color)
	{
		byte[] bytes = BitConverter.GetBytes(color);
		for (int i = 0; i < bytes.Length - 1; i++)
		{
			bytes[i] = (byte)(255 - bytes[i]);
		}
		return BitConverter.ToUInt32(bytes, 0);
	}

	public web_schedule(int year, int month, hr_schedule schedule)
	{
		InitializeComponent();

		border = new Border();
        border.StrokeThickness = 2;
		Grid.SetRow(border, 1);
		Grid.SetColumnSpan(border, 2);

        instance = schedule;
		int days = DateTime.DaysInMonth(year, month);
		// Sunday is 0, so column 0 is Sunday and column 6 Saturday, the two shaded dark blue.
		int start_day = (int)new DateTime(year, month, 1).DayOfWeek;
		int shift = 0;
		lbYear.Text = $"Raspored za {((Mesec)month).ToString()}, {year}";
		for (int i = 1; i <= days; i++)
		{
			// If the 1st falls on Wednesday (3), day 10 gives 12: row 1, column 5, placed in grid
			// row 2.
			int day = i + start_day - 1;
			int row = day / 7;
			int column = day % 7;

			Grid grid = new Grid();
			grid.RowDefinitions.Add(new RowDefinition());
			grid.RowDefinitions.Add(new RowDefinition());
			grid.ColumnDefinitions.Add(new ColumnDefinition());
			grid.ColumnDefinitions.Add(new ColumnDefinition());

			Label day_label = new Label();
			day_label.Text = i.ToString();
			day_label.FontSize *= 0.6f;
			day_label.FontAttributes = FontAttributes.Bold;
			day_label.TextColor = Colors.White;
			day_label.VerticalOptions = LayoutOptions.Start;
			day_label.HorizontalOptions = LayoutOptions.Center;
			day_label.BackgroundColor = Colors.Transparent;
			day_label.Margin = new Thickness(1, 1, 1, 1);
			if (column == 6 || column == 0)
			{
				grid.BackgroundColor = Colors.DarkBlue;
			}
			grid.SetRow(day_label, 0);
			grid.SetColumn(day_label, 0);
			grid.Add(day_label);

			// The shift index advances only on a match, so a shift whose day is skipped blocks all
			// later ones.
			if (schedule.Shifts.Length > shift)
			{
				if (schedule.Shifts[shift].Start.Day == i)
				{
					Shift x = schedule.Shifts[shift];
					Button button = new Button();
					button.Text = x.Name;
					button.Margin = new Thickness(1, 1, 1, 1);
					button.BackgroundColor = Color.FromUint((uint)x.Bcolor);
					button.TextColor = Color.FromUint((uint)x.Fcolor);

					day_label.FontAttributes = FontAttributes.Bold;
					button.VerticalOptions = LayoutOptions.Fill;
					button.HorizontalOptions = LayoutOptions.Fill;
					button.Clicked += shift_clicked;
					// The shift's array index, read back in shift_clicked.
					button.StyleId = shift.ToString();
					grid.SetColumn(button, 0);
					grid.SetColumnSpan(button, 2);
					grid.SetRow(button, 1);
					grid.Add(button);

					shift++;
				}
			}

			g.SetRow(grid, row + 1);
			g.SetColumn(grid, column);
			g.Add(grid);
		}
	}
	private async void btExit_Clicked(System.Object sender, System.EventArgs e)
	{
		await Navigation.PopModalAsync();
	}

	private void shift_clicked(object sender, EventArgs e)
	{
		if (sender == null)
		{
			return;
		}
        // The single shared border leaves its cell and is emptied, and the button it held goes
        // back to that cell; then the border takes the newly tapped button's place in its cell.
        Grid old_cell = border.Parent as Grid;
        old_cell?.Remove(border);
        border.Content = null;
        // On the first tap the border has no parent, so nothing is put back.
        old_cell?.Add(selected);
        selected = (Button)sender;
        // Inverting the button colour keeps the stroke visible against it.
        border.Stroke = Color.FromUint(invert_color(selected.BackgroundColor.ToUint()));
        Grid cell = (Grid)selected.Parent;
        cell.Remove(selected);
		border.Content = selected;
        cell.Add(border);
        int index = Convert.ToInt32(selected.StyleId);

		Shift x = instance.Shifts[index];
		lbDesc.Text = $"{x.Name} {x.Start.ToString("HH:mm")} - {x.Stop.ToString("HH:mm")}";
    }
}
