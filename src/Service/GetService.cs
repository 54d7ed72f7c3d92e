/*
 * Loads the task data for a given user id and caches it in Common.DpmuData. Each call sends an
 * authorized GET, logs the body and, on success, replaces the cache. HTTP errors and exceptions
 * leave the cache as it was and return null.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Net.Http;
using DordeNex.Repo;
using DordeNex.Class;

namespace DordeNex.Service
{
    public class GetService : IGetrepo
    {
        private readonly HttpClient _client;

        public GetService()
        {
            _client = new HttpClient();
        }

        public async Task<GetInfo?> Getrepo(int id)
        {
            string url = $"https://api.fieldportal.example/api/Dpmu/GetDpmuTaskbyId?DpmuId={id}";

            // Here the id argument goes into the query, rather than the id kept in
            // Common.LoggedInUserInfo.
            HttpRequestMessage message = new HttpRequestMessage(HttpMethod.Get, url);
            message.Headers.Add("Authorization", "Bearer " + Common.LoggedInUserInfo.Token);

            try
            {
                HttpResponseMessage response = await _client.SendAsync(message);
                string content = await response.Content.ReadAsStringAsync();

                Console.WriteLine("Response: " + content); // ✅ Debugging

                if (response.IsSuccessStatusCode)
                {
                    var getdata = JsonConvert.DeserializeObject<GetInfo>(content);

                    // ✅ Store in Common class
                    Common.DpmuData = getdata ?? new GetInfo();

                    return Common.DpmuData; // ✅ Returns the stored data
                }
                else
                {
                    Console.WriteLine($"Failed to fetch data: {response.StatusCode} - {response.ReasonPhrase}");
                    Console.WriteLine("Error Details: " + content);
                    return null;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error while fetching data: " + ex.Message);
                return null;
            }
        }

    }
}
