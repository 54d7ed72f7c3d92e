using System.Text.Json.Nodes;
using Xunit;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using SkiaSharp;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DordeNex.Tests;

/// <summary>
/// Runs the app in the phone against the server, started in-process on a free port with the
/// tests' own seed. The device is static, so the tests run one after another.
/// </summary>
public abstract class AppRig : IDisposable
{
    public const string User = "9876543210", Password = "field123";
    static WebApplication? server;
    protected Server.State State { get; private set; } = null!;
    protected readonly string Folder = Directory.CreateTempSubdirectory("dordenex").FullName;

    protected AppRig() => StartServer();

    /// <summary>
    /// Starts a fresh server from the seed beside it, changed by edit; it drops the connection of
    /// each request that drop picks.
    /// </summary>
    protected void StartServer(Action<JsonNode>? edit = null, Func<HttpContext, bool>? drop = null)
    {
        server?.StopAsync().GetAwaiter().GetResult();
        var seed = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.json")))!;
        edit?.Invoke(seed);
        var seedPath = Path.Combine(Folder, $"seed{Guid.NewGuid():N}.json");
        File.WriteAllText(seedPath, seed.ToJsonString());
        server = global::Server.ServerApp.Create(new[] { "--seed", seedPath, "--urls", "http://127.0.0.1:0" });
        if (drop != null)
            server.Use(async (context, next) => { if (drop(context)) context.Abort(); else await next(); });
        server.StartAsync().GetAwaiter().GetResult();
        State = server.Services.GetRequiredService<global::Server.State>();
        global::Phone.Phone.Server = new Uri(server.Urls.First());
    }

    /// <summary>
    /// Starts the app on a phone whose storage is the folder data (a new one when null), with the
    /// network on unless said, permissions granted, no GPS fix and no photo.
    /// </summary>
    protected global::Phone.Phone StartPhone(string? data = null, bool online = true)
    {
        global::Phone.Device.Install(data ?? Directory.CreateTempSubdirectory("phone").FullName);
        global::Phone.Device.Online = online;
        global::Phone.Device.PermissionsGranted = true;
        global::Phone.Device.Gps = null;
        global::Phone.Device.CameraFile = null;
        var phone = new global::Phone.Phone { Print = _ => { } };
        phone.Start();
        // Pages of the phone started before would still answer the app's messages until collected.
        GC.Collect();
        GC.WaitForPendingFinalizers();
        return phone;
    }

    protected global::Phone.Phone LoggedIn(string? data = null)
    {
        var phone = StartPhone(data);
        phone.Run($"type UsernameEntry {User}");
        phone.Run($"type PasswordEntry {Password}");
        phone.Run("tap Log In");
        Assert.IsType<Pages.Dashboard>(phone.CurrentPage);
        return phone;
    }

    protected static string Today(int days = 0) => DateTime.Today.AddDays(days).ToString("yyyy-MM-dd");

    /// <summary>
    /// A photo of the given size, written as a JPEG; noise keeps it from compressing to nothing.
    /// </summary>
    protected string Photo(string name, int width = 1200, int height = 900)
    {
        var random = new Random(width + height);
        using var bitmap = new SKBitmap(width, height);
        var pixels = new byte[width * height * 4];
        random.NextBytes(pixels);
        System.Runtime.InteropServices.Marshal.Copy(pixels, 0, bitmap.GetPixels(), pixels.Length);
        var path = Path.Combine(Folder, name);
        using (var file = File.Create(path))
            bitmap.Encode(file, SKEncodedImageFormat.Jpeg, 90);
        return path;
    }

    public void Dispose() => Directory.Delete(Folder, true);
}
