/*
 * Starts the app as its launcher activity, then, after the base MAUI setup, colors the status bar
 * and switches it to dark icons.
 */
using Android.App;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Views;
using AndroidX.Core.View;

namespace DordeNex;

/// <summary>
/// The listed configuration changes, such as rotation or theme mode, are handled in place without
/// recreating the activity, and SingleTop reuses an instance already on top.
/// </summary>
[Activity(Theme = "@style/Maui.SplashTheme", MainLauncher = true, LaunchMode = LaunchMode.SingleTop, ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize | ConfigChanges.Density)]
public class MainActivity : MauiAppCompatActivity
{
    protected override void OnCreate(Bundle? savedInstanceState)
    {
        base.OnCreate(savedInstanceState);

        // Set status bar color dynamically
        Window.SetStatusBarColor(Android.Graphics.Color.ParseColor("#FF6F61"));

        // Use dark icons on the light status bar
        Window.DecorView.SystemUiVisibility = (StatusBarVisibility)SystemUiFlags.LightStatusBar;
    }
}
