/*
 * Drives the app through check-in, check-out and task capture with a stubbed GPS fix and camera
 * file, then reads the server's in-process state to check what was uploaded. Each test logs in
 * first and sets Device.Gps and Device.CameraFile before a tap, so that tap sees the location and
 * photo. Captures that succeed are asserted on both the phone's screen and the single image record
 * stored for the seeded user.
 */
using System.Globalization;
using DordeNex.Pages;
using Microsoft.Maui.Devices.Sensors;
using SkiaSharp;
using Xunit;
using Device = Phone.Device;

namespace DordeNex.Tests;

/// <summary>
/// Check in, check out, tasks with and without a photo, and their review.
/// </summary>
public class AttendanceAndTaskTests : AppRig
{
    /// <summary>
    /// Looks up the seeded user through the server's own login check. The null-forgiving operator
    /// assumes the seed credentials always match.
    /// </summary>
    Server.SeedUser Me => State.Login(User, Password, out _)!;

    /// <summary>
    /// The width of the cropped screen that the page's CapturedImage shows.
    /// </summary>
    static int PreviewWidth(Page page)
    {
        // DecodeBounds reads only the encoded header, so the width comes back without decoding any
        // pixels.
        var shown = new MemoryStream();
        ((StreamImageSource)page.FindByName<Image>("CapturedImage").Source).Stream(CancellationToken.None).Result.CopyTo(shown);
        return SKBitmap.DecodeBounds(shown.ToArray()).Width;
    }

    [Fact]
    public void CheckIn_RecordsTheCapturedScreen_ThenShowsTheRecordedImage()
    {
        var phone = LoggedIn();
        Device.Gps = new Location(23.2599, 77.4126);
        phone.Run("tap Check In");
        // StartPhone leaves CameraFile null, so the capture is cancelled and the dashboard stays
        // put.
        Assert.Contains("Cancelled: Image capture was cancelled.", phone.Alerts);
        Assert.IsType<Dashboard>(phone.CurrentPage);

        Device.CameraFile = Photo("first.jpg");
        phone.Run("permissions off");
        phone.Run("tap Check In");
        // The permission check comes before any capture, so the photo set just above is not used.
        Assert.Contains("Permission Denied: Camera and location permissions are required to proceed.", phone.Alerts);
        Assert.IsType<Dashboard>(phone.CurrentPage);

        phone.Run("permissions on");
        var screen = phone.Run("tap Check In")!;
        Assert.IsType<ImageDisplayPage>(phone.CurrentPage);
        // The display page lists latitude, longitude and today's date in dd/MM/yyyy form, one
        // label each.
        Assert.Contains("label \"23.2599\"\nlabel \"77.4126\"\nlabel \"" + DateTime.Now.ToString("dd/MM/yyyy") + "\"", screen);
        Assert.Contains("first.jpg", screen);

        Device.CameraFile = Photo("second.jpg", 900, 1200);
        // Under a culture with a decimal comma, the map URL checked below must still write the
        // coordinates with dots and a comma between them.
        CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("de-DE"); // a decimal comma
        try
        {
            phone.Run("tap Retake Image");
            // The retake finishes after the tap returns, so the test waits until the new file name
            // shows up.
            Assert.True(phone.WaitFor(p => p.CurrentPage is ImageDisplayPage && p.Screen().Contains("second.jpg")));
            Assert.Contains("staticmap?center=23.2599,77.4126&zoom=17", phone.Screen());
        }
        finally
        {
            // Restores the default culture so later tests are not run under de-DE.
            CultureInfo.DefaultThreadCurrentCulture = null;
        }

        phone.Run("tap Check In");
        Assert.True(phone.WaitFor(p => p.CurrentPage is Successfulpage));
        // The display page stays on the navigation stack beneath the success page, so its preview
        // can still be measured there.
        Assert.Equal(980, PreviewWidth(phone.CurrentPage!.Navigation.NavigationStack.OfType<ImageDisplayPage>().Last()));
        var record = Assert.Single(State.Images(Me));
        // A check-in has no task, so DpmuTaskid stays null, and the location is stored as
        // "latitude,longitude".
        Assert.Equal(("CheckIn", "23.2599,77.4126", null), (record.ImageTitle, record.Location, record.DpmuTaskid));
        Assert.NotNull(State.File(new Uri(record.Image!).AbsolutePath));

        phone.Run("tap Go Back");
        // Once a check-in is recorded, tapping Check In shows the stored image URL instead of
        // opening the camera.
        Assert.Contains("image displayImage: " + record.Image, phone.Run("tap Check In"));
        Assert.IsType<mageDisplayPage>(phone.CurrentPage);

        phone.Run("tap Go Back");
        Device.Gps = null;
        phone.Run("tap Check In");
        // With no GPS fix, the location error is raised and no capture page opens.
        Assert.Contains("Location Error: Unable to retrieve location. Please ensure location services are enabled.", phone.Alerts);
        Assert.IsType<Dashboard>(phone.CurrentPage);
    }

