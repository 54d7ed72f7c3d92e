using DordeNex.Service;
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Maui.Media;
using SkiaSharp;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui;
using DordeNex.Class;
using Microsoft.Maui.Platform;
using System.Net.Http.Json;
using System.Globalization;

namespace DordeNex.Pages;

public partial class ImageDisplayPage : ContentPage
{
    private readonly string _capturedImagePath;
    readonly string baseUrl = "https://www.google.com/maps/place/";
    Location location;
    private readonly UploadFile _uploadfile;

    public ImageDisplayPage(string capturedImagePath, double latitude, double longitude, DateTime captureDateTime)
    {
        InitializeComponent();
        _capturedImagePath = capturedImagePath;
        location = new Location(latitude, longitude);
        _uploadfile = new UploadFile(new HttpClient());

        // Display the captured image
        DisplayCapturedImage();

        // Load and display the map image
        LoadMapImage(latitude, longitude);

        // Set the latitude and longitude labels
        LatitudeLabel.Text = $"{latitude:F4}";
        // Four decimals, e.g. 77.123456 is shown as "77.1235".
        LongitudeLabel.Text = $"{longitude:F4}";

        // Set the date and time labels
        DateLabel.Text = captureDateTime.ToString("dd/MM/yyyy");
        // Uses the 12-hour "hh" specifier with the AM/PM marker, e.g. 14:05:09 shows as "02:05:09 PM".
        TimeLabel.Text = captureDateTime.ToString("hh:mm:ss tt");

        // Display the map image
        DisplayMapImageAsync(location);
    }
    private void LoadMapImage(double latitude, double longitude)
    {
        // Create a map image URL using Google Maps Static API
        string apiKey = "YOUR_GOOGLE_MAPS_API_KEY"; // Replace with a valid Google Maps API key
        // "%7C" is the URL-encoded "|" that separates the marker style from its coordinates.
        string mapImageUrl = FormattableString.Invariant($"https://maps.googleapis.com/maps/api/staticmap?center={latitude},{longitude}&zoom=15&size=800x600&markers=color:red%7C{latitude},{longitude}&key={apiKey}");

        // Set the image source
        MapImage.Source = ImageSource.FromUri(new Uri(mapImageUrl));
    }

    /// <summary>
    /// Runs after LoadMapImage in the constructor and replaces its zoom-15 map with a zoom-17 map
    /// of the same point. The constructor does not await it.
    /// </summary>
    private async Task DisplayMapImageAsync(Location location)
    {
        string apiKey = "YOUR_GOOGLE_MAPS_API_KEY";
        // Define zoom level
        int zoom = 17;

        // Create a map image URL using Google Maps Static API
        string mapImageUrl = FormattableString.Invariant($"https://maps.googleapis.com/maps/api/staticmap?center={location.Latitude},{location.Longitude}&zoom={zoom}&size=800x600&markers=color:red%7C{location.Latitude},{location.Longitude}&key={apiKey}");
        // Create a Uri object from the map image URL
        var mapImageUri = new Uri(mapImageUrl);

        // Set the image source
        Device.BeginInvokeOnMainThread(() =>
        {
            // Set the image source
            MapImage.Source = ImageSource.FromUri(mapImageUri);
        });
    }
    private void DisplayCapturedImage()
    {
        // With no path there is nothing to load, so the method stops after the alert and leaves
        // the image empty.
        if (string.IsNullOrEmpty(_capturedImagePath))
        {
            // Show an error if there is no image path
            DisplayAlert("Error", "No image path provided.", "OK");
            return;
        }

        // Check if the file exists before setting the source
        if (File.Exists(_capturedImagePath))
        {
            // Once a check-in screenshot exists, the raw photo is no longer shown.
            if (!_isScreenshotTaken) // Only display the image if no screenshot has been taken yet
            {
                CapturedImage.Source = ImageSource.FromFile(_capturedImagePath);
            }
        }
        else
        {
            // The alert is not awaited, so the constructor carries on filling the labels while it
            // shows.
            DisplayAlert("Error", "Captured image not found.", "OK");
            Console.WriteLine("Image file does not exist: " + _capturedImagePath);
        }
    }


    private bool _isScreenshotTaken = false; // Track whether a screenshot has been taken

