/*
 * Asks the server whether a diary may still be changed by posting its id as JSON, with the access
 * key header, to the Request CanModify route and decoding the 200 reply as a boolean. It uses its
 * own static HttpClient, shared by all DiaryApi instances.
 */
using Newtonsoft.Json;
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace BraneNix.Lib.Client.WebApi
{
    public class DiaryApi
    {
        const string Header = "BRANENIX-ACCESS-KEY";
        string BaseUrl;
        string ApiKey;
        static HttpClient client;

        public DiaryApi(string BaseUrl, string ApiKey)
        {
            this.BaseUrl = BaseUrl;
            this.ApiKey = ApiKey;
            if (client == null)
            {
                client = new HttpClient();
            }
        }
        public async Task<bool> CanModify(Guid DiaryId)
        {
            // An empty Guid is rejected before any request is made.
            if (DiaryId == Guid.Empty)
            {
                throw new ArgumentNullException();
            }
            var obj = new { DiaryId = DiaryId }; ;
            var Json = JsonConvert.SerializeObject(obj);
            var content = new StringContent(Json, Encoding.UTF8, "application/json");
            content.Headers.Add(Header, ApiKey);
            content.Headers.ContentType.MediaType = "application/json";
            var responseMessage = await client.PostAsync(BaseUrl + "/Request/CanModify", content);
            // Only exactly 200 is accepted, and a body of false gives false. Any other status
            // throws with a message such as "status=Forbidden".
            if (responseMessage.StatusCode == HttpStatusCode.OK)
            {
                var result = await responseMessage.Content.ReadAsStringAsync();
                return JsonConvert.DeserializeObject<bool>(result);
            }
            else
            {
                throw new HttpRequestException(string.Format("status={0}", responseMessage.StatusCode));
            }
        }
    }
}
