/*
 * Client for organization-level notifications: checking for new items, listing them, sending one
 * and marking items read, with variants that post to the admin routes. Each method serializes an
 * anonymous object with Newtonsoft into a UTF-8 JSON StringContent, adds the access key as a
 * content header and posts it under BaseUrl. The query methods parse a 200 reply and throw
 * HttpRequestException otherwise, while Send and MarkRead return the raw response. A static
 * HttpClient is created by the first instance and reused by every later one.
 */
using BraneNix.Lib.Client.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace BraneNix.Lib.Client.WebApi
{

    public class OrganizationNotificationApi
    {

        #region HttpComm

        private const string Header = "BRANENIX-ACCESS-KEY";
        private string BaseUrl;
        private string ApiKey;

        /// <summary>
        /// Shared across all instances of this class, and separate from the static clients held by
        /// the other WebApi classes, since each class declares its own.
        /// </summary>
        private static HttpClient client;
        public OrganizationNotificationApi(string BaseUrl, string ApiKey)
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
        public async Task<bool> HasNew(Guid UserId, DateTime? RequestFrom)
        {
            // No argument is checked here, so an empty UserId is posted as is and any rejection
            // surfaces only as a non-200 status and the exception below.
            var content1 = new { UserId, RequestFrom };
            var arg1 = JsonConvert.SerializeObject(content1);
            var httpContent = new StringContent(arg1, Encoding.UTF8, "application/json");
            httpContent.Headers.Add(Header, ApiKey);
            httpContent.Headers.ContentType.MediaType = "application/json";
            var response = await client.PostAsync(BaseUrl + "/OrganizationNotification/HasNew", httpContent);
            if (response.StatusCode == HttpStatusCode.OK)
            {
                return JsonConvert.DeserializeObject<bool>(await response.Content.ReadAsStringAsync());
            }
            else
            {
                throw new HttpRequestException("status=" + response.StatusCode.ToString());
            }
        }
        //是否有新通知 WihtAdmin
        public async Task<bool> HasNewWhithAdmin(Guid UserId, DateTime? RequestFrom = null)
        {
            var content1 = new { UserId, RequestFrom };
            var arg1 = JsonConvert.SerializeObject(content1);
            var httpContent = new StringContent(arg1, Encoding.UTF8, "application/json");
            httpContent.Headers.Add(Header, ApiKey);
            httpContent.Headers.ContentType.MediaType = "application/json";
            var response = await client.PostAsync(BaseUrl + "/OrganizationNotification/HasNewWihtAdmin", httpContent);
            if (response.StatusCode == HttpStatusCode.OK)
            {
                return JsonConvert.DeserializeObject<bool>(await response.Content.ReadAsStringAsync());
            }
            else
            {
                throw new HttpRequestException("status=" + response.StatusCode.ToString());
            }
        }
        /// <summary>
        /// Requires OrganizationId but not UserId; RequestFrom may be omitted and is then sent as
        /// null.
        /// </summary>
        public async Task<IEnumerable<OrganizationNotification>> List(Guid UserId, Guid OrganizationId, DateTime? RequestFrom = null)
        {
            if (OrganizationId == Guid.Empty)
            {
                throw new ArgumentNullException();
            }
            var content1 = new { UserId, OrganizationId, RequestFrom };
            var arg1 = JsonConvert.SerializeObject(content1);
            var httpContent = new StringContent(arg1, Encoding.UTF8, "application/json");
            httpContent.Headers.Add(Header, ApiKey);
            httpContent.Headers.ContentType.MediaType = "application/json";
            var response = await client.PostAsync(BaseUrl + "/OrganizationNotification/List", httpContent);
            if (response.StatusCode == HttpStatusCode.OK)
            {
                return JsonConvert.DeserializeObject<IEnumerable<OrganizationNotification>>(await response.Content.ReadAsStringAsync());
            }
            else
            {
                throw new HttpRequestException("status=" + response.StatusCode.ToString());
            }
        }
        /// <summary>
        /// Unlike List, this takes no organization and performs no argument checks before posting.
        /// </summary>
        public async Task<IEnumerable<OrganizationNotification>> ListWhithAdmin(Guid UserId, DateTime? RequestFrom)
        {
            // OrganizationId is sent explicitly as the empty Guid, so the body has the same keys
            // as List while posting to a different route.
            var content1 = new { UserId, OrganizationId = Guid.Empty, RequestFrom };
            var arg1 = JsonConvert.SerializeObject(content1);
            var httpContent = new StringContent(arg1, Encoding.UTF8, "application/json");
            httpContent.Headers.Add(Header, ApiKey);
            httpContent.Headers.ContentType.MediaType = "application/json";
            var response = await client.PostAsync(BaseUrl + "/OrganizationNotification/ListBelongWihtAdmin", httpContent);
            if (response.StatusCode == HttpStatusCode.OK)
            {
                return JsonConvert.DeserializeObject<IEnumerable<OrganizationNotification>>(await response.Content.ReadAsStringAsync());
            }
            else
            {
                throw new HttpRequestException("status=" + response.StatusCode.ToString());
            }
        }
        public async Task<HttpResponseMessage> Send(Guid MessageFrom, Guid OrganizationId, string Title, string Body)
        {
            // All four inputs are required; a whitespace-only Title or Body counts as missing.
            if (MessageFrom == Guid.Empty || OrganizationId == Guid.Empty || string.IsNullOrWhiteSpace(Title) || string.IsNullOrWhiteSpace(Body))
            {
                throw new ArgumentNullException();
            }
            var content1 = new { MessageFrom, OrganizationId, Title, Body };
            var arg1 = JsonConvert.SerializeObject(content1);
            var httpContent = new StringContent(arg1, Encoding.UTF8, "application/json");
            httpContent.Headers.Add(Header, ApiKey);
            httpContent.Headers.ContentType.MediaType = "application/json";
            // The status is not checked here; the caller inspects the returned response.
            return await client.PostAsync(BaseUrl + "/OrganizationNotification/Send", httpContent);
        }

        public async Task<HttpResponseMessage> MarkRead(Guid UserId, Guid OrganizationId, DateTime Timestamp)
        {
            // Both ids must be set; Timestamp is a non-nullable DateTime, so it is always written
            // into the body.
            if (UserId == Guid.Empty || OrganizationId == Guid.Empty)
            {
                throw new ArgumentNullException();
            }
            var content1 = new { UserId, OrganizationId, Timestamp };
            var arg1 = JsonConvert.SerializeObject(content1);
            var httpContent = new StringContent(arg1, Encoding.UTF8, "application/json");
            httpContent.Headers.Add(Header, ApiKey);
            httpContent.Headers.ContentType.MediaType = "application/json";
            return await client.PostAsync(BaseUrl + "/OrganizationNotification/MarkRead", httpContent);
        }

        /// <summary>
        /// One item of the List and ListWhithAdmin replies; Newtonsoft fills properties by matching
        /// JSON keys, and keys the reply lacks keep their defaults.
        /// </summary>
        public class OrganizationNotification
        {
            public Guid OrganizationId { get; set; }
            public string OrganizationName { get; set; }
            public DateTime Timestamp { get; set; }
            public DateTime LastUpdatedTime { get; set; }
            public Guid MessageFrom { get; set; }
            public string MessageFromText { get; set; }
            public string MessageFromName { get; set; }
            public string MessageFromEmail { get; set; }
            public string Title { get; set; }
            public string Body { get; set; }
            public bool IsNew { get; set; }
        }

    }

}
