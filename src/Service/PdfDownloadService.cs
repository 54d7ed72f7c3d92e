/*
 * Downloads a PDF from a given URL with the bearer token from Common.LoggedInUserInfo, saves it to
 * the app data folder and returns the saved path.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Net.Http;
using DordeNex.Repo;
using DordeNex.Class;
using System.IO;
using Microsoft.Maui.Storage;

namespace DordeNex.Service
{
    public class PdfDownloadService : IPdfDownload
    {
        private readonly HttpClient _client;
        public PdfDownloadService()
        {
            _client = new HttpClient();
        }
        public async Task<string?> DownloadPdf(string url)
        {
            var message = new HttpRequestMessage(HttpMethod.Get, url);

            message.Headers.Add("Authorization", "Bearer " + Common.LoggedInUserInfo.Token);

            try
            {
                var response = await _client.SendAsync(message);

                if (response.IsSuccessStatusCode)
                {
                    var pdfBytes = await response.Content.ReadAsByteArrayAsync();
                    // The name uses the current tick count, so each download gets its own file,
                    // for example SalarySlip_638000000000000000.pdf.
                    var fileName = $"SalarySlip_{DateTime.Now.Ticks}.pdf";
                    var filePath = System.IO.Path.Combine(FileSystem.AppDataDirectory, fileName);

                    File.WriteAllBytes(filePath, pdfBytes);
                    return filePath;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Download Error: " + ex.Message);
            }

            // A non-success status also reaches this point, so null covers both that case and a
            // caught exception.
            return null;
        }
    }
}
