/*
 * Two pages built in code, each with a logo, a password entry and two buttons, report their
 * outcome through an event and never close themselves. password_change hides the typed text,
 * rejects an empty entry, then asks the config to store the password; it raises an args object
 * holding a message and a success flag. PasswordPopup shows the text in plain view and passes the
 * raw entry up, and sends an empty string on cancel.
 */
namespace MauiTest;

public class password_change : ContentPage
{
    /// <summary>
    /// Raised once for each button press; the args pair a user-facing message with a bool that is
    /// true only when the config accepted the password.
    /// </summary>
    public event EventHandler<hr_ev_args>? PasswordChanged;
    // changes config password
    public password_change(hr_config config)
    {
        Image logo = new Image { Source = "logo.png", HeightRequest = 128, WidthRequest = 128, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center };
        Entry passwordEntry = new Entry { Placeholder = "Enter your password!", IsPassword = true, VerticalOptions=LayoutOptions.Center, HorizontalOptions=LayoutOptions.Fill};
        Button okButton = new Button { Text = "Dalje", HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.Center };
        okButton.Clicked += (sender, e) => {
            // Null or empty text fails here, before the config is touched.
            if (string.IsNullOrEmpty(passwordEntry.Text)) {
                PasswordChanged?.Invoke(this, new hr_ev_args("Lozinkan nemere biti prazna.", false));
                return;
            }
            // When set_password returns false the page reports failure; on success the message is
            // empty and the flag true.
            if (!config.set_password(passwordEntry.Text)) {
                PasswordChanged?.Invoke(this, new hr_ev_args("Data lozinka je neispravna.", false));
                return;
            }
            PasswordChanged?.Invoke(this, new hr_ev_args("", true));
        };
        Button cancelButton = new Button { Text = "Odustani", HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.Center };
        cancelButton.Clicked += (sender, e) => {
            // Cancel sends false with an empty message, so it differs from a failed attempt only
            // by that message.
            PasswordChanged?.Invoke(this, new hr_ev_args("", false));
        };

        Content = new StackLayout
        {
            Padding = 20,
            Spacing = 10,
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Fill,
            Children = { 
                logo,
                passwordEntry,
                okButton,
                cancelButton
            }
        };
    }
}

public class PasswordPopup : ContentPage
{
    public event EventHandler<string>? PasswordSubmitted;

    public PasswordPopup()
    {
        Image logo = new Image { Source = "logo.png", HeightRequest = 128, WidthRequest = 128, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center };
        // Without IsPassword the typed text is shown in the clear.
        Entry passwordEntry = new Entry { Placeholder = "Enter your password!", VerticalOptions=LayoutOptions.Center, HorizontalOptions=LayoutOptions.Fill};
        Button okButton = new Button { Text = "Dalje", HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.Center };
        okButton.Clicked += (sender, e) => {
            // Text can be null if nothing was typed, and an empty submission looks the same as the
            // empty string that cancel sends.
            this.PasswordSubmitted?.Invoke(this, passwordEntry.Text);
        };
        Button cancelButton = new Button { Text = "Odustani", HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.Center };
        cancelButton.Clicked += (sender, e) => {
            this.PasswordSubmitted?.Invoke(this, ""); 
        };
        
        Content = new StackLayout
        {
            Padding = 20,
            Spacing = 10,
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Fill,
            Children = { 
                logo,
                passwordEntry,
                okButton,
                cancelButton
            }
        };
    }
}
