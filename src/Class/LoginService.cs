/*
 * Posts the user name and password as a JSON body to the login endpoint and turns a success
 * response into an InfoLogin. Any other status is logged to the console with its body and gives
 * null.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using DordeNex.Repo;

namespace DordeNex.Class
{
    public class LoginService : IuserLogin
    {
        private readonly HttpClient _client;

        /// <summary>
        /// The client is supplied by the caller and kept for every login. It is not disposed here.
        /// </summary>
        public LoginService(HttpClient client)
        {
            _client = client;
        }

        /// <summary>
        /// Refused credentials return null. Network failures are not caught, so callers can tell
        /// them from a refusal.
        /// </summary>
        public async Task<InfoLogin?> Login(string Username, string Password)
        {
            string url = "https://api.fieldportal.example/api/Auth/Login";
            // An anonymous object, so the JSON keys are exactly username and password, in
            // lowercase.
            var json = JsonConvert.SerializeObject(new { username = Username, password = Password });

            using (var content = new StringContent(json, Encoding.UTF8, "application/json"))
            {
                HttpResponseMessage response = await _client.PostAsync(url, content);
                // The body is read before the status check so that a failed login can log it.
                string responseContent = await response.Content.ReadAsStringAsync();

                // Any non-success status, server errors included, ends in the same null as a
                // refused login.
                if (response.IsSuccessStatusCode)
                {
                    return JsonConvert.DeserializeObject<InfoLogin>(responseContent);
                }

                Console.WriteLine($"Login failed: {response.StatusCode} - {responseContent}");
                return null;
            }
        }
    }
}