    /// <summary>
    /// Returns the uploaded image URL, or null when capture is unsupported or any step fails. Every
    /// failure path except unsupported capture shows an alert first.
    /// </summary>
    public async Task<string> TakeScreenshotAsync()
    {
        if (Screenshot.Default.IsCaptureSupported)
        {
            try
            {
                // Capture the screenshot
                IScreenshotResult screenshot =await Screenshot.Default.CaptureAsync();
                Console.WriteLine("Screenshot captured successfully.");

                // Read the captured image stream into a memory stream
                using(var memoryStream=new MemoryStream())
                {
                    // Write the captured PNG screenshot data into the memory stream
                    await screenshot.CopyToAsync(memoryStream);
                    // Rewind after copying, otherwise Decode starts reading at the end of the
                    // stream and finds no image.
                    memoryStream.Position = 0;
                    using var bitmap = SkiaSharp.SKBitmap.Decode(memoryStream);

                    // Define cropping region (adjust based on UI blocks)
                    int topCrop = 340;    // Height of the top UI block
                    int bottomCrop = 430; // Height of the bottom UI block
                    int leftCrop = 50;    // Width of the left UI block
                    int rightCrop = 50;   // Width of the right UI block

                    // Calculate region to keep
                    int x = leftCrop; // X-coordinate of the left edge of the crop rectangle
                    int y = topCrop; // Y-coordinate of the top edge of the crop rectangle
                    int width = bitmap.Width - leftCrop - rightCrop; // Width of the crop rectangle
                    int height = bitmap.Height - topCrop - bottomCrop; // Height of the crop rectangle

                    width = Math.Min(width, bitmap.Width - x); // Adjust cropping width
                    height = Math.Min(height, bitmap.Height - y); // Adjust cropping height

                    // For a 1080x2400 capture this gives width 1080-50-50 = 980 and height
                    // 2400-340-430 = 1630, so the rectangle is (50,340)-(1030,1970). The crop
                    // margins are in screenshot pixels, not device-independent units. A capture no
                    // taller than 770 px leaves a zero or negative height.
                    var rect = new SKRectI(x, y, x+width, y+height); // Create the crop rectangle

                    // Create a new bitmap with the cropped region
                    using var croppedBitmap = new SKBitmap(width, height, false);

                    using (var canvas = new SKCanvas(croppedBitmap))
                    {
                        canvas.DrawBitmap(bitmap, rect, new SKRect(0, 0, width, height));
                    }

                    // Convert the cropped bitmap to Stream
                    using (var croppedStream = new MemoryStream())
                    {
                        croppedBitmap.Encode(croppedStream, SKEncodedImageFormat.Png, 100);
                        // Rewind after encoding, so the upload reads the PNG from its first byte.
                        // The on-screen preview reads its own copy of the bytes.
                        croppedStream.Position = 0;

                        // Show the cropped image
                        CapturedImage.Source=ImageSource.FromStream(()=>new MemoryStream(croppedStream.ToArray()));

                        // Perform the upload
                        var imageUrl=await UploadImageAsync(croppedStream);
                        // A null or empty URL means UploadImageAsync has already shown its own
                        // alert, so the user sees that alert followed by this one.
                        if(!string.IsNullOrEmpty(imageUrl))
                        {
                            await AddImageInfoToServer(imageUrl);
                            // Set only after both the upload and the server record have been
                            // attempted. DisplayCapturedImage checks this flag so the original
                            // photo does not replace the cropped one.
                            _isScreenshotTaken=true;
                            return imageUrl;
                        }
                        else
                        {
                            Console.WriteLine("Upload failed: Invalid response");
                            await DisplayAlert("Error","Image upload failed.","OK");
                            return null;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: " + ex.Message);
                await DisplayAlert("Error", "An unexpected error occurred.", "OK");
                return null;
            }
        }
         // Screenshot not supported
        return null;
    }

    private async Task<string> UploadImageAsync(MemoryStream scaledMemoryStream)
    {
        try
        {

            // Every upload uses the same file name. The returned URL is what identifies the image
            // afterwards.
            var fileName = $"CheckIn.jpg";

            // Perform the upload
            var imageUrl = await _uploadfile.UploadFileAsync(
                scaledMemoryStream,
                fileName,
               Common.Username,
               Common.Password);

            // Check for a valid response
            if (string.IsNullOrEmpty(imageUrl))
            {
                // Thrown so that an empty reply takes the same alert-and-null path as any other
                // failure.
                throw new Exception("Empty response from server");
            }

            return imageUrl;
        }
        catch (HttpRequestException httpEx)
        {
            Console.WriteLine("HTTP Request Error: " + httpEx.Message);
            await DisplayAlert("Error", "Failed to connect to the server. Check your network and try again.", "OK");
        }
        catch (Exception ex)
        {
            Console.WriteLine("Unexpected Error: " + ex.Message + "\n" + ex.StackTrace);
            await DisplayAlert("Error", "Unexpected error during upload: " + ex.Message, "OK");

            // Additional debug logging
            if (scaledMemoryStream != null && scaledMemoryStream.Length == 0)
            {
                Console.WriteLine("The file stream is empty.");
            }
            else
            {
                Console.WriteLine("The file stream is valid.");
            }
        }
        // Reached only after an alert has been shown. Callers treat null as an upload failure.
        return null;
    }

    private async Task AddImageInfoToServer(string imageUrl)
    {
        // Check if DateLabel and Location are available
        if (DateLabel != null && location != null)
        {
            try
            {
                // The record is stamped with the time of check-in, not the capture time passed to
                // the constructor.
                var captureDatetime = DateTime.Now;

                ImageService imageService = new ImageService();
                var response = await imageService.AddImageAsync(
                    DordeNex.Class.Common.LoggedInUserInfo.DPMUId,
                    imageUrl,
                    "CheckIn",
                    "NA",
                    location.Latitude.ToString(CultureInfo.InvariantCulture),
                    location.Longitude.ToString(CultureInfo.InvariantCulture),
                    $"{location.Latitude:F6}, {location.Longitude:F6}",
                    0,
                    "CheckIn", captureDatetime,
                    null);

                // Proceed if the image was successfully added
                if (response!=null)
                {
                    Console.WriteLine("Image info successfully added to the server.");
                       await Navigation.PushAsync(new Successfulpage());
                }
                else
                {
                    Console.WriteLine("Image upload failed.");
                    await DisplayAlert("Error", "Failed to upload the image. Please try again.", "OK");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error while adding image info to server: " + ex.Message);
                await DisplayAlert("Error", "Failed to add image information to the server. Please try again.", "OK");
            }

        }
        else
        {
            // Handle the case where DateLabel or location is null
            Console.WriteLine("Location or DateLabel is null, skipping image addition.");
            await DisplayAlert("Error", "Required information is missing. Please ensure location and date are available.", "OK");
        }
    }


    public async void CheckIn_btn(object sender,EventArgs e)
    {
        // Both buttons stay disabled through the delay, capture and upload so a second tap cannot
        // start a parallel check-in. The finally block turns them back on whatever the outcome.
        var CheckInbutton=(Button)sender;
            CheckInbutton.IsEnabled=false;
        // Looked up by the x:Name set in XAML, and null-checked in case that name is not found.
        var Retakebutton = this.FindByName<Button>("RetakeButton");
        if (Retakebutton != null)
        {
            Retakebutton.IsEnabled=false;
        }

        try
        {
            // Waits five seconds before the screen is captured. Whatever the page shows by then,
            // including the map tile, is what gets cropped and uploaded.
            await Task.Delay(5000);

            // Null means capture was unsupported, or a step failed and has already alerted.
            string savedImageUrl = await TakeScreenshotAsync();

            if (!string.IsNullOrEmpty(savedImageUrl))
            {
                Console.WriteLine("Image saved successfully at: " + savedImageUrl);
            }
            else
            {
                await DisplayAlert("Error", "Could not save the image.", "OK");
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine("Unexpected error: " + ex.Message);
            await DisplayAlert("Error", $"An unexpected error occurred: {ex.Message}", "OK");
        }
        finally
        {
            CheckInbutton.IsEnabled = true;
            if (Retakebutton != null)
                Retakebutton.IsEnabled = true;
        }

    }
    private void Retake_btn(object sender, EventArgs e)
    {
        // The page itself is the sender. Only subscribers registered for "TriggerCheckIn" with this
        // sender type receive it.
        MessagingCenter.Send(this, "TriggerCheckIn");
    }
}
