/*
 * Sets up the app by loading its XAML, then showing a new shell as the main page.
 */
namespace DordeNex;

public partial class App : Application
{
    public App()
    {
        InitializeComponent();
        // This runs after InitializeComponent so that the shell can use resources declared in the
        // app's XAML.
        MainPage = new AppShell();
    }
}
