using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using BraneNix.Lib.Client.WebApi;
using BraneNix.Lib.Core;
using BraneNix.MobileApp;
using BraneNix.MobileApp.ViewModels;
using BraneNix.MobileApp.Views;
using BraneNixServer;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace BraneNix.Tests
{
    /// <summary>
    /// Jobs "Team and organization membership", "Team notifications" and "Organization notifications".
    /// </summary>
    [Collection("Device")]
    public class OrganizationTests
    {
        static readonly Guid Town = new Guid("0a000000-0000-0000-0000-000000000002");
        static readonly Guid Admin = new Guid("0a000000-0000-0000-0000-000000000001");

        [Fact]
        public void UserRegistersAgreesAndFindsHimselfAmongTheMembers()
        {
            using var h = AppHarness.StartServer();
            var leader = h.ServerAccount("leader@example.com", "Passw0rd!", OnThisDevice: false);
            h.Store.SetMemberRole(Town, leader.UserId, MemberRoleType.Leader);
            var user = h.ServerAccount("hunter@example.com", "Passw0rd!");
            h.LoggedInLocally(user);
            h.StartApp();

            Assert.True(h.Navigate("/Master/NavigationPage/Sett"));
            h.Tap(h.ViewModel<SettViewModel>().AutonomyRegist);
            var terms = h.ViewModel<AgreeOrganizCheckViewModel>();
            Assert.Equal("団体利用規約", terms.AgreeInfoData.LatestLinkMessage[0]);
            h.Tap(terms.LinkUrl1);
            Assert.Contains("https://example.com/organization-terms", h.Log.ToString());
            h.Tap(terms.OKTap);
            Assert.Equal(new DateTime(2024, 4, 1), h.Local.CurrentUserInInfo.AgreeOrganizDateTime);
            Assert.Equal(new DateTime(2024, 4, 1), h.Store.Find(user.UserId).AgreeOrganizDateTime);

            var form = h.ViewModel<SettAutonomyRegistViewModel>();
            Assert.Equal(user.RealName, form.Form.Realname);
            h.OnMain(() => { form.Form.OrganizaNumber = "1001"; form.Form.PassNumber = "9999"; form.Form.Realname = "山田 一郎"; });
            h.Answer("OK", "OK");
            h.Tap(form.Post);
            Assert.Contains("団体番号又はパスコードが正しくありません", h.Log.ToString());
            Assert.IsType<SettAutonomyRegist>(h.Page);
            Assert.DoesNotContain(h.Store.Members, m => m.UserId == user.UserId);

            h.OnMain(() => form.Form.PassNumber = "1234");
            h.Answer("OK", "OK");
            h.Tap(form.Post);
            Assert.IsType<Sett>(h.Page);
            Assert.Equal((byte)MemberRoleType.Assign, h.Store.Members.Single(m => m.UserId == user.UserId).RoleFlg);
            Assert.Equal("山田 一郎", h.Store.Find(user.UserId).RealName);
            Assert.Equal("山田 一郎", h.Local.CurrentLoggedInInfo.Realname);

            // The menu now shows the team entry; it opens TeamMenu without asking for the terms again.
            Assert.True(h.Navigate("/Master/NavigationPage/DiaryList"));
            var master = MasterOf(h);
            h.Tap(master.MenuOpen);
            Assert.False(master.isGuest);
            h.Tap(master.MenuTeam);
            Assert.IsType<TeamMenu>(h.Page);
            h.Tap(h.ViewModel<TeamMenuViewModel>().TeamMemberList);
            var members = h.ViewModel<TeamMemberListViewModel>();
            Assert.Equal("サンプル町猟友会", Assert.Single(members.OrganizationList).Name);
            Assert.Equal(Town, members.SelectedOrganization.OrganizationId);
            var me = members.MemberList.Single(m => m.UserId == user.UserId);
            Assert.Equal("山田 一郎", me.RealName);
            var leaderRow = members.MemberList.Single(m => m.UserId == leader.UserId);
            Assert.True((bool)new BraneNix.MobileApp.UIHelper.IsLeaderConverter().Convert(leaderRow.Role, typeof(bool), null, null));
            Assert.True((bool)new BraneNix.MobileApp.UIHelper.IsMemberConverter().Convert(me.Role, typeof(bool), null, null));
        }

        [Fact]
        public void RefusingTheOrganizationTermsExplainsAndOpensTheLinks()
        {
            using var h = AppHarness.StartServer();
            var user = h.ServerAccount("hunter@example.com", "Passw0rd!");
            h.LoggedInLocally(user);
            h.StartApp();
            Assert.True(h.Navigate("/Master/NavigationPage/DiaryList"));
            h.Tap(MasterOf(h).MenuTeam);
            var terms = h.ViewModel<AgreeOrganizCheckViewModel>();
            Assert.Equal("TeamMenu", terms.NextPage);

            MainLoop.Invoke(() => terms.NGTap.Execute());
            h.Idle();
            var dialog = Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.OfType<BraneNix.MobileApp.Control.CommonDialog>().Single();
            h.Tap(dialog.OKTap);
            Assert.IsType<VariousLinks>(h.Page);
            Assert.Equal("https://example.com/faq", h.ViewModel<VariousLinksViewModel>().AgreeInfoData.LatestURL[0]);
            Assert.Equal(new DateTime(2000, 1, 1), h.Local.CurrentUserInInfo.AgreeOrganizDateTime);
        }

        [Fact]
        public void ScannedQrCodeIsHandedBackToThePageThatAskedForIt()
        {
            using var h = AppHarness.StartServer();
            var user = h.ServerAccount("hunter@example.com", "Passw0rd!");
            h.LoggedInLocally(user);
            h.StartApp();
            Assert.True(h.Navigate("/Master/NavigationPage/DiaryList/QRScanPage"));
            var scan = h.ViewModel<QRScanPageViewModel>();

            // A code of another shape is shown as wrong and scanning goes on; a hunter's code is confirmed and handed back.
            h.Answer(QrImage("NOT-A-HUNTER-CODE"), QrImage("HNT123456789012GO"), "OK");
            h.Idle();
            Assert.Equal("NOT-A-HUNTER-CODE", scan.ScannedCode);
            Assert.Contains("[Alert] 通知: 次の値を読み取りました：123456789012", h.Log.ToString());
            Assert.Equal("HNT123456789012GO", scan.QRCode);
            Assert.IsType<DiaryList>(h.Page);
        }

        [Fact]
        public async System.Threading.Tasks.Task OrganizationRulesOnTheServer()
        {
            using var h = AppHarness.StartServer();
            var user = h.ServerAccount("hunter@example.com", "Passw0rd!");
            var stranger = h.ServerAccount("stranger@example.com", "Passw0rd!");
            var api = new OrganizationApi(h.Server.Urls.First(), Program.DefaultApiKey);

            // The administrators' organization does not assign applicants at once.
            Assert.Equal(HttpStatusCode.OK, (await api.RegisterMember(user.UserId, "9999", "999999", "猟師 太郎")).StatusCode);
            Assert.Equal(HttpStatusCode.OK, (await api.RegisterMember(user.UserId, "1001", "1234", "猟師 太郎")).StatusCode);
            Assert.Equal(HttpStatusCode.Conflict, (await api.RegisterMember(user.UserId, "1001", "1234", "猟師 太郎")).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, (await api.RegisterMember(user.UserId, "1002", "1234", "猟師 太郎")).StatusCode);

            Assert.Equal(new[] { Admin, Town }, (await api.LoadOrganizationList(user.UserId)).Select(o => o.OrganizationId).OrderBy(g => g));
            Assert.Equal(new[] { Town }, (await api.LoadLinkOrganizationList(user.UserId)).Select(o => o.OrganizationId));
            Assert.Equal((byte)MemberRoleType.Assign, (await api.UserRoleFlg(user.UserId)).Max(r => r.RoleFlg));
            Assert.False((await api.UserIsLeader(user.UserId)));
            Assert.Equal(new[] { Town }, (await api.List(user.UserId)).Select(o => o.OrganizationId));

            Assert.Single((await api.ListMember(user.UserId, Town)), m => m.UserId == user.UserId);
            await Assert.ThrowsAnyAsync<HttpRequestException>(() => api.ListMember(stranger.UserId, Town));
        }

        [Fact]
        public void LeaderSendsANoticeFromTheLeaderMenuAMemberReadsIt()
        {
            using var h = AppHarness.StartServer();
            var leader = h.ServerAccount("leader@example.com", "Passw0rd!");
            var member = h.ServerAccount("hunter@example.com", "Passw0rd!", OnThisDevice: false);
            h.Store.SetMemberRole(Town, leader.UserId, MemberRoleType.Leader);
            h.Store.SetMemberRole(Town, member.UserId, MemberRoleType.Assign);
            foreach (var n in h.Store.Notices) n.ReadBy.Add(member.UserId);
            h.LoggedInLocally(leader);
            h.StartApp();

            // Master → 申請 (the organization terms agreed on the way) → リーダーメニュー → お知らせ配信.
            Assert.True(h.Navigate("/Master/NavigationPage/DiaryList"));
            h.Tap(MasterOf(h).MenuOpen);
            var request = MainLoop.Invoke(() => Bonus.All<Button>(((Master)Application.Current.MainPage).Master).Single(b => b.Text == "申請"));
            Assert.True(MainLoop.Invoke(() => ((View)request.Parent).IsVisible));
            h.Tap(request.Command);
            h.Tap(h.ViewModel<AgreeOrganizCheckViewModel>().OKTap);
            Assert.IsType<RequestMenu>(h.Page);
            h.Tap(MenuEntry(h, "リーダーメニュー"));
            Assert.IsType<LeaderMenu>(h.Page);
            h.Tap(MenuEntry(h, "お知らせ配信"));
            var send = h.ViewModel<NotificationSendViewModel>();
            Assert.Equal((Town, "サンプル町猟友会"), (send.SelectedTeam.TeamId, send.SelectedTeam.TeamName));
            h.OnMain(() => { send.Form.Title = ""; send.Form.Body = "明日は一斉見回りです。"; });
            h.Tap(send.Send);
            Assert.Contains("【件名】入力してください", h.Log.ToString());
            Assert.IsType<NotificationSend>(h.Page);
            Assert.DoesNotContain(h.Store.Notices, n => n.GroupId == Town);

            h.OnMain(() => send.Form.Title = "見回りのお知らせ");
            h.Answer("OK");
            h.Tap(send.Send);
            Assert.IsType<LeaderMenu>(h.Page);
            var notice = h.Store.Notices.Single(n => n.GroupId == Town);
            Assert.Equal(("見回りのお知らせ", "明日は一斉見回りです。", leader.UserId), (notice.Title, notice.Body, notice.MessageFrom));

            // The member, on this phone now, opens it from the Master's お知らせ.
            lock (h.Store.Gate) { leader.DeviceId = "another-device"; member.DeviceId = h.DeviceId; }
            var local = h.Local;
            local.CurrentLoggedInInfo = new BraneNix.Lib.Client.Auth.LoginSettings { UserId = member.UserId, Email = member.Email, Nickname = member.Nickname, Realname = member.RealName };
            var state = local.CurrentUserInInfo;
            state.UserId = member.UserId;
            state.Email = member.Email;
            local.CurrentUserInInfo = state;
            Assert.True(h.Navigate("/Master/NavigationPage/DiaryList"));
            var master = MasterOf(h);
            h.Tap(master.MenuOpen);
            Assert.True(master.HasNewInfo);
            h.Tap(master.NotificationListView);
            var list = h.ViewModel<NotifiWhithAdminListViewModel>();
            var row = list.FromNotifiList.Single(n => n.Title == "見回りのお知らせ");
            Assert.True(row.IsNew);
            h.Tap(list.Preview, row);
            Assert.Equal("明日は一斉見回りです。", h.ViewModel<NotifiIndividualPreviewViewModel>().Form.Body);
            Assert.Contains(member.UserId, notice.ReadBy);
            Assert.False(row.IsNew);

            // The team's own list shows it read, and opens it.
            Assert.True(h.Navigate("/Master/NavigationPage/RequestMenu"));
            h.Tap(h.ViewModel<RequestMenuViewModel>().NotificationList);
            var teamList = h.ViewModel<NotificationListViewModel>();
            var teamRow = Assert.Single(teamList.NotificationList);
            Assert.False(teamRow.IsNew);
            h.OnMain(() => teamList.SelectedNotification = teamRow);
            Assert.Equal("明日は一斉見回りです。", h.ViewModel<NotificationPreviewViewModel>().Form.Body);

            Assert.True(h.Navigate("/Master/NavigationPage/DiaryList"));
            master = MasterOf(h);
            h.Tap(master.MenuOpen);
            Assert.False(master.HasNewInfo);
        }

        [Fact]
        public void OrganizationNoticeOpensFromTheListAndIsMarkedRead()
        {
            using var h = AppHarness.StartServer();
            var leader = h.ServerAccount("leader@example.com", "Passw0rd!", OnThisDevice: false);
            var member = h.ServerAccount("hunter@example.com", "Passw0rd!");
            h.Store.SetMemberRole(Town, leader.UserId, MemberRoleType.Leader);
            h.Store.SetMemberRole(Town, member.UserId, MemberRoleType.Assign);
            var notice = new Notice { GroupId = Town, Timestamp = DateTime.UtcNow.AddMinutes(-5), MessageFrom = leader.UserId, Title = "猟期のお知らせ", Body = "11月15日から猟期です。" };
            lock (h.Store.Gate) h.Store.Notices.Add(notice);
            h.LoggedInLocally(member);
            h.StartApp();

            Assert.True(h.Navigate("/Master/NavigationPage/DiaryList"));
            h.Tap(MasterOf(h).NotificationListView);
            var list = h.ViewModel<NotifiWhithAdminListViewModel>();
            Assert.Equal(2, list.NotificationList.Count);
            Assert.Equal(new[] { "猟期のお知らせ", "サービス開始のお知らせ" }, list.FromNotifiList.Select(n => n.Title));
            var row = list.FromNotifiList[0];
            Assert.True(row.IsNew);
            Assert.Equal("サンプル町猟友会", row.OrganizationName);

            h.Tap(list.Preview, row);
            var preview = h.ViewModel<NotifiIndividualPreviewViewModel>();
            Assert.Equal("11月15日から猟期です。", preview.Form.Body);
            Assert.Contains(member.UserId, notice.ReadBy);
            Assert.False(row.IsNew);
            Assert.True(list.NotificationList.Single(n => n.Title == "サービス開始のお知らせ").IsNew);
            h.Tap(preview.Inquiry);
            Assert.Contains("mailto:leader@example.com", h.Log.ToString());
        }

        [Fact]
        public async System.Threading.Tasks.Task NoticeRulesOnTheServer()
        {
            using var h = AppHarness.StartServer();
            var leader = h.ServerAccount("leader@example.com", "Passw0rd!");
            var member = h.ServerAccount("hunter@example.com", "Passw0rd!");
            var outsider = h.ServerAccount("stranger@example.com", "Passw0rd!");
            h.Store.SetMemberRole(Town, leader.UserId, MemberRoleType.Leader);
            h.Store.SetMemberRole(Town, member.UserId, MemberRoleType.Assign);
            var url = h.Server.Urls.First();
            var team = new NotificationApi(url, Program.DefaultApiKey);
            var org = new OrganizationNotificationApi(url, Program.DefaultApiKey);

            Assert.Equal(HttpStatusCode.Forbidden, (await org.Send(member.UserId, Town, "件名", "本文")).StatusCode);
            Assert.Equal(HttpStatusCode.OK, (await org.Send(leader.UserId, Town, "一通目", "本文")).StatusCode);
            System.Threading.Thread.Sleep(5);
            Assert.Equal(HttpStatusCode.OK, (await team.Send(leader.UserId, Town, "二通目", "本文")).StatusCode);

            // The sender has read his own; the member has two unread; an outsider sees none of the team's.
            Assert.False((await team.HasNew(leader.UserId, Town, null)));
            Assert.True((await org.HasNew(member.UserId, null)));
            Assert.Empty((await org.List(outsider.UserId, Town)));
            Assert.Equal(new[] { "サービス開始のお知らせ" }, (await org.ListWhithAdmin(outsider.UserId, null)).Select(n => n.Title));

            var notices = (await team.List(member.UserId, Town, null)).ToList();
            Assert.Equal(new[] { "二通目", "一通目" }, notices.Select(n => n.Title));
            Assert.Equal(HttpStatusCode.OK, (await team.MarkRead(member.UserId, Town, notices[0].Timestamp)).StatusCode);
            Assert.Equal(new[] { false, true }, (await team.List(member.UserId, Town, null)).Select(n => n.IsNew));
            Assert.True((await team.HasNew(member.UserId, Town, null)));
            Assert.Equal(HttpStatusCode.OK, (await org.MarkRead(member.UserId, Town, notices[1].Timestamp)).StatusCode);
            Assert.False((await team.HasNew(member.UserId, Town, null)));
            Assert.True((await org.HasNewWhithAdmin(member.UserId)));
            Assert.False((await org.HasNew(member.UserId, null)));
        }

        /// <summary>The tap command of a menu page's entry (a cell of its TableView) that reads Text.</summary>
        static System.Windows.Input.ICommand MenuEntry(AppHarness h, string Text) => MainLoop.Invoke(() => XamEffects.Commands.GetTap(
            Bonus.All<TableView>(h.Page).SelectMany(t => t.Root).SelectMany(s => s).OfType<ViewCell>().Select(c => c.View)
                .Single(v => v.IsVisible && Bonus.All<Label>(v).Any(l => l.Text == Text))));

        static MasterViewModel MasterOf(AppHarness h) =>
            MainLoop.Invoke(() => (MasterViewModel)((Master)Application.Current.MainPage).BindingContext);

        /// <summary>A PNG of the QR code of a text, in a folder of its own; returns its path.</summary>
        static string QrImage(string Text)
        {
            var writer = new ZXing.BarcodeWriterPixelData { Format = ZXing.BarcodeFormat.QR_CODE, Options = new ZXing.Common.EncodingOptions { Width = 200, Height = 200, Margin = 2 } };
            var data = writer.Write(Text);
            var path = Path.Combine(TestFolder.New(), "qr.png");
            using (var image = SixLabors.ImageSharp.Image.LoadPixelData<Bgra32>(data.Pixels, data.Width, data.Height))
            {
                image.SaveAsPng(path);
            }
            return path;
        }
    }
}
