/*
 * Builds a page whose whole content is a scrollable black layout holding one red activity
 * indicator, 128 by 128 and centred.
 */
namespace MauiTest;

public class wait_popup : ContentPage
{
    public wait_popup()
    {
        // The view tree is built in code here, with no XAML loading step.
        Content = new ScrollView()
        {
            Content = new VerticalStackLayout()
            {
                Padding = new Thickness(30, 0),
                Spacing = 10,
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.Fill,
                BackgroundColor = Colors.Black,
                Children =
                {
                    new ActivityIndicator()
                    {
                        // Spinning from creation, so showing the page needs no extra start call.
                        IsRunning = true,
                        IsVisible= true,
                        Color = Colors.Red,
                        HeightRequest = 128,
                        WidthRequest = 128,
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.Center,
                    }
                }
            }
        };
    }
}
