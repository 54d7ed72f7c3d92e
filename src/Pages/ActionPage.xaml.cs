/*
 * Shows a captured photo beside a static map of its coordinates and the capture date and time,
 * then on check-in captures the screen, crops it, uploads it and records it on the server with the
 * location. The constructor fills the photo, the map and the labels. CheckIn_btn then drives
 * TakeScreenshotAsync, which calls UploadImageAsync and then AddImageInfoToServer, and that method
 * opens Successfulpage03 when the server answers. The page's fields hold shared state: the bound
 * item, the location and the uploader. Each step reports failure through DisplayAlert and the
 * console, and the methods that return a URL return null when they fail.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices.Sensors;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.IO;
using Microsoft.Maui.Media;
using Microsoft.Maui.Graphics;
using DordeNex.Class;
using DordeNex.Service;
using DordeNex.Pages;
using Microsoft.Maui.Graphics.Platform;
using SkiaSharp;
using System.Globalization;

namespace DordeNex.Pages
{
    public partial class ActionPage : ContentPage
    {
        /// <summary>
        /// List entry passed in by the caller and used as the page's BindingContext; its
        /// Discription and Id are sent with the server record.
        /// </summary>
        private readonly ListDatum _item;
        private readonly string _capturedImagePath;
        /// <summary>
        /// Built once in the constructor from the given coordinates, and reused for the zoom-17 map
        /// and the coordinates sent to the server.
        /// </summary>
        private readonly Location location;
        /// <summary>
        /// Upload client built in the constructor with its own HttpClient; UploadImageAsync sends
        /// the cropped image through it.
        /// </summary>
        private readonly UploadFile _uploadfile;
        /// <summary>
        /// Set true when the captured file is first shown or after a successful upload;
        /// DisplayCapturedImage loads the file only while it is false.
        /// </summary>
        private bool _isScreenshotTaken = false;
        private readonly string baseUrl = "https://www.google.com/maps/place/";

        public ActionPage(string capturedImagePath, double latitude, double longitude, DateTime captureDateTime, ListDatum item)
        {
            // Must run before anything else so the named XAML controls such as CapturedImage,
            // MapImage and the labels exist when the lines below use them.
            InitializeComponent();
            _capturedImagePath = capturedImagePath;
            _item = item;

            location = new Location(latitude, longitude);

            _uploadfile = new UploadFile(new HttpClient());
            this.BindingContext = _item;

            // DisplayCapturedImage is async void, so the constructor does not wait for any alert
            // it shows and goes on to fill the map and labels.
            DisplayCapturedImage();
            // Two map requests follow: this one sets a zoom-15 map at once, while
            // DisplayMapImageAsync below posts a zoom-17 map to the main thread; whichever
            // assignment runs last decides what MapImage shows.
            LoadMapImage(latitude, longitude);
            // F4 rounds to four decimals, so 12.3456789 is shown as 12.3457.
            LatitudeLabel.Text = $"{latitude:F4}";
            LongitudeLabel.Text = $"{longitude:F4}";
            // In this custom format "/" is replaced by the current culture's date separator, so 5
            // March 2024 shows as 05/03/2024 where that separator is a slash.
            DateLabel.Text = captureDateTime.ToString("dd/MM/yyyy");
            // "hh" is a 12-hour clock and "tt" its AM/PM marker, so 14:05:09 shows as 02:05:09 PM.
            TimeLabel.Text = captureDateTime.ToString("hh:mm:ss tt");
            DisplayMapImageAsync(location);
        }

        private void LoadMapImage(double latitude, double longitude)
        {
            var apiKey = "YOUR_GOOGLE_MAPS_API_KEY";
            // Coordinates are formatted with the invariant culture so the URL always uses a
            // decimal point, e.g. 12.5 rather than 12,5 in cultures that use commas; %7C is an
            // encoded "|" that separates the marker colour from its position.
            string imageUrl = $"https://maps.googleapis.com/maps/api/staticmap?" +
                          FormattableString.Invariant($"center={latitude},{longitude}") +
                          $"&zoom=15" +
                          $"&size=800x600" +
                          FormattableString.Invariant($"&markers=color:red%7C{latitude},{longitude}") +
                          $"&key={apiKey}";

            MapImage.Source = ImageSource.FromUri(new Uri(imageUrl));
        }

        
        private async Task DisplayMapImageAsync(Location location)
        {
            var apiKey = "YOUR_GOOGLE_MAPS_API_KEY";
            // Same static-map request as LoadMapImage but at zoom 17, built as one
            // invariant-culture string.
            string imageUrl = FormattableString.Invariant($"https://maps.googleapis.com/maps/api/staticmap?center={location.Latitude},{location.Longitude}&zoom=17&size=800x600&markers=color:red%7C{location.Latitude},{location.Longitude}&key={apiKey}");
            var uri = new Uri(imageUrl);
            // The image source is set on the main thread, since UI controls may only be changed
            // there.
            Device.BeginInvokeOnMainThread(() =>
            {
                MapImage.Source = ImageSource.FromUri(uri);
            });
        }
        private async void DisplayCapturedImage()
        {
            // Guards against the XAML image control being missing before any path checks run.
            if (CapturedImage == null)
            {
                await DisplayAlert("Error", "Image control not found.", "OK");
                return;
            }

            if (string.IsNullOrEmpty(_capturedImagePath))
            {
                await DisplayAlert("Error", "No image path provided.", "OK");
                return;
            }

            if (File.Exists(_capturedImagePath))
            {
                // Loads the file only once, because this flag is also set after a successful
                // upload.
                if (!_isScreenshotTaken)
                {
                    CapturedImage.Source = ImageSource.FromFile(_capturedImagePath);
                    _isScreenshotTaken = true;
                }
            }
            else
            {
                await DisplayAlert("Error", "Captured image not found.", "OK");
                Console.WriteLine("Image file does not exist: " + _capturedImagePath);
            }
        }

        public async Task<string> TakeScreenshotAsync()
        {
            // When capture is not supported the method returns null without an alert; CheckIn_btn
            // then shows "Could not save the image."
            if (Screenshot.Default.IsCaptureSupported)
            {
                try
                {
                    var screenshotResult = await Screenshot.Default.CaptureAsync();
                    Console.WriteLine("Screenshot captured successfully.");

                    using (var memoryStream = new MemoryStream())
                    {
                        // The screenshot is copied into memory and rewound so SKBitmap.Decode
                        // reads the bytes from the start.
                        await screenshotResult.CopyToAsync(memoryStream);
                        memoryStream.Position = 0;

                        using var originalBitmap = SKBitmap.Decode(memoryStream);

                        // Define the cropping rectangle 50px from Right and Left, 350px from the bottom, and 450px from the top
                        int topMargin = 450;  // 450px from the top
                        int bottomMargin = 350;  // 350px from the bottom
                        int leftMargin = 50; 
                        int rightMargin = 50; 

                        int cropLeft = leftMargin;
                        int cropTop = topMargin;
                        int cropWidth = originalBitmap.Width - leftMargin - rightMargin;  // Adjust width
                        // Worked example: a 1080x2400 screenshot gives cropLeft 50, cropTop 450,
                        // cropWidth 1080-50-50 = 980 and cropHeight 2400-450-350 = 1600.
                        int cropHeight = originalBitmap.Height - topMargin - bottomMargin;  // Adjust height

                        // Ensure the cropping rectangle is within the bounds of the original image
                        cropWidth = Math.Min(cropWidth, originalBitmap.Width - cropLeft);  // Adjust crop width
                        cropHeight = Math.Min(cropHeight, originalBitmap.Height - cropTop);  // Adjust crop height
                        var cropRect = new SKRectI(cropLeft, cropTop, cropLeft + cropWidth, cropTop + cropHeight);

                        // Create a new bitmap for the cropped image
                        using var croppedBitmap = new SKBitmap(cropWidth, cropHeight);

                        // Draw the cropped portion onto the new bitmap
                        using (var canvas = new SKCanvas(croppedBitmap))
                        {
                            // The source rectangle picks the region to keep and the destination
                            // covers the whole new bitmap at the same size, so the region is
                            // copied at 1:1 scale.
                            canvas.DrawBitmap(originalBitmap, cropRect, new SKRect(0, 0, cropWidth, cropHeight));
                        }

                        // Convert the cropped image to a Stream for further use
                        using (var croppedStream = new MemoryStream())
                        {
                            using (var croppedImage = SKImage.FromBitmap(croppedBitmap))
                            using (var encoded = croppedImage.Encode())
                            {
                                encoded.SaveTo(croppedStream);
                            }
                            // The stream is rewound so the upload reads from the start. The image
                            // source set below reads its own copy of the bytes.
                            croppedStream.Position = 0;

                            // Set the cropped image to the UI and handle further operations (e.g., upload)
                            CapturedImage.Source = ImageSource.FromStream(() => new MemoryStream(croppedStream.ToArray()));

                            // UploadImageAsync shows its own alert when it fails, so a failed
                            // upload shows that alert and then "Image upload failed."
                            var imageUrl = await UploadImageAsync(croppedStream);
                            if (!string.IsNullOrEmpty(imageUrl))
                            {
                                // AddImageInfoToServer handles and reports its own failures, so
                                // the URL is returned whether or not the server record was added.
                                await AddImageInfoToServer(imageUrl);
                                _isScreenshotTaken = true;
                                return imageUrl;
                            }
                            else
                            {
                                Console.WriteLine("Upload failed: Invalid response");
                                await DisplayAlert("Error", "Image upload failed.", "OK");
                                return null;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception from capture, decoding, cropping or upload ends here, and the
                    // method returns null.
                    Console.WriteLine("Error: " + ex.Message);
                    await DisplayAlert("Error", "An unexpected error occurred.", "OK");
                    return null;
                }
            }
            return null;
        }


        /// <summary>
        /// Sends the stream under the name "CheckIn.jpg" with the credentials held in Common and
        /// returns the URL the server gives back, or null after an alert on any failure.
        /// </summary>
        private async Task<string> UploadImageAsync(MemoryStream scaledMemoryStream)
        {
            try
            {
                // Call the generic method to upload the file
                var imageUrl = await _uploadfile.UploadFileAsync(scaledMemoryStream, "CheckIn.jpg", Common.Username, Common.Password);

                // Check for valid response
                if (string.IsNullOrEmpty(imageUrl))
                {
                    // An empty reply is turned into an exception so that the general catch below
                    // reports it and the method returns null.
                    throw new Exception("Empty response from server");
                }

                return imageUrl;
            }
            catch (HttpRequestException httpEx)
            {
                // Handle HTTP request errors
                Console.WriteLine("HTTP Request Error: " + httpEx.Message);
                // Network-level failures get a connection message; every other exception falls to
                // the next catch, which shows the exception's message.
                await DisplayAlert("Error", "Failed to connect to the server. Check your network and try again.", "OK");
            }
            catch (Exception ex)
            {
                // Handle any other exceptions
                Console.WriteLine($"Unexpected Error: {ex.Message}\n{ex.StackTrace}");
                await DisplayAlert("Error", $"Unexpected error during upload: {ex.Message}", "OK");

                // Debugging: Check if the file stream is valid
                if (scaledMemoryStream != null && scaledMemoryStream.Length == 0)
                {
                    Console.WriteLine("The file stream is empty.");
                }
                else
                {
                    Console.WriteLine("The file stream is valid.");
                }
            }

            return null;
        }

        private async Task AddImageInfoToServer(string imageUrl)
        {
            // Nothing is sent without a location; the user is told instead.
            if (location != null)
            {

                try
                {
                    // Local device time, not UTC, is sent as the record's time.
                    DateTime presentTime = DateTime.Now;
                    // A blank or whitespace-only remark is replaced by "Task Done".
                    string remarkType = string.IsNullOrWhiteSpace(RemarkEntry.Text) ? "Task Done" : RemarkEntry.Text;
                    var service = new ImageService();
                    // Latitude and longitude are sent twice: once with the invariant ToString,
                    // and once as an F6 pair such as "12.345678, 77.123456".
                    var response = await service.AddImageAsync(
                        Common.LoggedInUserInfo.DPMUId,
                        imageUrl,
                        _item.Discription,
                        "NA",
                        location.Latitude.ToString(CultureInfo.InvariantCulture),
                        location.Longitude.ToString(CultureInfo.InvariantCulture),
                        $"{location.Latitude:F6}, {location.Longitude:F6}",
                        0,
                        remarkType,
                        presentTime,
                        _item.Id
                    );

                    // A non-null response counts as success and opens the success page; a null one
                    // shows a retry alert and the user stays on this page.
                    if (response != null)
                    {
                        Console.WriteLine("Image info successfully added to the server.");
                        await Navigation.PushAsync(new Successfulpage03());
                    }
                    else
                    {
                        Console.WriteLine("Image upload failed.");
                        await DisplayAlert("Error", "Failed to upload the image. Please try again.", "OK");

                    }

                }

                catch (Exception ex)
                {
                    Console.WriteLine($"Error while adding image info to server: {ex.Message}");
                    await DisplayAlert("Error", "Failed to add image information to the server. Please try again.", "OK");

                }
            }
            else
            {
                Console.WriteLine("Location is null, skipping image addition.");
                await DisplayAlert("Error", "Required information is missing. Please ensure location is available.", "OK");

            }
        }

        /// <summary>
        /// Button handler that runs the whole check-in; the button is disabled first so repeat taps
        /// can't start a second capture while one is in progress.
        /// </summary>
        public async void CheckIn_btn(object sender, EventArgs e)
        {
            var button = (Button)sender;
            button.IsEnabled = false;
            try
            {
                // Capture starts five seconds after the tap, so the screenshot shows whatever is
                // on screen at that moment.
                await Task.Delay(5000);
                var imageUrl = await TakeScreenshotAsync();
                if (!string.IsNullOrEmpty(imageUrl))
                {
                    Console.WriteLine("Image saved successfully at: " + imageUrl);
                }
                else
                {
                    await DisplayAlert("Error", "Could not save the image.", "OK");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Unexpected error: " + ex.Message);
                await DisplayAlert("Error", "An unexpected error occurred: " + ex.Message, "OK");
            }
            finally
            {
                // Runs on success, failure and exception alike, so the button is always enabled
                // again.
                button.IsEnabled = true;
            }

        }
    }
}
