namespace MauiTest;

/// <summary>
/// The MAUI application: its resources hold the label styles, its window shows MainPage.
/// </summary>
public partial class App : Application
{
    public App()
    {
        InitializeComponent();
    }

    protected override Window CreateWindow(IActivationState? activationState)
    {
        return new Window(new MainPage());
    }
}
