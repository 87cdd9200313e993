// Stand-in backend for the BraneNix Web API: the /Request endpoints of RequestApi (routes, questionnaires, requests sent with answers, member and organization lists); its state changes, new and read marks are the /Bonus ones.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BraneNix.Lib.Client.Data.Extension;
using BraneNix.Lib.Client.Model;
using BraneNix.Lib.Client.WebApi;
using BraneNix.Lib.Core;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;

namespace BraneNixServer
{
    public static partial class Endpoints
    {
        /// <summary>The organizations the user is assigned to (leaders included).</summary>
        static HashSet<Guid> OrgsOf(ServerStore s, Guid userId) =>
            s.MembershipsOf(userId).Where(m => m.RoleFlg >= (byte)MemberRoleType.Assign).Select(m => m.OrganizationId).ToHashSet();

        /// <summary>The first task of each enabled route of the user's organizations.</summary>
        static List<SeedRoute> RoutesOf(ServerStore s, Guid userId)
        {
            var orgs = OrgsOf(s, userId);
            return s.Seed.RequestRoutes.Where(r => !r.IsDisabled && r.ParentTaskOrder == null
                && (orgs.Contains(r.ResponsibleOrganization) || (r.RootOrganization.HasValue && orgs.Contains(r.RootOrganization.Value)))).ToList();
        }

        static RequestRouteModel ToRoute(SeedRoute r) => new RequestRouteModel
        {
            RoutePatternId = r.RoutePatternId, TaskOrder = r.TaskOrder, TaskBranchNo = r.TaskBranchNo, ParentTaskOrder = r.ParentTaskOrder,
            ParentTaskBranchNo = r.ParentTaskBranchNo, ResponsibleOrganization = r.ResponsibleOrganization, RootOrganization = r.RootOrganization,
            TaskType = r.TaskType, RequireSpecimenCheck = r.RequireSpecimenCheck, Label = r.Label, IsDisabled = r.IsDisabled
        };

        /// <summary>The questionnaire of a route for an organization (its root or responsible one; empty: any), or an empty one.</summary>
        static RequestExtentionScheme EnqueteOf(ServerStore s, Guid orgId, Guid routePatternId)
        {
            var route = s.Seed.RequestRoutes.FirstOrDefault(r => r.RoutePatternId == routePatternId && r.Enquete != null
                && (orgId == Guid.Empty || r.RootOrganization == orgId || r.ResponsibleOrganization == orgId));
            var scheme = route == null ? new RequestExtentionScheme() : JObject.FromObject(route.Enquete).ToObject<RequestExtentionScheme>();
            var keyed = new RequestExtentionScheme(orgId, routePatternId);
            scheme.PartitionKey = keyed.PartitionKey;
            scheme.RowKey = keyed.RowKey;
            scheme.SectionList = scheme.SectionList ?? new List<RequestExtentionScheme.Section>();
            return scheme;
        }

        /// <summary>The diary as it is in the database the user last uploaded, or null.</summary>
        static DiaryModel UploadedDiary(ServerStore s, Guid userId, Guid diaryId)
        {
            var bytes = s.DataOf(userId).Database;
            if (bytes == null) return null;
            var path = Path.Combine(Path.GetTempPath(), $"branenix-{Guid.NewGuid():N}.db3");
            File.WriteAllBytes(path, bytes);
            try
            {
                var diary = new DiaryModel().LoadByDiaryId(userId, diaryId, $"Data Source={path};Pooling=False");
                return diary.DiaryId == diaryId ? diary : null;
            }
            catch (Exception)
            {
                return null;
            }
            finally
            {
                File.Delete(path);
            }
        }

        static bool IsQRCode(string code) => code?.Length == 17 && code.StartsWith("HNT") && code.EndsWith("GO");

