/*
 * Client for the organization endpoints: registering a member, checking leader status, reading
 * role entries, loading several kinds of organization list and listing members. Each call
 * validates its Guid and string inputs, wraps them in a small nested argument class whose static
 * Serialize emits JSON, and posts it as StringContent. The request carries the access key header
 * and has its media type forced to application/json. A 200 reply is parsed and any other status
 * throws HttpRequestException, except RegisterMember, which returns the raw response. As in the
 * other WebApi classes, a static HttpClient is created by the first instance and shared by every
 * later one.
 */
using BraneNix.Lib.Client.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace BraneNix.Lib.Client.WebApi
{
    public class OrganizationApi
    {

        #region HttpComm

        private const string Header = "BRANENIX-ACCESS-KEY";
        private string BaseUrl;
        private string ApiKey;

        /// <summary>
        /// Shared by all OrganizationApi instances; each instance only supplies its own BaseUrl and
        /// ApiKey when composing requests.
        /// </summary>
        private static HttpClient client;
        public OrganizationApi(string BaseUrl, string ApiKey)
        {
            this.BaseUrl = BaseUrl;
            this.ApiKey = ApiKey;
            if (client == null)
            {
                client = new HttpClient();
            }
        }

        #endregion HttpComm

        #region 发送注册请求

        /// <summary>
        /// Request body for RegisterMember; its four property names are the JSON keys the server
        /// receives.
        /// </summary>
        public class RegisterArg
        {

            public Guid UserId { get; set; }
            public string ManageCode { get; set; }
            public string Key { get; set; }
            public string Realname { get; set; }

            public static string Serialize(RegisterArg Src)
            {
                return JsonConvert.SerializeObject(Src);
            }
            public static RegisterArg Deserialize(string Src)
            {
                return JsonConvert.DeserializeObject<RegisterArg>(Src);
            }
        }

        public async Task<HttpResponseMessage> RegisterMember(Guid UserId, string ManageCode, string Key, string Realname)
        {
            // All four inputs are required; a whitespace-only string counts as missing, and any
            // failure throws ArgumentNullException without a parameter name.
            if (UserId == Guid.Empty || string.IsNullOrWhiteSpace(ManageCode) || string.IsNullOrWhiteSpace(Key) || string.IsNullOrWhiteSpace(Realname))
            {
                throw new ArgumentNullException();
            }
            var RegisterContent = new RegisterArg
            {
                UserId = UserId,
                ManageCode = ManageCode,
                Key = Key,
                Realname = Realname
            };
            // The single-argument StringContent constructor labels the body text/plain with UTF-8,
            // which is why the media type is overwritten two lines below; without that step the
            // server would receive it as plain text.
            var httpContent = new StringContent(RegisterArg.Serialize(RegisterContent));
            httpContent.Headers.Add(Header, ApiKey);
            httpContent.Headers.ContentType.MediaType = "application/json";
            // The response status is not checked; callers must read StatusCode themselves.
            return await client.PostAsync(BaseUrl + "/Organization/RegisterMember", httpContent);
        }

        #endregion 发送注册请求

        /// <summary>
        /// Single-field request body used by UserIsLeader, UserRoleFlg and the three
        /// organization-list calls.
        /// </summary>
        public class UserArg
        {
            public Guid UserId { get; set; }
            public static string Serialize(UserArg Src)
            {
                return JsonConvert.SerializeObject(Src);
            }
            public static UserArg Deserialize(string Src)
            {
                return JsonConvert.DeserializeObject<UserArg>(Src);
            }
        }

        /// <summary>
        /// Adds OrganizationId to UserArg, so its serialized body holds both UserId and
        /// OrganizationId; its static Serialize and Deserialize hide the base versions so each
        /// works with the derived type.
        /// </summary>
        public class OrganizationArg : UserArg
        {
            public Guid OrganizationId { get; set; }
            public static string Serialize(OrganizationArg Src)
            {
                return JsonConvert.SerializeObject(Src);
            }
            public static new OrganizationArg Deserialize(string Src)
            {
                return JsonConvert.DeserializeObject<OrganizationArg>(Src);
            }
        }

        /// <summary>
        /// Requires a non-empty UserId and posts it alone in a UserArg body.
        /// </summary>
        public async Task<bool> UserIsLeader(Guid UserId)
        {
            if (UserId == Guid.Empty)
            {
                throw new ArgumentNullException();
            }
            var RegisterContent = new UserArg
            {
                UserId = UserId
            };
            var httpContent = new StringContent(UserArg.Serialize(RegisterContent));
            httpContent.Headers.Add(Header, ApiKey);
            httpContent.Headers.ContentType.MediaType = "application/json";
            var response = await client.PostAsync(BaseUrl + "/Organization/UserIsLeader", httpContent);
            if (response.StatusCode == System.Net.HttpStatusCode.OK)
            {
                // The body is read as text and compared after lowercasing, so true or True yields
                // true, while anything else, including false, an empty body or a quoted "true",
                // yields false.
                return (await response.Content.ReadAsStringAsync()).ToLower() == "true";
            }
            else
            {
                throw new HttpRequestException("status=" + response.StatusCode.ToString());
            }
        }

        #region 取得用户角色标志

        //角色标志
        public class OrganizationMemberDBModel
        {
            public Guid OrganizationId { get; set; }
            public Guid UserId { get; set; }
            public int Order { get; set; }
            public byte RoleFlg {
                get;
                set;
            }
            public DateTime CreatedTime { get; set; }
            public DateTime LastUpdatedTime { get; set; }
            public DateTime? DeletedTime { get; set; }
            public DateTime DataTimestamp { get; set; }

            public string OrganizationName { get; set; }
            public bool AutonomyRole { get; set; }
            public string UserName { get; set; }
            public static string Serialize(OrganizationMemberDBModel Src)
            {
                return JsonConvert.SerializeObject(Src);
            }
            public static OrganizationMemberDBModel Deserialize(string Src)
            {
                return JsonConvert.DeserializeObject<OrganizationMemberDBModel>(Src);
            }
            /// <summary>
            /// Parses a JSON array into the item type; Newtonsoft materializes the IEnumerable
            /// target as a List.
            /// </summary>
            public static IEnumerable<OrganizationMemberDBModel> DeserializeList(string Src)
            {
                return JsonConvert.DeserializeObject<IEnumerable<OrganizationMemberDBModel>>(Src);
            }
        }

        //取得用户角色标志
        public async Task<List<OrganizationMemberDBModel>> UserRoleFlg(Guid UserId)
        {
            if (UserId == Guid.Empty)
            {
                throw new ArgumentNullException();
            }
            var RegisterContent = new UserArg
            {
                UserId = UserId
            };
            var httpContent = new StringContent(UserArg.Serialize(RegisterContent));
            httpContent.Headers.Add(Header, ApiKey);
            httpContent.Headers.ContentType.MediaType = "application/json";
            var response = await client.PostAsync(BaseUrl + "/Organization/UserRoleFlg", httpContent);
            if (response.StatusCode == System.Net.HttpStatusCode.OK)
            {
                // Parses straight into a List rather than through DeserializeList, so callers get
                // an indexable list; a body of JSON null gives null rather than an empty list.
                return JsonConvert.DeserializeObject<List<OrganizationMemberDBModel>>(await response.Content.ReadAsStringAsync());
            }
            else
            {
                throw new HttpRequestException("status=" + response.StatusCode.ToString());
            }
        }

        #endregion 取得用户角色标志

        #region  载入所属组织列表

        /// <summary>
        /// The request carries only UserId, so the choice of organizations returned rests entirely
        /// with the server route.
        /// </summary>
        public async Task<IEnumerable<OrganizationModel>> LoadOrganizationList(Guid UserId)
        {
            if (UserId == Guid.Empty)
            {
                throw new ArgumentNullException();
            }
            var RegisterContent = new UserArg
            {
                UserId = UserId
            };
            var httpContent = new StringContent(UserArg.Serialize(RegisterContent));
            httpContent.Headers.Add(Header, ApiKey);
            httpContent.Headers.ContentType.MediaType = "application/json";
            var response = await client.PostAsync(BaseUrl + "/Organization/LoadOrganizationList", httpContent);
            if (response.StatusCode == System.Net.HttpStatusCode.OK)
            {
                // Parsing is delegated to OrganizationModel.DeserializeList from the Model
                // namespace.
                return OrganizationModel.DeserializeList(await response.Content.ReadAsStringAsync());
            }
            else
            {
                throw new HttpRequestException("status=" + response.StatusCode.ToString());
            }
        }
        #endregion  载入所属组织列表
        #region  载入关联组织列表

        /// <summary>
        /// Same request body and reply parsing as LoadOrganizationList; the two calls are told
        /// apart only by the route they post to.
        /// </summary>
        public async Task<IEnumerable<OrganizationModel>> LoadLinkOrganizationList(Guid UserId)
        {
            if (UserId == Guid.Empty)
            {
                throw new ArgumentNullException();
            }
            var RegisterContent = new UserArg
            {
                UserId = UserId
            };
            var httpContent = new StringContent(UserArg.Serialize(RegisterContent));
            httpContent.Headers.Add(Header, ApiKey);
            httpContent.Headers.ContentType.MediaType = "application/json";
            var response = await client.PostAsync(BaseUrl + "/Organization/LoadLinkOrganizationList", httpContent);
            if (response.StatusCode == System.Net.HttpStatusCode.OK)
            {
                return OrganizationModel.DeserializeList(await response.Content.ReadAsStringAsync());
            }
            else
            {
                throw new HttpRequestException("status=" + response.StatusCode.ToString());
            }
        }
        #endregion
        #region 载入组织列表

        /// <summary>
        /// A third call with the identical UserArg body and OrganizationModel parsing, posted to
        /// the List route.
        /// </summary>
        public async Task<IEnumerable<OrganizationModel>> List(Guid UserId)
        {
            if (UserId == Guid.Empty)
            {
                throw new ArgumentNullException();
            }
            var RegisterContent = new UserArg
            {
                UserId = UserId
            };
            var httpContent = new StringContent(UserArg.Serialize(RegisterContent));
            httpContent.Headers.Add(Header, ApiKey);
            httpContent.Headers.ContentType.MediaType = "application/json";
            var response = await client.PostAsync(BaseUrl + "/Organization/List", httpContent);
            if (response.StatusCode == System.Net.HttpStatusCode.OK)
            {
                return OrganizationModel.DeserializeList(await response.Content.ReadAsStringAsync());
            }
            else
            {
                throw new HttpRequestException("status=" + response.StatusCode.ToString());
            }
        }

        #endregion   载入组织列表

        #region 组织成员列表
        public class OrganizationMemberModel
        {
            public Guid UserId { get; set; }
            public string Nickname { get; set; }
            public string RealName { get; set; }
            public byte Role { get; set; }

            public static string Serialize(OrganizationMemberModel Src)
            {
                return JsonConvert.SerializeObject(Src);
            }
            public static OrganizationMemberModel Deserialize(string Src)
            {
                return JsonConvert.DeserializeObject<OrganizationMemberModel>(Src);
            }

            public static IEnumerable<OrganizationMemberModel> DeserializeList(string Src)
            {
                return JsonConvert.DeserializeObject<IEnumerable<OrganizationMemberModel>>(Src);
            }

        }

        /// <summary>
        /// Both ids are required; they travel together in one OrganizationArg body.
        /// </summary>
        public async Task<IEnumerable<OrganizationMemberModel>> ListMember(Guid UserId, Guid OrganizationId)
        {
            if (UserId == Guid.Empty || OrganizationId == Guid.Empty)
            {
                throw new ArgumentNullException();
            }
            var RegisterContent = new OrganizationArg
            {
                UserId = UserId,
                OrganizationId = OrganizationId
            };
            // OrganizationArg.Serialize is called here, but Newtonsoft serializes the runtime
            // type, so OrganizationId would be included even through the base UserArg helper.
            var httpContent = new StringContent(OrganizationArg.Serialize(RegisterContent));
            httpContent.Headers.Add(Header, ApiKey);
            httpContent.Headers.ContentType.MediaType = "application/json";
            var response = await client.PostAsync(BaseUrl + "/Organization/ListMember", httpContent);
            if (response.StatusCode == System.Net.HttpStatusCode.OK)
            {
                // The reply is parsed by the nested member model's own DeserializeList helper.
                return OrganizationMemberModel.DeserializeList(await response.Content.ReadAsStringAsync());
            }
            else
            {
                throw new HttpRequestException("status=" + response.StatusCode.ToString());
            }
        }
        #endregion
    }


}
