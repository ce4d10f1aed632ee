/*
 * Plain data holders: a month-and-year schedule carrying an array of shifts, each shift with a
 * name, start and stop times, a type and two integer colours.
 */
namespace MauiTest;

public struct Shift
{
    public string Name { get; set; }
    public DateTime Start { get; set; }
    public DateTime Stop { get; set; }
    public int Type { get; set; }
    public int Bcolor { get; set; }
    public int Fcolor { get; set; }
}

public class hr_schedule
{
    public int month { get; set; }
    public int year { get; set; }
    /// <summary>
    /// Starts null until a caller assigns an array.
    /// </summary>
    public Shift[] Shifts { get; set; }
}
