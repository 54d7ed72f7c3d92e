/*
 * Drives the main dashboard page. Each time the page appears it checks connectivity and logs in
 * again with the stored username and the password kept in SecureStorage. It stores the result in
 * the static Common class, fills the location labels, hides the attendance and schedule areas on
 * leave or holiday days, and rebuilds one card per task. Task capture, check-in and check-out all
 * require internet, camera and location permission, and a GPS fix. They then copy a photo into the
 * cache directory and push a follow-up page with its path, coordinates and time. Check-in and
 * check-out share one busy flag, and ImageDisplayPage and ImageDisplayPage2 can start them through
 * messages.
 */
using Microsoft.Maui.Controls;
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Microsoft.Maui.Media;
using System.IO;
using System.Collections.Generic;
using DordeNex.Service;
using Microsoft.Maui.ApplicationModel;
using DordeNex.Class;
using System.Linq;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;
using System.Net.Http;
using Microsoft.Maui;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Graphics;
using System.Globalization;

namespace DordeNex.Pages
{
    public partial class Dashboard : ContentPage
    {
        DateTime dateTime;
        /// <summary>
        /// Shared by CheckIn_btn and CheckOut_btn. It is set before their first await and cleared
        /// in their finally blocks. While either flow is running, a second tap or a
        /// "TriggerCheckIn"/"TriggerCheckOut" message returns at once, so only one of the two flows
        /// runs at a time.
        /// </summary>
        private bool _isButtonClicked = false;
        /// <summary>
        /// Busy guard for LeaveCancel_btn only. It stays set until the push of Cancel_leave_page
        /// completes, so rapid taps push that page once.
        /// </summary>
        private bool isLeaveCancelClicked = false;

        public Dashboard()
        {
            InitializeComponent();
            
            // When Common.version is null, the label keeps the text it was given in markup and
            // nothing is dereferenced.
            if (DordeNex.Class.Common.version != null)
            {
                VersionLabel.Text = $"Version {DordeNex.Class.Common.version.Data.Version}";
            }


            // These subscriptions let ImageDisplayPage send "TriggerCheckIn" and ImageDisplayPage2
            // send "TriggerCheckOut" to rerun the matching flow on this page instance. The sending
            // page is passed as the sender, and the _isButtonClicked guard still applies, so a
            // message that arrives while a flow is running is ignored.
            MessagingCenter.Subscribe<ImageDisplayPage>(this, "TriggerCheckIn", (sender) =>
            {
                CheckIn_btn(sender, EventArgs.Empty);
            });

            MessagingCenter.Subscribe<ImageDisplayPage2>(this, "TriggerCheckOut", (sender) =>
            {
                CheckOut_btn(sender, EventArgs.Empty);
            });
        }

        /// <summary>
        /// Opens the Shell flyout; this only has an effect when the page is hosted inside a Shell.
        /// </summary>
        private void OnMenuImageTapped(object sender, EventArgs e)
        {
            Shell.Current.FlyoutIsPresented = true;
        }

        /// <summary>
        /// Runs on every appearance, including each return from a pushed page, so every check and
        /// network call below repeats each time. The order matters: the login step must succeed
        /// first, because every later service call reads Common.LoggedInUserInfo.DPMUId.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

          
            // Without internet access it pushes NoInternetPage and returns. Nothing below runs, so
            // the labels and task cards keep whatever they showed before.
            if (Microsoft.Maui.Networking.Connectivity.NetworkAccess != Microsoft.Maui.Networking.NetworkAccess.Internet)
            {
                
                await Navigation.PushAsync(new NoInternetPage());
                return; 
            }

         
            // The username comes from Preferences and the password from SecureStorage. GetAsync
            // yields null for a missing key, and that null is turned into an empty string so the
            // whitespace check below treats it as missing.
            string savedUsername = Microsoft.Maui.Storage.Preferences.Get("Username", string.Empty);
            string savedPassword = await Microsoft.Maui.Storage.SecureStorage.Default.GetAsync("Password") ?? string.Empty;

           
            // If either credential is missing or blank, the user is sent to LoginPage and no
            // network call is made.
            if (string.IsNullOrWhiteSpace(savedUsername) || string.IsNullOrWhiteSpace(savedPassword))
            {
                await DisplayAlert("Login Required", "Please login again.", "OK");
                await Navigation.PushAsync(new LoginPage());
                return;
            }

