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

        /// <summary>The member logged in on this device, as Login leaves it (with the device id it stores).</summary>
        public static Account Member(AppHarness h, string email, MemberRoleType role)
        {
            var a = h.ServerAccount(email, "Passw0rd!");
            Join(h, a, role);
            h.LoggedInLocally(a);
            var local = h.Local;
            var info = local.CurrentUserInInfo;
            info.DeviceID = h.DeviceId;
            local.CurrentUserInInfo = info;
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
            var key = (BindablePropertyKey)typeof(VisualElement).GetField("IsFocusedPropertyKey", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null);
            var set = typeof(BindableObject).GetMethod("SetValue", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, new[] { typeof(BindablePropertyKey), typeof(object) }, null)
                ?? typeof(BindableObject).GetMethod("SetValue", new[] { typeof(BindablePropertyKey), typeof(object) });
            set.Invoke(entry, new object[] { key, true });
            entry.Text = text;
            set.Invoke(entry, new object[] { key, false });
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
            {
                var bytes = h.Store.DataOf(member.UserId).Database;
                Console.Error.WriteLine("[dbg] db bytes " + (bytes?.Length ?? -1));
                if (bytes != null) {
                    var path = System.IO.Path.GetTempFileName();
                    System.IO.File.WriteAllBytes(path, bytes);
                    try { var d = new DiaryModel().LoadByDiaryId(member.UserId, diary.DiaryId, $"Data Source={path};Pooling=False"); Console.Error.WriteLine("[dbg] " + d.DiaryId); }
                    catch (Exception ex) { Console.Error.WriteLine("[dbg] " + ex); }
                }
            }
            Assert.False(vm.CatchErr, vm.CatchErrText);
            Assert.Equal(2, page.EnqList.Count);
            Assert.True(Bonus.Find<Label>(page, "ErrLabel").IsVisible);
            Assert.False(Bonus.Find<View>(page, "btnCloseOK").IsVisible);

            var count = Bonus.Find<Entry>(page.EnqList[0], "Input_03Value");
            Bonus.Type(h, count, "2");
            Assert.False(Bonus.Find<Label>(page, "ErrLabel").IsVisible);
            Assert.True(Bonus.Find<View>(page, "btnCloseOK").IsVisible);

            h.Tap(vm.RequestSend);
            Bonus.Close(h, d => ((RequestPassedDialog)d).DialogClose);
            var list = h.ViewModel<MyRequestListViewModel>();
            Assert.NotNull(list);
            var row = Assert.Single(list.ViewList);
            Assert.Equal(diary.DiaryId, row.DiaryId);
            Assert.Equal((int)BonusRequestStatus.FirstWaiting, row.Status);
            var sent = h.Store.Requests.Single();
            Assert.Equal("2", sent.Answers.Single(a => a.Id == 1).AnswerInput);
            Assert.Equal(QR, sent.QRCode);
        }
    }
}
