/*
 * Gets the dates a user has applied for leave, using the id in the path and the bearer token from
 * Common.LoggedInUserInfo.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using DordeNex.Class;
using DordeNex.Repo;

namespace DordeNex.Service
{
    public class StatusLeaveService : ISatusLeave
    {
        private static readonly HttpClient client = new HttpClient();

        public async Task<StatusLeaveInfo> status(int dpmuid)
        {
            var URL = $"https://api.fieldportal.example/api/Dpmu/Appliedleavedates/{dpmuid}";
            using (var message = new HttpRequestMessage(HttpMethod.Get, URL))
            {
                message.Headers.Add("Authorization", "Bearer " + Common.LoggedInUserInfo.Token);
                // There is no try here, so a network failure or a bad JSON body raises an
                // exception to the caller instead of returning a failed result.
                HttpResponseMessage response = await client.SendAsync(message);

                if (response.IsSuccessStatusCode)
                {
                    return JsonConvert.DeserializeObject<StatusLeaveInfo>(await response.Content.ReadAsStringAsync());
                }
                else
                {
                    // Only a non-success status produces this fallback; Status false together with
                    // the status code lets callers tell it apart.
                    return new StatusLeaveInfo
                    {
                        Status = false,
                        Message = $"Server Error: {response.StatusCode}"
                    };
                }
            }
        }
    }
}
