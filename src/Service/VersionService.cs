/*
 * Checks the app version with the backend and keeps the reply in Common.version. The caller's
 * Version goes into a JSON body that is posted without an Authorization header. A non-success
 * status or an exception is logged and returns null, leaving Common.version as it was.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Net.Http;
using DordeNex.Repo;
using DordeNex.Class;
using System.Net.Http.Json;


namespace DordeNex.Service
{
    public class VersionService : Iversionrepo
    {
        private static readonly HttpClient client = new HttpClient();
        public async Task<InfoVersion?> Getversion(string Version)
        {
            // The version in the query string is fixed and does not follow the Version argument,
            // which travels only in the body.
            string url = "https://api.fieldportal.example/api/Dpmu/CheckAppVersion?version=1.0.5";

            // ✅ Prepare the request payload
            var requestPayload = new InfoVersionPayload
            {
                Version = Version,  
            };

            // This Newtonsoft string is only logged; the body that is sent is built separately by
            // JsonContent.Create.
            string jsonPayload = JsonConvert.SerializeObject(requestPayload);
            Console.WriteLine("Sending payload: " + jsonPayload); // ✅ Debugging payload

            using (HttpRequestMessage message = new HttpRequestMessage(HttpMethod.Post, url))
            {
                message.Content = JsonContent.Create(requestPayload); // ✅ Send the JSON payload


                try
                {
                    HttpResponseMessage response = await client.SendAsync(message);


                    if (response.IsSuccessStatusCode)
                    {
                        var responseContent = await response.Content.ReadAsStringAsync();
                        Console.WriteLine("Response: " + responseContent);
                        var  versionResult = JsonConvert.DeserializeObject<InfoVersion>(responseContent);
                        // The shared value is replaced even when deserialization yields null, so a
                        // null body clears any earlier result.
                        Common.version = versionResult;
                        return versionResult;
                    }
                    else
                    {
                        var errorResponse = await response.Content.ReadAsStringAsync();
                        Console.WriteLine($"Failed to upload version check: {response.StatusCode} - {response.ReasonPhrase} - Response: {errorResponse}");
                        return null;
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Error while checking version: " + ex.Message);
                    return null;
                }
            }

        }
    }
}
