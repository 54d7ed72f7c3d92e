/*
 * Shows a captured photo beside a static map of where it was taken, with the coordinates and the
 * capture time, and runs the check-out from it. The check-out button waits, captures the screen
 * and crops fixed margins off it. It then uploads the PNG with the credentials held in Common and
 * records the upload with the server, using the id from Common.LoggedInUserInfo and the stored
 * coordinates, before opening Successfulpage2. A failure at each step ends in an alert, and both
 * buttons stay disabled until the run finishes. Retake only sends a TriggerCheckOut message, with
 * this page as sender, to whatever has subscribed.
 */
using DordeNex.Service;
using Microsoft.Maui.Devices.Sensors;
using DordeNex.Class;
using SkiaSharp;
using System.Globalization;

namespace DordeNex.Pages;

public partial class ImageDisplayPage2 : ContentPage
{
    private readonly string _capturedImagePath;
    /// <summary>
    /// The capture point, kept for the coordinates that AddImageInfoToServer sends.
    /// </summary>
    private readonly Location location;
    private readonly UploadFile _uploadfile;

    public ImageDisplayPage2(string capturedImagePath, double latitude, double longitude, DateTime captureDateTime)
    {
        InitializeComponent();
        _capturedImagePath = capturedImagePath;
        location = new Location(latitude, longitude);
        // Each page makes its own HttpClient for the upload.
        _uploadfile = new UploadFile(new HttpClient());

        // This method is async void, so the constructor does not wait for its alert.
        DisplayCapturedImage();

        string apiKey = "YOUR_GOOGLE_MAPS_API_KEY";
        // Invariant formatting keeps '.' as the decimal mark, so the comma between latitude and
        // longitude stays the only comma under any culture. %7C is an escaped '|' inside the
        // markers value.
        MapImage.Source = ImageSource.FromUri(new Uri(FormattableString.Invariant($"https://maps.googleapis.com/maps/api/staticmap?center={latitude},{longitude}&zoom=17&size=800x600&markers=color:red%7C{latitude},{longitude}&key={apiKey}")));

        // F4 rounds to four decimals, so 12.971598 shows as 12.9716.
        LatitudeLabel.Text = $"{latitude:F4}";
        LongitudeLabel.Text = $"{longitude:F4}";
        DateLabel.Text = captureDateTime.ToString("dd/MM/yyyy");
        // A 12-hour clock with an AM/PM mark, so 14:05:09 shows as 02:05:09 PM in an English
        // culture.
        TimeLabel.Text = captureDateTime.ToString("hh:mm:ss tt");
    }

    private async void DisplayCapturedImage()
    {
        if (File.Exists(_capturedImagePath))
        {
            CapturedImage.Source = ImageSource.FromFile(_capturedImagePath);
        }
        else
        {
            Console.WriteLine("Image file does not exist: " + _capturedImagePath);
            await DisplayAlert("Error", "Captured image not found.", "OK");
        }
    }

    /// <summary>
    /// Captures the screen, keeps the photo and its location block, uploads it and records the
    /// check-out. Returns the uploaded image URL, or null after an alert.
    /// </summary>
    public async Task<string?> TakeScreenshotAsync()
    {
        // When capture is unsupported this returns null without an alert of its own, and
        // CheckOut_btn then shows its generic one.
        if (!Screenshot.Default.IsCaptureSupported)
            return null;

        try
        {
            IScreenshotResult screenshot = await Screenshot.Default.CaptureAsync();
            using var memoryStream = new MemoryStream();
            await screenshot.CopyToAsync(memoryStream);
            // CopyToAsync leaves the position at the end, and decoding must start from the first
            // byte.
            memoryStream.Position = 0;
            using var bitmap = SKBitmap.Decode(memoryStream);

            // The margins are fixed: 50 px left and right, 340 px top and 430 px bottom. On a
            // 1080×2400 capture that gives 980 wide and 2400−340−430 = 1630 high. The sizes are
            // positive only when the capture is wider than 100 and taller than 770 pixels.
            int x = 50, y = 340;
            int width = bitmap.Width - x - 50;
            int height = bitmap.Height - y - 430;
            using var croppedBitmap = new SKBitmap(width, height, false);
            using (var canvas = new SKCanvas(croppedBitmap))
            {
                // Copies that source rectangle of the screenshot to the new bitmap's origin at the
                // same scale.
                canvas.DrawBitmap(bitmap, new SKRectI(x, y, x + width, y + height), new SKRect(0, 0, width, height));
            }

            // This stream is not disposed here because the image source below may read it again
            // later. Each load takes a fresh copy of its bytes.
            var croppedStream = new MemoryStream();
            croppedBitmap.Encode(croppedStream, SKEncodedImageFormat.Png, 100);
            // Rewound after encoding so that the upload reads from the first byte.
            croppedStream.Position = 0;
            CapturedImage.Source = ImageSource.FromStream(() => new MemoryStream(croppedStream.ToArray()));

            // Credentials come from Common. A null or empty URL counts as a failed upload.
            var imageUrl = await _uploadfile.UploadFileAsync(croppedStream, "CheckOut.jpg", Common.Username, Common.Password);
            if (string.IsNullOrEmpty(imageUrl))
            {
                await DisplayAlert("Error", "Image upload failed.", "OK");
                return null;
            }

            // The URL is returned even when recording fails. That failure shows only as
            // AddImageInfoToServer's own alert.
            await AddImageInfoToServer(imageUrl);
            return imageUrl;
        }
        catch (Exception ex)
        {
            Console.WriteLine("Error: " + ex.Message);
            await DisplayAlert("Error", "Unexpected error during upload: " + ex.Message, "OK");
            return null;
        }
    }

    private async Task AddImageInfoToServer(string imageUrl)
    {
        var imageService = new ImageService();
        // Coordinates go as invariant strings, so the decimal mark is '.' under any culture. The
        // location text joins both coordinates with six decimals.
        var response = await imageService.AddImageAsync(
            Common.LoggedInUserInfo.DPMUId,
            imageUrl,
            "CheckOut",
            "NA",
            location.Latitude.ToString(CultureInfo.InvariantCulture),
            location.Longitude.ToString(CultureInfo.InvariantCulture),
            $"{location.Latitude:F6}, {location.Longitude:F6}",
            0,
            "CheckOut", DateTime.Now,
            null);

        // Any non-null response counts as success.
        if (response != null)
        {
            await Navigation.PushAsync(new Successfulpage2());
        }
        else
        {
            await DisplayAlert("Error", "Failed to upload the image. Please try again.", "OK");
        }
    }

    public async void CheckOut_btn(object sender, EventArgs e)
    {
        var checkOutButton = (Button)sender;
        // Both buttons stay disabled through the wait, the capture and the upload, so a second tap
        // cannot start another run. The finally block turns them back on whatever happens.
        checkOutButton.IsEnabled = false;
        RetakeButton.IsEnabled = false;

        try
        {
            // The wait lets the photo and the map show before the screen is captured.
            await Task.Delay(5000);

            // After an upload failure the user sees this alert as well as the one
            // TakeScreenshotAsync showed.
            if (string.IsNullOrEmpty(await TakeScreenshotAsync()))
            {
                await DisplayAlert("Error", "Could not save the image.", "OK");
            }
        }
        finally
        {
            checkOutButton.IsEnabled = true;
            RetakeButton.IsEnabled = true;
        }
    }

    private void Retake_btn(object sender, EventArgs e)
    {
        MessagingCenter.Send(this, "TriggerCheckOut");
    }
}
