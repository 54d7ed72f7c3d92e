/*
 * Uploads one image record with its metadata to the backend and returns the parsed reply. The
 * arguments are packed into an ImagePayload, logged as JSON and posted with the bearer token from
 * Common.LoggedInUserInfo. A non-success status or any exception is logged and yields null.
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
    public class ImageService : IImageRepo
    {
        private static readonly HttpClient client = new HttpClient();

        /// <summary>
        /// Location is rebuilt as "lat,lon" from latitude and longitude, so the location argument
        /// is not read; for 12.5 and 77.6 it becomes "12.5,77.6". dpmuTaskid passes through as an
        /// object, so its JSON shape follows the type the caller supplies.
        /// </summary>
        public async Task<InfoImage?> AddImageAsync(int DpmunId, string image, string imagetitle, string imagedescription, string latitude, string longitude, string location, int imageStatus, string remark, DateTime dateTime, object dpmuTaskid)
        {
            string url = "https://api.fieldportal.example/api/Dpmu/AddDPMUImage";

            // ✅ Prepare the request payload
            var requestPayload = new ImagePayload
            {
                DpmuId = DpmunId,
                Image = image,
                ImageTitle = imagetitle,
                ImageDescription = imagedescription,
                Latitude = latitude,
                Longitude = longitude,
                Location = $"{latitude},{longitude}",
                Remarks = remark,
                ImageStatus = imageStatus,
                Datetime = dateTime,
                DpmuTaskid = dpmuTaskid  // ✅ Allows sending "string", "int", "object", "null"
            };

            // This Newtonsoft string is only logged. The body actually sent is produced by
            // JsonContent.Create with System.Text.Json, so names or formats can differ between the
            // two.
            string jsonPayload = JsonConvert.SerializeObject(requestPayload);
            Console.WriteLine("Sending payload: " + jsonPayload); // ✅ Debugging payload

            using (HttpRequestMessage message = new HttpRequestMessage(HttpMethod.Post, url))
            {
                message.Headers.Add("Authorization", "Bearer " + Common.LoggedInUserInfo.Token);
                message.Content = JsonContent.Create(requestPayload); // ✅ Send the JSON payload


                try
                {
                    HttpResponseMessage response = await client.SendAsync(message);


                    if (response.IsSuccessStatusCode)
                    {
                        var responseContent = await response.Content.ReadAsStringAsync();
                        Console.WriteLine("Response: " + responseContent);
                        // A success body that deserializes to null is returned as null, the same
                        // as a failure.
                        return JsonConvert.DeserializeObject<InfoImage>(responseContent);
                    }
                    else
                    {
                        var errorResponse = await response.Content.ReadAsStringAsync();
                        Console.WriteLine($"Failed to upload image: {response.StatusCode} - {response.ReasonPhrase} - Response: {errorResponse}");
                        return null;
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Error while uploading image: " + ex.Message);
                    return null;
                }
            }

        }


    }
}
