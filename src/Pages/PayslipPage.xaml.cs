/*
 * Shows the logged-in user's salary records and lets each row open its payslip as a PDF. Each time
 * the page appears it fetches the records by the user's id and binds them to the list, or shows an
 * alert when nothing comes back or a call throws. A row's button takes its salary item from its
 * binding context, downloads the PDF by that item's id and passes the local file to the platform's
 * file viewer.
 */
namespace DordeNex.Pages
{
    public partial class PayslipPage : ContentPage
    {
        public PayslipPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs every time the page is shown, so the list is fetched again on each return; as an
        /// async void override, its errors are caught here.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            try
            {
                var service = new Service.SalaryService();
                int dpmuId = Class.Common.LoggedInUserInfo.DPMUId;

                var response = await service.GetSalary(dpmuId);

                   // An empty list is handled like null: the current ItemsSource stays unchanged
                   // and only an alert is shown.
                   if (response != null && response.ListData != null && response.ListData.Count > 0)
                {
                    // Bind the ListData to CollectionView
                    SalaryListView.ItemsSource = response.ListData;
                }
                else
                {
                    await DisplayAlert("No Data", "No salary records found.", "OK");
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", ex.Message, "OK");
            }
        }
        private async void pdf_btn(object sender, EventArgs e)
        {
            try
            {
                // Get ID from the clicked button's BindingContext
                if ((sender as Button)?.BindingContext is Class.SalaryItem salary)
                {
                    int id = salary.Id;

                    var pdfService = new Service.PdfDownloadService();
                    string url = $"https://api.payroll.example/api/Dpmu/GetSalaryPdf/{id}";

                    string filePath = await pdfService.DownloadPdf(url);

                    // A null or empty path is taken to mean the download failed.
                    if (!string.IsNullOrEmpty(filePath))
                    {
                        await Microsoft.Maui.ApplicationModel.Launcher.OpenAsync(new Microsoft.Maui.ApplicationModel.OpenFileRequest
                        {
                            Title = "View Payslip",
                            File = new Microsoft.Maui.Storage.ReadOnlyFile(filePath)
                        });
                    }
                    else
                    {
                        await DisplayAlert("Error", "PDF download failed.", "OK");
                    }
                }
                else
                {
                    await DisplayAlert("Error", "Could not get Salary ID.", "OK");
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Exception", ex.Message, "OK");
            }
        }


        /// <summary>
        /// Returning true cancels the default back navigation; the dashboard is pushed onto the
        /// stack instead, without awaiting the push.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Navigation.PushAsync(new Dashboard());
            return true;
        }
    }
}