            try
            {
                // The client is disposed when the try block ends, after Login has completed.
                using var httpClient = new HttpClient();
                var loginService = new LoginService(httpClient);

                
                // The app logs in again on every appearance. A null response or one with an empty
                // Token is handled as an expired session.
                var loginResponse = await loginService.Login(savedUsername, savedPassword);

                if (loginResponse == null || string.IsNullOrEmpty(loginResponse.Token))
                {
                    
                    await DisplayAlert("Session Expired", "Your session has expired. Please login again.", "OK");

                    // Clear already drops every preference key, including Username and
                    // LoggedInUserInfo. The password lives in SecureStorage, which Clear does not
                    // touch, so it is removed separately.
                    Preferences.Clear();
                    Preferences.Remove("Username");
                    SecureStorage.Default.Remove("Password");
                    Preferences.Remove("LoggedInUserInfo");

                    await Navigation.PushAsync(new LoginPage());
                    return;
                }

                // The fresh login response becomes the global user. The rest of this method,
                // LoadDataAsync and every button handler read DPMUId from it.
                Common.LoggedInUserInfo = loginResponse;
            }
            catch (Exception ex)
            {
                // Any exception during login, such as a network or parsing failure, is handled
                // like an expired session: preferences are wiped, the password is removed and
                // LoginPage is pushed.
                Console.WriteLine("Error during login validation: " + ex.Message);
                await DisplayAlert("Error", "Something went wrong. Please login again.", "OK");
                Preferences.Clear();
                SecureStorage.Default.Remove("Password");
                await Navigation.PushAsync(new LoginPage());
                return;
            }

            try
            {
              
                // Common.LoadFromPreferences is awaited before the task fetch, so it completes
                // before the task request is sent.
                await Common.LoadFromPreferences();
                GetService getService = new GetService();
                // The task response is cached in Common.DpmuData. The total label shows its Count:
                // for example, 3 tasks give "3" and none give "0".
                GetInfo response = await getService.Getrepo(DordeNex.Class.Common.LoggedInUserInfo.DPMUId);

                if (response != null)
                {
                    DordeNex.Class.Common.DpmuData = response;
                    totaltask.Text = DordeNex.Class.Common.DpmuData.Count > 0
                        ? DordeNex.Class.Common.DpmuData.Count.ToString()
                        : "0";

                    // This raises PropertyChanged on the page itself with the name "DpmuData".
                    // Only bindings to a page property of that name react to it.
                    OnPropertyChanged(nameof(DordeNex.Class.Common.DpmuData));
                    Console.WriteLine("API call successful.");
                }
                else
                {
                    Console.WriteLine("No data received from API.");
                    totaltask.Text = "0";
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error in OnAppearing: " + ex.Message);
                // If the fetch fails, the total label shows "Error" instead of a number. Execution
                // still continues to the labels and the leave check.
                totaltask.Text = "Error";
            }

            // Any missing State, District, Zone or username field is shown as "N/A". The else
            // branch fills fixed guest placeholder text instead.
            if (DordeNex.Class.Common.LoggedInUserInfo != null)
            {
                var info = DordeNex.Class.Common.LoggedInUserInfo;
                statelabel.Text = info.State ?? "N/A";
                districtlabel.Text = info.District ?? "N/A";
                Zonelabel.Text = info.Zone ?? "N/A";
                UserEmailLabel.Text = info.username ?? "N/A";
            }
            else
            {
                WelcomeHeaderLabel.Text = "Welcome Back, Guest!";
                statelabel.Text = "State";
                districtlabel.Text = "District";
                Zonelabel.Text = "Zone";
                UserEmailLabel.Text = "guest@example.com";
            }

            // The IsOnLeave and IsHoliday flags from this service decide whether the attendance
            // and schedule areas are shown.
            var approveService = new ApproveLeaveService();
            ApproveLeave approveResponse = await approveService.approveleave(DordeNex.Class.Common.LoggedInUserInfo.DPMUId);

            if (approveResponse != null && approveResponse.Status && approveResponse.Data != null)
            {
                bool isLeave = approveResponse.Data.IsOnLeave;
                bool isHoliday = approveResponse.Data.IsHoliday;

               
                // Either flag hides both areas. For example, leave=false and holiday=true hides
                // both and shows the holiday alert. When both flags are true, only the leave alert
                // appears.
                AttendanceFrame.IsVisible = !(isLeave || isHoliday);
                ScheduleContainer.IsVisible = !(isLeave || isHoliday);

                if (isLeave)
                {
                  
                    await DisplayAlert("Leave", "You are on leave today.", "OK");
                }
                else if (isHoliday)
                {
                    
                    await DisplayAlert("Holiday", "Today is a holiday.", "OK");
                }
            }
            else
            {
             
                // A null response, a false Status or missing Data leaves both areas visible.
                AttendanceFrame.IsVisible = true;
                ScheduleContainer.IsVisible = true;
            }

            // With "using var", this client is disposed only when OnAppearing finishes.
            using var leavesClient = new HttpClient();
            var totalLeavesService = new TotalLeavesService(leavesClient);
            TotalLeavesInfo leavesResponse = await totalLeavesService.totalLeaves(DordeNex.Class.Common.LoggedInUserInfo.DPMUId);

            // Leave records are only written to the console; nothing on the page shows them.
            if (leavesResponse != null && leavesResponse.Status)
            {
                if (leavesResponse.ListData != null && leavesResponse.ListData.Count > 0)
                {
                    foreach (var leave in leavesResponse.ListData)
                    {
                        Console.WriteLine($"Leave: {leave.Date} - {leave.Imagetitle}");
                    }
                }
            }
            else
            {
                Console.WriteLine("Failed to load total leaves.");
            }

            // The task cards are built last. LoadDataAsync calls Getrepo a second time instead of
            // reading Common.DpmuData.
            await LoadDataAsync();
        }


