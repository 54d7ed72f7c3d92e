/*
 * Fetches salary records for a user id with the bearer token from Common.LoggedInUserInfo and
 * returns them as a SalaryInfo.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Net.Http;
using DordeNex.Repo;
using DordeNex.Class;

namespace DordeNex.Service
{
    public class SalaryService : ISalaryRepo
    {
        private readonly HttpClient _client;

        public SalaryService()
        {
            _client = new HttpClient();
        }

        /// <summary>
        /// This never returns null. An HTTP error, an exception, or a reply without ListData all
        /// give an empty SalaryInfo, so callers check ListData rather than the result itself.
        /// </summary>
        public async Task<SalaryInfo> GetSalary(int id)
        {
            string url = $"https://api.fieldportal.example/api/Dpmu/GetSalariesByDpmuId?dpmuId={id}";

            var message = new HttpRequestMessage(HttpMethod.Get, url);
            message.Headers.Add("Authorization", "Bearer " + Common.LoggedInUserInfo.Token);

            try
            {
                var response = await _client.SendAsync(message);
                // The body is read and logged before the status check, so error bodies also appear
                // in the console.
                string content = await response.Content.ReadAsStringAsync();

                Console.WriteLine("🔍 API Response: " + content); 

                if (response.IsSuccessStatusCode)
                {
                    var sal= JsonConvert.DeserializeObject<SalaryInfo>(content);
                    // A reply with ListData present is returned even if that list holds no
                    // entries.
                    if (sal != null && sal.ListData != null)
                    {
                        return sal;
                    }
                    Console.WriteLine("⚠️ No salary data found in response.");
                    return new SalaryInfo();
                }
                else
                {
                    Console.WriteLine($"❌ API Error: {response.StatusCode} - {response.ReasonPhrase}");
                    return new SalaryInfo();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("⚠️ Exception: " + ex.Message);
                return new SalaryInfo();
            }
        }
    }
}
