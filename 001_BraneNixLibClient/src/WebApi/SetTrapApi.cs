/*
 * Wraps four POST endpoints under the DiarySetTrap path of a remote web API as async client
 * methods. Each method packs its arguments into one of the nested argument classes, serializes it
 * to JSON with Newtonsoft, and attaches the access key as a header on the request content. It
 * posts to BaseUrl plus a fixed path through a single HttpClient shared by every instance, and
 * deserializes the body only on status 200. The remaining nested classes carry members of an
 * organization and expose the same Serialize and Deserialize pair.
 */
using BraneNix.Lib.Client.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace BraneNix.Lib.Client.WebApi
{
    /// <summary>
    /// Holds the base address and access key per instance, while the HttpClient underneath is
    /// static and reused across instances.
    /// </summary>
    public class SetTrapApi
    {
        /// <summary>
        /// Header name under which ApiKey travels on every request, placed on the content headers
        /// rather than the request headers.
        /// </summary>
        private const string Header = "BRANENIX-ACCESS-KEY";

        /// <summary>
        /// Prefix for every endpoint path; the paths below start with "/", so a BaseUrl of "base"
        /// gives "base/DiarySetTrap/LinkSetTrap".
        /// </summary>
        private string BaseUrl;
        /// <summary>
        /// Sent unchanged as the value of the Header entry on each call.
        /// </summary>
        private string ApiKey;
        //↓最適化
        private static HttpClient client = null;

        //コンストラクタ
        public SetTrapApi(string BaseUrl, string ApiKey)
        {
            this.BaseUrl = BaseUrl;
            this.ApiKey = ApiKey;
            // Only the first construction creates the client; later instances keep it, so BaseUrl
            // and ApiKey are never stored on the client itself and are applied per request
            // instead.
            if (client == null)
            {
                client = new HttpClient();
            }
        }
        /// <summary>
        /// 仕掛けギャラリー取得Api
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="DiaryId"></param>
        /// <returns></returns>
        public async Task<SetTrapGalleryModel> GetLinkSetTrap(Guid userId, Guid DiaryId)
        {
            // Only userId is checked here; an empty DiaryId is still sent. The exception carries
            // no parameter name.
            if (userId == Guid.Empty)
            {
                throw new ArgumentNullException();
            }
            // With no naming settings passed, the JSON keeps the property names as written, for
            // example {"userId":"…","diaryId":"…"}.
            HttpContent content
                = new StringContent(
                      SetTrapApi.SetTrapArg.Serialize(
                      new SetTrapArg()
                      {
                          userId = userId,
                          diaryId = DiaryId
                      }));
            // StringContent has already created its own headers, so the key is appended to them;
            // each call builds new content, so the header is never added twice.
            content.Headers.Add(Header, ApiKey);
            // StringContent starts as text/plain with a UTF-8 charset; only the media type is
            // replaced, so the charset stays on the Content-Type.
            content.Headers.ContentType.MediaType = "application/json";

            // Sends a POST, even though this is a read, because the arguments travel as a JSON
            // body.
            var result = await client.PostAsync(BaseUrl + "/DiarySetTrap/LinkSetTrap", content);

            // Any status other than 200, including other 2xx codes, falls through to the exception
            // below.
            if (result.StatusCode == HttpStatusCode.OK)
            {
                return JsonConvert.DeserializeObject<SetTrapGalleryModel>(await result.Content.ReadAsStringAsync());
            }

            // The enum name goes into the message, so a 404 reads "status=NotFound"; the response
            // body is not read.
            throw new HttpRequestException("status=" + result.StatusCode.ToString());
        }
        /// <summary>
        /// とらっぷ引っ掛かり数ギャラリー取得Api
        /// </summary>
        /// <param name="loginUserId"></param>
        /// <param name="userIdList"></param>
        /// <param name="lastUpdate"></param>
        /// <returns></returns>
        public async Task<List<SetTrapGalleryModel>> GetLinkSetTrapList(Guid loginUserId, List<Guid> userIdList, DateTime lastUpdate)
        {
            // An empty list is rejected before any request is made; a null list fails on Count
            // first with a null-reference error.
            if (userIdList.Count == 0)
            {
                throw new ArgumentNullException();
            }
            // lastUpdate is passed to the server as a DateTime in Newtonsoft's default ISO form,
            // together with the login user and the id list.
            HttpContent content
                = new StringContent(
                      SetTrapApi.SetTrapListArg.Serialize(
                      new SetTrapListArg()
                      {
                          loginUserId = loginUserId,
                          userIdList = userIdList,
                          lastUpdate = lastUpdate
                      }));
            content.Headers.Add(Header, ApiKey);
            content.Headers.ContentType.MediaType = "application/json";

            // Same header, content-type and status handling as GetLinkSetTrap; only the path and
            // the result type differ.
            var result = await client.PostAsync(BaseUrl + "/DiarySetTrap/GetLinkSetTrapList", content);

            if (result.StatusCode == HttpStatusCode.OK)
            {
                // The body is read as a JSON array; an empty array yields an empty list.
                return JsonConvert.DeserializeObject<List<SetTrapGalleryModel>>(await result.Content.ReadAsStringAsync());
            }

            throw new HttpRequestException("status=" + result.StatusCode.ToString());
        }

        /// <summary>
        /// とらっぷ引っ掛かり自分&所属団体ほか数ギャラリー取得Api
        /// </summary>
        /// <param name="loginUserId"></param>
        /// <returns></returns>
        public async Task<List<Guid>> GetLinkUsersList(Guid loginUserId)
        {
            // Reuses SetTrapListArg with only loginUserId set, so userIdList is serialized as null
            // and lastUpdate as "0001-01-01T00:00:00". No check is made on loginUserId.
            HttpContent content
                = new StringContent(
                      SetTrapApi.SetTrapListArg.Serialize(
                      new SetTrapListArg()
                      {
                          loginUserId = loginUserId,
                      }));
            content.Headers.Add(Header, ApiKey);
            content.Headers.ContentType.MediaType = "application/json";

            // Returns only user ids; callers that need the details pass them on, for example to
            // GetLinkSetTrapList.
            var result = await client.PostAsync(BaseUrl + "/DiarySetTrap/GetLinkUsersList", content);

            if (result.StatusCode == HttpStatusCode.OK)
            {
                return JsonConvert.DeserializeObject<List<Guid>>(await result.Content.ReadAsStringAsync());
            }

            throw new HttpRequestException("status=" + result.StatusCode.ToString());
        }
        /// <summary>
        ///　仕掛け連動して表示する他の日記データ（親子の場合）取得Api
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="workDiaryId"></param>
        /// <returns></returns>
        public async Task<List<TrapWorkDiaryModel>> GetWorkDiary(Guid userId, Guid  workDiaryId)
        {
            // Both ids must be non-empty; either one being Guid.Empty stops the call before any
            // request is built.
            if (userId == Guid.Empty || workDiaryId == Guid.Empty )
            {
                throw new ArgumentNullException();
            }
            HttpContent content
                = new StringContent(
                      SetTrapApi.WorkDiaryArg.Serialize(
                      new WorkDiaryArg()
                      {
                          userId = userId,
                          workDiaryId = workDiaryId,
                      }));
            content.Headers.Add(Header, ApiKey);
            content.Headers.ContentType.MediaType = "application/json";

            // The method name and the endpoint path differ (GetWorkDiary posts to
            // GetLinkWorkDiary), so search by path when tracing server code.
            var result = await client.PostAsync(BaseUrl + "/DiarySetTrap/GetLinkWorkDiary", content);

            if (result.StatusCode == HttpStatusCode.OK)
            {
                return JsonConvert.DeserializeObject<List<TrapWorkDiaryModel>>(await result.Content.ReadAsStringAsync());
            }

            throw new HttpRequestException("status=" + result.StatusCode.ToString());
        }

        /// <summary>
        /// Request body for GetLinkSetTrap; the property names are the JSON keys the server reads,
        /// so renaming them changes the wire format.
        /// </summary>
        public class SetTrapArg
        {
            /// <summary>
            /// ユーザーId
            /// </summary>
            public Guid userId { get; set; }
            /// <summary>
            /// 日伝Id
            /// </summary>
            public Guid diaryId { get; set; }
            /// <summary>
            /// Serialize
            /// </summary>
            /// <param name="Src">Serialize する SetTrapApi.SetTrapArg オブジェクト</param>
            /// <returns>SetTrapApi.SetTrapArg が serialize された文字列</returns>
            public static string Serialize(SetTrapApi.SetTrapArg Src)
            {
                return JsonConvert.SerializeObject(Src);
            }
            /// <summary>
            /// Deserialize
            /// </summary>
            /// <param name="Src">Deserialize する SetTrapApi.SetTrapArg オブジェクト</param>
            /// <returns>SetTrapApi.SetTrapArg がdeserialize された文字列</returns>
            public static SetTrapApi.SetTrapArg Deserialize(string Src)
            {
                return JsonConvert.DeserializeObject<SetTrapApi.SetTrapArg>(Src);
            }
        }
        /// <summary>
        /// Request body shared by GetLinkSetTrapList and GetLinkUsersList; properties a caller
        /// leaves unset are still written out with their default values.
        /// </summary>
        public class SetTrapListArg
        {
            /// <summary>
            /// ログインユーザーId
            /// </summary>
            public Guid loginUserId { get; set; }
            /// <summary>
            /// ユーザーIdリスト
            /// </summary>
            public List<Guid> userIdList { get; set; }
            /// <summary>
            /// 前回の更新日時
            /// </summary>
            public DateTime lastUpdate { get; set; }
            /// <summary>
            /// Serialize
            /// </summary>
            /// <param name="Src">Serialize する SetTrapApi.SetTrapListArg オブジェクト</param>
            /// <returns>SetTrapApi.SetTrapListArg が serialize された文字列</returns>
            public static string Serialize(SetTrapApi.SetTrapListArg Src)
            {
                return JsonConvert.SerializeObject(Src);
            }
            /// <summary>
            /// Deserialize
            /// </summary>
            /// <param name="Src">Deserialize する SetTrapApi.SetTrapListArg オブジェクト</param>
            /// <returns>SetTrapApi.SetTrapListArg がdeserialize された文字列</returns>
            public static SetTrapApi.SetTrapListArg Deserialize(string Src)
            {
                return JsonConvert.DeserializeObject<SetTrapApi.SetTrapListArg>(Src);
            }
        }
        /// <summary>
        /// Request body for GetWorkDiary, with the same JSON-key rule as the other argument
        /// classes.
        /// </summary>
        public class WorkDiaryArg
        {
            public Guid userId { get; set; }

            public Guid workDiaryId { get; set; }

            /// <summary>
            /// Serialize
            /// </summary>
            /// <param name="Src">Serialize する SetTrapApi.WorkDiaryArg オブジェクト</param>
            /// <returns>SetTrapApi.WorkDiaryArg が serialize された文字列</returns>
            public static string Serialize(SetTrapApi.WorkDiaryArg Src)
            {
                return JsonConvert.SerializeObject(Src);
            }
            /// <summary>
            /// Deserialize
            /// </summary>
            /// <param name="Src">Deserialize する SetTrapApi.WorkDiaryArg オブジェクト</param>
            /// <returns>SetTrapApi.WorkDiaryArgがdeserialize された文字列</returns>
            public static SetTrapApi.WorkDiaryArg Deserialize(string Src)
            {
                return JsonConvert.DeserializeObject<SetTrapApi.WorkDiaryArg>(Src);
            }
        }
        /// <summary>
        /// A member of an organization with display names and a numeric role; none of the methods
        /// above produce it, so it is filled only through Deserialize or DeserializeList.
        /// </summary>
        public class OrganizationMemberModel
        {
            /// <summary>
            /// Serialized under its Pascal-case name, unlike the camel-case keys of the argument
            /// classes.
            /// </summary>
            public Guid UserId { get; set; }
            public string Nickname { get; set; }
            public string RealName { get; set; }
            /// <summary>
            /// ※ソースコード中の名称とは異なるので注意。
            /// </summary>
            public byte Role { get; set; }

            /// <summary>
            /// Serialize
            /// </summary>
            /// <param name="Src">Serialize する SetTrapApi.OrganizationMemberModel オブジェクト</param>
            /// <returns>SetTrapApi.OrganizationMemberModel が serialize された文字列</returns>
            public static string Serialize(SetTrapApi.OrganizationMemberModel Src)
            {
                return JsonConvert.SerializeObject(Src);
            }
            /// <summary>
            /// Deserialize
            /// </summary>
            /// <param name="Src">Deserialize する SetTrapApi.OrganizationMemberModel オブジェクト</param>
            /// <returns>SetTrapApi.OrganizationMemberModel がdeserialize された文字列</returns>
            public static SetTrapApi.OrganizationMemberModel Deserialize(string Src)
            {
                return JsonConvert.DeserializeObject<SetTrapApi.OrganizationMemberModel>(Src);
            }

            /// <summary>
            /// DeserializeList
            /// </summary>
            /// <param name="Src">Deserialize する SetTrapApi.OrganizationMemberModel コレクション</param>
            /// <returns>SetTrapApi.OrganizationMemberModel がdeserialize されたコレクション</returns>
            public static IEnumerable<SetTrapApi.OrganizationMemberModel> DeserializeList(string Src)
            {
                // Expects a JSON array; the result is typed as IEnumerable but is materialized by
                // Newtonsoft, so it can be enumerated more than once.
                return JsonConvert.DeserializeObject<IEnumerable<SetTrapApi.OrganizationMemberModel>>(Src);
            }
        }
        /// <summary>
        /// Fuller membership record with organization, ordering, role, timestamps and user name;
        /// like OrganizationMemberModel, it moves only through its own Serialize and Deserialize
        /// methods.
        /// </summary>
        public class OrganizationMemberDBModel
        {
            public Guid OrganizationId { get; set; }

            public Guid UserId { get; set; }

            /// <summary>
            /// Plain integer; nothing in this class sorts by it or checks its range.
            /// </summary>
            public int Order { get; set; }

            /// <summary>
            /// ※ソースコード中の名称とは異なるので注意。
            /// </summary>
            public byte RoleFlg { get; set; }

            public DateTime CreatedTime { get; set; }
            public DateTime LastUpdatedTime { get; set; }

            /// <summary>
            /// Nullable, unlike the other timestamps, so a missing or null JSON value comes back as
            /// null rather than DateTime.MinValue.
            /// </summary>
            public DateTime? DeletedTime { get; set; }

            public DateTime DataTimestamp { get; set; }

            public string OrganizationName { get; set; }

            /// <summary>
            /// 自治会・町内会の場合にのみ有効
            /// </summary>
            public bool AutonomyRole { get; set; }

            /// <summary>
            /// ユーザー名
            /// </summary>
            public string UserName { get; set; }

            /// <summary>
            /// Serialize
            /// </summary>
            /// <param name="Src">Serialize する SetTrapApi.OrganizationMemberDBModel オブジェクト</param>
            /// <returns>SetTrapApi.OrganizationMemberDBModel が serialize された文字列</returns>
            public static string Serialize(SetTrapApi.OrganizationMemberDBModel Src)
            {
                return JsonConvert.SerializeObject(Src);
            }
            /// <summary>
            /// Deserialize
            /// </summary>
            /// <param name="Src">Deserialize する SetTrapApi.OrganizationMemberDBModel オブジェクト</param>
            /// <returns>SetTrapApi.OrganizationMemberDBModel がdeserialize された文字列</returns>
            public static SetTrapApi.OrganizationMemberDBModel Deserialize(string Src)
            {
                return JsonConvert.DeserializeObject<SetTrapApi.OrganizationMemberDBModel>(Src);
            }

            /// <summary>
            /// DeserializeList
            /// </summary>
            /// <param name="Src">Deserialize する SetTrapApi.OrganizationMemberDBModel コレクション</param>
            /// <returns>SetTrapApi.OrganizationMemberDBModel がdeserialize されたコレクション</returns>
            public static IEnumerable<SetTrapApi.OrganizationMemberDBModel> DeserializeList(string Src)
            {
                // Same array handling as OrganizationMemberModel.DeserializeList, for this record
                // type.
                return JsonConvert.DeserializeObject<IEnumerable<SetTrapApi.OrganizationMemberDBModel>>(Src);
            }
        }
    }
}
