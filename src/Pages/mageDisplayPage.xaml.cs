/*
 * Shows one image from a URL string passed to the constructor, and sends both the on-page back
 * control and the hardware back button toward a new Dashboard page.
 */
using System.Diagnostics;

namespace DordeNex.Pages;

public partial class mageDisplayPage : ContentPage
{
    public mageDisplayPage(string imageSource)
    {
        InitializeComponent();
        SetImageSource(imageSource);
    }

    private void SetImageSource(string imageSource)
    {
        // Only absolute, well-formed URIs are loaded; a relative path or malformed string leaves
        // displayImage.Source unchanged.
        if (Uri.IsWellFormedUriString(imageSource, UriKind.Absolute))
        {
            displayImage.Source = new UriImageSource
            {
                Uri = new Uri(imageSource),
                CachingEnabled = true
            };
        }
    }

    private void back_btn(object sender, EventArgs e) 
    {
        Navigation.PushAsync(new Dashboard());
    }

    protected override bool OnBackButtonPressed()
    {
        try
        {
            // If a Dashboard is on top of the stack the process is killed; otherwise a new
            // Dashboard is pushed, and either way true suppresses default back handling.
            if (Navigation.NavigationStack.LastOrDefault() is Dashboard)
            {
                Process.GetCurrentProcess().Kill();
            }
            else
            {
                Navigation.PushAsync(new Dashboard());
            }
            return true;
        }
        catch (Exception ex)
        {
            Console.WriteLine("Error: " + ex.Message);
            return true;
        }
    }
}
