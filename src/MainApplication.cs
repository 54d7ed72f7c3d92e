using Android.App;
using Android.Runtime;

namespace DordeNex;

/// <summary>
/// Android creates this first and asks it for the MAUI app; MainActivity then shows it.
/// </summary>
[Application]
public class MainApplication : MauiApplication
{
    public MainApplication(IntPtr handle, JniHandleOwnership ownership)
        : base(handle, ownership)
    {
    }

    protected override MauiApp CreateMauiApp() => MauiProgram.CreateMauiApp();
}
