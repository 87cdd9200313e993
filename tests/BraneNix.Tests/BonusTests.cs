using System;
using System.Collections.Generic;
using System.Linq;
using BraneNix.Lib.Client;
using BraneNix.Lib.Client.Data;
using BraneNix.Lib.Client.Data.Extension;
using BraneNix.Lib.Client.Model;
using BraneNix.Lib.Core;
using BraneNix.MobileApp;
using BraneNix.MobileApp.Control;
using BraneNix.MobileApp.ViewModels;
using BraneNix.MobileApp.Views;
using BraneNixServer;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace BraneNix.Tests
{
    /// <summary>What the bonus tests do as the member: a catch in the diary and the request sent through the app.</summary>
    static class Bonus
    {
        public static readonly Guid Org = Guid.Parse("0a000000-0000-0000-0000-000000000002");

        public static void Join(AppHarness h, Account a, MemberRoleType role)
        {
            lock (h.Store.Gate) h.Store.Members.Add(new Member { OrganizationId = Org, UserId = a.UserId, RoleFlg = (byte)role, CreatedTime = DateTime.UtcNow, LastUpdatedTime = DateTime.UtcNow });
        }

        /// <summary>The member logged in on this device, as Login leaves it.</summary>
        public static Account Member(AppHarness h, string email, MemberRoleType role)
        {
            var a = h.ServerAccount(email, "Passw0rd!");
            Join(h, a, role);
            h.LoggedInLocally(a);
            return a;
        }

        /// <summary>A catch entry in the local diary, as DiaryCreate leaves it (waiting for upload, the photo folder made).</summary>
        public static DiaryModel Catch(Guid userId, string qr)
        {
            var diary = DiaryModel.Create(userId);
            diary.ActionTypeEnum = ActionType.CateringRecord;
            diary.EntryDate = DateTime.Now;
            diary.Lat = 35.3606;
            diary.Lng = 138.7274;
            diary.Catch = DiaryCatchModel.Create();
            diary.Catch.AnimalType = AnimalType.Other;
            diary.Catch.ToolType = ToolType.Gun;
            diary.Catch.QRCode = qr;
            var local = new DataUtil(Config.DatabaseFilePath);
            diary.AddOrUpdate(DateTime.Now, local.ConnectionString);
            new ImageManager(Config.UserFilePath(userId)).ClearPhoto();
            var role = local.CurrentUserRoleInInfo;
            role.DiaryUpdateList.Add(diary.DiaryId);
            local.CurrentUserRoleInInfo = role;
            return diary;
        }

        /// <summary>Types into an entry as the keyboard does, then leaves it (the platform's focus change).</summary>
        public static void Type(AppHarness h, Entry entry, string text) => h.OnMain(() =>
        {
            Assert.NotNull(entry);
            var key = (BindablePropertyKey)typeof(VisualElement).GetField("IsFocusedPropertyKey", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic).GetValue(null);
            ((IVisualElementController)entry).SetValueFromRenderer(key, true);
            entry.Text = text;
            ((IVisualElementController)entry).SetValueFromRenderer(key, false);
        });

        public static T Find<T>(Element root, string name) where T : Element => (T)root.FindByName(name);

        public static IEnumerable<T> All<T>(Element root) => root is T t ? new[] { t }.Concat(Children(root).SelectMany(All<T>)) : Children(root).SelectMany(All<T>);
        static IEnumerable<Element> Children(Element e) => ((IElementController)e).LogicalChildren;

        /// <summary>Closes the open AiForms dialog of the type with its close command.</summary>
        public static void Close(AppHarness h, Func<AiForms.Dialogs.Abstractions.DialogView, System.Windows.Input.ICommand> command)
        {
            var dialog = MainLoop.Invoke(() => AiForms.Dialogs.Dialog.Current);
            Assert.NotNull(dialog);
            h.Tap(command(dialog));
        }

        /// <summary>
        /// From the request menu: MyRequestList, DiaryPick, MyRequestEdit, RequestEnquete; the required answer left empty
        /// first (no send button), then answered and sent. Ends on MyRequestList.
        /// </summary>
        public static RequestEnquete OpenEnquete(AppHarness h, Guid diaryId)
        {
            Assert.True(h.Navigate("/Master/NavigationPage/RequestMenu"));
            h.Tap(h.ViewModel<RequestMenuViewModel>().MyRequestList);
            Assert.IsType<MyRequestList>(h.Page);
            h.Tap(h.ViewModel<MyRequestListViewModel>().DiaryPick);
            var pick = h.ViewModel<DiaryPickViewModel>();
            Assert.NotNull(pick);
            var cell = pick.GalleryList.Single(g => g.DiaryList.DiaryId == diaryId);
            h.Tap(pick.DiaryTap, cell);
            var edit = h.ViewModel<MyRequestEditViewModel>();
            Assert.NotNull(edit);
            h.Tap(edit.MyRequestList);
            return Assert.IsType<RequestEnquete>(h.Page);
        }
    }

    /// <summary>
    /// Jobs "Bonus requests by a member" and "Review of requests by a leader".
    /// </summary>
    [Collection("Device")]
    public class BonusTests
    {
        const string QR = "HNT123456789012GO";

        [Fact]
        public void MemberSendsARequestWithItsAnswersAndReappliesItWhenReturned()
        {
            using var h = AppHarness.StartServer();
            var member = Bonus.Member(h, "member@example.com", MemberRoleType.Assign);
            h.StartApp();
            var diary = Bonus.Catch(member.UserId, QR);

            var page = Bonus.OpenEnquete(h, diary.DiaryId);
            var vm = (RequestEnqueteViewModel)page.BindingContext;
            Assert.False(vm.CatchErr, vm.CatchErrText);
            Assert.Equal(2, page.EnqList.Count);
            Assert.True(Bonus.Find<Label>(page, "ErrLabel").IsVisible);
            Assert.False(Bonus.Find<View>(page, "btnCloseOK").IsVisible);

            var count = Bonus.Find<Entry>(page.EnqList[0], "Input_03Value");
            Bonus.Type(h, count, "2");
            Assert.False(Bonus.Find<Label>(page, "ErrLabel").IsVisible);
            Assert.True(Bonus.Find<View>(page, "btnCloseOK").IsVisible);

            // A second tap while the first send is under way sends nothing more.
            h.OnMain(() => { vm.RequestSend.Execute(); vm.RequestSend.Execute(); });
            Bonus.Close(h, d => ((RequestPassedDialog)d).DialogClose);
            Assert.DoesNotContain("[Alert] エラー", h.Log.ToString());
            var list = h.ViewModel<MyRequestListViewModel>();
            Assert.NotNull(list);
            var row = Assert.Single(list.ViewList);
            Assert.Equal(diary.DiaryId, row.DiaryId);
            Assert.Equal((int)BonusRequestStatus.FirstWaiting, row.Status);
            var sent = h.Store.Requests.Single();
            Assert.Equal("2", sent.Answers.Single(a => a.Id == 1).AnswerInput);
            Assert.Equal(QR, sent.QRCode);

            // The preview shows the answers and the state, and marks the request read.
            lock (h.Store.Gate) sent.ReadBy.Clear();
            h.Tap(list.CellTap, row);
            var preview = h.ViewModel<MyRequestPreviewViewModel>();
            Assert.NotNull(preview);
            Assert.Equal("2", preview.EnqueteAnserList.enqueteData.SectionList.Single(a => a.Id == 1).AnswerInput);
            Assert.False(preview.isReapply);
            Assert.Contains(member.UserId, sent.ReadBy);

            // Returned by the organization: the member answers again and re-applies.
            lock (h.Store.Gate) sent.Status = BonusRequestStatus.Return;
            h.Navigate("/Master/NavigationPage/RequestMenu/MyRequestList");
            list = h.ViewModel<MyRequestListViewModel>();
            row = Assert.Single(list.ViewList);
            Assert.Equal((int)BonusRequestStatus.Return, row.Status);
            h.Tap(list.CellTap, row);
            preview = h.ViewModel<MyRequestPreviewViewModel>();
            Assert.True(preview.isReapply);
            h.Tap(preview.GoMyReapplyCommand);
            var edit = h.ViewModel<MyRequestEditViewModel>();
            Assert.Equal(sent.RequestId, edit.RequestId);
            h.Tap(edit.MyRequestList);
            page = Assert.IsType<RequestEnquete>(h.Page);
            vm = (RequestEnqueteViewModel)page.BindingContext;
            Assert.True(vm.IsResend);
            Assert.Equal("2", page.EnqList[0].AnsText);
            Bonus.Type(h, Bonus.Find<Entry>(page.EnqList[0], "Input_03Value"), "3");
            h.Answer("OK");
            h.Tap(vm.RequestSend);
            Assert.Contains("再申請しました。", h.Log.ToString());
            Assert.Equal(BonusRequestStatus.FirstWaiting, sent.Status);
            Assert.Equal("3", sent.Answers.Single(a => a.Id == 1).AnswerInput);
            Assert.Single(h.Store.Requests);
            row = Assert.Single(h.ViewModel<MyRequestListViewModel>().ViewList);
            Assert.Equal((int)BonusRequestStatus.FirstWaiting, row.Status);
        }
        [Fact]
        public void RequestStatesMoveOnlyAsTheirOrderAllowsAndByWhomItAllows()
        {
            using var h = AppHarness.StartServer();
            var member = h.ServerAccount("member@example.com", "Passw0rd!");
            var leader = h.ServerAccount("leader@example.com", "Passw0rd!", OnThisDevice: false);
            Bonus.Join(h, member, MemberRoleType.Assign);
            Bonus.Join(h, leader, MemberRoleType.Leader);
            var req = new BonusRequest
            {
                RequestId = Guid.NewGuid(), UserId = member.UserId, TeamId = Bonus.Org, DiaryId = Guid.NewGuid(), Status = BonusRequestStatus.FirstWaiting,
                Message = "", Serial = h.Store.NextSerial(), CreatedTime = DateTime.UtcNow, LastUpdatedTime = DateTime.UtcNow,
                RoutePatternId = Guid.Parse("0b000000-0000-0000-0000-000000000001"), TaskBranchNo = 1, RootOrganization = Bonus.Org, QRCode = QR
            };
            lock (h.Store.Gate) h.Store.Requests.Add(req);
            var api = new BraneNix.Lib.Client.WebApi.RequestApi(h.Server.Urls.First(), Config.ApiKey);
            int Code(System.Threading.Tasks.Task<System.Net.Http.HttpResponseMessage> t) => (int)t.Result.StatusCode;

            // Only a leader of its organization moves it; the member only resends.
            Assert.Equal(403, Code(api.PassRequest(member.UserId, req.RequestId, "")));
            Assert.Equal(409, Code(api.ResendRequestWithEnquete(member.UserId, req.RequestId, QR, "", null)));
            Assert.Equal(200, Code(api.ReturnRequest(leader.UserId, req.RequestId, "頭数を確認してください")));
            Assert.Equal(BonusRequestStatus.Return, req.Status);
            Assert.Equal("頭数を確認してください", req.Message);
            Assert.Equal(409, Code(api.PassRequest(leader.UserId, req.RequestId, "")));
            Assert.Equal(403, Code(api.ResendRequestWithEnquete(leader.UserId, req.RequestId, QR, "", null)));
            Assert.Equal(200, Code(api.ResendRequestWithEnquete(member.UserId, req.RequestId, QR, "", null)));
            Assert.Equal(BonusRequestStatus.FirstWaiting, req.Status);

            // Passed twice it is final; a final one can no longer be returned, only paid up.
            Assert.Equal(200, Code(api.PassRequest(leader.UserId, req.RequestId, "")));
            Assert.Equal(BonusRequestStatus.FinelWating, req.Status);
            Assert.Equal(200, Code(api.PassRequest(leader.UserId, req.RequestId, "")));
            Assert.Equal(BonusRequestStatus.FinalPassed, req.Status);
            Assert.Equal(409, Code(api.ReturnRequest(leader.UserId, req.RequestId, "")));
            Assert.Equal(409, Code(api.CheckSample(leader.UserId, req.RequestId)));
            Assert.Equal(BonusRequestStatus.FinalPassed, req.Status);

            // A code of another shape matches no route and is refused before sending.
            Assert.Empty(api.GetRequestRoutesWithQR(member.UserId, "ABC").Result);
            Assert.Single(api.GetRequestRoutesWithQR(member.UserId, "HNT000000000001GO").Result);
            var check = api.SendRequestCheck(member.UserId, Bonus.Org, Guid.NewGuid(), req.RoutePatternId, 1, "ABC", "", Bonus.Org).Result;
            Assert.Equal("ERR:QRコードが正しくありません。", check.SerialNo);
            check = api.SendRequestCheck(member.UserId, Bonus.Org, Guid.NewGuid(), req.RoutePatternId, 1, QR, "", Bonus.Org).Result;
            Assert.Equal("ERR:QRコードが、既に使用されています。", check.SerialNo);
        }
        [Fact]
        public void LeaderPassesARequestAfterAMatchingQrCheckAndReturnsAnotherWithAMessage()
        {
            const string QR2 = "HNT123456789013GO";
            using var h = AppHarness.StartServer();
            var member = Bonus.Member(h, "member@example.com", MemberRoleType.Assign);
            h.StartApp();
            foreach (var code in new[] { QR, QR2 })
            {
                var page = Bonus.OpenEnquete(h, Bonus.Catch(member.UserId, code).DiaryId);
                Bonus.Type(h, Bonus.Find<Entry>(page.EnqList[0], "Input_03Value"), "1");
                h.Tap(((RequestEnqueteViewModel)page.BindingContext).RequestSend);
                Bonus.Close(h, d => ((RequestPassedDialog)d).DialogClose);
            }
            var passed = h.Store.Requests.Single(r => r.QRCode == QR);
            var sent = h.Store.Requests.Single(r => r.QRCode == QR2);
            var memberPhone = h.DataFolder;

            h.NewDevice();
            Bonus.Member(h, "leader@example.com", MemberRoleType.Leader);
            h.StartApp();
            Assert.True(h.Navigate("/Master/NavigationPage/LeaderMenu"));
            var menu = h.ViewModel<LeaderMenuViewModel>();
            Assert.True(menu.HasNew);
            h.Tap(menu.RequestList);
            var list = h.ViewModel<RequestListViewModel>();
            Assert.Equal(2, list.RequestList.Count);

            // The sample's code is read in RequestPreview: another code is reported and passes nothing.
            void Scan(string code, string reported)
            {
                h.Answer(DiaryFiles.Qr(code), "OK", "OK");
                h.Tap(h.ViewModel<RequestPreviewViewModel>().QRCodeRead);
                Assert.True(SyncDevice.WaitFor(() => h.Log.ToString().Contains(reported), 20), reported);
            }
            h.Tap(list.CellTap, list.RequestList.Single(r => r.RequestId == passed.RequestId));
            Scan(QR2, "検体のQRコードが一致しません。");
            Assert.Equal(BonusRequestStatus.FirstWaiting, passed.Status);
            Scan(QR, "検体のQRコードが一致しました。");
            var approve = MainLoop.Invoke(() => Bonus.All<Button>(h.Page).Single(b => b.Text == "承認"));
            Assert.True(MainLoop.Invoke(() => approve.IsVisible));
            h.Tap(approve.Command);
            var pass = h.ViewModel<RequestRejectViewModel>();
            Assert.False(pass.isReject);
            h.OnMain(() => pass.SampleCheck = true);
            h.Answer("OK", "OK");
            h.Tap(pass.RequestReject);
            Assert.True(SyncDevice.WaitFor(() => passed.Status == BonusRequestStatus.FinelWating, 20));
            Assert.NotNull(passed.SampleCheckedDate);
            Assert.Equal(BonusRequestStatus.FirstWaiting, sent.Status);

            Assert.True(h.Navigate("/Master/NavigationPage/RequestList"));
            list = h.ViewModel<RequestListViewModel>();
            h.Tap(list.CellTap, list.RequestList.Single(r => r.RequestId == sent.RequestId));
            var preview = h.ViewModel<RequestPreviewViewModel>();
            Assert.Equal(QR2, preview.QRCode);
            Assert.Contains(h.Store.Accounts.Single(a => a.Email == "leader@example.com").UserId, sent.ReadBy);
            h.Tap(preview.RequestReject);
            var reject = h.ViewModel<RequestRejectViewModel>();
            h.OnMain(() => { reject.SelectedRequestStatus = "差し戻し"; reject.Message = "頭数を確認してください"; });
            h.Answer("OK", "OK");
            h.Tap(reject.RequestReject);
            Assert.True(SyncDevice.WaitFor(() => sent.Status == BonusRequestStatus.Return, 20));
            Assert.Equal("頭数を確認してください", sent.Message);

            // Back on the member's phone: the returned request shows its message and can be re-applied.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", memberPhone);
            h.StartApp();
            Assert.True(h.Navigate("/Master/NavigationPage/RequestMenu/MyRequestList"));
            var mine = h.ViewModel<MyRequestListViewModel>().ViewList.Single(r => r.Status == (int)BonusRequestStatus.Return);
            h.Tap(h.ViewModel<MyRequestListViewModel>().CellTap, mine);
            var myPreview = h.ViewModel<MyRequestPreviewViewModel>();
            Assert.Equal("頭数を確認してください", myPreview.MyRequestData.Message);
            Assert.True(myPreview.isReapply);
        }
    }
}
