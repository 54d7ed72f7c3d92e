// Stand-in for the Android phone's device services (MAUI Essentials): preferences and secure
// storage (keystore-backed on Android) kept in files, the network switch, a GPS fix, a camera that
// returns a file you name, a screen capture, the app's folders and files, the launcher and browser,
// and the answer to permission requests.
using System.Reflection;
using System.Text.Json;
using HarmonyLib;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Media;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;
using SkiaSharp;

namespace Phone
{
    public static class Device
    {
        public static string DataFolder { get; private set; } = "";
        public static bool Online { get; set; } = true;
        public static Location? Gps { get; set; }
        public static string? CameraFile { get; set; }
        public static bool PermissionsGranted { get; set; } = true;
        public static List<string> Opened { get; } = new();
        public static Func<Page?> CurrentPage { get; set; } = () => null;
        public static Action<string> Print { get; set; } = Console.WriteLine;

        static bool installed;

        /// <summary>
        /// Hands MAUI's static Essentials classes this phone's implementations, under dataFolder.
        /// </summary>
        public static void Install(string dataFolder)
        {
            DataFolder = Path.GetFullPath(dataFolder);
            Directory.CreateDirectory(Path.Combine(DataFolder, "app"));
            Directory.CreateDirectory(Path.Combine(DataFolder, "cache"));
            var services = new Services();
            Set(typeof(Preferences), new PreferencesFile(Path.Combine(DataFolder, "preferences.json")));
            Set(typeof(SecureStorage), new PreferencesFile(Path.Combine(DataFolder, "secure-storage.json")));
            Set(typeof(Connectivity), services);
            Set(typeof(Geolocation), services);
            Set(typeof(MediaPicker), services);
            Set(typeof(Screenshot), services);
            Set(typeof(FileSystem), services);
            Set(typeof(Launcher), services);
            Set(typeof(Browser), services);
            if (!installed)
            {
                var harmony = new Harmony("phone.permissions");
                var prefix = new HarmonyMethod(typeof(Device).GetMethod(nameof(AnswerPermission), BindingFlags.Static | BindingFlags.NonPublic));
                harmony.Patch(AccessTools.Method(typeof(Permissions.BasePlatformPermission), nameof(Permissions.BasePlatformPermission.RequestAsync)), prefix);
                harmony.Patch(AccessTools.Method(typeof(Permissions.BasePlatformPermission), nameof(Permissions.BasePlatformPermission.CheckStatusAsync)), prefix);
                harmony.Patch(AccessTools.Method(typeof(FileBase), "PlatformOpenReadAsync"),
                    new HarmonyMethod(typeof(Device).GetMethod(nameof(OpenFile), BindingFlags.Static | BindingFlags.NonPublic)));
                installed = true;
            }
        }

        static void Set(Type essentials, object implementation)
        {
            var field = essentials.GetField("defaultImplementation", BindingFlags.Static | BindingFlags.NonPublic)
                ?? essentials.GetField("currentImplementation", BindingFlags.Static | BindingFlags.NonPublic)
                ?? throw new MissingFieldException(essentials.FullName, "defaultImplementation");
            field.SetValue(null, implementation);
        }

        static bool AnswerPermission(ref Task<PermissionStatus> __result)
        {
            // Answers every permission check and request at once from PermissionsGranted, for all
            // permissions alike and with no prompt, whereas Android asks the user and tracks each
            // permission separately.
            __result = Task.FromResult(PermissionsGranted ? PermissionStatus.Granted : PermissionStatus.Denied);
            return false;
        }

        static bool OpenFile(FileBase __instance, ref Task<Stream> __result)
        {
            __result = Task.FromResult<Stream>(File.OpenRead(__instance.FullPath));
            return false;
        }

        sealed class PreferencesFile : IPreferences, ISecureStorage
        {
            readonly string path;
            readonly Dictionary<string, string> values;

            public PreferencesFile(string path)
            {
                this.path = path;
                values = File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) ?? new() : new();
            }

            public bool ContainsKey(string key, string? sharedName) { lock (values) return values.ContainsKey(key); }
            public void Remove(string key, string? sharedName) { lock (values) { values.Remove(key); Save(); } }
            public void Clear(string? sharedName) { lock (values) { values.Clear(); Save(); } }
            public void Set<T>(string key, T value, string? sharedName) { lock (values) { values[key] = JsonSerializer.Serialize(value); Save(); } }

            public T Get<T>(string key, T defaultValue, string? sharedName)
            {
                lock (values) return values.TryGetValue(key, out var json) ? JsonSerializer.Deserialize<T>(json)! : defaultValue;
            }

            public Task<string?> GetAsync(string key) => Task.FromResult(Get<string?>(key, null, null));
            public Task SetAsync(string key, string value) { Set(key, value, null); return Task.CompletedTask; }
            public bool Remove(string key) { lock (values) { bool removed = values.Remove(key); Save(); return removed; } }
            public void RemoveAll() => Clear(null);

            void Save() => File.WriteAllText(path, JsonSerializer.Serialize(values));
        }

        sealed class Services : IConnectivity, IGeolocation, IMediaPicker, IScreenshot, IFileSystem, ILauncher, IBrowser
        {
            public NetworkAccess NetworkAccess => Online ? NetworkAccess.Internet : NetworkAccess.None;
            public IEnumerable<ConnectionProfile> ConnectionProfiles => Online ? new[] { ConnectionProfile.WiFi } : Array.Empty<ConnectionProfile>();
            /// <summary>
            /// Handlers are dropped, so switching Online raises no ConnectivityChanged event,
            /// unlike MAUI, which raises it on network changes.
            /// </summary>
            public event EventHandler<ConnectivityChangedEventArgs>? ConnectivityChanged { add { } remove { } }

