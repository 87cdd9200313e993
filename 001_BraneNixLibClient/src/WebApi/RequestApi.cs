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
    /// <summary>
    /// Client for the /Request endpoints: request routes, their questionnaires, requests sent with
    /// answers, and the member and organization lists. The state changes, new marks and read marks
    /// are the /Bonus calls it inherits. Every call is a JSON POST with the access key on the
    /// content, as in BonusApi.
    /// </summary>
    public class RequestApi : BonusApi
    {
        public RequestApi(string BaseUrl, string ApiKey) : base(BaseUrl, ApiKey)
        {
        }

        /// <summary>
        /// Posts the object as JSON and reads a 200 body as T. Any other status throws
        /// HttpRequestException with the status in its message.
        /// </summary>
        async Task<T> Post<T>(string Path, object obj)
        {
            var JSON = JsonConvert.SerializeObject(obj);
            var content = new StringContent(JSON, Encoding.UTF8, "application/json");
            content.Headers.Add(Header, ApiKey);
            content.Headers.ContentType.MediaType = "application/json";
            var responseMessage = await client.PostAsync(BaseUrl + Path, content);
            if (responseMessage.StatusCode == HttpStatusCode.OK)
            {
                var result = await responseMessage.Content.ReadAsStringAsync();
                return JsonConvert.DeserializeObject<T>(result);
            }
            else
            {
                throw new HttpRequestException(string.Format("status={0}", responseMessage.StatusCode));
            }
        }

        /// <summary>
        /// The routes the user can send a request on: those of the organizations the user belongs to.
        /// </summary>
        public async Task<IEnumerable<RequestRouteModel>> GetRequestRoutes(Guid UserId)
        {
            if (UserId == Guid.Empty)
            {
                throw new ArgumentNullException();
            }

            return await Post<IEnumerable<RequestRouteModel>>("/Request/GetRequestRoutes", new { UserId = UserId });
        }

        /// <summary>
        /// The user's routes that take a catch with this QR code; empty when none does.
        /// </summary>
        public async Task<IEnumerable<RequestRouteModel>> GetRequestRoutesWithQR(Guid UserId, string QRCode)
        {
            if (UserId == Guid.Empty)
            {
                throw new ArgumentNullException();
            }

            return await Post<IEnumerable<RequestRouteModel>>("/Request/GetRequestRoutesWithQR", new { UserId = UserId, QRCode = QRCode ?? string.Empty });
        }

        /// <summary>
        /// The questionnaire of a route for an organization. A route without one comes back with an
        /// empty SectionList.
        /// </summary>
        public async Task<RequestExtentionScheme> GetEnqueteList(Guid OrganizationId, Guid RoutePatternId)
        {
            if (RoutePatternId == Guid.Empty)
            {
                throw new ArgumentNullException();
            }

            return await Post<RequestExtentionScheme>("/Request/GetEnqueteList", new { OrganizationId = OrganizationId, RoutePatternId = RoutePatternId });
        }

        /// <summary>
        /// The questionnaire of a sent request with its answers. WithAnswers true gives the answers as
        /// they were sent (to show them); false gives the route's questionnaire as it stands, filled
        /// with the earlier answers (to answer again on a resend).
        /// </summary>
        public async Task<ResendEnqueteList> ResendGetEnqueteList(Guid UserId, Guid RequestId, bool WithAnswers)
        {
            if (UserId == Guid.Empty || RequestId == Guid.Empty)
            {
                throw new ArgumentNullException();
            }

            return await Post<ResendEnqueteList>("/Request/ResendGetEnqueteList", new { UserId = UserId, RequestId = RequestId, WithAnswers = WithAnswers });
        }

        /// <summary>
        /// Checks a request before it is sent. The answer is in SerialNo: "OK" when it can be sent,
        /// otherwise "ERR:" followed by the reason.
        /// </summary>
        public async Task<SendRequestResult> SendRequestCheck(
            Guid UserId,
            Guid OrganizationId,
            Guid DiaryId,
            Guid RoutePatternId,
            int TaskBranchNo,
            string QRCode,
            string Message,
            Guid RootOrganization
            )
        {
            if (UserId == Guid.Empty || OrganizationId == Guid.Empty || DiaryId == Guid.Empty || RoutePatternId == Guid.Empty)
            {
                throw new ArgumentNullException();
            }

            var obj = new
            {
                UserId = UserId,
                OrganizationId = OrganizationId,
                DiaryId = DiaryId,
                RoutePatternId = RoutePatternId,
                TaskBranchNo = TaskBranchNo,
                QRCode = QRCode ?? string.Empty,
                Message = Message ?? string.Empty,
                RootOrganization = RootOrganization,
            };

            return await Post<SendRequestResult>("/Request/SendRequestCheck", obj);
        }

        /// <summary>
        /// Sends a request with the questionnaire answers. SerialNo is the serial number the server
        /// assigns, or "ERR:" followed by the reason when the request is refused.
        /// </summary>
        public async Task<SendRequestResult> SendRequestWithEnquete(
            Guid UserId,
            Guid OrganizationId,
            Guid DiaryId,
            Guid RoutePatternId,
            int TaskBranchNo,
            string QRCode,
            string Message,
            Guid RootOrganization,
            IEnumerable<RequestExtentionScheme.Section> EnqueteList
            )
        {
            if (UserId == Guid.Empty || OrganizationId == Guid.Empty || DiaryId == Guid.Empty || RoutePatternId == Guid.Empty)
            {
                throw new ArgumentNullException();
            }

            var obj = new
            {
                UserId = UserId,
                OrganizationId = OrganizationId,
                DiaryId = DiaryId,
                RoutePatternId = RoutePatternId,
                TaskBranchNo = TaskBranchNo,
                QRCode = QRCode ?? string.Empty,
                Message = Message ?? string.Empty,
                RootOrganization = RootOrganization,
                EnqueteList = EnqueteList ?? new List<RequestExtentionScheme.Section>(),
            };

            return await Post<SendRequestResult>("/Request/SendRequestWithEnquete", obj);
        }

        /// <summary>
        /// Sends a returned request again with new answers. Like ResendRequest, the raw response is
        /// returned; on refusal its body holds the reason.
        /// </summary>
        public async Task<HttpResponseMessage> ResendRequestWithEnquete(
            Guid UserId,
            Guid RequestId,
            string QRCode,
            string Message,
            IEnumerable<RequestExtentionScheme.Section> EnqueteList
            )
        {
            if (UserId == Guid.Empty || RequestId == Guid.Empty)
            {
                throw new ArgumentNullException();
            }

            var obj = new
            {
                UserId = UserId,
                RequestId = RequestId,
                QRCode = QRCode ?? string.Empty,
                Message = Message ?? string.Empty,
                EnqueteList = EnqueteList ?? new List<RequestExtentionScheme.Section>(),
            };

            var JSON = JsonConvert.SerializeObject(obj);
            var content = new StringContent(JSON, Encoding.UTF8, "application/json");
            content.Headers.Add(Header, ApiKey);
            content.Headers.ContentType.MediaType = "application/json";
            return await client.PostAsync(BaseUrl + "/Request/ResendRequestWithEnquete", content);
        }

        /// <summary>
        /// The user's requests created between From and To, each with its diary. An empty
        /// OrganizationId means the requests to every organization.
        /// </summary>
        public async Task<IEnumerable<RequestTaskModel>> MyList(Guid UserId, Guid OrganizationId, DateTime From, DateTime To)
        {
            if (UserId == Guid.Empty)
            {
                throw new ArgumentNullException();
            }

            var obj = new
            {
                UserId = UserId,
                OrganizationId = OrganizationId,
                From = From,
                To = To,
            };

            return await Post<IEnumerable<RequestTaskModel>>("/Request/MyList", obj);
        }

        /// <summary>
        /// The requests to the organizations the user leads, created between From and To, newest
        /// first: Limit rows after skipping Offset. Status 0 takes every state, otherwise the states
        /// whose BonusRequestStatus bits are in Status.
        /// </summary>
        public async Task<IEnumerable<RequestTaskModel>> OrganizationList(Guid UserId, DateTime From, DateTime To, int Limit, int Offset, int Status)
        {
            if (UserId == Guid.Empty)
            {
                throw new ArgumentNullException();
            }

            var obj = new
            {
                UserId = UserId,
                From = From,
                To = To,
                Limit = Limit,
                Offset = Offset,
                Status = Status,
            };

            return await Post<IEnumerable<RequestTaskModel>>("/Request/OrganizationList", obj);
        }
    }
}