        /// <summary>Why a request on this route cannot be sent (null: it can). Requests of the same diary in Return are its resend.</summary>
        static string SendRefusal(ServerStore s, JObject j)
        {
            var userId = j.G("UserId");
            var diaryId = j.G("DiaryId");
            var qr = j.S("QRCode") ?? "";
            if (s.Find(userId) == null) return "ユーザーが見つかりません。";
            var route = RoutesOf(s, userId).FirstOrDefault(r => r.RoutePatternId == j.G("RoutePatternId") && r.TaskBranchNo == j.I("TaskBranchNo")
                && r.ResponsibleOrganization == j.G("OrganizationId"));
            if (route == null) return "この申請ルートでは申請できません。";
            if (s.Requests.Any(r => r.DiaryId == diaryId && ServerStore.Active.Contains(r.Status))) return "この日誌は申請済みです。";
            if (qr != "" && !IsQRCode(qr)) return "QRコードが正しくありません。";
            if (qr != "" && s.Requests.Any(r => r.DiaryId != diaryId && r.Status != BonusRequestStatus.Cancel && string.Equals(r.QRCode, qr, StringComparison.OrdinalIgnoreCase)))
                return "QRコードが、既に使用されています。";
            if (UploadedDiary(s, userId, diaryId) == null) return "日誌がサーバーにありません。データを同期してから申請してください。";
            return null;
        }

        static List<RequestExtentionScheme.Section> Answers(JObject j) =>
            (j.Get("EnqueteList") as JArray ?? new JArray()).OfType<JObject>().Select(a => a.ToObject<RequestExtentionScheme.Section>()).ToList();

        static RequestTaskModel ToTask(ServerStore s, BonusRequest r, Guid viewer)
        {
            var t = JObject.FromObject(ToModel(s, r, viewer)).ToObject<RequestTaskModel>();
            t.RoutePatternId = r.RoutePatternId == Guid.Empty ? t.RoutePatternId : r.RoutePatternId;
            t.RootOrganization = r.RootOrganization == Guid.Empty ? t.RootOrganization : r.RootOrganization;
            t.QRCode = r.QRCode;
            t.Diary = r.Diary;
            t.ReapplyState = r.ReapplyState;
            return t;
        }

        static bool Within(BonusRequest r, JObject j) =>
            r.CreatedTime >= ServerStore.AsUtc(j.D("From") ?? DateTime.MinValue) && r.CreatedTime <= ServerStore.AsUtc(j.D("To") ?? DateTime.MaxValue);