    [Fact]
    public void CheckOut_UploadsALargePhotoAsASmallJpeg_AndShowsTheCheckOutSuccessPage()
    {
        var phone = LoggedIn();
        Device.Gps = new Location(23.2599, 77.4126);
        phone.Run("tap Check Out");
        Assert.Contains("Cancelled: Image capture was cancelled.", phone.Alerts);
        Assert.IsType<Dashboard>(phone.CurrentPage);

        Device.CameraFile = Photo("out.jpg", 800, 600);
        phone.Run("tap Check Out");
        Assert.IsType<ImageDisplayPage2>(phone.CurrentPage);
        // Going back from the display page uploads nothing, which the single record asserted later
        // depends on.
        phone.Run("back");
        Assert.IsType<Dashboard>(phone.CurrentPage);

        phone.Run("tap Check Out");
        // The camera file is swapped after the display page is open, so only the retake picks up
        // the 4000×3000 photo.
        Device.CameraFile = Photo("large.jpg", 4000, 3000);
        phone.Run("tap Retake Image");
        Assert.True(phone.WaitFor(p => p.CurrentPage is ImageDisplayPage2 && p.Screen().Contains("large.jpg")));

        phone.Run("tap Check Out");
        Assert.True(phone.WaitFor(p => p.CurrentPage is Successfulpage2));
        var record = Assert.Single(State.Images(Me));
        Assert.Equal("CheckOut", record.ImageTitle);

        var file = State.File(new Uri(record.Image!).AbsolutePath)!.Value.Bytes;
        using var codec = SKCodec.Create(new MemoryStream(file));
        Assert.Equal(SKEncodedImageFormat.Jpeg, codec.EncodedFormat);
        // The 4000×3000 photo comes back with its longest side at 800 pixels and a size of at most
        // 100 KB.
        Assert.Equal(800, Math.Max(codec.Info.Width, codec.Info.Height));
        Assert.InRange(file.Length, 1, 100 * 1024);
    }

    [Fact]
    public void TaskWithPhoto_RecordsTheRemarkAndImage_ThenTheTaskShowsReview()
    {
        var phone = LoggedIn();
        Device.Gps = new Location(23.2599, 77.4126);
        phone.Run("tap Capture Image");
        Assert.Contains("Cancelled: Image capture was cancelled.", phone.Alerts);
        Assert.IsType<Dashboard>(phone.CurrentPage);

        Device.CameraFile = Photo("task.jpg");
        phone.Run("tap Capture Image");
        // A task capture opens ActionPage, where a remark is typed before saving.
        Assert.IsType<ActionPage>(phone.CurrentPage);
        phone.Run("type RemarkEntry Met the ward staff");

        phone.Run("tap Save Image");
        Assert.True(phone.WaitFor(p => p.CurrentPage is Successfulpage03));
        Assert.Equal(980, PreviewWidth(phone.CurrentPage!.Navigation.NavigationStack.OfType<ActionPage>().Last()));
        var record = Assert.Single(State.Images(Me));
        // The title comes from the first seeded task, and the typed remark is stored with task id
        // 1.
        Assert.Equal(("Visit the Ward 4 health centre", "Met the ward staff", 1), (record.ImageTitle, record.Remarks, record.DpmuTaskid));
        Assert.NotNull(State.File(new Uri(record.Image!).AbsolutePath));

        // Back on the dashboard, the task now has a Review button.
        Assert.Contains("label \"Visit the Ward 4 health centre\"\nbutton \"Review\"", phone.Run("tap Go Back"));
    }

    [Fact]
    public void TaskWithoutPhoto_RecordsTheTaskWithNoImage_AndSaysTaskDone()
    {
        var phone = LoggedIn();
        Device.Gps = new Location(23.2599, 77.4126);
        // The trailing 2 picks the second such button, the one for task id 2.
        phone.Run("tap Without Capture Image 2");
        Assert.Contains("Task Done: The data was added successfully.", phone.Alerts);
        var record = Assert.Single(State.Images(Me));
        // With no photo, the Image field holds the literal "na".
        Assert.Equal(("Check the vaccine cold chain register", "na", 2), (record.ImageTitle, record.Image, record.DpmuTaskid));
        Assert.Contains("label \"Check the vaccine cold chain register\"\nbutton \"Review\"", phone.Screen());
    }

    [Fact]
    public void Review_OpensTheTasksRecordedImage_AndGoBackReturnsToADashboard()
    {
        var url = "https://cdn.fieldportal.example/uploads/a1/task2.jpg";
        // The record is put straight into server state before login, so the dashboard loads with a
        // Review button for task 2.
        State.AddImage(Me, new Server.ImageRecord { Image = url, ImageTitle = "task", Datetime = DateTime.Now, DpmuTaskid = 2 });
        var phone = LoggedIn();

        Assert.Contains("image displayImage: " + url, phone.Run("tap Review"));
        phone.Run("tap Go Back");
        Assert.IsType<Dashboard>(phone.CurrentPage);
    }
}