        /// <summary>
        /// Builds a fresh StackLayout with one card per task and assigns it to
        /// ScheduleContainer.Content, which discards the previous cards and their handlers. When
        /// ListData is null or empty, the container keeps its old content and only a console line
        /// is written.
        /// </summary>
        private async Task LoadDataAsync()
        {
            var getService = new GetService();
            var data = await getService.Getrepo(DordeNex.Class.Common.LoggedInUserInfo.DPMUId);

            if (data?.ListData != null && data.ListData.Count > 0)
            {
                var stackLayout = new StackLayout
                {
                    Spacing = 10,
                    Padding = 10
                };

                // Each item gets a fixed 320x120 frame holding its description and a row of
                // buttons. A TaskStatus of 0 gets the two submit buttons; any other value gets the
                // Review button.
                for (int i = 0; i < data.ListData.Count; i++)
                {
                    var item = data.ListData[i];

                    var innerFrame = new Frame
                    {
                        WidthRequest = 320,
                        HeightRequest = 120,
                        CornerRadius = 20,
                        Padding = 10,
                        HasShadow = true,
                        Opacity = 0.9,
                        HorizontalOptions = LayoutOptions.Center
                    };

                    var innerStackLayout = new VerticalStackLayout
                    {
                        Spacing = 10,
                        HorizontalOptions = LayoutOptions.Center
                    };

                    var label = new Label
                    {
                        Text = item.Discription,
                        FontSize = 18,
                        HorizontalOptions = LayoutOptions.Center,
                        FontAttributes = FontAttributes.Bold,
                        LineBreakMode = LineBreakMode.WordWrap,
                        TextColor = Color.FromHex("#203A43")

                    };
                    innerStackLayout.Children.Add(label);




                    var buttonLayout = new HorizontalStackLayout
                    {
                        Spacing = 10,
                        HorizontalOptions = LayoutOptions.Center
                    };

                    // IsEnabled depends on TaskStatus == 0. Since this button is only added to the
                    // layout for status 0, it starts enabled whenever it is shown.
                    var actionButton = new Button
                    {
                        Text = "Capture Image",
                        BackgroundColor = Color.FromHex("#2ECC71"),
                        FontSize = 10,
                        Padding = 0,
                        FontAttributes = FontAttributes.Bold,
                        CornerRadius = 10,
                        IsEnabled = item.TaskStatus == 0,
                        WidthRequest = 120,
                        HeightRequest = 45,
                    };
                    // The lambda captures this iteration's item, which is a new variable on each
                    // pass, so every card's buttons act on their own task.
                    actionButton.Clicked += async (sender, e) =>
                    {
                        var btn = sender as Button;
                        if (btn == null) return;
                        // The button is disabled for the whole handler and re-enabled in the
                        // finally block on every path, including each early return below.
                        btn.IsEnabled = false; // disable immediately

                        try
                        {
                            // The checks run in a fixed order: internet, then permissions, then
                            // location, then camera. The first one that fails shows an alert and
                            // ends the handler.
                            if (Microsoft.Maui.Networking.Connectivity.Current.NetworkAccess != Microsoft.Maui.Networking.NetworkAccess.Internet)
                            {
                                await DisplayAlert("Internet Error", "Internet connection is required to proceed. Please check your connection.", "OK");
                                return;
                            }

                            try
                            {
                                // Both permissions are requested before either one is checked, so
                                // the user may be asked twice even after denying the camera.
                                var cameraPermissionStatus = await Permissions.RequestAsync<Permissions.Camera>();
                                var locationPermissionStatus = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();

                                if (cameraPermissionStatus != PermissionStatus.Granted || locationPermissionStatus != PermissionStatus.Granted)
                                {
                                    await DisplayAlert("Permission Denied", "Camera and location permissions are required to proceed.", "OK");
                                    return;
                                }
                            }
                            catch (Exception ex)
                            {
                                await DisplayAlert("Permission Error", "An error occurred while requesting permissions: " + ex.Message, "OK");
                                return;
                            }

                            Location location;
                            try
                            {
                                // The request asks for high accuracy with a 10-second limit. A
                                // null result and a thrown exception both end the flow with an
                                // alert.
                                location = await Geolocation.GetLocationAsync(new GeolocationRequest
                                {
                                    DesiredAccuracy = GeolocationAccuracy.High,
                                    Timeout = TimeSpan.FromSeconds(10)
                                });

                                if (location == null)
                                {
                                    await DisplayAlert("Location Error", "Unable to retrieve location. Please ensure location services are enabled.", "OK");
                                    return;
                                }
                            }
                            catch (Exception ex)
                            {
                                await DisplayAlert("Location Error", "An error occurred while retrieving location: " + ex.Message, "OK");
                                return;
                            }

                            try
                            {
                                if (MediaPicker.Default.IsCaptureSupported)
                                {
                                    FileResult photo = await MediaPicker.Default.CapturePhotoAsync();
                                    if (photo != null)
                                    {
                                        // loadingPage is pushed before the photo is copied. If the
                                        // copy fails, it is popped so the user returns to the
                                        // dashboard.
                                        await Navigation.PushAsync(new loadingPage());

                                        // The photo is copied into the app's cache directory under
                                        // its own file name, and that local path is what
                                        // ActionPage receives.
                                        string localFilePath = Path.Combine(FileSystem.CacheDirectory, photo.FileName);
                                        try
                                        {
                                            using (Stream sourceStream = await photo.OpenReadAsync())
                                            using (FileStream localFileStream = File.OpenWrite(localFilePath))
                                            {
                                                await sourceStream.CopyToAsync(localFileStream);
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            await DisplayAlert("File Save Error", "An error occurred while saving the photo: " + ex.Message, "OK");
                                            await Navigation.PopAsync();
                                            return;
                                        }

                                        // This local shadows the dateTime field and records the
                                        // device's local time once the photo has been saved.
                                        var dateTime = DateTime.Now;
                                        try
                                        {
                                            await Navigation.PushAsync(new ActionPage(localFilePath, location.Latitude, location.Longitude, dateTime, item));

                                            // After ActionPage is pushed, the stack ends in
                                            // Dashboard, loadingPage, ActionPage. Count-2 is
                                            // therefore loadingPage, and removing it makes back
                                            // from ActionPage return to the dashboard.
                                            if (Navigation.NavigationStack.Count > 1)
                                            {
                                                Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
                                            }

                                            // These run after any task's photo flow, not only
                                            // check-in. They disable CheckInButton and store
                                            // today's date (midnight) under "LastCheckInDate".
                                            CheckInButton.IsEnabled = false;
                                            Preferences.Set("LastCheckInDate", DateTime.Today);
                                        }
                                        catch (Exception ex)
                                        {
                                            await DisplayAlert("Navigation Error", "An error occurred while navigating: " + ex.Message, "OK");
                                        }
                                    }
                                    else
                                    {
                                        await DisplayAlert("Cancelled", "Image capture was cancelled.", "OK");
                                    }
                                }
                                else
                                {
                                    await DisplayAlert("Unsupported", "Image capture is not supported on this device.", "OK");
                                }
                            }
                            catch (Exception ex)
                            {
                                await DisplayAlert("Media Capture Error", "An error occurred while capturing the photo: " + ex.Message, "OK");
                            }
                        }
                        catch (Exception ex)
                        {
                            await DisplayAlert("Unexpected Error", "An unexpected error occurred: " + ex.Message, "OK");
                        }
                        finally
                        {
                            // The button is re-enabled even when the handler has navigated away to
                            // ActionPage.
                            btn.IsEnabled = true;
                        }
                    };


                    // Submits the task without a photo, sending only the location and the task id.
                    // It uses the item as its BindingContext so the binding below can read Id.
                    var button = new Button
                    {
                        Text = "Without Capture Image",
                        BackgroundColor = Color.FromHex("#FF6F61"),
                        FontSize = 10,
                        Padding = 0,
                        FontAttributes = FontAttributes.Bold,
                        CornerRadius = 10,
                        WidthRequest = 120,
                        HeightRequest = 45,
                        IsEnabled = item.TaskStatus == 0,
                        BindingContext = item 

                    };

                    // Bind the Id from the item to CommandParameter
                    button.SetBinding(Button.CommandParameterProperty, new Binding("Id"));
                    // The item's Id is logged here. The click handler later reads the same value
                    // through the bound CommandParameter.
                    Console.WriteLine($"Item Id: {item.Id}");

                    button.Clicked += async (sender, e) =>
                    {
                        var btn = sender as Button;
                        if (btn == null) return;
                        btn.IsEnabled = false; // disable immediately

                        try
                        {
                            // The value arrives through the binding and is parsed from its string
                            // form. For example, Id 42 gives "42" and then 42; a null or
                            // non-numeric value leads to the invalid-id alert.
                            var taskIdObj = btn.CommandParameter;
                            Console.WriteLine($"Button Clicked, Id: {taskIdObj}");

                            if (int.TryParse(taskIdObj?.ToString(), out int taskId))
                            {
                                var dateTime = DateTime.Now;

                                try
                                {
                                    // Only location permission is needed here because no photo is
                                    // taken.
                                    var locationPermissionStatus = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();

                                    if (locationPermissionStatus == PermissionStatus.Granted)
                                    {
                                        try
                                        {
                                            var location = await Geolocation.GetLocationAsync(new GeolocationRequest
                                            {
                                                DesiredAccuracy = GeolocationAccuracy.High,
                                                Timeout = TimeSpan.FromSeconds(10)
                                            });

                                            if (location != null)
                                            {
                                                var imageService = new ImageService();
                                                // The call passes fixed "na"/"NA" text and 0 for the
                                                // positions that are not the id, description,
                                                // coordinates, time or task id. Latitude and
                                                // longitude go both as invariant-culture strings
                                                // (always a dot) and as one six-decimal pair; for
                                                // example, 12.9716 and 77.5946 become "12.971600,
                                                // 77.594600".
                                                var response = await imageService.AddImageAsync(
                                                    DordeNex.Class.Common.LoggedInUserInfo.DPMUId,
                                                    "na",  
                                                    item.Discription,
                                                    "NA",
                                                    location.Latitude.ToString(CultureInfo.InvariantCulture),
                                                    location.Longitude.ToString(CultureInfo.InvariantCulture),
                                                    $"{location.Latitude:F6}, {location.Longitude:F6}",
                                                    0,
                                                    "na",
                                                    dateTime,
                                                    taskId
                                                );

                                                // Any non-null response counts as success; its
                                                // contents are not inspected before the page is
                                                // refreshed.
                                                if (response != null)
                                                {
                                                    await DisplayAlert("Task Done", "The data was added successfully.", "OK");
                                                    Console.WriteLine("Image added successfully.");

                                                    // Refresh the page
                                                    OnAppearing();
                                                }
                                                else
                                                {
                                                    await DisplayAlert("Task Failed", "Failed to add the image. Please try again.", "OK");
                                                    Console.WriteLine("Failed to add image.");
                                                }
                                            }
                                            else
                                            {
                                                await DisplayAlert("Location Error", "Unable to retrieve location. Please ensure location services are enabled.", "OK");
                                            }
                                        }
                                        catch (Microsoft.Maui.ApplicationModel.FeatureNotSupportedException fnsEx)
                                        {
                                            // Specific exception types get their own messages; any
                                            // other exception is reported with its message text.
                                            await DisplayAlert("Location Error", "Location services are not supported on this device.", "OK");
                                        }
                                        catch (Microsoft.Maui.ApplicationModel.PermissionException pEx)
                                        {
                                            await DisplayAlert("Permission Denied", "Location permission is required to proceed.", "OK");
                                        }
                                        catch (Exception ex)
                                        {
                                            await DisplayAlert("Error", "An unexpected error occurred: " + ex.Message, "OK");
                                        }
                                    }
                                    else
                                    {
                                        await DisplayAlert("Permission Denied", "Location permission is required to proceed.", "OK");
                                    }
                                }
                                catch (Exception ex)
                                {
                                    await DisplayAlert("Error", "An unexpected error occurred: " + ex.Message, "OK");
                                }
                            }
                            else
                            {
                                // Shown when the bound Id could not be parsed as an int. No
                                // request is sent in that case.
                                await DisplayAlert("Invalid Task ID", "The provided task ID is invalid.", "OK");
                                Console.WriteLine("Invalid task ID.");
                            }
                        }
                        finally
                        {
                            // The button is re-enabled after every outcome, including after the
                            // refresh triggered on success.
                            btn.IsEnabled = true;
                        }
                    };



                    // Visible only for a non-zero TaskStatus. It fetches the stored image for this
                    // item's Id and opens mageDisplayPage with its URL; failures are only logged.
                    var viewButton = new Button
                    {
                        Text = "Review",
                        BackgroundColor = Color.FromHex("#FFBC42"),
                        FontSize = 12,
                        Padding = 0,
                        FontAttributes = FontAttributes.Bold,
                        CornerRadius = 10,
                        WidthRequest = 120,
                        HeightRequest = 45,
                        IsVisible = item.TaskStatus != 0,
                    };
                    viewButton.Clicked += async (sender, e) =>
                    {
                        try
                        {
                            var viewService = new DordeNex.Service.ViewImageService();
                            var response = await viewService.GetImageAsync(
                                DordeNex.Class.Common.LoggedInUserInfo.DPMUId,
                                item.Id
                            );

                            // Navigation happens only when both the response and Data.ImageUrl are
                            // present; otherwise nothing changes on screen.
                            if (response != null && response.Data?.ImageUrl != null)
                            {
                                Console.WriteLine("Image URL: " + response.Data.ImageUrl);
                                await Navigation.PushAsync(new mageDisplayPage(response.Data.ImageUrl));
                            }
                            else
                            {
                                Console.WriteLine("Failed to retrieve image information or ImageUrl is null.");
                            }
                        }
                        catch (Exception innerEx)
                        {
                            Console.WriteLine("Error: " + innerEx.Message);
                        }
                    };

                    // The status picks the button set: 0 shows capture plus without-capture, and
                    // anything else shows Review only.
                    if (item.TaskStatus == 0)
                    {
                        buttonLayout.Children.Add(actionButton);
                        buttonLayout.Children.Add(button);
                    }
                    else
                    {
                        buttonLayout.Children.Add(viewButton);
                    }

                    innerStackLayout.Children.Add(buttonLayout);

                    innerFrame.Content = innerStackLayout;
                    stackLayout.Children.Add(innerFrame);
                }

                // The new layout replaces the container's previous content in one assignment.
                ScheduleContainer.Content = stackLayout;
            }
            else
            {
                Console.WriteLine("No data received from API or data is empty.");
            }
        }


        /// <summary>
        /// Check-in flow. It asks CheckInService with "checkin" and, if the service returns an
        /// image URL, shows that image and takes no photo. Otherwise it captures a photo and pushes
        /// ImageDisplayPage. loadingPage is pushed first, and each failure path pops it to return
        /// to the dashboard.
        /// </summary>
        private async void CheckIn_btn(object sender, EventArgs e)
        {
            if (_isButtonClicked)
                return;
            _isButtonClicked = true;

            try
            {
                // Pushing loadingPage first is why each early exit below pairs its alert with
                // PopAsync.
                await Navigation.PushAsync(new loadingPage());

                if (Microsoft.Maui.Networking.Connectivity.Current.NetworkAccess != Microsoft.Maui.Networking.NetworkAccess.Internet)
                {
                    await DisplayAlert("Internet Error", "Internet connection is required to proceed. Please check your connection.", "OK");
                    await Navigation.PopAsync();
                    return;
                }

                // Both permissions are requested before either is checked; denying either one ends
                // the flow.
                var cameraPermissionStatus = await Permissions.RequestAsync<Permissions.Camera>();
                var locationPermissionStatus = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();

                if (cameraPermissionStatus != PermissionStatus.Granted || locationPermissionStatus != PermissionStatus.Granted)
                {
                    await DisplayAlert("Permission Denied", "Camera and location permissions are required to proceed.", "OK");
                    await Navigation.PopAsync();
                    return;
                }

                var location = await Geolocation.GetLocationAsync(new GeolocationRequest
                {
                    DesiredAccuracy = GeolocationAccuracy.High,
                    Timeout = TimeSpan.FromSeconds(10)
                });

                if (location == null)
                {
                    await DisplayAlert("Location Error", "Unable to retrieve location. Please ensure location services are enabled.", "OK");
                    await Navigation.PopAsync();
                    return;
                }

                var checkIn = new DordeNex.Service.CheckInService();
                var response = await checkIn.CheckIn(
                    DordeNex.Class.Common.LoggedInUserInfo.DPMUId,
                    "checkin"
                );

                // A successful response with a non-empty ImageUrl sends the user to
                // mageDisplayPage with that URL; otherwise the camera path below runs.
                if (response != null && response.Status && !string.IsNullOrEmpty(response.Data.ImageUrl))
                {
                    Console.WriteLine("Image URL: " + response.Data.ImageUrl);
                    await Navigation.PushAsync(new mageDisplayPage(response.Data.ImageUrl));
                }
                else
                {
                    if (MediaPicker.Default.IsCaptureSupported)
                    {
                        FileResult photo = await MediaPicker.Default.CapturePhotoAsync();
                        if (photo != null)
                        {
                            // The photo is copied into the cache directory under its own file name
                            // before the display page is opened with that path.
                            string localFilePath = Path.Combine(FileSystem.CacheDirectory, photo.FileName);
                            using (Stream sourceStream = await photo.OpenReadAsync())
                            using (FileStream localFileStream = File.OpenWrite(localFilePath))
                            {
                                await sourceStream.CopyToAsync(localFileStream);
                            }

                            var dateTime = DateTime.Now;

                            await Navigation.PushAsync(new ImageDisplayPage(localFilePath, location.Latitude, location.Longitude, dateTime));

                            // After the push, the stack ends in Dashboard, loadingPage,
                            // ImageDisplayPage. Count-2 is loadingPage, so back from
                            // ImageDisplayPage leads to the dashboard.
                            Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
                        }
                        else
                        {
                            await DisplayAlert("Cancelled", "Image capture was cancelled.", "OK");
                            await Navigation.PopAsync();
                        }
                    }
                    else
                    {
                        await DisplayAlert("Unsupported", "Image capture is not supported on this device.", "OK");
                        await Navigation.PopAsync();
                    }
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", "An unexpected error occurred: " + ex.Message, "OK");
                // Any exception shows its message and pops the top page, which is expected to be
                // loadingPage.
                await Navigation.PopAsync();
            }
            finally
            {
                // Clearing the flag in finally means a thrown exception cannot leave check-in and
                // check-out locked.
                _isButtonClicked = false;
            }
        }

        /// <summary>
        /// Same steps as CheckIn_btn, but it sends "checkout" and opens ImageDisplayPage2. It
        /// shares _isButtonClicked, so a check-in and a check-out cannot overlap.
        /// </summary>
        private async void CheckOut_btn(object sender, EventArgs e)
        {
            if (_isButtonClicked)
                return;
            _isButtonClicked = true;

            try
            {
                // loadingPage is pushed first, so each failure path below pops it.
                await Navigation.PushAsync(new loadingPage());

                if (Microsoft.Maui.Networking.Connectivity.Current.NetworkAccess != Microsoft.Maui.Networking.NetworkAccess.Internet)
                {
                    await DisplayAlert(
                        "Internet Error",
                        "Internet connection is required to proceed. Please check your connection.",
                        "OK"
                    );
                    await Navigation.PopAsync();
                    return;
                }

                var cameraPermissionStatus = await Permissions.RequestAsync<Permissions.Camera>();
                var locationPermissionStatus = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();

                if (cameraPermissionStatus != PermissionStatus.Granted || locationPermissionStatus != PermissionStatus.Granted)
                {
                    await DisplayAlert(
                        "Permission Denied",
                        "Camera and location permissions are required to proceed.",
                        "OK"
                    );
                    await Navigation.PopAsync();
                    return;
                }

                var location = await Geolocation.GetLocationAsync(new GeolocationRequest
                {
                    DesiredAccuracy = GeolocationAccuracy.High,
                    Timeout = TimeSpan.FromSeconds(10)
                });

                if (location == null)
                {
                    await DisplayAlert(
                        "Location Error",
                        "Unable to retrieve location. Please ensure location services are enabled.",
                        "OK"
                    );
                    await Navigation.PopAsync();
                    return;
                }

                var checkIn = new DordeNex.Service.CheckInService();
                // Only the second argument differs from check-in, so the service call decides
                // which action is recorded.
                var response = await checkIn.CheckIn(
                    DordeNex.Class.Common.LoggedInUserInfo.DPMUId,
                    "checkout"
                );

                // Returning an image URL skips the camera, just as in CheckIn_btn.
                if (response != null && response.Status && !string.IsNullOrEmpty(response.Data.ImageUrl))
                {
                    Console.WriteLine("Image URL: " + response.Data.ImageUrl);
                    await Navigation.PushAsync(new mageDisplayPage(response.Data.ImageUrl));
                }
                else
                {
                    if (MediaPicker.Default.IsCaptureSupported)
                    {
                        FileResult photo = await MediaPicker.Default.CapturePhotoAsync();

                        if (photo != null)
                        {
                            string localFilePath = Path.Combine(FileSystem.CacheDirectory, photo.FileName);
                            using (Stream sourceStream = await photo.OpenReadAsync())
                            using (FileStream localFileStream = File.OpenWrite(localFilePath))
                            {
                                await sourceStream.CopyToAsync(localFileStream);
                            }

                            var dateTime = DateTime.Now;

                            await Navigation.PushAsync(new ImageDisplayPage2(localFilePath, location.Latitude, location.Longitude, dateTime));

                            // Removes loadingPage from beneath ImageDisplayPage2, as in the
                            // check-in flow.
                            Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
                        }
                        else
                        {
                            await DisplayAlert(
                                "Cancelled",
                                "Image capture was cancelled.",
                                "OK"
                            );
                            await Navigation.PopAsync();
                        }
                    }
                    else
                    {
                        await DisplayAlert(
                            "Unsupported",
                            "Image capture is not supported on this device.",
                            "OK"
                        );
                        await Navigation.PopAsync();
                    }
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert(
                    "Error",
                    "An unexpected error occurred: " + ex.Message,
                    "OK"
                );
                // An exception pops the top page, expected to be loadingPage.
                await Navigation.PopAsync();
            }
            finally
            {
                _isButtonClicked = false;
            }
        }


        /// <summary>
        /// Pushes Cancel_leave_page behind its own busy flag. The flag is cleared even if the push
        /// throws.
        /// </summary>
        private async void LeaveCancel_btn(object sender, EventArgs e)
        {
            if (isLeaveCancelClicked) return;
            isLeaveCancelClicked = true;

            try
            {
                await Navigation.PushAsync(new Cancel_leave_page());
            }
            finally
            {
                isLeaveCancelClicked = false;
            }
        }

        /// <summary>
        /// Requests an image for the current user with the literal 1 as the second argument. It
        /// only writes the URL or the failure to the console and does not navigate.
        /// </summary>
        private async void view_btn(object sender, EventArgs e)
        {
            try
            {
                var viewService = new DordeNex.Service.ViewImageService();
                var response = await viewService.GetImageAsync(
                 DordeNex.Class.Common.LoggedInUserInfo.DPMUId,
                1
);

                if (response != null && response.Data?.ImageUrl != null)
                {
                    Console.WriteLine("Image URL: " + response.Data.ImageUrl);
                }
                else
                {
                    Console.WriteLine("Failed to retrieve image information or ImageUrl is null.");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: " + ex.Message);
            }
        }

        /// <summary>
        /// On this page the back button ends the app's process instead of going back. Both paths
        /// return true, so the press counts as handled and default navigation does not run.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            try
            {
                Process.GetCurrentProcess().Kill();
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: " + ex.Message);
                return true;
            }
        }

    }
}
