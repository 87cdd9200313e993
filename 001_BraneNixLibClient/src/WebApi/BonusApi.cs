/*
 * Wraps the server's Bonus endpoints as async methods that each POST a small JSON body and either
 * decode the reply or hand back the raw response. Every method follows the same path: it rejects
 * empty Guid arguments, builds an anonymous object or argument class, serializes it with
 * Newtonsoft.Json, attaches the access key header to the content, and posts to BaseUrl plus a
 * fixed route. Methods returning a typed value accept only status 200 and throw
 * HttpRequestException otherwise. Methods returning HttpResponseMessage leave status handling to
 * the caller. All instances share one static HttpClient, while each instance keeps its own base
 * URL and key.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using BraneNix.Lib.Client.Model;

namespace BraneNix.Lib.Client.WebApi
{
    public class BonusApi
    {
        /// <summary>
        /// Custom header that carries ApiKey. It is added to the content headers, so it goes out
        /// with every POST body rather than being set once on the shared client.
        /// </summary>
        protected const string Header = "BRANENIX-ACCESS-KEY";
        protected string BaseUrl;
        protected string ApiKey;
        /// <summary>
        /// Shared by every BonusApi instance in the process. Because the URL and key are applied
        /// per request, instances built with different BaseUrl or ApiKey values can still use the
        /// same client.
        /// </summary>
        protected static HttpClient client;


        /// <summary>
        /// Only the first constructor call creates the shared client; later instances reuse it.
        /// BaseUrl is joined to routes by plain concatenation, so it should not end with a slash,
        /// or the URL would contain a double slash such as "//Bonus/SendRequest".
        /// </summary>
        public BonusApi(string BaseUrl, string ApiKey)
        {
            this.BaseUrl = BaseUrl;
            this.ApiKey = ApiKey;
            if (client == null)
            {
                client = new HttpClient();
            }
        }

        /// <summary>
        /// Shape of the SendRequest reply body. Newtonsoft matches the JSON keys to these
        /// properties by name.
        /// </summary>
        public class SendRequestResult
        {
            public Guid RequestId { get; set; }
            public string SerialNo { get; set; }
        }
        public async Task<SendRequestResult> SendRequest(
            Guid UserId,
            Guid TeamId,
            Guid DiaryId,
            string Message
            )
        {

            // An empty Guid is treated like a missing argument. Message is not checked here, so a
            // null Message is serialized as JSON null.
            if (UserId == Guid.Empty || TeamId == Guid.Empty || DiaryId == Guid.Empty)
            {
                throw new ArgumentNullException();
            }

            // The anonymous object's property names become the JSON keys, so renaming one changes
            // what the server receives.
            var obj = new
            {
                UserId = UserId,
                TeamId = TeamId,
                DiaryId = DiaryId,
                Message = Message,
            };

            var JSON = JsonConvert.SerializeObject(obj);
            var content = new StringContent(JSON, Encoding.UTF8, "application/json");
            content.Headers.Add(Header, ApiKey);
            content.Headers.ContentType.MediaType = "application/json";
            var responseMessage = await client.PostAsync(BaseUrl + "/Bonus/SendRequest", content);
            // Only exactly 200 counts as success. A 201 or 204 falls through to the exception
            // branch.
            if (responseMessage.StatusCode == HttpStatusCode.OK)
            {
                var result = await responseMessage.Content.ReadAsStringAsync();
                return JsonConvert.DeserializeObject<SendRequestResult>(result);
            }
            else
            {
                // The message holds the enum name of the status, for example "status=NotFound" for
                // a 404.
                throw new HttpRequestException(string.Format("status={0}", responseMessage.StatusCode));
            }
        }

        /// <summary>
        /// Returns the server's list decoded as RequestModel items. A JSON body of [] gives an
        /// empty sequence.
        /// </summary>
        public async Task<IEnumerable<RequestModel>> MyList(Guid UserId, Guid TeamId)
        {
            if (UserId == Guid.Empty || TeamId == Guid.Empty)
            {
                throw new ArgumentNullException();
            }

            var obj = new
            {
                TeamId = TeamId,
                UserId = UserId
            };

            var JSON = JsonConvert.SerializeObject(obj);
            var content = new StringContent(JSON, Encoding.UTF8, "application/json");
            content.Headers.Add(Header, ApiKey);
            content.Headers.ContentType.MediaType = "application/json";
            var responseMessage = await client.PostAsync(BaseUrl + "/Bonus/MyList", content);
            if (responseMessage.StatusCode == HttpStatusCode.OK)
            {
                var result = await responseMessage.Content.ReadAsStringAsync();
                return JsonConvert.DeserializeObject<IEnumerable<RequestModel>>(result);
            }
            else
            {
                throw new HttpRequestException(string.Format("status={0}", responseMessage.StatusCode));
            }
        }

        /// <summary>
        /// From and To are sent as Newtonsoft's default ISO 8601 date strings. Their DateTimeKind
        /// decides whether a "Z" or offset suffix appears, and no range check is done on this side.
        /// </summary>
        public async Task<IEnumerable<RequestModel>> TeamList(Guid UserId, Guid TeamId, DateTime From, DateTime To)
        {
            if (UserId == Guid.Empty || TeamId == Guid.Empty)
            {
                throw new ArgumentNullException();
            }

            var obj = new
            {
                UserId = UserId,
                TeamId = TeamId,
                From = From,
                To = To,
            };

            var JSON = JsonConvert.SerializeObject(obj);
            var content = new StringContent(JSON, Encoding.UTF8, "application/json");
            content.Headers.Add(Header, ApiKey);
            content.Headers.ContentType.MediaType = "application/json";
            var responseMessage = await client.PostAsync(BaseUrl + "/Bonus/TeamList", content);
            if (responseMessage.StatusCode == HttpStatusCode.OK)
            {
                var result = await responseMessage.Content.ReadAsStringAsync();
                return JsonConvert.DeserializeObject<IEnumerable<RequestModel>>(result);
            }
            else
            {
                throw new HttpRequestException(string.Format("status={0}", responseMessage.StatusCode));
            }
        }


        /// <summary>
        /// Unlike SendRequest, this returns the raw response without checking its status, so
        /// callers must inspect StatusCode themselves.
        /// </summary>
        public async Task<HttpResponseMessage> ResendRequest(
        Guid UserId,
        Guid TeamId,
        Guid RequestId,
         string Message
        )
        {
            if (UserId == Guid.Empty || TeamId == Guid.Empty || RequestId == Guid.Empty)
            {
                throw new ArgumentNullException();
            }

            var obj = new
            {
                UserId = UserId,
                TeamId = TeamId,
                RequestId = RequestId,
                Message = Message
            };

            var JSON = JsonConvert.SerializeObject(obj);
            var content = new StringContent(JSON, Encoding.UTF8, "application/json");
            content.Headers.Add(Header, ApiKey);
            content.Headers.ContentType.MediaType = "application/json";
            return await client.PostAsync(BaseUrl + "/Bonus/ResendRequest", content);
        }

        public async Task<HttpResponseMessage> PassRequest(
        Guid UserId,
        Guid RequestId,
        string Message
        )
        {
            if (UserId == Guid.Empty || RequestId == Guid.Empty)
            {
                throw new ArgumentNullException();
            }

            // The request id is sent under the key RequestSerialNumberId, and a null Message
            // becomes "". The same shape is used by CancelRequest, ReturnRequest and, without
            // Message, CheckSample.
            var obj = new
            {
                UserId = UserId,
                RequestSerialNumberId = RequestId,
                Message = Message ?? string.Empty
            };

            var JSON = JsonConvert.SerializeObject(obj);
            var content = new StringContent(JSON, Encoding.UTF8, "application/json");
            content.Headers.Add(Header, ApiKey);
            content.Headers.ContentType.MediaType = "application/json";
            return await client.PostAsync(BaseUrl + "/Bonus/PassRequest", content);
        }


        /// <summary>
        /// Same body and checks as PassRequest, posted to the CancelRequest route. The response is
        /// returned unchecked.
        /// </summary>
        public async Task<HttpResponseMessage> CancelRequest(
      Guid UserId,
      Guid RequestId,
      string Message
        )
        {
            if (UserId == Guid.Empty || RequestId == Guid.Empty)
            {
                throw new ArgumentNullException();
            }

            var obj = new
            {
                UserId = UserId,
                RequestSerialNumberId = RequestId,
                Message = Message ?? string.Empty
            };

            var JSON = JsonConvert.SerializeObject(obj);
            var content = new StringContent(JSON, Encoding.UTF8, "application/json");
            content.Headers.Add(Header, ApiKey);
            content.Headers.ContentType.MediaType = "application/json";
            return await client.PostAsync(BaseUrl + "/Bonus/CancelRequest", content);
        }


        /// <summary>
        /// Same body and checks as PassRequest, posted to the ReturnRequest route.
        /// </summary>
        public async Task<HttpResponseMessage> ReturnRequest(
        Guid UserId, Guid RequestId, string Message
        )
        {
            if (UserId == Guid.Empty || RequestId == Guid.Empty)
            {
                throw new ArgumentNullException();
            }

            var obj = new
            {
                UserId = UserId,
                RequestSerialNumberId = RequestId,
                Message = Message ?? string.Empty
            };

            var JSON = JsonConvert.SerializeObject(obj);
            var content = new StringContent(JSON, Encoding.UTF8, "application/json");
            content.Headers.Add(Header, ApiKey);
            content.Headers.ContentType.MediaType = "application/json";
            return await client.PostAsync(BaseUrl + "/Bonus/ReturnRequest", content);
        }


        /// <summary>
        /// Sends only the user and the request id, with no Message field.
        /// </summary>
        public async Task<HttpResponseMessage> CheckSample(
        Guid UserId,
        Guid RequestId
        )
        {
            if (UserId == Guid.Empty || RequestId == Guid.Empty)
            {
                throw new ArgumentNullException();
            }

            var obj = new
            {
                UserId = UserId,
                RequestSerialNumberId = RequestId
            };

            var JSON = JsonConvert.SerializeObject(obj);
            var content = new StringContent(JSON, Encoding.UTF8, "application/json");
            content.Headers.Add(Header, ApiKey);
            content.Headers.ContentType.MediaType = "application/json";
            return await client.PostAsync(BaseUrl + "/Bonus/CheckSample", content);
        }

        /// <summary>
        /// The 200 reply body is decoded as a JSON boolean, so a body of true gives true. Any other
        /// status throws HttpRequestException.
        /// </summary>
        public async Task<bool> HasNewForLeader(Guid UserId, Guid TeamId)
        {
            if (UserId == Guid.Empty || TeamId == Guid.Empty)
            {
                throw new ArgumentNullException();
            }

            var Json = JsonConvert.SerializeObject(new { UserId = UserId, TeamId = TeamId });
            var content = new StringContent(Json, Encoding.UTF8, "application/json");
            content.Headers.Add(Header, ApiKey);
            content.Headers.ContentType.MediaType = "application/json";
            var responseMessage = await client.PostAsync(BaseUrl + "/Bonus/HasNewForLeader", content);
            if (responseMessage.StatusCode == HttpStatusCode.OK)
            {
                var result = await responseMessage.Content.ReadAsStringAsync();
                return JsonConvert.DeserializeObject<bool>(result);
            }
            else
            {
                throw new HttpRequestException("status=" + responseMessage.StatusCode.ToString());
            }
        }

        /// <summary>
        /// Same as HasNewForLeader but posted to the member route.
        /// </summary>
        public async Task<bool> HasNewForMember(Guid UserId, Guid TeamId)
        {
            if (UserId == Guid.Empty || TeamId == Guid.Empty)
            {
                throw new ArgumentNullException();
            }

            var Json = JsonConvert.SerializeObject(new { UserId = UserId, TeamId = TeamId });
            var content = new StringContent(Json, Encoding.UTF8, "application/json");
            content.Headers.Add(Header, ApiKey);
            content.Headers.ContentType.MediaType = "application/json";
            var responseMessage = await client.PostAsync(BaseUrl + "/Bonus/HasNewForMember", content);
            if (responseMessage.StatusCode == HttpStatusCode.OK)
            {
                var result = await responseMessage.Content.ReadAsStringAsync();
                return JsonConvert.DeserializeObject<bool>(result);
            }
            else
            {
                throw new HttpRequestException("status=" + responseMessage.StatusCode.ToString());
            }
        }

        /// <summary>
        /// One entry of the array sent by MarkReadForLeader and MarkReadForMember. Property names,
        /// including ReqestId as spelled, become the JSON keys.
        /// </summary>
        public class MarkReadArg
        {
            public Guid UserId { get; set; }
            public Guid TeamId { get; set; }
            public Guid OrganizationId { get; set; }
            public Guid ReqestId { get; set; }
        }

        /// <summary>
        /// The whole collection is serialized as a JSON array. An empty collection passes the null
        /// check and is sent as [].
        /// </summary>
        public async Task<HttpResponseMessage> MarkReadForLeader(IEnumerable<MarkReadArg> model)
        {
            if (model==null)
            {
                throw new ArgumentNullException();
            }

            var content = new StringContent(JsonConvert.SerializeObject(model), Encoding.UTF8, "application/json");
            content.Headers.Add(Header, ApiKey);
            content.Headers.ContentType.MediaType = "application/json";
            return await client.PostAsync(BaseUrl + "/Bonus/MarkReadForLeader", content);
        }

        /// <summary>
        /// Same as MarkReadForLeader, posted to the member route.
        /// </summary>
        public async Task<HttpResponseMessage> MarkReadForMember(IEnumerable<MarkReadArg> model)
        {
            if (model == null)
            {
                throw new ArgumentNullException();
            }

            var content = new StringContent(JsonConvert.SerializeObject(model), Encoding.UTF8, "application/json");
            content.Headers.Add(Header, ApiKey);
            content.Headers.ContentType.MediaType = "application/json";
            return await client.PostAsync(BaseUrl + "/Bonus/MarkReadForMember", content);
        }

    }
}
