/*
 * Fetches the check-in or check-out image record for the signed-in user and a given image title.
 * It builds a GET URL from the logged-in user info, sends it with the bearer token, and logs the
 * raw status and body. It returns the parsed checkInInfo, or null on an HTTP error or any
 * exception.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using DordeNex.Class;
using DordeNex.Repo;


namespace DordeNex.Service
{
    public class CheckInService : IcheckIn
    {
        private static readonly HttpClient client = new HttpClient();

        public async Task<checkInInfo?> CheckIn(int DpmuId, string ImageTitle)
        {
            // DpmuId comes from the session, not the argument. ImageTitle is escaped, so characters
            // like '&' or '#' stay part of the title.
            string url = $"https://api.fieldportal.example/api/Dpmu/GetImageCheckInOut?DpmuId={Common.LoggedInUserInfo.DPMUId}&ImageTitle={Uri.EscapeDataString(ImageTitle)}";

            using (HttpRequestMessage message = new HttpRequestMessage(HttpMethod.Get, url))
            {
                message.Headers.Add("Authorization", "Bearer " + Common.LoggedInUserInfo.Token);

                try
                {
                    // The static client is shared across calls, and each request carries its own
                    // Authorization header, so a changed token applies on the next call.
                    HttpResponseMessage response = await client.SendAsync(message);
                    var content = await response.Content.ReadAsStringAsync();

                    // ✅ Debugging: Print the full response
                    Console.WriteLine($"Status Code: {response.StatusCode}");
                    Console.WriteLine($"Reason Phrase: {response.ReasonPhrase}");
                    Console.WriteLine($"Response Content: {content}");

                    // The body is read and logged before the status check, so error responses also
                    // show in the console.
                    if (response.IsSuccessStatusCode)
                    {
                        var checkInResult = JsonConvert.DeserializeObject<checkInInfo>(content);

                        // ✅ Debugging: Print parsed result
                        if (checkInResult != null && checkInResult.Data != null)
                        {
                            Console.WriteLine("Image URL: " + checkInResult.Data.ImageUrl);
                            Console.WriteLine("Message: " + checkInResult.Message);
                        }

                        // The result is returned even when Data is null; the guard above only
                        // skips the printing.
                        return checkInResult;
                    }
                    else
                    {
                        Console.WriteLine($"API call failed: {response.StatusCode} - {response.ReasonPhrase}");
                        return null;
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"Error while calling API: {ex.Message}");
                    return null;
                }
            }
        }
    }
}