        public static void MapRequest(WebApplication app, ServerStore s)
        {
            Post(app, s, "/Request/GetRequestRoutes", j => Json(RoutesOf(s, j.G("UserId")).Select(ToRoute).ToList()));

            // Only a code of the shape the scanner takes can match a route.
            Post(app, s, "/Request/GetRequestRoutesWithQR", j =>
                Json(IsQRCode(j.S("QRCode")) ? RoutesOf(s, j.G("UserId")).Select(ToRoute).ToList() : new List<RequestRouteModel>()));

            Post(app, s, "/Request/GetEnqueteList", j => Json(EnqueteOf(s, j.G("OrganizationId"), j.G("RoutePatternId"))));

            Post(app, s, "/Request/SendRequestCheck", j =>
            {
                var refusal = SendRefusal(s, j);
                return Json(new BonusApi.SendRequestResult { SerialNo = refusal == null ? "OK" : "ERR:" + refusal });
            });

            Post(app, s, "/Request/SendRequestWithEnquete", j =>
            {
                var refusal = SendRefusal(s, j);
                if (refusal != null) return Json(new BonusApi.SendRequestResult { SerialNo = "ERR:" + refusal });
                var userId = j.G("UserId");
                var route = s.Seed.RequestRoutes.First(r => r.RoutePatternId == j.G("RoutePatternId") && r.TaskBranchNo == j.I("TaskBranchNo"));
                var req = new BonusRequest
                {
                    RequestId = Guid.NewGuid(), UserId = userId, TeamId = j.G("OrganizationId"), DiaryId = j.G("DiaryId"), Status = BonusRequestStatus.FirstWaiting,
                    Message = j.S("Message") ?? "", Serial = s.NextSerial(), UpdateUserId = userId, CreatedTime = Now, LastUpdatedTime = Now,
                    RoutePatternId = route.RoutePatternId, TaskBranchNo = route.TaskBranchNo, RootOrganization = route.RootOrganization ?? j.G("RootOrganization"),
                    QRCode = j.S("QRCode") ?? "", Answers = Answers(j), Diary = UploadedDiary(s, userId, j.G("DiaryId"))
                };
                req.ReadBy.Add(userId);
                s.Requests.Add(req);
                return Json(new BonusApi.SendRequestResult { RequestId = req.RequestId, SerialNo = req.Serial });
            });

            // New answers, QR code and diary, then the same Resend move as /Bonus/ResendRequest (from Return only).
            Post(app, s, "/Request/ResendRequestWithEnquete", j =>
            {
                var userId = j.G("UserId");
                var req = s.Requests.FirstOrDefault(r => r.RequestId == j.G("RequestId"));
                if (req == null) return Text("申請が見つかりません", 404);
                if (req.UserId != userId) return Text("権限がありません", 403);
                if (ServerStore.Next(req.Status, "Resend") == null) return Text("差し戻された申請だけが再申請できます", 409);
                var qr = j.S("QRCode") ?? "";
                if (qr != "" && !IsQRCode(qr)) return Text("QRコードが正しくありません。", 400);
                if (qr != "" && s.Requests.Any(r => r.DiaryId != req.DiaryId && r.Status != BonusRequestStatus.Cancel && string.Equals(r.QRCode, qr, StringComparison.OrdinalIgnoreCase)))
                    return Text("QRコードが、既に使用されています。", 409);
                req.QRCode = qr;
                req.Answers = Answers(j);
                req.Diary = UploadedDiary(s, userId, req.DiaryId) ?? req.Diary;
                req.ReapplyState = true;
                return MoveRequest(s, j, "Resend", "RequestId");
            });

            Post(app, s, "/Request/ResendGetEnqueteList", j =>
            {
                var userId = j.G("UserId");
                var req = s.Requests.FirstOrDefault(r => r.RequestId == j.G("RequestId"));
                if (req == null) return Text("申請が見つかりません", 404);
                if (req.UserId != userId && !s.IsLeader(userId, req.TeamId)) return Text("権限がありません", 403);
                var scheme = EnqueteOf(s, req.TeamId, req.RoutePatternId);
                if (j.B("WithAnswers"))
                {
                    scheme.SectionList = req.Answers;
                }
                else
                {
                    foreach (var section in scheme.SectionList)
                    {
                        section.AnswerInput = req.Answers.FirstOrDefault(a => a.Id == section.Id)?.AnswerInput ?? section.AnswerInput;
                    }
                }
                return Json(new ResendEnqueteList
                {
                    organizationId = req.TeamId, routePatternId = req.RoutePatternId, RootOrganization = req.RootOrganization,
                    TaskBranchNo = req.TaskBranchNo, Serial = req.Serial, enqueteData = scheme
                });
            });

            Post(app, s, "/Request/MyList", j =>
            {
                var userId = j.G("UserId");
                var orgId = j.G("OrganizationId");
                return Json(s.Requests.Where(r => r.UserId == userId && (orgId == Guid.Empty || r.TeamId == orgId) && Within(r, j))
                    .OrderByDescending(r => r.CreatedTime).Select(r => ToTask(s, r, userId)).ToList());
            });

            Post(app, s, "/Request/OrganizationList", j =>
            {
                var userId = j.G("UserId");
                var led = s.MembershipsOf(userId).Where(m => m.RoleFlg >= (byte)MemberRoleType.Leader).Select(m => m.OrganizationId).ToHashSet();
                var status = j.I("Status");
                return Json(s.Requests.Where(r => led.Contains(r.TeamId) && Within(r, j) && (status == 0 || ((int)r.Status & status) != 0))
                    .OrderByDescending(r => r.CreatedTime).Skip(Math.Max(0, j.I("Offset"))).Take(Math.Max(0, j.I("Limit")))
                    .Select(r => ToTask(s, r, userId)).ToList());
            });
        }
    }
}
