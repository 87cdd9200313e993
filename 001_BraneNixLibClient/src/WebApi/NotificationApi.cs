/*
 * Wraps the server's notification endpoints in async calls. Each call builds an anonymous object,
 * serializes it to JSON with Newtonsoft and posts it to BaseUrl plus a fixed route, with the
 * access key in a content header. HasNew and List parse a 200 reply and throw HttpRequestException
 * on any other status, while Send and MarkRead hand the raw response back to the caller. One
 * HttpClient is shared by every instance of the class, while each instance keeps its own BaseUrl
 * and ApiKey.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;

namespace BraneNix.Lib.Client.WebApi
{

    public class NotificationApi
    {

        #region HttpComm

        private const string Header = "BRANENIX-ACCESS-KEY";
        private string BaseUrl;
        private string ApiKey;

        /// <summary>
        /// Static, so the first constructed instance creates it and all later NotificationApi
        /// instances reuse it whatever BaseUrl they were given; the base address only enters
        /// through the URL string built per call.
        /// </summary>
        private static HttpClient client;
        public NotificationApi(string BaseUrl, string ApiKey)
        {
            this.BaseUrl = BaseUrl;
            this.ApiKey = ApiKey;
            if (client == null)
            {
                client = new HttpClient();
            }
        }

        #endregion HttpComm

        //是否有新通知
        public async Task<bool> HasNew(Guid UserId, Guid TeamId, DateTime? RequestFrom)
        {
            // Only TeamId is checked here; an empty UserId is still posted, and the exception
            // carries no parameter name.
            if (TeamId == Guid.Empty)
            {
                throw new ArgumentNullException();
            }
            // The anonymous object's property names become the JSON keys, so renaming a parameter
            // changes the request body; a null RequestFrom is written as a JSON null under
            // Newtonsoft's default settings.
            var content1 = new { UserId, TeamId, RequestFrom };
            var arg1 = JsonConvert.SerializeObject(content1);
            var httpContent = new StringContent(arg1, Encoding.UTF8, "application/json");
            // The key rides on the content headers rather than the client's default headers, so
            // every new request content must have it added again.
            httpContent.Headers.Add(Header, ApiKey);
            httpContent.Headers.ContentType.MediaType = "application/json";
            var response = await client.PostAsync(BaseUrl + "/Notification/HasNew", httpContent);
            // Any status other than 200, including other 2xx codes such as 204, is turned into an
            // exception whose message holds the status name.
            if (response.StatusCode == HttpStatusCode.OK)
            {
                // The body must be a JSON boolean such as true or false for this parse to produce
                // a result.
                return JsonConvert.DeserializeObject<bool>(await response.Content.ReadAsStringAsync());
            }
            else
            {
                throw new HttpRequestException("status=" + response.StatusCode.ToString());
            }
        }

        public async Task<IEnumerable<Notification>> List(Guid UserId, Guid TeamId, DateTime? RequestFrom)
        {
            if (TeamId == Guid.Empty)
            {
                throw new ArgumentNullException();
            }
            var content1 = new { UserId, TeamId, RequestFrom };
            var arg1 = JsonConvert.SerializeObject(content1);
            var httpContent = new StringContent(arg1, Encoding.UTF8, "application/json");
            httpContent.Headers.Add(Header, ApiKey);
            httpContent.Headers.ContentType.MediaType = "application/json";
            var response = await client.PostAsync(BaseUrl + "/Notification/List", httpContent);
            if (response.StatusCode == HttpStatusCode.OK)
            {
                return JsonConvert.DeserializeObject<IEnumerable<Notification>>(await response.Content.ReadAsStringAsync());
            }
            else
            {
                throw new HttpRequestException("status=" + response.StatusCode.ToString());
            }
        }

        public async Task<HttpResponseMessage> Send(Guid MessageFrom, Guid TeamId, string Title, string Body)
        {
            if (MessageFrom == Guid.Empty || TeamId == Guid.Empty || string.IsNullOrWhiteSpace(Title) || string.IsNullOrWhiteSpace(Body))
            {
                throw new ArgumentNullException();
            }
            var content1 = new { MessageFrom, TeamId, Title, Body };
            var arg1 = JsonConvert.SerializeObject(content1);
            var httpContent = new StringContent(arg1, Encoding.UTF8, "application/json");
            httpContent.Headers.Add(Header, ApiKey);
            httpContent.Headers.ContentType.MediaType = "application/json";
            // The status is not checked here; the caller receives the response as is and must
            // inspect StatusCode itself.
            return await client.PostAsync(BaseUrl + "/Notification/Send", httpContent);
        }

        public async Task<HttpResponseMessage> MarkRead(Guid UserId, Guid TeamId, DateTime Timestamp)
        {
            // Only UserId is checked before posting; TeamId and Timestamp go out without
            // validation.
            if (UserId == Guid.Empty)
            {
                throw new ArgumentNullException();
            }
            var content1 = new { UserId, TeamId, Timestamp };
            var arg1 = JsonConvert.SerializeObject(content1);
            var httpContent = new StringContent(arg1, Encoding.UTF8, "application/json");
            httpContent.Headers.Add(Header, ApiKey);
            httpContent.Headers.ContentType.MediaType = "application/json";
            return await client.PostAsync(BaseUrl + "/Notification/MarkRead", httpContent);
        }

        /// <summary>
        /// Shape of one item in the List reply; Newtonsoft fills these properties by matching JSON
        /// key names, and keys the reply lacks keep their default values.
        /// </summary>
        public class Notification
        {
            public Guid TeamId { get; set; }
            public DateTime Timestamp { get; set; }
            public Guid MessageFrom { get; set; }
            public string MessageFromText { get; set; }
            public string Title { get; set; }
            public string Body { get; set; }
            public bool IsNew { get; set; }
        }


    }

}