            /// <summary>
            /// Returns Gps at once, ignoring the request's accuracy and timeout and the
            /// cancellation token.
            /// </summary>
            public Task<Location?> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken) => Task.FromResult(Gps);
            public Task<Location?> GetLastKnownLocationAsync() => Task.FromResult(Gps);
            public bool IsListeningForeground => false;
            public bool IsEnabled => Gps != null;
            public Task<bool> StartListeningForegroundAsync(GeolocationListeningRequest request) => Task.FromResult(false);
            public void StopListeningForeground() { }
            public event EventHandler<GeolocationLocationChangedEventArgs>? LocationChanged { add { } remove { } }
            public event EventHandler<GeolocationListeningFailedEventArgs>? ListeningFailed { add { } remove { } }

            /// <summary>
            /// One property answers both the camera check and the screenshot check, and it is
            /// always true.
            /// </summary>
            public bool IsCaptureSupported => true;
            public Task<FileResult?> CapturePhotoAsync(MediaPickerOptions? options) =>
                Task.FromResult(CameraFile == null ? null : new FileResult(Path.GetFullPath(CameraFile)));
            /// <summary>
            /// Gallery picks and video calls throw NotSupportedException here, whereas MAUI
            /// implements them.
            /// </summary>
            public Task<FileResult?> PickPhotoAsync(MediaPickerOptions? options) => throw new NotSupportedException();
            public Task<List<FileResult>> PickPhotosAsync(MediaPickerOptions? options) => throw new NotSupportedException();
            public Task<FileResult?> PickVideoAsync(MediaPickerOptions? options) => throw new NotSupportedException();
            public Task<List<FileResult>> PickVideosAsync(MediaPickerOptions? options) => throw new NotSupportedException();
            public Task<FileResult?> CaptureVideoAsync(MediaPickerOptions? options) => throw new NotSupportedException();

            /// <summary>
            /// Nothing renders here, so the capture is a 1080×2400 screen that shows the photo the
            /// current page displays, where a phone would show it.
            /// </summary>
            public Task<IScreenshotResult> CaptureAsync()
            {
                using var screen = new SKBitmap(1080, 2400);
                using (var canvas = new SKCanvas(screen))
                {
                    canvas.Clear(SKColors.White);
                    var photo = CurrentPage()?.GetVisualTreeDescendants().OfType<Image>()
                        .Select(i => (i.Source as FileImageSource)?.File)
                        .FirstOrDefault(File.Exists);
                    using var bitmap = photo == null ? null : SKBitmap.Decode(photo);
                    if (bitmap != null)
                    {
                        var area = new SKRect(50, 450, 1030, 1970);
                        float scale = Math.Min(area.Width / bitmap.Width, area.Height / bitmap.Height);
                        float width = bitmap.Width * scale, height = bitmap.Height * scale;
                        canvas.DrawBitmap(bitmap, SKRect.Create(area.MidX - width / 2, area.MidY - height / 2, width, height));
                    }
                }
                using var png = screen.Encode(SKEncodedImageFormat.Png, 100);
                return Task.FromResult<IScreenshotResult>(new Capture(png.ToArray()));
            }

            public string CacheDirectory => Path.Combine(DataFolder, "cache");
            public string AppDataDirectory => Path.Combine(DataFolder, "app");
            /// <summary>
            /// No app package files exist here: opening any of them throws FileNotFoundException,
            /// and every existence check gives false.
            /// </summary>
            public Task<Stream> OpenAppPackageFileAsync(string filename) => throw new FileNotFoundException(filename);
            public Task<bool> AppPackageFileExistsAsync(string filename) => Task.FromResult(false);

            /// <summary>
            /// Every URI counts as openable and every open succeeds. The open is only recorded in
            /// Opened and printed.
            /// </summary>
            public Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(true);
            public Task<bool> OpenAsync(Uri uri) => Open("opened " + uri);
            public Task<bool> TryOpenAsync(Uri uri) => Open("opened " + uri);
            public Task<bool> OpenAsync(OpenFileRequest request) =>
                Open($"opened file {request.File.FullPath} ({new FileInfo(request.File.FullPath).Length} bytes)");
            public Task<bool> OpenAsync(Uri uri, BrowserLaunchOptions options) => Open("browser " + uri);

            static Task<bool> Open(string what)
            {
                lock (Opened) Opened.Add(what);
                Print(what);
                return Task.FromResult(true);
            }
        }

        sealed class Capture : IScreenshotResult
        {
            readonly byte[] png;
            public Capture(byte[] png) => this.png = png;
            /// <summary>
            /// The size is fixed and the format and quality arguments are ignored: the bytes are
            /// always CaptureAsync's PNG, unlike MAUI, which encodes in the requested format.
            /// </summary>
            public int Width => 1080;
            public int Height => 2400;
            public Task<Stream> OpenReadAsync(ScreenshotFormat format, int quality) => Task.FromResult<Stream>(new MemoryStream(png));
            public Task CopyToAsync(Stream destination, ScreenshotFormat format, int quality) => destination.WriteAsync(png).AsTask();
        }
    }
}
