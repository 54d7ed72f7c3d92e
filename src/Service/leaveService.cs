/*
 * Submits a leave request for a user and date range to the backend. The strings are parsed into
 * dates and packed with the description, remark and approval flag. The payload is posted as JSON
 * with the bearer token from Common.LoggedInUserInfo, and the status and body are logged either
 * way.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Net.Http;
using DordeNex.Repo;
using DordeNex.Class;

namespace DordeNex.Service
{
    public class leaveService : IleaveRepo
    {
        private static readonly HttpClient client = new HttpClient();

        /// <summary>
        /// isapproved is sent as given, so the caller sets the approval flag in the request.
        /// </summary>
        public async Task<Leaveinfo?> leave(int dpmuid,string fromdate,string todate, string description, string remark, bool isapproved)
        {
            var URL = "https://api.fieldportal.example/api/Dpmu/ApplyForLeave";
            // Parse failures throw before the try.
            var payload = new leavePayload
            {
                DPMUId = dpmuid,
                FromDate = DateTime.Parse(fromdate), // Just use DateTime directly
                ToDate = DateTime.Parse(todate), // Same here
                Remarks = remark,
                Description = description,
                IsApproved = isapproved
            };

            var json = JsonConvert.SerializeObject(payload);
            var content = new StringContent(json, Encoding.UTF8, "application/json");
            using (HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, URL))
            {
                request.Headers.Add("Authorization", "Bearer " + Common.LoggedInUserInfo.Token);
                request.Content = content;

                try
                {
                    HttpResponseMessage response = await client.SendAsync(request);
                    string responseContent = await response.Content.ReadAsStringAsync();

                    Console.WriteLine($"Status Code: {response.StatusCode}");
                    Console.WriteLine($"Response Content: {responseContent}");

                    // Both branches deserialize the body, so an error reply comes back as a
                    // Leaveinfo built from the server's error JSON rather than as null. A body
                    // that is not valid Leaveinfo JSON throws and is caught below.
                    if (response.IsSuccessStatusCode)
                    {
                        return JsonConvert.DeserializeObject<Leaveinfo>(responseContent);
                    }
                    else
                    {
                        return JsonConvert.DeserializeObject<Leaveinfo>(responseContent);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Error while calling API: " + ex.Message);
                    // Null therefore means a network failure or an unreadable body, not a rejected
                    // request.
                    return null;
                }
            }
        }
    }
}
