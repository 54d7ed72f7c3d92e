/*
 * Uploads an image file to a storage API and returns the URL it reports. UploadFileAsync first
 * makes sure a bearer token exists, logging in with the given credentials only when
 * Common.LoggedInUserInfo holds none. It then shrinks the image to a JPEG of at most 100 KB and
 * posts it as multipart form data. The token is set as a default header on the injected client, so
 * it applies to later requests made through that client.
 */
using DordeNex.Class;
using System.Text.Json;
using System.Net.Http.Headers;
using Microsoft.Maui.Storage;
using SkiaSharp;

namespace DordeNex.Service
{
    public class UploadFile
    {
        private readonly HttpClient _httpClient;
        private readonly string _uploadUrl = "https://cdn.fieldportal.example/api/UploadFile/UploadDPMUImage?usrname=field.user%40fieldportal.example";
        private readonly string _loginUrl = "https://cdn.fieldportal.example/api/Auth/Login";

        public UploadFile(HttpClient httpClient)
        {
            // Timeout must be set before the client sends its first request, otherwise HttpClient
            // throws; passing a client that has already sent a request makes this constructor
            // throw.
            _httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
            _httpClient.Timeout = TimeSpan.FromSeconds(30);
        }

        public async Task<string?> UploadFileAsync(Stream fileStream, string fileName, string username, string password)
        {
            // Reading Length needs a seekable stream. A non-seekable one throws
            // NotSupportedException here, outside the try, so it reaches the caller unwrapped.
            if (fileStream == null || !fileStream.CanRead || fileStream.Length == 0)
                throw new ArgumentException("Invalid file stream. Stream cannot be null, unreadable, or empty.", nameof(fileStream));

            if (string.IsNullOrWhiteSpace(fileName))
                throw new ArgumentException("File name cannot be null or empty.", nameof(fileName));

            try
            {
                var token = await EnsureTokenAsync(username, password);
                _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

                var response = await UploadFileToApi(fileStream, fileName);
                // A failure reported by the server returns null, while login, compression or
                // transport errors are thrown as InvalidOperationException with the cause inside.
                if (response != null && response.Status && response.Data != null)
                {
                    return response.Data.FileUrl;
                }
                else
                {
                    Console.WriteLine("File upload failed: " + response?.Message);
                    return null;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error during upload: {ex.Message}\n{ex.StackTrace}");
                throw new InvalidOperationException("An unexpected error occurred during file upload. See inner exception for details.", ex);
            }
        }

        private async Task<string> EnsureTokenAsync(string username, string password)
        {
            // Username and password are used only when no token is stored; otherwise the stored
            // token is returned as it is.
            if (Common.LoggedInUserInfo == null || string.IsNullOrEmpty(Common.LoggedInUserInfo.Token))
            {
                var loginInfo = await LoginAsync(username, password);
                if (loginInfo == null || string.IsNullOrEmpty(loginInfo.Token))
                {
                    throw new InvalidOperationException("Failed to authenticate. Please check your credentials.");
                }
                // The login result replaces the shared Common.LoggedInUserInfo, so other services
                // read this token afterwards.
                Common.LoggedInUserInfo = loginInfo;
            }
            return Common.LoggedInUserInfo.Token;
        }

        private async Task<InfoLogin?> LoginAsync(string username, string password)
        {
            // The anonymous object serializes with the property names username and password, and
            // that is the JSON the login endpoint receives.
            var loginPayload = new { username, password };
            var jsonContent = new StringContent(JsonSerializer.Serialize(loginPayload), System.Text.Encoding.UTF8, "application/json");

            try
            {
                var response = await _httpClient.PostAsync(_loginUrl, jsonContent);
                if (response.IsSuccessStatusCode)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    // Case-insensitive matching lets server fields such as token or Token fill
                    // InfoLogin.
                    return JsonSerializer.Deserialize<InfoLogin>(content, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
                }
                else
                {
                    var errorContent = await response.Content.ReadAsStringAsync();
                    Console.WriteLine($"Login failed with status code {response.StatusCode}: {errorContent}");
                    return null;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Login error: " + ex.Message);
                throw new InvalidOperationException("An error occurred during login. See inner exception for details.", ex);
            }
        }

        private async Task<UploadResponse?> UploadFileToApi(Stream fileStream, string fileName)
        {
            if (fileStream == null || !fileStream.CanRead)
                throw new ArgumentException("Invalid file stream. Ensure the stream is not null and readable.");

            const int targetSizeKB = 100;
            // Every input is decoded and re-encoded, even one that is already small;
            // CompressImageToSize holds the size steps.
            var compressedStream = CompressImageToSize(fileStream, targetSizeKB);

            using var content = new MultipartFormDataContent();
            using var fileContent = new StreamContent(compressedStream);

            // The part is labeled image/jpeg because the compression step re-encodes every input
            // as JPEG.
            fileContent.Headers.ContentType = new MediaTypeHeaderValue("image/jpeg");
            fileContent.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data")
            {
                Name = "file",
                FileName = fileName
            };

            content.Add(fileContent, "file", fileName);

            try
            {
                var response = await _httpClient.PostAsync(_uploadUrl, content);
                var responseContent = await response.Content.ReadAsStringAsync();
                Console.WriteLine("Response: " + responseContent);

                if (response.IsSuccessStatusCode)
                {
                    var uploadResponse = JsonSerializer.Deserialize<UploadResponse>(responseContent, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
                    // A success status whose reply lacks Status true or Data becomes a failed
                    // UploadResponse that carries the server's message or a default one.
                    return uploadResponse?.Status == true && uploadResponse.Data != null ? uploadResponse : new UploadResponse { Status = false, Message = uploadResponse?.Message ?? "Upload failed" };
                }
                else
                {
                    return new UploadResponse { Status = false, Message = "Error uploading file: " + response.ReasonPhrase };
                }
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException("An error occurred during file upload.", ex);
            }
        }

        private Stream CompressImageToSize(Stream inputStream, int targetSizeKB)
        {
            MemoryStream fileStreamCopy = new MemoryStream();
            // The source is rewound before copying, so a stream that has already been read still
            // decodes from its start; this needs a seekable input.
            inputStream.Seek(0, SeekOrigin.Begin);
            inputStream.CopyTo(fileStreamCopy);
            fileStreamCopy.Seek(0, SeekOrigin.Begin);

            using var original = SKBitmap.Decode(fileStreamCopy);
            if (original == null)
                throw new InvalidOperationException("Invalid image stream.");

            int newWidth = original.Width, newHeight = original.Height;
            // Images larger than 800 pixels on either side are scaled so the longer side becomes
            // 800 and the ratio holds. For example, 4000x3000 has ratio 1.33 and becomes 800x600,
            // and 1000x2000 has ratio 0.5 and becomes 400x800.
            if (newWidth > 800 || newHeight > 800)
            {
                var ratio = (float)original.Width / original.Height;
                if (newWidth > newHeight)
                {
                    newWidth = 800;
                    newHeight = (int)(newWidth / ratio);
                }
                else
                {
                    newHeight = 800;
                    newWidth = (int)(newHeight * ratio);
                }
            }

            using var resized = original.Resize(new SKImageInfo(newWidth, newHeight), SKFilterQuality.Medium);
            if (resized == null)
                throw new InvalidOperationException("Failed to resize the image.");

            int quality = 100;
            MemoryStream? compressedStream = null;

            using var image = SKImage.FromBitmap(resized);

            // JPEG quality steps down by 5 from 100, trying 19 levels down to 10, and stops at the
            // first encoding of at most targetSizeKB × 1024 bytes, which is 102400 for 100 KB.
            do
            {
                using var data = image.Encode(SKEncodedImageFormat.Jpeg, quality);
                if (data.Size <= targetSizeKB * 1024)
                {
                    compressedStream = new MemoryStream(data.ToArray());
                    break;
                }
                quality -= 5;
            } while (quality >= 10);

            // If even quality 10 is too large, the loop leaves quality at 5 and this throws; a
            // success at 10 keeps quality at 10 and passes.
            if (quality < 10)
                throw new InvalidOperationException("Unable to compress the image to the desired size.");

            compressedStream.Position = 0;
            return compressedStream;
        }

        /// <summary>
        /// Shape of the upload reply; only Status, Message and Data are read here, and Data.FileUrl
        /// is what the caller gets back.
        /// </summary>
        public class UploadResponse
        {
            public string Token { get; set; }
            public bool Status { get; set; }
            public string Message { get; set; }
            public int Count { get; set; }
            public UploadData Data { get; set; }
            public object ListData { get; set; }
        }

        public class UploadData
        {
            public string FileUrl { get; set; }
            public string FilePath { get; set; }
        }
    }
}
