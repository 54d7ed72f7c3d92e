/*
 * Fetches one user's leave list with a GET that carries the logged-in bearer token, and
 * deserializes it into TotalLeavesInfo. A non-success status or any exception inside the try is
 * logged and gives null, so callers see a single failure value.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using DordeNex.Class;
using DordeNex.Repo;

namespace DordeNex.Service
{
    public class TotalLeavesService : ItotalLeaves
    {
        private readonly HttpClient _client;

        public TotalLeavesService(HttpClient client)
        {
            _client = client;
        }

        public async Task<TotalLeavesInfo?> totalLeaves(int dpmuid)
        {
            // The id goes into the path, so an id of 42 requests .../GetTotalLeaves/42.
            string url = $"https://api.fieldportal.example/api/Dpmu/GetTotalLeaves/{dpmuid}";

            using (var message = new HttpRequestMessage(HttpMethod.Get, url))
            {
                // The header is set per request, leaving the shared client's default headers
                // untouched. This line reads Common.LoggedInUserInfo before the try, so with no
                // user logged in the NullReferenceException reaches the caller instead of giving
                // null.
                message.Headers.Add("Authorization", "Bearer " + Common.LoggedInUserInfo.Token);

                // The try covers the send, the read and deserialization, so a timeout, a lost
                // connection or malformed JSON all end in null.
                try
                {
                    HttpResponseMessage response = await _client.SendAsync(message);
                    string content = await response.Content.ReadAsStringAsync();

                    if (response.IsSuccessStatusCode)
                    {
                        return JsonConvert.DeserializeObject<TotalLeavesInfo>(content);
                    }

                    Console.WriteLine($"Failed to fetch total leaves: {response.StatusCode} - {content}");
                    return null;
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Error while fetching total leaves: " + ex.Message);
                    return null;
                }
            }
        }
    }
}
