/*
 * Asks the server for a photo download address: DownloadUrl posts the user, photo and size as JSON
 * to the Photo/Request route with the access key header and returns the reply body. A static
 * HttpClient is created by the first instance and shared by later ones.
 */
using Newtonsoft.Json;
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace BraneNix.Lib.Client.WebApi
{
    public class PhotoApi
    {

        #region HttpComm

        private const string Header = "BRANENIX-ACCESS-KEY";
        private string BaseUrl;
        private string ApiKey;

        private static HttpClient client;
        public PhotoApi(string BaseUrl, string ApiKey)
        {
            this.BaseUrl = BaseUrl;
            this.ApiKey = ApiKey;
            if (client == null)
            {
                client = new HttpClient();
            }
        }

        #endregion HttpComm

        public async Task<string> DownloadUrl(Guid UserId, Guid PhotoId, Core.PhotoSize? Size)
        {
            // Size is nullable in the signature but required here; PhotoId is not checked.
            if (UserId == Guid.Empty || Size == null)
            {
                throw new ArgumentNullException();
            }
            var content1 = new { UserId, PhotoId, Size = Size.Value };
            var arg1 = JsonConvert.SerializeObject(content1);
            var httpContent = new StringContent(arg1, Encoding.UTF8, "application/json");
            httpContent.Headers.Add(Header, ApiKey);
            httpContent.Headers.ContentType.MediaType = "application/json";
            var response = await client.PostAsync(BaseUrl + "/Photo/Request", httpContent);
            if (response.StatusCode == HttpStatusCode.OK)
            {
                // The body is returned as raw text without JSON parsing, so a reply that is a
                // quoted JSON string keeps its quotes.
                return await response.Content.ReadAsStringAsync();
            }
            else
            {
                throw new HttpRequestException(string.Format("status={0}", response.StatusCode));
            }
        }

    }

}
