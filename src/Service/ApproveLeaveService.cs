/*
 * Asks the backend whether the signed-in user is on leave or whether today is a holiday, and turns
 * the answer into a readable message. The request uses the user id and bearer token kept in
 * Common.LoggedInUserInfo. An HTTP error or a caught exception comes back as an ApproveLeave with
 * Status false rather than being thrown.
 */
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using DordeNex.Class;
using DordeNex.Repo;

namespace DordeNex.Service
{
    public class ApproveLeaveService : IApproveLeave
    {
        private readonly HttpClient _httpClient;

        public ApproveLeaveService()
        {
            _httpClient = new HttpClient();
        }

        public async Task<ApproveLeave> approveleave(int dpmuid)
        {
            try
            {

                // The dpmuid argument is not read; the id in the path comes from
                // Common.LoggedInUserInfo, so a caller cannot query another user through it.
                string URL = $"https://api.fieldportal.example/api/Dpmu/check-leaveHoliday/{Common.LoggedInUserInfo.DPMUId}";
                using (var message = new HttpRequestMessage(HttpMethod.Get, URL))
                {
                    message.Headers.Add("Authorization", "Bearer " + Common.LoggedInUserInfo.Token);
                    HttpResponseMessage response = await _httpClient.SendAsync(message);

                    if (response.IsSuccessStatusCode)
                    {
                        var approveleave = await response.Content.ReadFromJsonAsync<ApproveLeave>();

                        // ✅ Format the response message properly
                        if (approveleave != null && approveleave.Status && approveleave.Data != null)
                        {
                            // Leave takes priority over holiday, so a response with both flags set
                            // gets the leave message.
                            if (approveleave.Data.IsOnLeave)
                            {
                                approveleave.Message = "The user is on leave today.";
                            }
                            else if (approveleave.Data.IsHoliday)
                            {
                                approveleave.Message = "Today is a holiday.";
                            }
                            else
                            {
                                approveleave.Message = "The user is neither on leave nor is today a holiday.";
                            }
                        }

                        // When Status is false or Data is null, the server's own object comes back
                        // with its message unchanged, and a JSON null body comes back as null.
                        return approveleave; // ✅ Return the API response
                    }

                    return new ApproveLeave
                    {
                        Status = false,
                        Message = $"HTTP Error: {response.StatusCode}",
                        Data = null
                    };
                }
            }
            catch (Exception ex)
            {
                return new ApproveLeave
                {
                    Status = false,
                    Message = "Exception occurred: " + ex.Message,
                    Data = null
                };
            }
        }
    }
}
