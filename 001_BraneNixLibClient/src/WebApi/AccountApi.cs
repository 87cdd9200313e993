/*
 * Wraps a set of account and authentication web endpoints behind async methods that all follow the
 * same pattern. Each method turns its arguments into a JSON body, attaches the instance's access
 * key as a header on that body, POSTs it to BaseUrl plus a fixed path through one HttpClient
 * shared by every instance, and then turns the status code into a return value or an exception.
 * The nested model classes each pair a static Newtonsoft serializer, built from an anonymous
 * object with the same property names, with a matching deserializer. Only some methods use these
 * models; the rest build anonymous objects inline. Apart from constructing the class first, no
 * call order is required.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using static BraneNix.Lib.Client.WebApi.AccountApi;

namespace BraneNix.Lib.Client.WebApi
{
    public class AccountApi
    {
        /// <summary>
        /// Header name under which ApiKey is sent; every request method adds it to the request
        /// content rather than to the client's default headers.
        /// </summary>
        const string Header = "BRANENIX-ACCESS-KEY";

        // Member Variables =================================
        string BaseUrl;
        /// <summary>
        /// Stored only by the constructor and copied into each request's content headers, so
        /// instances with different keys can share one client.
        /// </summary>
        string ApiKey;
        /// <summary>
        /// Static, so one HttpClient serves all instances; per-instance values travel with each
        /// request, never on the client.
        /// </summary>
        static HttpClient client;
        //===================================================

        /// <summary>
        /// Constructor
        /// </summary>
        public AccountApi(string BaseUrl, string ApiKey)
        {
            // inject baseUrl----------------------------------------
            this.BaseUrl = BaseUrl;
            // Neither value is checked; a null or malformed BaseUrl only shows up when a request
            // URL is built by concatenation.
            this.ApiKey = ApiKey;
            //-------------------------------------------------------
            // http------------------------------
            if (client == null)
            {
                // Created only by the first constructor that finds the field null; later instances
                // reuse it regardless of their BaseUrl or ApiKey.
                client = new HttpClient();
            }
            //-----------------------------------
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~AccountApi()
        {

        }


        /// <summary>
        /// Carries a single key string; none of the request methods shown use it, as they build
        /// equivalent anonymous objects inline.
        /// </summary>
        public class RegKeyModel
        {
            public string Key { get; set; }
            /// <summary>
            /// Copies Key into an anonymous object, so the JSON holds exactly one property named
            /// Key; a null Src throws NullReferenceException on the property access.
            /// </summary>
            public static string Seriarize (RegKeyModel Src)
            {
                return Newtonsoft.Json.JsonConvert.SerializeObject(
                    new
                    {
                        Key = Src.Key
                    }
                    );
            }
            /// <summary>
            /// Properties absent from the JSON stay null; property names are matched by
            /// Newtonsoft's default rules.
            /// </summary>
            public static RegKeyModel Deserialize(string Src)
            {
                return JsonConvert.DeserializeObject<RegKeyModel>(Src);
            }

        }

        /// <summary>
        /// Same shape as the inline object that ConfirmRegister posts: Key and Password.
        /// </summary>
        public class ConfirmRegisterModel
        {
            public string Key { get; set; }
            public string Password { get; set; }
            /// <summary>
            /// Emits Key and Password in that order; null values are written as JSON null rather
            /// than omitted.
            /// </summary>
            public static string Seriarize(ConfirmRegisterModel Src)
            {
                return Newtonsoft.Json.JsonConvert.SerializeObject(
                    new
                    {
                        Key = Src.Key,
                        Password = Src.Password
                    }
                    );
            }
            public static ConfirmRegisterModel Deserialize(string Src)
            {
                return JsonConvert.DeserializeObject<ConfirmRegisterModel>(Src);
            }

        }

        /// <summary>
        /// Same shape as the body PasswordReminder posts: a single Email property.
        /// </summary>
        public class PasswordReminderModel
        {
            public string Email { get; set; }
            public static string Seriarize(PasswordReminderModel Src)
            {
                return Newtonsoft.Json.JsonConvert.SerializeObject(
                    new
                    {
                        Email = Src.Email
                    }
                    );
            }
            public static PasswordReminderModel Deserialize(string Src)
            {
                return JsonConvert.DeserializeObject<PasswordReminderModel>(Src);
            }

        }

        /// <summary>
        /// Same two fields as ConfirmRegisterModel but a separate type; no method shown posts it.
        /// </summary>
        public class ConfirmPasswordReminderModel
        {
            public string Key { get; set; }
            public string Password { get; set; }
            public static string Seriarize(ConfirmPasswordReminderModel Src)
            {
                return Newtonsoft.Json.JsonConvert.SerializeObject(
                    new
                    {
                        Key = Src.Key,
                        Password = Src.Password
                    }
                    );
            }
            public static ConfirmPasswordReminderModel Deserialize(string Src)
            {
                return JsonConvert.DeserializeObject<ConfirmPasswordReminderModel>(Src);
            }

        }

        /// <summary>
        /// Its property names Key, Password and DeviceInfoDic match the anonymous body that
        /// PasswordReminderConfirm sends.
        /// </summary>
        public class ConfirmPasswordReminderWhithDeviceModel
        {
            public string Key { get; set; }
            public string Password { get; set; }
            public Dictionary<string, string> DeviceInfoDic { get; set; }
            public static string Seriarize(ConfirmPasswordReminderWhithDeviceModel Src)
            {
                // The dictionary serializes as a JSON object whose entry keys become property
                // names, for example {"os":"x"}; a null dictionary becomes null.
                return Newtonsoft.Json.JsonConvert.SerializeObject(
                    new
                    {
                        Key = Src.Key,
                        Password = Src.Password,
                        DeviceInfoDic = Src.DeviceInfoDic
                    }
                    );
            }
            public static ConfirmPasswordReminderWhithDeviceModel Deserialize(string Src)
            {
                return JsonConvert.DeserializeObject<ConfirmPasswordReminderWhithDeviceModel>(Src);
            }

        }

        /// <summary>
        /// UserId is a Guid, so a JSON payload without it deserializes to Guid.Empty rather than
        /// null.
        /// </summary>
        public class WithdrawUserModel
        {
            public Guid UserId { get; set; }
            public static string Seriarize(WithdrawUserModel Src)
            {
                return Newtonsoft.Json.JsonConvert.SerializeObject(
                    new
                    {
                        UserId = Src.UserId
                    }
                    );
            }
            public static WithdrawUserModel Deserialize(string Src)
            {
                return JsonConvert.DeserializeObject<WithdrawUserModel>(Src);
            }

        }


        /// <summary>
        /// Same fields as the inline body ChangePassword posts: Email, OldPassword, NewPassword.
        /// </summary>
        public class ChangePasswordModel
        {
            public string Email { get; set; }
            public string OldPassword { get; set; }
            public string NewPassword { get; set; }


            /// <summary>
            /// Unlike most models here this method is spelled Serialize, so callers must use the
            /// exact name per class.
            /// </summary>
            public static string Serialize(ChangePasswordModel Src)
            {
                return Newtonsoft.Json.JsonConvert.SerializeObject(
                    new
                    {
                        Email = Src.Email,
                        OldPassword = Src.OldPassword,
                        NewPassword = Src.NewPassword
                    }
                    );
            }
            public static ChangePasswordModel Deserialize(string Src)
            {
                return JsonConvert.DeserializeObject<ChangePasswordModel>(Src);
            }

        }

        /// <summary>
        /// Matches the body of ChangeEmail, where the new address is sent under the name Email.
        /// </summary>
        public class ChangeEmailModel
        {

            public Guid UserId { get; set; }
            public string Email { get; set; }

            /// <summary>
            /// UserId is written in Newtonsoft's default Guid string form.
            /// </summary>
            public static string Serialize(ChangeEmailModel Src)
            {
                return Newtonsoft.Json.JsonConvert.SerializeObject(
                    new
                    {
                        UserId = Src.UserId,
                        Email = Src.Email
                    }
                    );
            }
            public static ChangeEmailModel Deserialize(string Src)
            {
                return JsonConvert.DeserializeObject<ChangeEmailModel>(Src);
            }
        }

        /// <summary>
        /// Matches the body ConfirmEmail posts.
        /// </summary>
        public class ConfirmEmailModel
        {
            public string Key { get; set; }
            public static string Serialize(ConfirmEmailModel Src)
            {
                return Newtonsoft.Json.JsonConvert.SerializeObject(
                    new
                    {
                        Key = Src.Key
                    }
                    );
            }
            public static ConfirmEmailModel Deserialize(string Src)
            {
                return JsonConvert.DeserializeObject<ConfirmEmailModel>(Src);
            }
        }


        /// <summary>
        /// Login body without device data; PasswordLogin uses the device variant below instead.
        /// </summary>
        public class PasswordLoginModel
        {
            public string Email { get; set; }
            public string Password { get; set; }

            public static string Seriarize(PasswordLoginModel Src)
            {
                return Newtonsoft.Json.JsonConvert.SerializeObject(
                    new
                    {
                        Email = Src.Email,
                        Password = Src.Password
                    }
                    );
            }
            public static PasswordLoginModel Deserialize(string Src)
            {
                return JsonConvert.DeserializeObject<PasswordLoginModel>(Src);
            }
        }


        /// <summary>
        /// PasswordLogin builds this type and serializes it directly with JsonConvert, so the
        /// server sees Email, Password and MyDeviceInfo.
        /// </summary>
        public class PasswordLoginWhithDevice
        {
            public string Email { get; set; }
            public string Password { get; set; }
            public Dictionary<string, string> MyDeviceInfo { get; set; }

            /// <summary>
            /// Not called by PasswordLogin; JsonConvert on the object gives the same property
            /// names, so both paths send the same JSON.
            /// </summary>
            public static string Seriarize(PasswordLoginWhithDevice Src)
            {
                return Newtonsoft.Json.JsonConvert.SerializeObject(
                    new
                    {
                        Email = Src.Email,
                        Password = Src.Password,
                        MyDeviceInfo = Src.MyDeviceInfo
                    }
                    );
            }
            public static PasswordLoginWhithDevice Deserialize(string Src)
            {
                return JsonConvert.DeserializeObject<PasswordLoginWhithDevice>(Src);
            }

        }


        /// <summary>
        /// Register model
        /// </summary>
        public class RegisterModel
        {
            /// <summary>
            /// Register does not send this field; it is only filled when GetRegUser reads a server
            /// response that contains it.
            /// </summary>
            public string RealName { get; set; }
            public string Nickname { get; set; }
            public string Email { get; set; }

            /// <summary>
            /// Used by no method here; GetRegUser calls JsonConvert directly with the same target
            /// type.
            /// </summary>
            public static RegisterModel Deserialize(string Src)
            {
                return JsonConvert.DeserializeObject<RegisterModel>(Src);
            }

            /// <summary>
            /// Writes all three fields; a null Model throws NullReferenceException.
            /// </summary>
            public static string Serialize(RegisterModel Model)
            {
                return Newtonsoft.Json.JsonConvert.SerializeObject(
                    new
                    {
                        RealName = Model.RealName,
                        Nickname = Model.Nickname,
                        Email = Model.Email
                    }
                    );
            }


        }


        /// <summary>
        /// The only model whose serializer is actually called by a request method, in ReportDiary.
        /// </summary>
        public class ReportDiaryModel
        {
            public string EmailFrom { get; set; }
            public string EmailTo { get; set; }

            /// <summary>
            /// Missing addresses remain null after deserialization.
            /// </summary>
            public static ReportDiaryModel Deserialize(string Src)
            {
                return JsonConvert.DeserializeObject<ReportDiaryModel>(Src);
            }

            public static string Serialize(ReportDiaryModel Model)
            {
                return Newtonsoft.Json.JsonConvert.SerializeObject(
                    new
                    {
                        EmailFrom = Model.EmailFrom,
                        EmailTo = Model.EmailTo
                    }
                    );
            }


        }


        /// <summary>
        /// 신고하기를 작성 내용을 서버에 저장한다
        /// </summary>
        public async Task<HttpResponseMessage> ReportDiary(string EmailFrom, string EmailTo)
        {
            //StringContent에 Json형식의 내 데이터를 넣는다.
            var content = new StringContent(
                ReportDiaryModel.Serialize(new ReportDiaryModel { EmailFrom = EmailFrom, EmailTo = EmailTo })
                , Encoding.UTF8, "application/json");
            // The key rides on the content, so it is present only because a body exists; the same
            // holds for every method below.
            content.Headers.Add(Header, ApiKey);
            // StringContent already set the type to application/json with a utf-8 charset; this
            // assignment sets the media type again and leaves the charset unchanged.
            content.Headers.ContentType.MediaType = "application/json";

            //통신 요청으로 리턴값을 반환 Message를 result에 담는다.
            return await client.PostAsync(BaseUrl + "/Account/ReportDiary", content);

        }

        /// <summary>
        /// 정보 목록을 로드
        /// </summary>
        public async Task<IEnumerable<Model.InfoModel>> LoadInfoList()
        {
            // Every outcome of this block either returns the list or ends in an exception reaching
            // the caller; none is turned into a return value.
            try
            {
                // An empty body is still posted, because the access-key header has to be attached
                // to some content.
                var content = new StringContent("", Encoding.UTF8, "application/json");
                // Same header attachment as in the other methods, so an empty request still
                // carries the key.
                content.Headers.Add(Header, ApiKey);
                content.Headers.ContentType.MediaType = "application/json";
                // Network failures and timeouts raised here flow into the catch blocks below.
                var response = await client.PostAsync(BaseUrl + "/Account/InfoList", content);

                // Only exactly 200 counts as success; 204 or any other 2xx also falls into the
                // throw below, with a message such as "status=NoContent".
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    // A body of JSON null deserializes to null, so callers may receive null rather
                    // than an empty sequence.
                    return JsonConvert.DeserializeObject<IEnumerable<Model.InfoModel>>(await response.Content.ReadAsStringAsync());
                }
                else
                    throw new HttpRequestException($"status={response.StatusCode}");
            }
            catch (System.Net.WebException ex)
            {
                // Rethrows a WebException as-is.
                throw ex;
            }
            catch (TaskCanceledException ex)
            {
                // A request timeout from HttpClient surfaces as TaskCanceledException and is
                // rethrown here.
                throw ex;
            }
            catch (Exception e)
            {
                // Captures the message, which is not used afterwards.
                string msg = e.Message;
                // Every other exception, including the HttpRequestException thrown above, is
                // rethrown.
                throw e;
            }
        }

        /// <summary>
        /// 이용약관 갱신
        /// </summary>
        public async Task<bool> PolicyAgreeUpdate(Auth.UserSettings CurrentUserInInfo)
        {
            // Serializes the whole settings object with its own property names, so any public
            // property added to it is also sent.
            var content = new StringContent(JsonConvert.SerializeObject(CurrentUserInInfo), Encoding.UTF8, "application/json");
            content.Headers.Add(Header, ApiKey);
            content.Headers.ContentType.MediaType = "application/json";

            // Posted under the Auth path rather than Account.
            var response = await client.PostAsync(BaseUrl + "/Auth/PolicyAgreeUpdate", content);

            // Three outcomes: 200 gives true, 409 Conflict gives false, and any other status
            // throws.
            if (response.StatusCode == HttpStatusCode.OK)
            {
                // Success result; the response body is not read.
                return true;
            }
            else if (response.StatusCode == HttpStatusCode.Conflict)
            {
                // Conflict is reported as a plain false with no detail.
                return false;
            }
            else
            {
                // The WebException carries no message or status, so the cause of failure is not
                // passed on to the caller.
                throw new WebException();
            }


        }

        /// <summary>
        /// Register user
        /// </summary>
        /// <returns>
        ///  HttpResponseMessage
        /// </returns>
        public async Task<HttpResponseMessage> Register(string Nickname, string Email)
        {
            // Only Nickname and Email are sent; RealName from RegisterModel is not part of this
            // body.
            var tmp = new { Nickname = Nickname, Email = Email };

            //StringContent에 Json형식의 내 데이터를 넣는다.
            var content = new StringContent(
                JsonConvert.SerializeObject(tmp)
                , Encoding.UTF8, "application/json");
            // Key attached to the registration body before posting.
            content.Headers.Add(Header, ApiKey);
            // Redundant with the StringContent constructor, but kept consistent with the other
            // methods.
            content.Headers.ContentType.MediaType = "application/json";

            //통신 요청으로 리턴값을 반환 Message를 result에 담는다.
            return await client.PostAsync(BaseUrl + "/Account/Register", content);

        }


        /// <summary>
        /// Returns a string instead of throwing, so callers must compare the result with "OK".
        /// </summary>
        public async Task<string> ConfirmRegister(string Key, string Password)
        {
            //StringContent에 Json형식의 내 데이터를 넣는다.
            var content = new StringContent(
                JsonConvert.SerializeObject(new { Key = Key, Password = Password })
                , Encoding.UTF8, "application/json");
            // Header added the same way as in the other methods.
            content.Headers.Add(Header, ApiKey);
            // Re-sets the media type that the constructor already chose.
            content.Headers.ContentType.MediaType = "application/json";

            //통신 요청으로 리턴값을 반환 Message를 result에 담는다.
            var response = await client.PostAsync(BaseUrl + "/Account/ConfirmRegister", content);
            // Success is reported as the literal "OK"; any other status returns the raw server
            // body, so no exception is raised for a rejected key.
            if (response.StatusCode == HttpStatusCode.OK)
                return "OK";
            else
                return await response.Content.ReadAsStringAsync();

        }


        /// <returns>
        /// LoginResult
        /// </returns>
        public async Task<Auth.LoginResult> PasswordLogin(string Email, string Password, Dictionary<string, string> MyDeviceInfo)
        {
            // Builds the device-aware login model; the device dictionary is sent as a nested JSON
            // object.
            var tmp = new PasswordLoginWhithDevice { Email = Email, Password = Password, MyDeviceInfo = MyDeviceInfo };
            //StringContent에 Json형식의 내 데이터를 넣는다.
            var content = new StringContent(
                JsonConvert.SerializeObject(tmp)
                , Encoding.UTF8, "application/json");
            // No explicit media type line here; the StringContent constructor already supplies
            // application/json.
            content.Headers.Add(Header, ApiKey);
            //통신 요청으로 리턴값을 반환 Message를 result에 담는다.
            var response = await client.PostAsync(BaseUrl + "/Auth/PasswordLoginWhithDevice", content);
            // Only 200 is parsed as a LoginResult; every other status is folded into a LoginResult
            // as well, so this method does not throw on rejection.
            if (response.StatusCode == HttpStatusCode.OK)
            {
                // A JSON null body would give a null result here.
                return JsonConvert.DeserializeObject<Auth.LoginResult>(await response.Content.ReadAsStringAsync());
            }
            else
            {
                // The raw error body, which may be plain text or JSON, becomes the Result value.
                string ex = await response.Content.ReadAsStringAsync();
                // Only Result is set, so every other field of the returned object keeps its
                // default.
                return new Auth.LoginResult { Result = ex };
            }
        }

        /// <summary>
        /// Sends the device dictionary as the whole body, not wrapped in another object.
        /// </summary>
        public async Task Logoff(Dictionary<string, string> MyDeviceInfo)
        {
            // Both the request and its status are ignored: an error status or a network exception
            // leaves the caller with a completed task and no sign of failure.
            try
            {
                // A null dictionary serializes to the JSON literal null.
                var content = new StringContent(JsonConvert.SerializeObject(MyDeviceInfo), Encoding.UTF8, "application/json");
                // Key attached to the logout body.
                content.Headers.Add(Header, ApiKey);
                // The response is neither inspected nor disposed.
                await client.PostAsync(BaseUrl + "/Auth/LogoutWhithDevice", content);
            }
            catch { }
        }

        /// <summary>
        /// Never returns false: any non-200 status throws instead.
        /// </summary>
        public async Task<bool> PasswordReminder(string Email)
        {
            //StringContent에 Json형식의 내 데이터를 넣는다.
            var content = new StringContent(
                JsonConvert.SerializeObject(new { Email = Email })
                , Encoding.UTF8, "application/json");
            // Key attached to the reminder request.
            content.Headers.Add(Header, ApiKey);
            // Media type re-set as in the other methods.
            content.Headers.ContentType.MediaType = "application/json";

            //통신 요청으로 리턴값을 반환 Message를 result에 담는다.
            var response = await client.PostAsync(BaseUrl + "/Account/PasswordReminder", content);
            // Only exactly 200 counts as success.
            if (response.StatusCode == HttpStatusCode.OK)
            {
                // The body of a successful response is not read.
                return true;
            }
            else
            {
                // The server's response body becomes the exception message, for example an error
                // text explaining the rejection.
                throw new HttpRequestException(await response.Content.ReadAsStringAsync());
            }
        }

        /// <summary>
        /// Same true-or-throw pattern as PasswordReminder.
        /// </summary>
        public async Task<bool> WithdrawUser(Guid UserId)
        {
            //StringContent에 Json형식의 내 데이터를 넣는다.
            var content = new StringContent(
                JsonConvert.SerializeObject(new { UserId = UserId })
                , Encoding.UTF8, "application/json");
            // Key attached to the withdrawal request.
            content.Headers.Add(Header, ApiKey);
            // Media type re-set as in the other methods.
            content.Headers.ContentType.MediaType = "application/json";

            //통신 요청으로 리턴값을 반환 Message를 result에 담는다.
            var response = await client.PostAsync(BaseUrl + "/Account/WithdrawUser", content);
            // Any status other than 200 leads to the throw below.
            if (response.StatusCode == HttpStatusCode.OK)
            {
                // Success returns true without reading the body.
                return true;
            }
            else
            {
                // The error body is passed through as the exception message.
                throw new HttpRequestException(await response.Content.ReadAsStringAsync());
            }
        }


        /// <summary>
        /// Maps ResetKey to Key, NewPassword to Password and MyDeviceInfo to DeviceInfoDic,
        /// matching ConfirmPasswordReminderWhithDeviceModel.
        /// </summary>
        public async Task<bool> PasswordReminderConfirm(string ResetKey, string NewPassword, Dictionary<string, string> MyDeviceInfo)
        {
            //StringContent에 Json형식의 내 데이터를 넣는다.
            var content = new StringContent(
                JsonConvert.SerializeObject(new { Key = ResetKey, Password = NewPassword, DeviceInfoDic = MyDeviceInfo })
                , Encoding.UTF8, "application/json");
            // Key attached to the reset confirmation.
            content.Headers.Add(Header, ApiKey);
            // Media type re-set as in the other methods.
            content.Headers.ContentType.MediaType = "application/json";

            //통신 요청으로 리턴값을 반환 Message를 result에 담는다.
            var response = await client.PostAsync(BaseUrl + "/Account/ConfirmPasswordReminderWhithDeviceInfo", content);
            // Same true-or-throw mapping as the other reminder call.
            if (response.StatusCode == HttpStatusCode.OK)
            {
                // Success returns true; the body is not read.
                return true;
            }
            else
            {
                // Any non-200 status, including 4xx codes, throws with the body as the message.
                throw new HttpRequestException(await response.Content.ReadAsStringAsync());
            }
        }

        /// <summary>
        /// Sends the id under the name UserId to the GetUserById path.
        /// </summary>
        public async Task<Lib.Core.Auth.UserAccount> GetUser(Guid UserId)
        {
            //StringContent에 Json형식의 내 데이터를 넣는다.
            var content = new StringContent(
                JsonConvert.SerializeObject(new { UserId = UserId })
                , Encoding.UTF8, "application/json");
            // Key attached to the lookup request.
            content.Headers.Add(Header, ApiKey);
            // Media type re-set as in the other methods.
            content.Headers.ContentType.MediaType = "application/json";

            //통신 요청으로 리턴값을 반환 Message를 result에 담는다.
            var response = await client.PostAsync(BaseUrl + "/Account/GetUserById", content);
            // The account is parsed only from a 200 response.
            if (response.StatusCode == HttpStatusCode.OK)
            {
                // Deserialized with Newtonsoft defaults; a null JSON body gives null.
                return JsonConvert.DeserializeObject<Lib.Core.Auth.UserAccount>(await response.Content.ReadAsStringAsync());
            }
            else
            {
                // Throws a WebException without message or status, so a missing user and a server
                // error look the same to callers.
                throw new WebException();
            }
        }


        /// <summary>
        /// Get RegUser 
        /// </summary>
        /// <returns>
        ///  RegisterModel
        /// </returns>
        public async Task<RegisterModel> GetRegUser(string Key)
        {
            //StringContent에 Json형식의 내 데이터를 넣는다.
            var content = new StringContent(
                JsonConvert.SerializeObject(new { Key = Key })
                , Encoding.UTF8, "application/json");
            // Key attached to the lookup request.
            content.Headers.Add(Header, ApiKey);
            // Media type re-set as in the other methods.
            content.Headers.ContentType.MediaType = "application/json";

            //통신 요청으로 리턴값을 반환 Message를 result에 담는다.
            var response = await client.PostAsync(BaseUrl + "/Account/GetRegUser", content);
            // Only 200 is parsed into a RegisterModel.
            if (response.StatusCode == HttpStatusCode.OK)
            {
                // Uses RegisterModel's property names, so RealName can be filled from the response
                // even though Register never sends it.
                return JsonConvert.DeserializeObject<RegisterModel>(await response.Content.ReadAsStringAsync());
            }
            else
            {
                // All failures throw the same bare WebException.
                throw new WebException();
            }
        }



        /// <summary>
        /// 프로필을 변경
        /// </summary>
        /// <exception cref="WebException"></exception>
        public async Task<bool> ChangeProfile(string Email, string Nickname, string Realname)
        {
            //StringContent에 Json형식의 내 데이터를 넣는다.
            var content = new StringContent(
                JsonConvert.SerializeObject(new { Realname = Realname, Nickname = Nickname, Email = Email })
                , Encoding.UTF8, "application/json");
            // The body sends the real name under the property name Realname, with a lowercase n.
            content.Headers.Add(Header, ApiKey);
            // Media type re-set as in the other methods.
            content.Headers.ContentType.MediaType = "application/json";

            //통신 요청으로 리턴값을 반환 Message를 result에 담는다.
            var response = await client.PostAsync(BaseUrl + "/Account/ChangeProfile", content);
            // No false path exists: 200 gives true and everything else throws.
            if (response.StatusCode == HttpStatusCode.OK)
            {
                // Success returns true without reading the body.
                return true;
            }
            else
            {
                // The WebException carries no detail.
                throw new WebException();
            }

        }

        /// <summary>
        /// Email identifies the account; both passwords travel in the same JSON body.
        /// </summary>
        public async Task<bool> ChangePassword(string Email, string OldPassword, string NewPassword)
        {
            //StringContent에 Json형식의 내 데이터를 넣는다.
            var content = new StringContent(
                JsonConvert.SerializeObject(new { Email = Email, OldPassword = OldPassword, NewPassword = NewPassword })
                , Encoding.UTF8, "application/json");
            // Key attached to the password change request.
            content.Headers.Add(Header, ApiKey);
            // Media type re-set as in the other methods.
            content.Headers.ContentType.MediaType = "application/json";

            //통신 요청으로 리턴값을 반환 Message를 result에 담는다.
            var response = await client.PostAsync(BaseUrl + "/Account/ChangePassword", content);

            // 200 gives true, 409 Conflict gives false, any other status throws.
            if (response.StatusCode == HttpStatusCode.OK)
            {
                // Success returns true without reading the body.
                return true;
            }

            else if (response.StatusCode == HttpStatusCode.Conflict)
            {
                // Conflict is the only status reported as a non-exceptional failure.
                return false;
            }

            else
            {
                // All other statuses throw a bare WebException.
                throw new WebException();
            }


        }

        /// <summary>
        /// The new address is sent under the name Email, next to UserId.
        /// </summary>
        public async Task<bool> ChangeEmail(Guid UserId, string NewEmail)
        {
            //StringContent에 Json형식의 내 데이터를 넣는다.
            var content = new StringContent(
                JsonConvert.SerializeObject(new { UserId = UserId, Email = NewEmail })
                , Encoding.UTF8, "application/json");
            // Key attached to the email change request.
            content.Headers.Add(Header, ApiKey);
            // Media type re-set as in the other methods.
            content.Headers.ContentType.MediaType = "application/json";

            //통신 요청으로 리턴값을 반환 Message를 result에 담는다.
            var response = await client.PostAsync(BaseUrl + "/Account/ChangeEmail", content);

            // Five-way mapping: 200 gives true, 409 and 404 both give false, 400 throws with the
            // body text, and anything else throws a bare WebException.
            if (response.StatusCode == HttpStatusCode.OK)
            {
                // Success returns true without reading the body.
                return true;
            }

            else if (response.StatusCode == HttpStatusCode.Conflict) //현재 사용중인 이메일가 일치할때
            {
                // Conflict result; callers receive false and cannot tell it apart from NotFound.
                return false;
            }

            else if (response.StatusCode == HttpStatusCode.NotFound) // 사용가능한 이메일
            {
                // NotFound returns the same false, so the caller cannot tell these two outcomes
                // apart.
                return false;
            }
            else if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                // Only BadRequest passes the server's explanation on to the caller.
                throw new HttpRequestException(await response.Content.ReadAsStringAsync());
            }
            else
            {
                // Every other status throws without detail.
                throw new WebException();
            }
        }


        /// <summary>
        /// 이메일 변경시 키 확인 절차
        /// </summary>
        /// <returns>
        /// true or false
        /// </returns>
        public async Task<bool> ConfirmEmail(string Key)
        {
            //StringContent에 Json형식의 내 데이터를 넣는다.
            var content = new StringContent(
                JsonConvert.SerializeObject(new { Key = Key })
                , Encoding.UTF8, "application/json");
            // Key attached to the confirmation request.
            content.Headers.Add(Header, ApiKey);
            // Media type re-set as in the other methods.
            content.Headers.ContentType.MediaType = "application/json";

            //통신 요청으로 리턴값을 반환 Message를 result에 담는다.
            var response = await client.PostAsync(BaseUrl + "/Account/ConfirmEmail", content);

            // Uses the same status mapping as ChangeEmail: 409 and 404 give false, 400 carries the
            // body text.
            if (response.StatusCode == HttpStatusCode.OK)
            {
                // Success returns true without reading the body.
                return true;
            }

            else if (response.StatusCode == HttpStatusCode.Conflict)
            {
                // Conflict gives false.
                return false;
            }

            else if (response.StatusCode == HttpStatusCode.NotFound)
            {
                // NotFound also gives false.
                return false;
            }
            else if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                // BadRequest throws with the body text as its message.
                throw new HttpRequestException(await response.Content.ReadAsStringAsync());
            }
            else
            {
                // Any other status throws a bare WebException.
                throw new WebException();
            }
        }



        /// <summary>
        /// Returns "OK" on 200 and otherwise the raw response body, never throwing for an error
        /// status.
        /// </summary>
        public async Task<string> DeviceUsageConfirm(Dictionary<string, string> MyDeviceInfo)
        {
            //StringContent에 Json형식의 내 데이터를 넣는다.
            var content = new StringContent(
                JsonConvert.SerializeObject(MyDeviceInfo)
                , Encoding.UTF8, "application/json");
            // Key attached to the device check.
            content.Headers.Add(Header, ApiKey);
            // Media type re-set as in the other methods.
            content.Headers.ContentType.MediaType = "application/json";
            //통신 요청으로 리턴값을 반환 Message를 result에 담는다.
            var response = await client.PostAsync(BaseUrl + "/Auth/DeviceUsageConfirm", content).ConfigureAwait(false);

            // Only this POST uses ConfigureAwait(false), so the code after it may resume off the
            // caller's synchronization context.
            if (response.StatusCode == HttpStatusCode.OK)
            {
                // Success is reported as the literal "OK".
                return "OK";
            }
            else
            {
                // This read is awaited without ConfigureAwait, unlike the POST above.
                return await response.Content.ReadAsStringAsync();
            }
        }


    }

}
