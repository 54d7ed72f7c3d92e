/*
 * Update prompt page: after a half-second pause on appearing it shows the version from
 * Common.version, if set; the button opens a download address externally, and back ends the
 * process.
 */
using Microsoft.Maui.ApplicationModel;
using DordeNex.Class;

namespace DordeNex.Pages;

public partial class UpdatePage : ContentPage
{
    protected override async void OnAppearing()
    {
        base.OnAppearing();

        await Task.Delay(500);

        // If Common.version is still null after the pause, the label keeps its XAML text.
        if (Common.version != null)
        {
            VersionLabel.Text = "New version available! (V " + Common.version.Data.Version + ")";
        }
    }

    public UpdatePage()
    {
        InitializeComponent();
    }

    private async void UpdateButton_Clicked(object sender, EventArgs e)
    {
        await Launcher.OpenAsync("https://cdn.updates.example/api/UploadFile/download-apk");
    }

    protected override bool OnBackButtonPressed()
    {
        try
        {
            System.Diagnostics.Process.GetCurrentProcess().Kill();
            // Both paths return true, marking the back press handled so no page navigation occurs.
            return true;
        }
        catch (Exception ex)
        {
            System.Console.WriteLine($"Error: {ex.Message}");
            return true;
        }
    }

}
