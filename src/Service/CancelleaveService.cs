/*
 * Posts a leave cancellation for a user and date range to the backend and returns the parsed
 * reply. The dates are parsed into a payload and sent as JSON with the bearer token from
 * Common.LoggedInUserInfo. HTTP errors and exceptions during the call are logged and become null.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using DordeNex.Class;
using DordeNex.Repo;

namespace DordeNex.Service
{
    public class CancelleaveService : ICancelLeave
    {
        private static readonly HttpClient client = new HttpClient();

        public async Task<CancelLeaveInfo?> cancelleave(int dpmuid,string fromdate ,string todate)
        {
            
            var URL = "https://api.fieldportal.example/api/Dpmu/CancelLeave";
            // DateTime.Parse reads the strings with the current culture and throws on bad input
            // before any request is made, outside the try below.
            var payload = new CancelLeavePayload
            {
                DPMUId = dpmuid,
                FromDate = DateTime.Parse(fromdate),
                ToDate = DateTime.Parse(todate)
            };

            var json = JsonConvert.SerializeObject(payload);
            var content = new StringContent(json, Encoding.UTF8, "application/json");

            // The request goes through a client created here and disposed when this call ends.
            using (HttpClient client = new HttpClient())
            using (var request = new HttpRequestMessage(HttpMethod.Post, URL))
            {
                request.Headers.Add("Authorization", "Bearer " + Common.LoggedInUserInfo.Token);
                request.Content = content;

                try
                {
                    HttpResponseMessage response = await client.SendAsync(request);
                    string responseContent = await response.Content.ReadAsStringAsync();

                    if (response.IsSuccessStatusCode)
                    {
                        // A success body that deserializes to null also yields null, so null alone
                        // does not separate a failure from an empty reply.
                        return JsonConvert.DeserializeObject<CancelLeaveInfo>(responseContent);
                    }
                    else
                    {
                        Console.WriteLine($"API returned error: {response.StatusCode}");
                        return null;
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"Exception in API call: {ex.Message}");
                    return null;
                }
            }
        }
    }
}
