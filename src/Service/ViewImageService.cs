/*
 * Fetches the images for a user id and task id with the bearer token from Common.LoggedInUserInfo.
 * It never returns null: HTTP errors, exceptions and a null body all give an empty ViewImageinfo.
 * Callers therefore cannot tell a failure from an empty result by the return value alone.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Net.Http;
using DordeNex.Repo;
using DordeNex.Class;

namespace DordeNex.Service
{
    public class ViewImageService : IviewRepo
    {
        public async Task<ViewImageinfo?> GetImageAsync(int dpmuid, int taskid)
        {
            // A new client is created and disposed on every call, unlike the services that share
            // one static client.
            using (HttpClient client = new HttpClient()) // ✅ Ensures proper disposal
            {
                // Both ids come from the arguments, not from Common.LoggedInUserInfo.
                string url = $"https://api.fieldportal.example/api/Dpmu/GetImagebyId?DpmuId={dpmuid}&TaskId={taskid}";
                Console.WriteLine("Requesting URL: " + url);

                HttpRequestMessage message = new HttpRequestMessage(HttpMethod.Get, url);
                message.Headers.Add("Authorization", "Bearer " + Common.LoggedInUserInfo.Token);

                try
                {
                    HttpResponseMessage response = await client.SendAsync(message);

                    if (response.IsSuccessStatusCode)
                    {
                        string content = await response.Content.ReadAsStringAsync(); // ✅ Reads the content properly
                        return JsonConvert.DeserializeObject<ViewImageinfo>(content) ?? new ViewImageinfo();
                    }
                    else
                    {
                        Console.WriteLine($"HTTP Error: {response.StatusCode}");
                        return new ViewImageinfo();
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Exception: " + ex.Message);
                    return new ViewImageinfo();
                }
            }
        }
    }
}
