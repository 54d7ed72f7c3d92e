/*
 * Builds the MAUI app: it sets the root App type, adds the community toolkit and two fonts,
 * registers three platform services as singletons, and returns the built app.
 */
using Microsoft.Extensions.Logging;
using CommunityToolkit.Maui;
using Plugin.Maui.Calendar;

namespace DordeNex
{
    public static class MauiProgram
    {
        public static MauiApp CreateMauiApp()
        {
            var builder = MauiApp.CreateBuilder();
            builder
                .UseMauiApp<App>()
                .UseMauiCommunityToolkit()
                .ConfigureFonts(fonts =>
                {
                    // The second argument is the alias that markup uses as the font family name.
                    fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
                    fonts.AddFont("OpenSans-Semibold.ttf", "OpenSansSemibold");
                });
            // The platform's shared default instances are registered, so every consumer resolved
            // through dependency injection receives those same objects.
            builder.Services.AddSingleton(Connectivity.Current);
            builder.Services.AddSingleton(Map.Default);
            builder.Services.AddSingleton(Geolocation.Default);
            return builder.Build();
        }
    }
}
