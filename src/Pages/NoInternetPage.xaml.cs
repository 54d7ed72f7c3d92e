/*
 * Builds an offline notice page in code: a centered stack holding an image, a heading, an
 * explanatory line and a Retry button, which becomes the page content after InitializeComponent
 * runs. Retry pushes a fresh SplashScreen onto the navigation stack instead of popping this page.
 * The hardware back button ends the whole process rather than navigating.
 */
using System.Diagnostics;

namespace DordeNex.Pages;

public partial class NoInternetPage : ContentPage
{
    public NoInternetPage()
    {
        InitializeComponent();

        BackgroundColor = Microsoft.Maui.Graphics.Color.FromHex("#f4f4f4");

        // Center options on both axes keep the whole group in the middle of the screen, and
        // Spacing puts 20 units between each child.
        var mainLayout = new StackLayout
        {
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Center,
            Padding = new Thickness(20),
            Spacing = 20
        };

        mainLayout.Children.Add(new Microsoft.Maui.Controls.Image
        {
            Source = "no_internt.png",
            HeightRequest = 150,
            WidthRequest = 150,
            HorizontalOptions = LayoutOptions.Center
        });

        mainLayout.Children.Add(new Microsoft.Maui.Controls.Label
        {
            Text = "Oops! No Internet Connection",
            FontSize = 24,
            FontAttributes = FontAttributes.Bold,
            TextColor = Microsoft.Maui.Graphics.Color.FromHex("#333333"),
            HorizontalTextAlignment = TextAlignment.Center
        });

        mainLayout.Children.Add(new Microsoft.Maui.Controls.Label
        {
            Text = "It seems you are offline. Please check your connection and try again.",
            FontSize = 16,
            TextColor = Microsoft.Maui.Graphics.Color.FromHex("#666666"),
            HorizontalTextAlignment = TextAlignment.Center
        });

        mainLayout.Children.Add(new Microsoft.Maui.Controls.Button
        {
            Text = "Retry",
            BackgroundColor = Microsoft.Maui.Graphics.Color.FromHex("#FF6F61"),
            TextColor = Microsoft.Maui.Graphics.Color.FromHex("#FFFFFF"),
            FontSize = 18,
            CornerRadius = 10,
            HeightRequest = 50,
            WidthRequest = 200,
            HorizontalOptions = LayoutOptions.Center,
            Command = new Command(async () =>
            {
                // Each tap creates a new SplashScreen, so repeated retries stack additional pages
                // above this one.
                await Navigation.PushAsync(new SplashScreen());
            })
        });

        // Assigning Content here replaces whatever content InitializeComponent set up.
        Content = mainLayout;
    }

    /// <summary>
    /// Returning true marks the back press as handled, so default back navigation never runs; the
    /// catch also returns true, so a failed Kill still leaves the page in place.
    /// </summary>
    protected override bool OnBackButtonPressed()
    {
        try
        {
            Process.GetCurrentProcess().Kill();
            return true;
        }
        catch (Exception ex)
        {
            Console.WriteLine("Error: " + ex.Message);
            return true;
        }
    }
}
