// Stand-in backend for the BraneNix Web API: the endpoints the 001 Web API clients call, grouped per client, with Newtonsoft JSON as the clients send and read it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using BraneNix.Lib.Client.Auth;
using BraneNix.Lib.Client.Model;
using BraneNix.Lib.Client.WebApi;
using BraneNix.Lib.Core;
using BraneNix.Lib.Core.Auth;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BraneNixServer
{
    public static partial class Endpoints
    {
        static readonly JsonSerializerSettings Raw = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };

        public static void Map(WebApplication app, ServerStore s)
        {
            MapAccount(app, s);
            MapBonus(app, s);
            MapDataSync(app, s);
            MapNotification(app, s);
            MapOrganization(app, s);
            MapPhoto(app, s);
            MapSetTrap(app, s);
        }

        // ---- helpers ----

        static IResult Json(object o) => Results.Text(JsonConvert.SerializeObject(o), "application/json", Encoding.UTF8);
        static IResult Text(string text, int status = 200) => Results.Text(text, "text/plain", Encoding.UTF8, status);
        static IResult Ok() => Text("");
        static IResult Bool(bool b) => Text(b ? "true" : "false");

        static JToken Get(this JObject j, string name) => j?.GetValue(name, StringComparison.OrdinalIgnoreCase);
        static string S(this JObject j, string name) => j.Get(name)?.Type == JTokenType.Null ? null : j.Get(name)?.ToString();
        static Guid G(this JObject j, string name) => Guid.TryParse(j.S(name), out var g) ? g : Guid.Empty;
        static int I(this JObject j, string name) => int.TryParse(j.S(name), out var i) ? i : 0;
        static bool B(this JObject j, string name) => bool.TryParse(j.S(name), out var b) && b;
        static DateTime? D(this JObject j, string name) =>
            DateTime.TryParse(j.S(name), null, System.Globalization.DateTimeStyles.RoundtripKind, out var d) ? d : (DateTime?)null;
        static JObject O(this JObject j, string name) => j.Get(name) as JObject;

        static void Post(WebApplication app, ServerStore s, string path, Func<JToken, HttpContext, IResult> handler)
        {
            app.MapPost(path, async (HttpContext ctx) =>
            {
                var text = await new StreamReader(ctx.Request.Body, Encoding.UTF8).ReadToEndAsync();
                JToken body;
                try
                {
                    body = string.IsNullOrWhiteSpace(text) ? new JObject() : JsonConvert.DeserializeObject<JToken>(text, Raw) ?? new JObject();
                }
                catch (JsonException)
                {
                    return Text("invalid JSON", 400);
                }
                lock (s.Gate)
                {
                    return handler(body, ctx);
                }
            });
        }

        static void Post(WebApplication app, ServerStore s, string path, Func<JObject, IResult> handler) =>
            Post(app, s, path, (body, ctx) => handler(body as JObject ?? new JObject()));

        static DateTime Now => DateTime.UtcNow;

        // ---- AccountApi (+ the app's DeviceUsageConfirm and its reachability check on /Account/InfoList) ----

        static void MapAccount(WebApplication app, ServerStore s)
        {
            Post(app, s, "/Account/InfoList", j => Json(s.Seed.InfoList));

            Post(app, s, "/Auth/PolicyAgreeUpdate", j =>
            {
                var userId = j.G("UserId");
                if (userId == Guid.Empty) return Ok();  // agreement before any login: nothing to record
                var a = s.Find(userId);
                if (a == null) return Text("ユーザーが見つかりません", 409);
                a.AgreeDateTime = j.D("AgreeDateTime");
                a.AgreeOrganizDateTime = j.D("AgreeOrganizDateTime");
                return Ok();
            });

            Post(app, s, "/Account/Register", j =>
            {
                var email = j.S("Email")?.Trim();
                if (string.IsNullOrEmpty(email) || !email.Contains('@')) return Text("メールアドレスが正しくありません", 400);
                if (s.FindByEmail(email) != null) return Text("このメールアドレスは既に登録されています", 409);
                foreach (var old in s.Registrations.Where(r => string.Equals(r.Value.Email, email, StringComparison.OrdinalIgnoreCase)).ToList())
                {
                    s.Registrations.Remove(old.Key);
                }
                var key = s.NewKey(s.Registrations);
                s.Registrations[key] = (j.S("Nickname") ?? "", email);
                s.SendMail(email, "ユーザー登録のご案内", $"受付番号: {key}  アプリで次のリンクを開いてパスワードを設定してください。",
                    $"branenix://reguser/key={ServerStore.LinkKey(key)}", key);
                return Ok();
            });

            Post(app, s, "/Account/GetRegUser", j =>
            {
                if (!s.Registrations.TryGetValue(ServerStore.NormalizeKey(j.S("Key")), out var r)) return Text("登録キーが無効です", 404);
                return Json(new AccountApi.RegisterModel { RealName = "", Nickname = r.Nickname, Email = r.Email });
            });

            Post(app, s, "/Account/ConfirmRegister", j =>
            {
                var key = ServerStore.NormalizeKey(j.S("Key"));
                if (!s.Registrations.TryGetValue(key, out var r)) return Text("登録キーが無効です", 404);
                if (string.IsNullOrEmpty(j.S("Password"))) return Text("パスワードを入力してください", 400);
                if (s.FindByEmail(r.Email) != null) return Text("このメールアドレスは既に登録されています", 409);
                var a = new Account { UserId = Guid.NewGuid(), Email = r.Email, Nickname = r.Nickname, RealName = "", CreatedTime = Now, LastUpdatedTime = Now };
                ServerStore.SetPassword(a, j.S("Password"));
                s.Accounts.Add(a);
                s.Registrations.Remove(key);
                return Ok();
            });

            Post(app, s, "/Auth/PasswordLoginWhithDevice", j =>
            {
                var a = s.FindByEmail(j.S("Email"));
                if (a == null || !ServerStore.CheckPassword(a, j.S("Password"))) return Text("ログインID 又は パスワードが間違っています", 400);
                var device = j.O("MyDeviceInfo").S("deviceID") ?? "";
                // One device per user: the app reads "a:" as "used on another device".
                if (a.DeviceId != null && a.DeviceId != device) return Text("a:このユーザーIDは他の端末で使用されています。", 409);
                a.DeviceId = device;
                a.LastLoginTime = Now;
                return Json(new LoginResult
                {
                    Result = "Success",
                    UserId = a.UserId,
                    Token = new BearerToken
                    {
                        access_token = Convert.ToBase64String(Guid.NewGuid().ToByteArray()),
                        refresh_token = Convert.ToBase64String(Guid.NewGuid().ToByteArray()),
                        token_type = "bearer",
                        expires_in = 3600
                    }
                });
            });

            // The device dictionary is the whole body: userID ("N" form), email, deviceID, ...
            Account ByDevice(JObject j) => Guid.TryParse(j.S("userID"), out var id) ? s.Find(id) : s.FindByEmail(j.S("email"));

            Post(app, s, "/Auth/LogoutWhithDevice", j =>
            {
                var a = ByDevice(j);
                if (a != null && a.DeviceId == (j.S("deviceID") ?? "")) a.DeviceId = null;
                return Ok();
            });

            Post(app, s, "/Auth/DeviceUsageConfirm", j =>
            {
                var a = ByDevice(j);
                // The app treats any answer but 200 as refusal ("CA") and logs the device out.
                return a != null && a.DeviceId != null && a.DeviceId == (j.S("deviceID") ?? "") ? Text("OK") : Text("CA", 409);
            });

            Post(app, s, "/Account/PasswordReminder", j =>
            {
                var a = s.FindByEmail(j.S("Email"));
                if (a == null) return Text("登録されていないメールアドレスです", 404);
                foreach (var old in s.PasswordResets.Where(r => r.Value == a.UserId).ToList()) s.PasswordResets.Remove(old.Key);
                var key = s.NewKey(s.PasswordResets);
                s.PasswordResets[key] = a.UserId;
                s.SendMail(a.Email, "パスワード再設定のご案内", $"受付番号: {key}  アプリで次のリンクを開いて新しいパスワードを設定してください。",
                    $"branenix://pwdreset/key={ServerStore.LinkKey(key)}", key);
                return Ok();
            });

            Post(app, s, "/Account/ConfirmPasswordReminderWhithDeviceInfo", j =>
            {
                var key = ServerStore.NormalizeKey(j.S("Key"));
                if (!s.PasswordResets.TryGetValue(key, out var userId) || s.Find(userId) == null) return Text("受付番号が正しくありません", 400);
                if (string.IsNullOrEmpty(j.S("Password"))) return Text("パスワードを入力してください", 400);
                var a = s.Find(userId);
                ServerStore.SetPassword(a, j.S("Password"));
                // The device that reset the password takes the account over; the one in use is refused from now on.
                a.DeviceId = j.O("DeviceInfoDic").S("deviceID") ?? "";
                a.LastUpdatedTime = Now;
                s.PasswordResets.Remove(key);
                return Ok();
            });

            Post(app, s, "/Account/WithdrawUser", j =>
            {
                var a = s.Find(j.G("UserId"));
                if (a == null) return Text("ユーザーが見つかりません", 404);
                s.Accounts.Remove(a);
                s.Members.RemoveAll(m => m.UserId == a.UserId);
                s.Data.Remove(a.UserId);
                foreach (var k in s.PasswordResets.Where(r => r.Value == a.UserId).Select(r => r.Key).ToList()) s.PasswordResets.Remove(k);
                foreach (var k in s.EmailChanges.Where(r => r.Value.UserId == a.UserId).Select(r => r.Key).ToList()) s.EmailChanges.Remove(k);
                return Ok();
            });

            Post(app, s, "/Account/GetUserById", j =>
            {
                var a = s.Find(j.G("UserId"));
                if (a == null) return Text("ユーザーが見つかりません", 404);
                // UserAccount's fields plus the role and linked users the app reads at login.
                return Json(new
                {
                    a.UserId, LoginId = a.Email, a.Nickname, a.RealName, a.Email, EmailConfirmed = true, LoginType = LoginTypeEnum.Password,
                    IsDeviceManager = false, IsSystemAdmin = false, a.CreatedTime, a.LastUpdatedTime, a.LastLoginTime,
                    DataTimestamp = a.LastUpdatedTime, UserRole = s.RoleOf(a.UserId), GroupUserIDList = s.LinkedUsers(a.UserId)
                });
            });

            Post(app, s, "/Account/ChangeProfile", j =>
            {
                var a = s.FindByEmail(j.S("Email"));
                if (a == null) return Text("ユーザーが見つかりません", 404);
                a.Nickname = j.S("Nickname") ?? a.Nickname;
                a.RealName = j.S("Realname") ?? a.RealName;
                a.LastUpdatedTime = Now;
                return Ok();
            });

            Post(app, s, "/Account/ChangePassword", j =>
            {
                var a = s.FindByEmail(j.S("Email"));
                if (a == null) return Text("ユーザーが見つかりません", 404);
                if (!ServerStore.CheckPassword(a, j.S("OldPassword"))) return Text("現在のパスワードが間違っています", 409);
                if (string.IsNullOrEmpty(j.S("NewPassword"))) return Text("パスワードを入力してください", 400);
                ServerStore.SetPassword(a, j.S("NewPassword"));
                a.LastUpdatedTime = Now;
                return Ok();
            });

            Post(app, s, "/Account/ChangeEmail", j =>
            {
                var a = s.Find(j.G("UserId"));
                var email = j.S("Email")?.Trim();
                if (a == null) return Text("ユーザーが見つかりません", 404);
                if (string.IsNullOrEmpty(email) || !email.Contains('@')) return Text("メールアドレスが正しくありません", 400);
                if (string.Equals(a.Email, email, StringComparison.OrdinalIgnoreCase)) return Text("現在のメールアドレスと同じです", 409);
                if (s.FindByEmail(email) != null) return Text("このメールアドレスは既に使用されています", 400);
                foreach (var k in s.EmailChanges.Where(r => r.Value.UserId == a.UserId).Select(r => r.Key).ToList()) s.EmailChanges.Remove(k);
                var key = s.NewKey(s.EmailChanges);
                s.EmailChanges[key] = (a.UserId, email);
                s.SendMail(email, "メールアドレス変更のご案内", $"受付番号: {key}  アプリで次のリンクを開いて変更を完了してください。",
                    $"branenix://changeemail/key={ServerStore.LinkKey(key)}", key);
                return Ok();
            });

            Post(app, s, "/Account/ConfirmEmail", j =>
            {
                var key = ServerStore.NormalizeKey(j.S("Key"));
                if (!s.EmailChanges.TryGetValue(key, out var c) || s.Find(c.UserId) == null) return Text("受付番号が正しくありません", 404);
                var other = s.FindByEmail(c.Email);
                if (other != null && other.UserId != c.UserId) return Text("このメールアドレスは既に使用されています", 409);
                var a = s.Find(c.UserId);
                a.Email = c.Email;
                a.LastUpdatedTime = Now;
                s.EmailChanges.Remove(key);
                return Ok();
            });

            // Mails the user's diaries the server holds (set traps and work diaries) as CSV.
            Post(app, s, "/Account/ReportDiary", j =>
            {
                var a = s.FindByEmail(j.S("EmailFrom"));
                if (a == null) return Text("ユーザーが見つかりません", 404);
                var csv = new StringBuilder("Kind,DiaryId,EntryDate,SetupLocationName,Lat,Lng,Memo\n");
                foreach (var t in s.SetTraps.Values.Where(t => t.G("UserId") == a.UserId))
                    csv.AppendLine($"SetTrap,{t.S("DiaryId")},{t.S("EntryDate")},{t.S("SetupLocationName")},{t.S("Lat")},{t.S("Lng")},{t.S("Memo")}");
                foreach (var w in s.WorkDiaries.Values.Where(w => w.G("UserId") == a.UserId))
                    csv.AppendLine($"WorkDiary,{w.S("DiaryId")},{w.S("EntryDate")},{w.S("SetupLocationName")},{w.S("Lat")},{w.S("Lng")},{w.S("Memo")}");
                var to = new[] { j.S("EmailTo"), a.Email }.Where(x => !string.IsNullOrEmpty(x)).Distinct(StringComparer.OrdinalIgnoreCase);
                foreach (var address in to) s.SendMail(address, "日誌情報のCSVファイル", csv.ToString());
                return Ok();
            });
        }

        // ---- BonusApi (+ DiaryApi's /Request/CanModify) ----

        static RequestModel ToModel(ServerStore s, BonusRequest r, Guid viewer)
        {
            var org = s.Org(r.TeamId);
            var route = s.Seed.RequestRoutes.FirstOrDefault(x => x.RoutePatternId == r.RoutePatternId && x.TaskBranchNo == r.TaskBranchNo)
                ?? s.Seed.RequestRoutes.FirstOrDefault(x => x.ResponsibleOrganization == r.TeamId && !x.IsDisabled);
            var user = s.Find(r.UserId);
            return new RequestModel
            {
                RequestId = r.RequestId, RequestFrom = r.UserId, DiaryId = r.DiaryId, Status = (int)r.Status, UpdateUserId = r.UpdateUserId,
                Message = r.Message, CreatedTime = r.CreatedTime, LastUpdatedTime = r.LastUpdatedTime, DataTimestamp = r.LastUpdatedTime,
                Serial = r.Serial, SampleCheckedDate = r.SampleCheckedDate, ResponsibleOrganization = r.TeamId,
                OrganizationName = org?.Name, AutonomyName = org?.Name,
                RoutePatternId = route?.RoutePatternId ?? Guid.Empty, RootOrganization = route?.RootOrganization ?? r.TeamId,
                RequestRouteName = route?.Label, TaskOrder = route?.TaskOrder ?? 0, TaskBranchNo = route?.TaskBranchNo ?? 0,
                IsNew = !r.ReadBy.Contains(viewer),
                RequestUser = user == null ? null : new UserModel { UserId = user.UserId, Nickname = user.Nickname, RealName = user.RealName, Email = user.Email }
            };
        }

        /// <summary>A state change by a leader of the request's team (Resend: by its requester).</summary>
        static IResult MoveRequest(ServerStore s, JObject j, string action, string idName)
        {
            var userId = j.G("UserId");
            var req = s.Requests.FirstOrDefault(r => r.RequestId == j.G(idName));
            if (req == null) return Text("申請が見つかりません", 404);
            var allowed = action == "Resend" ? req.UserId == userId : s.IsLeader(userId, req.TeamId);
            if (!allowed) return Text("権限がありません", 403);
            var next = ServerStore.Next(req.Status, action);
            if (next == null) return Text($"この申請は {req.Status} のため {action} できません", 409);
            req.Status = next.Value;
            if (action == "CheckSample") req.SampleCheckedDate = Now;
            if (!string.IsNullOrEmpty(j.S("Message"))) req.Message = j.S("Message");
            req.UpdateUserId = userId;
            req.LastUpdatedTime = Now;
            req.ReadBy.Clear();
            req.ReadBy.Add(userId);
            return Ok();
        }

        static void MapBonus(WebApplication app, ServerStore s)
        {
            Post(app, s, "/Bonus/SendRequest", j =>
            {
                var userId = j.G("UserId");
                var diaryId = j.G("DiaryId");
                if (s.Find(userId) == null) return Text("ユーザーが見つかりません", 404);
                if (s.Requests.Any(r => r.DiaryId == diaryId && ServerStore.Active.Contains(r.Status))) return Text("この日誌は申請済みです", 409);
                var req = new BonusRequest
                {
                    RequestId = Guid.NewGuid(), UserId = userId, TeamId = j.G("TeamId"), DiaryId = diaryId, Status = BonusRequestStatus.FirstWaiting,
                    Message = j.S("Message") ?? "", Serial = s.NextSerial(), UpdateUserId = userId, CreatedTime = Now, LastUpdatedTime = Now
                };
                req.ReadBy.Add(userId);
                s.Requests.Add(req);
                return Json(new BonusApi.SendRequestResult { RequestId = req.RequestId, SerialNo = req.Serial });
            });

            Post(app, s, "/Bonus/MyList", j =>
            {
                var userId = j.G("UserId");
                var teamId = j.G("TeamId");
                return Json(s.Requests.Where(r => r.UserId == userId && r.TeamId == teamId)
                    .OrderByDescending(r => r.CreatedTime).Select(r => ToModel(s, r, userId)).ToList());
            });

            Post(app, s, "/Bonus/TeamList", j =>
            {
                var userId = j.G("UserId");
                var teamId = j.G("TeamId");
                if (!s.IsLeader(userId, teamId)) return Text("権限がありません", 403);
                var from = j.D("From") ?? DateTime.MinValue;
                var to = j.D("To") ?? DateTime.MaxValue;
                return Json(s.Requests.Where(r => r.TeamId == teamId && r.CreatedTime >= ServerStore.AsUtc(from) && r.CreatedTime <= ServerStore.AsUtc(to))
                    .OrderByDescending(r => r.CreatedTime).Select(r => ToModel(s, r, userId)).ToList());
            });

            IResult Move(JObject j, string action, string idName) => MoveRequest(s, j, action, idName);

            Post(app, s, "/Bonus/ResendRequest", j => Move(j, "Resend", "RequestId"));
            Post(app, s, "/Bonus/PassRequest", j => Move(j, "Pass", "RequestSerialNumberId"));
            Post(app, s, "/Bonus/CancelRequest", j => Move(j, "Cancel", "RequestSerialNumberId"));
            Post(app, s, "/Bonus/ReturnRequest", j => Move(j, "Return", "RequestSerialNumberId"));
            Post(app, s, "/Bonus/CheckSample", j => Move(j, "CheckSample", "RequestSerialNumberId"));

            Post(app, s, "/Bonus/HasNewForLeader", j =>
            {
                var userId = j.G("UserId");
                var teamId = j.G("TeamId");
                return Bool(s.IsLeader(userId, teamId) && s.Requests.Any(r => r.TeamId == teamId && !r.ReadBy.Contains(userId)));
            });

            Post(app, s, "/Bonus/HasNewForMember", j =>
            {
                var userId = j.G("UserId");
                var teamId = j.G("TeamId");
                return Bool(s.Requests.Any(r => r.UserId == userId && r.TeamId == teamId && !r.ReadBy.Contains(userId)));
            });

            IResult MarkRead(JToken body)
            {
                foreach (var item in (body as JArray ?? new JArray()).OfType<JObject>())
                {
                    s.Requests.FirstOrDefault(r => r.RequestId == item.G("ReqestId"))?.ReadBy.Add(item.G("UserId"));
                }
                return Ok();
            }
            Post(app, s, "/Bonus/MarkReadForLeader", (body, ctx) => MarkRead(body));
            Post(app, s, "/Bonus/MarkReadForMember", (body, ctx) => MarkRead(body));

            // A diary under an active request is frozen.
            Post(app, s, "/Request/CanModify", j =>
                Json(!s.Requests.Any(r => r.DiaryId == j.G("DiaryId") && ServerStore.Active.Contains(r.Status))));
        }

        // ---- DataSyncApi ----

        static DateTime Max(params DateTime?[] dates) => dates.Where(d => d.HasValue).Select(d => ServerStore.AsUtc(d.Value)).DefaultIfEmpty(DateTime.MinValue).Max();

        static void StoreWorkDiary(ServerStore s, JObject w)
        {
            if (w != null && w.G("WorkDiaryId") != Guid.Empty) s.WorkDiaries[w.G("WorkDiaryId")] = w;
        }

        static void MapDataSync(WebApplication app, ServerStore s)
        {
            Post(app, s, "/DataSync/UploadWorkDiary", j =>
            {
                StoreWorkDiary(s, j.O("WorkDiary"));
                return Json(true);
            });

            Post(app, s, "/DataSync/UploadWorkDiaryList", j =>
            {
                foreach (var w in (j.Get("WorkDiaryList") as JArray ?? new JArray()).OfType<JObject>()) StoreWorkDiary(s, w);
                return Json(true);
            });

            Post(app, s, "/DataSync/UploadTrapSetModel", j =>
            {
                var t = j.O("SetTrap");
                if (t == null || t.G("DiaryId") == Guid.Empty) return Text("false", 400);
                s.SetTraps[t.G("DiaryId")] = t;
                if (t.B("IsLink")) s.EverLinked.Add(t.G("DiaryId"));
                return Json(true);
            });

            Post(app, s, "/DataSync/PhotoLastUploaded", j =>
            {
                var size = (PhotoSize)j.I("Size");
                var d = s.DataOf(j.G("UserId"));
                return Json(new DataSyncApi.TimeStampModel(d.Photos.Values.Where(p => p.Size == size)
                    .Select(p => p.LastUpdatedUtc).DefaultIfEmpty(DateTime.MinValue).Max()));
            });

            Post(app, s, "/DataSync/PhotoReLoad", j =>
                Json(new DataSyncApi.TimeStampModel(s.DataOf(j.G("UserId")).Photos.Values.Select(p => p.LastUpdatedUtc).DefaultIfEmpty(DateTime.MinValue).Max())));

            Post(app, s, "/DataSync/DataLastUploaded", j => Json(new DataSyncApi.TimeStampModel(s.DataOf(j.G("UserId")).DatabaseUpdatedUtc)));

            Post(app, s, "/DataSync/SyncClientToServer", j =>
            {
                var d = s.DataOf(j.G("UserId"));
                if (d.Database == null) return Text("no database uploaded", 404);
                d.LastSyncUtc = Now;
                d.LastSyncWorkDiaryIds = (j.Get("WorkDiaryIdList") as JArray ?? new JArray()).Select(x => Guid.TryParse(x.ToString(), out var g) ? g : Guid.Empty).ToList();
                return Ok();
            });

            Post(app, s, "/Organization/UserRoleInfo", j =>
            {
                var userId = j.G("UserId");
                if (s.Find(userId) == null) return Text("ユーザーが見つかりません", 404);
                return Json(new UserLinkModel { UserRole = s.RoleOf(userId), GroupUserIDList = s.LinkedUsers(userId), isServerOnline = true, isDiaryUpdate = false });
            });

            // Multipart: "Args" (UploadFileModel JSON) and "File".
            async Task<(DataSyncApi.UploadFileModel Args, byte[] Bytes, string Name)> ReadUpload(HttpContext ctx)
            {
                if (!ctx.Request.HasFormContentType) return (null, null, null);
                var form = await ctx.Request.ReadFormAsync();
                var args = JsonConvert.DeserializeObject<DataSyncApi.UploadFileModel>(form["Args"].ToString() is var a && a.Length > 0 ? a : "null");
                var file = form.Files["File"];
                if (args == null || file == null) return (null, null, null);
                using var ms = new MemoryStream();
                await file.CopyToAsync(ms);
                return (args, ms.ToArray(), Path.GetFileName(file.FileName));
            }

            app.MapPost("/DataSync/UploadPhoto", async (HttpContext ctx) =>
            {
                var (args, bytes, name) = await ReadUpload(ctx);
                if (args == null) return Text("Args and File are required", 400);
                lock (s.Gate)
                {
                    s.DataOf(args.UserId).Photos[name] = new StoredFile { Bytes = bytes, Name = name, Size = args.Size, LastUpdatedUtc = ServerStore.AsUtc(args.LastUpdatedUtc) };
                }
                return Ok();
            });

            app.MapPost("/DataSync/UploadDatabase", async (HttpContext ctx) =>
            {
                var (args, bytes, name) = await ReadUpload(ctx);
                if (args == null) return Text("Args and File are required", 400);
                lock (s.Gate)
                {
                    var d = s.DataOf(args.UserId);
                    d.Database = bytes;
                    d.DatabaseUpdatedUtc = ServerStore.AsUtc(args.LastUpdatedUtc);
                }
                return Ok();
            });

            Post(app, s, "/DataSync/FetchPhoto", j =>
                Bool(s.DataOf(j.G("UserId")).Photos.ContainsKey(ServerStore.PhotoName(j.G("PhotoId"), (PhotoSize)j.I("Size")))));

            Post(app, s, "/DataSync/FetchDatabase", j =>
            {
                var d = s.DataOf(j.G("UserId"));
                return Bool(d.Database != null && d.DatabaseUpdatedUtc > Max(j.D("LastUpdatedUtc")));
            });

            Post(app, s, "/DataSync/DownloadPhoto", j =>
                s.DataOf(j.G("UserId")).Photos.TryGetValue(ServerStore.PhotoName(j.G("PhotoId"), (PhotoSize)j.I("Size")), out var f)
                    ? Results.Bytes(f.Bytes, "image/jpeg") : Text("not found", 404));

            Post(app, s, "/DataSync/DownloadLatestDatabase", j =>
            {
                var d = s.DataOf(j.G("UserId"));
                return d.Database == null ? Text("not found", 404) : Results.Bytes(d.Database, "application/octet-stream");
            });
        }

        // ---- NotificationApi and OrganizationNotificationApi (one list: a team notice's group is the team) ----

        static bool Sees(ServerStore s, Guid userId, Guid groupId) =>
            s.Org(groupId)?.Type == (int)OrganizationType.システム管理
            || s.MembershipsOf(userId).Any(m => m.OrganizationId == groupId && m.RoleFlg >= (byte)MemberRoleType.Assign);

        static IEnumerable<Notice> Notices(ServerStore s, JObject j, IEnumerable<Guid> groups)
        {
            var from = j.D("RequestFrom");
            var set = groups.ToHashSet();
            return s.Notices.Where(n => set.Contains(n.GroupId) && (from == null || n.Timestamp >= ServerStore.AsUtc(from.Value)))
                .OrderByDescending(n => n.Timestamp);
        }

        static OrganizationNotificationApi.OrganizationNotification ToOrgNotice(ServerStore s, Notice n, Guid viewer)
        {
            var from = s.Find(n.MessageFrom);
            return new OrganizationNotificationApi.OrganizationNotification
            {
                OrganizationId = n.GroupId, OrganizationName = s.Org(n.GroupId)?.Name, Timestamp = n.Timestamp, LastUpdatedTime = n.Timestamp,
                MessageFrom = n.MessageFrom, MessageFromText = from?.Nickname ?? n.MessageFromName, MessageFromName = from?.Nickname ?? n.MessageFromName,
                MessageFromEmail = from?.Email ?? n.MessageFromEmail, Title = n.Title, Body = n.Body, IsNew = !n.ReadBy.Contains(viewer)
            };
        }

        static IResult Send(ServerStore s, JObject j, Guid groupId)
        {
            var from = s.Find(j.G("MessageFrom"));
            if (from == null) return Text("ユーザーが見つかりません", 404);
            if (string.IsNullOrWhiteSpace(j.S("Title")) || string.IsNullOrWhiteSpace(j.S("Body"))) return Text("件名と本文を入力してください", 400);
            var n = new Notice { GroupId = groupId, Timestamp = Now, MessageFrom = from.UserId, MessageFromName = from.Nickname, MessageFromEmail = from.Email, Title = j.S("Title"), Body = j.S("Body") };
            n.ReadBy.Add(from.UserId);
            s.Notices.Add(n);
            return Ok();
        }

        /// <summary>Marks the notice of the group sent at that instant (compared by ticks, as the app does).</summary>
        static IResult MarkNotice(ServerStore s, JObject j, Guid groupId)
        {
            var ticks = j.D("Timestamp")?.Ticks;
            foreach (var n in s.Notices.Where(n => n.GroupId == groupId && n.Timestamp.Ticks == ticks)) n.ReadBy.Add(j.G("UserId"));
            return Ok();
        }

        static void MapNotification(WebApplication app, ServerStore s)
        {
            Post(app, s, "/Notification/HasNew", j => Bool(Notices(s, j, new[] { j.G("TeamId") }).Any(n => !n.ReadBy.Contains(j.G("UserId")))));
            Post(app, s, "/Notification/List", j => Json(Notices(s, j, new[] { j.G("TeamId") }).Select(n => new NotificationApi.Notification
            {
                TeamId = n.GroupId, Timestamp = n.Timestamp, MessageFrom = n.MessageFrom, MessageFromText = s.Find(n.MessageFrom)?.Nickname ?? n.MessageFromName,
                Title = n.Title, Body = n.Body, IsNew = !n.ReadBy.Contains(j.G("UserId"))
            }).ToList()));
            Post(app, s, "/Notification/Send", j => Send(s, j, j.G("TeamId")));
            Post(app, s, "/Notification/MarkRead", j => MarkNotice(s, j, j.G("TeamId")));

            // The user's organizations, plus the system organization's notices (the administrators').
            IEnumerable<Guid> Belong(Guid userId) => s.Organizations.Select(o => o.OrganizationId).Where(g => Sees(s, userId, g));

            Post(app, s, "/OrganizationNotification/HasNew", j =>
            {
                var userId = j.G("UserId");
                var mine = s.MembershipsOf(userId).Where(m => m.RoleFlg >= (byte)MemberRoleType.Assign).Select(m => m.OrganizationId);
                return Bool(Notices(s, j, mine).Any(n => !n.ReadBy.Contains(userId)));
            });
            Post(app, s, "/OrganizationNotification/HasNewWihtAdmin", j =>
                Bool(Notices(s, j, Belong(j.G("UserId"))).Any(n => !n.ReadBy.Contains(j.G("UserId")))));
            Post(app, s, "/OrganizationNotification/List", j =>
            {
                var userId = j.G("UserId");
                var orgId = j.G("OrganizationId");
                if (!Sees(s, userId, orgId)) return Json(new object[0]);
                return Json(Notices(s, j, new[] { orgId }).Select(n => ToOrgNotice(s, n, userId)).ToList());
            });
            Post(app, s, "/OrganizationNotification/ListBelongWihtAdmin", j =>
                Json(Notices(s, j, Belong(j.G("UserId"))).Select(n => ToOrgNotice(s, n, j.G("UserId"))).ToList()));
            Post(app, s, "/OrganizationNotification/Send", j =>
            {
                if (!s.IsLeader(j.G("MessageFrom"), j.G("OrganizationId"))) return Text("権限がありません", 403);
                return Send(s, j, j.G("OrganizationId"));
            });
            Post(app, s, "/OrganizationNotification/MarkRead", j => MarkNotice(s, j, j.G("OrganizationId")));
        }

        // ---- OrganizationApi ----

        static OrganizationModel ToOrg(Organization o) => new OrganizationModel
        {
            OrganizationId = o.OrganizationId, AutonomyRole = o.AutonomyRole, Name = o.Name, ManageCode = o.ManageCode, HasLeader = o.HasLeader,
            CreatedTime = o.CreatedTime, LastUpdatedTime = o.CreatedTime, DataTimestamp = o.CreatedTime, MaxMemberCount = o.MaxMemberCount
        };

        static void MapOrganization(WebApplication app, ServerStore s)
        {
            Post(app, s, "/Organization/RegisterMember", j =>
            {
                var a = s.Find(j.G("UserId"));
                if (a == null) return Text("ユーザーが見つかりません", 404);
                var org = s.Organizations.FirstOrDefault(o => o.ManageCode == j.S("ManageCode")?.Trim() && o.PassKey == j.S("Key")?.Trim());
                if (org == null) return Text("団体番号又はパスコードが正しくありません", 404);
                var m = s.Members.FirstOrDefault(x => x.OrganizationId == org.OrganizationId && x.UserId == a.UserId);
                if (m != null && m.RoleFlg != (byte)MemberRoleType.Cansel) return Text("この団体には既に申請済みです", 409);
                if (org.MaxMemberCount > 0 && s.Members.Count(x => x.OrganizationId == org.OrganizationId && x.RoleFlg != (byte)MemberRoleType.Cansel) >= org.MaxMemberCount)
                    return Text("この団体のメンバー数が上限に達しています", 409);
                var role = org.LeaderEmails.Contains(a.Email, StringComparer.OrdinalIgnoreCase) ? MemberRoleType.Leader
                    : org.AutoAssign ? MemberRoleType.Assign : MemberRoleType.Wating;
                if (m == null)
                {
                    m = new Member { OrganizationId = org.OrganizationId, UserId = a.UserId, CreatedTime = Now, Order = s.Members.Count + 1 };
                    s.Members.Add(m);
                }
                m.RoleFlg = (byte)role;
                m.LastUpdatedTime = Now;
                a.RealName = j.S("Realname") ?? a.RealName;
                return Ok();
            });

            Post(app, s, "/Organization/UserIsLeader", j => Bool(s.MembershipsOf(j.G("UserId")).Any(m => m.RoleFlg >= (byte)MemberRoleType.Leader)));

            Post(app, s, "/Organization/UserRoleFlg", j => Json(s.MembershipsOf(j.G("UserId")).Select(m => new OrganizationApi.OrganizationMemberDBModel
            {
                OrganizationId = m.OrganizationId, UserId = m.UserId, Order = m.Order, RoleFlg = m.RoleFlg, CreatedTime = m.CreatedTime,
                LastUpdatedTime = m.LastUpdatedTime, DataTimestamp = m.LastUpdatedTime, OrganizationName = s.Org(m.OrganizationId)?.Name,
                AutonomyRole = s.Org(m.OrganizationId)?.AutonomyRole ?? false, UserName = s.Find(m.UserId)?.RealName
            }).ToList()));

            // Organizations the user applied to (any state) / is assigned to / all of them.
            Post(app, s, "/Organization/LoadOrganizationList", j =>
                Json(s.MembershipsOf(j.G("UserId")).Select(m => s.Org(m.OrganizationId)).Where(o => o != null).Select(ToOrg).ToList()));
            Post(app, s, "/Organization/LoadLinkOrganizationList", j =>
                Json(s.MembershipsOf(j.G("UserId")).Where(m => m.RoleFlg >= (byte)MemberRoleType.Assign)
                    .Select(m => s.Org(m.OrganizationId)).Where(o => o != null).Select(ToOrg).ToList()));
            Post(app, s, "/Organization/List", j => Json(s.Organizations.Where(o => o.Type != (int)OrganizationType.システム管理).Select(ToOrg).ToList()));

            Post(app, s, "/Organization/ListMember", j =>
            {
                var orgId = j.G("OrganizationId");
                if (!s.MembershipsOf(j.G("UserId")).Any(m => m.OrganizationId == orgId)) return Text("権限がありません", 403);
                return Json(s.Members.Where(m => m.OrganizationId == orgId && m.RoleFlg != (byte)MemberRoleType.Cansel).OrderBy(m => m.Order)
                    .Select(m => new OrganizationApi.OrganizationMemberModel
                    {
                        UserId = m.UserId, Nickname = s.Find(m.UserId)?.Nickname, RealName = s.Find(m.UserId)?.RealName, Role = m.RoleFlg
                    }).ToList());
            });
        }

        // ---- PhotoApi: hands out an address of the uploaded photo, served by GET /Photo/File/... ----

        static void MapPhoto(WebApplication app, ServerStore s)
        {
            Post(app, s, "/Photo/Request", (body, ctx) =>
            {
                var j = body as JObject ?? new JObject();
                var r = ctx.Request;
                return Text($"{r.Scheme}://{r.Host}{r.PathBase}/Photo/File/{j.G("UserId"):N}/{ServerStore.PhotoName(j.G("PhotoId"), (PhotoSize)j.I("Size"))}");
            });

            app.MapGet("/Photo/File/{userId}/{name}", (string userId, string name) =>
            {
                lock (s.Gate)
                {
                    return Guid.TryParse(userId, out var id) && s.Data.TryGetValue(id, out var d) && d.Photos.TryGetValue(name, out var f)
                        ? Results.Bytes(f.Bytes, "image/jpeg") : Results.NotFound();
                }
            });
        }

        // ---- SetTrapApi ----

        static List<JObject> WorkDiariesOf(ServerStore s, Guid setTrapDiaryId) =>
            s.WorkDiaries.Values.Where(w => w.G("DiaryId") == setTrapDiaryId).OrderBy(w => w.D("EntryDate")).ToList();

        /// <summary>A SetTrapGalleryModel: the uploaded set trap with its work diaries.</summary>
        static JObject Gallery(ServerStore s, JObject t, Guid viewer)
        {
            var g = (JObject)t.DeepClone();
            var works = WorkDiariesOf(s, t.G("DiaryId"));
            g["TrapData"] = t.Get("Trap")?.DeepClone();
            g["WorkDiaryList"] = new JArray(works.Select(w => w.DeepClone()));
            g["LastWorkDiary"] = works.Count > 0 ? works[^1].DeepClone() : null;
            g["MyUserId"] = viewer.ToString();
            return g;
        }

        static DateTime Changed(ServerStore s, JObject t) =>
            Max(new[] { t.D("DataTimestamp"), t.D("LastUpdatedTime") }
                .Concat(WorkDiariesOf(s, t.G("DiaryId")).SelectMany(w => new[] { w.D("DataTimestamp"), w.D("LastUpdatedTime") })).ToArray());

        static void MapSetTrap(WebApplication app, ServerStore s)
        {
            Post(app, s, "/DiarySetTrap/LinkSetTrap", j =>
            {
                var userId = j.G("userId");
                if (!s.SetTraps.TryGetValue(j.G("diaryId"), out var t) || !s.LinkedUsers(userId).Contains(t.G("UserId"))) return Text("not found", 404);
                return Json(Gallery(s, t, userId));
            });

            Post(app, s, "/DiarySetTrap/GetLinkUsersList", j => Json(s.LinkedUsers(j.G("loginUserId"))));

            // Shared set traps of the linked users changed since lastUpdate (and ones unshared since, so the app can drop them).
            Post(app, s, "/DiarySetTrap/GetLinkSetTrapList", j =>
            {
                var me = j.G("loginUserId");
                var owners = s.LinkedUsers(me).Where(u => u != me).ToHashSet();
                var since = Max(j.D("lastUpdate"));
                return Json(s.SetTraps.Values
                    .Where(t => owners.Contains(t.G("UserId")) && (t.B("IsLink") || s.EverLinked.Contains(t.G("DiaryId"))) && Changed(s, t) > since)
                    .Select(t => Gallery(s, t, me)).ToList());
            });

            // The work diaries of the same set trap as the given one.
            Post(app, s, "/DiarySetTrap/GetLinkWorkDiary", j =>
            {
                if (!s.WorkDiaries.TryGetValue(j.G("workDiaryId"), out var w)) return Json(new object[0]);
                return Json(WorkDiariesOf(s, w.G("DiaryId")));
            });
        }
    }
}
