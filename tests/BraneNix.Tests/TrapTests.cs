using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using BraneNix.Lib.Client;
using BraneNix.Lib.Client.Data;
using BraneNix.Lib.Client.Data.Extension;
using BraneNix.Lib.Client.Model;
using BraneNix.Lib.Core;
using BraneNix.MobileApp;
using BraneNix.MobileApp.ViewModels;
using BraneNix.MobileApp.Views;
using BraneNixServer;
using Xunit;

namespace BraneNix.Tests
{
    /// <summary>
    /// Jobs "Traps" (TrapEdit, TrapList, TrapPreview) and "Set traps and their work diaries"
    /// (DiaryCreate, DiarySetTrapList, the set trap's DiaryPreview, WorkDiaryList, DiarySetTrapSelect).
    /// </summary>
    [Collection("Device")]
    public class TrapTests
    {
        static AppHarness LoggedIn(out Account Account, string Email = "hunter@example.com")
        {
            var h = AppHarness.StartServer();
            Account = h.ServerAccount(Email, "Passw0rd!");
            h.LoggedInLocally(Account);
            h.StartApp();
            Assert.IsType<DiaryList>(h.Page);
            return h;
        }

        /// <summary>Waits (the main loop counts as idle while an alert waits) until the log shows the text.</summary>
        static void Shown(AppHarness h, string Text)
        {
            var deadline = DateTime.Now.AddSeconds(30);
            while (!h.Log.ToString().Contains(Text) && DateTime.Now < deadline) System.Threading.Thread.Sleep(50);
            h.Idle();
        }

        /// <summary>The trap-registration entry a trap is edited on (its position).</summary>
        static DiaryModel TrapDiary(Guid UserId)
        {
            var diary = DiaryModel.Create(UserId);
            diary.ActionTypeEnum = ActionType.MstTrap;
            diary.EntryDate = DateTime.Now;
            diary.AddOrUpdate(TimeUtil.JstNow(), new DataUtil(Config.DatabaseFilePath).ConnectionString);
            return diary;
        }

        /// <summary>DiaryEdit opened from the preview, its memo changed, then saved or discarded (戻る); back on the same preview.</summary>
        static void EditMemo(AppHarness h, DiaryPreviewViewModel Preview, string Memo, bool Save = true)
        {
            h.Tap(Preview.DiaryEdit);
            var edit = h.ViewModel<DiaryEditViewModel>();
            h.OnMain(() => { if (edit.ShowWorkDiaryForm) edit.WorkDiaryData.Memo = Memo; else edit.DiaryData.Memo = Memo; });
            h.Answer("OK");
            h.Tap(Save ? edit.Save : edit.GoBack);
            Assert.Same(Preview, h.ViewModel<DiaryPreviewViewModel>());
        }

        [Fact]
        public void TrapCreatedInTrapEditShowsOnTrapListAndTrapPreview()
        {
            using var h = LoggedIn(out var account);
            var diary = TrapDiary(account.UserId);
            var trap = new TrapModel { UserId = account.UserId, TrapId = Guid.NewGuid(), IsVisibled = true, PhotoIdList = new List<Guid>() };

            Assert.True(h.Navigate("NavigationPage/TrapEdit", new Prism.Navigation.NavigationParameters
            {
                { "TrapModel", trap }, { "ImagePathList", new ObservableCollection<ComplexPhotoId>() }, { "IsRemoved", false }, { "DiaryId", diary.DiaryId }
            }));
            var edit = h.ViewModel<TrapEditViewModel>();
            Assert.False(edit.mapDispFlg);
            h.OnMain(() =>
            {
                edit.TrapData.TrapName = "沢のくくりわな";
                edit.SelectedTrapType = edit.TrapTypeList.First(t => t.Key == (int)TrapType.SnareTrap);
            });
            h.Answer("OK");
            h.Tap(edit.LocationCreate);
            Shown(h, "[Alert] -> OK");
            Assert.True(edit.mapDispFlg);
            Assert.Equal(35.3606, edit.PinList.Single().Position.Latitude, 4);
            h.Tap(edit.Save);

            var stored = new TrapModel().GetAll(account.UserId, h.Local.ConnectionString).Result.Single();
            Assert.Equal("沢のくくりわな", stored.TrapName);
            Assert.Equal(TrapType.SnareTrap, stored.TrapEnum);

            Assert.True(h.Navigate("/NavigationPage/TrapList"));
            var list = h.ViewModel<TrapListViewModel>();
            var block = list.TrapGalleryBlockData.Single();
            Assert.Equal("沢のくくりわな", block.TrapGalleryItem.TrapData.TrapName);
            Assert.Single(list.PinList);
            h.Tap(list.PinTap, block);
            Assert.True(block.MapPinStatus);

            h.Tap(list.GoDetailCommand, block);
            Assert.IsType<TrapPreview>(h.Page);
            var preview = h.ViewModel<TrapPreviewViewModel>();
            Assert.Equal("沢のくくりわな", preview.TrapData.TrapName);
            Assert.Equal(35.3606, preview.DiaryData.Lat, 4);

            // A save refused for another trap's name writes nothing: back on the list the trap is still 設置中.
            var other = new TrapModel { UserId = account.UserId, TrapId = Guid.NewGuid(), TrapName = "尾根の箱わな", IsVisibled = true, PhotoIdList = new List<Guid>() };
            other.Update((TrapHistoryModel)other, TimeUtil.JstNow(), h.Local.ConnectionString, true);
            h.Tap(preview.TrapEdit);
            var refused = h.ViewModel<TrapEditViewModel>();
            h.OnMain(() => refused.TrapData.TrapName = "尾根の箱わな");
            h.Tap(refused.Save);
            Assert.Contains("「わな名称」が、既に使用されています。", h.Log.ToString());
            DiaryFiles.Back(h);
            DiaryFiles.Back(h);
            block = h.ViewModel<TrapListViewModel>().TrapGalleryBlockData.Single();
            h.Tap(list.GoDetailCommand, block);
            preview = h.ViewModel<TrapPreviewViewModel>();

            // Removed in the preview: back on the list it has left 設置中 and stands under 撤去済み.
            h.Answer("OK");
            h.Tap(preview.SetRemoveTrap);
            Assert.Empty(h.ViewModel<TrapListViewModel>().TrapGalleryBlockData);
            h.OnMain(() => list.SelectedTrapStatus = list.TrapStatusList.Single(s => s.Value == "撤去済み"));
            Assert.True(list.TrapGalleryBlockData.Single().TrapGalleryItem.IsRemoved);
        }

        [Fact]
        public void TrapSetInDiaryCreateShowsOnDiarySetTrapListTakesAWorkDiaryEntryAndLeavesItWhenRemoved()
        {
            using var h = LoggedIn(out var account);
            var diary = DiaryModel.Create(account.UserId);
            diary.ActionTypeEnum = ActionType.TrapSetting;
            // Opened over DiaryList as its create button does once the action type is chosen.
            var diaryList = h.ViewModel<DiaryListViewModel>();
            var nav = (Prism.Navigation.INavigationService)typeof(ViewModelBase)
                .GetProperty("NavigationService", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(diaryList);
            h.OnMain(() => nav.NavigateAsync("NavigationPage/DiaryCreate", new Prism.Navigation.NavigationParameters
            {
                { "DiaryModel", diary }, { "FromView", "DiaryList" }, { "GoBackTo", "DiaryPreview" },
                { "SelectedActionType", new KeyValuePair<int, string>((int)ActionType.TrapSetting, "わな設置") }
            }, true, false));
            var create = h.ViewModel<DiaryCreateViewModel>();
            h.OnMain(() =>
            {
                create.SetupLocationName = "沢の入口";
                create.SelectedSetTrapType = create.SetTrapTypeList.First(t => t.Key == (int)TrapType.SnareTrap);
            });
            h.Tap(create.Save);
            Assert.IsType<DiaryPreview>(h.Page);

            Assert.True(h.Navigate("/Master/NavigationPage/DiarySetTrapList"));
            var list = h.ViewModel<DiarySetTrapListViewModel>();
            var block = list.SetTrapGalleryBlockData.Single();
            Assert.Equal("沢の入口", block.TrapGalleryItem.SetupLocationName);
            Assert.Equal(TrapType.SnareTrap, block.TrapGalleryItem.TrapType);
            Assert.Single(list.PinList);

            h.Tap(list.GoWorkDiaryListCommand, block);
            var works = h.ViewModel<WorkDiaryListViewModel>();
            Assert.NotNull(works);
            Assert.Empty(works.WorkDiaryBlockData);
            h.Tap(works.WorkDiaryCreate);
            var entry = h.ViewModel<DiaryCreateViewModel>();
            Assert.Equal(ActionType.WorkDiary, (ActionType)entry.SelectedActionType.Key);
            h.OnMain(() => entry.DiaryData.Memo = "異常なし");
            h.Tap(entry.Save);

            works = h.ViewModel<WorkDiaryListViewModel>();
            var item = works.WorkDiaryBlockData.Single().WorkDiaryItem;
            Assert.Equal("異常なし", item.Memo);
            // With no status saved before, the first check starts at the status その他.
            Assert.Equal(TrapStatusType.Other, item.TrapStatus);
            h.Tap(works.GoDetailCommand, works.WorkDiaryBlockData.Single());
            Assert.Equal(item.DiaryId, h.ViewModel<DiaryPreviewViewModel>().DiaryData.DiaryId);
            EditMemo(h, h.ViewModel<DiaryPreviewViewModel>(), "巡回後メモ");
            Assert.Equal("巡回後メモ", h.ViewModel<DiaryPreviewViewModel>().DiaryData.Memo);

            // The set trap's preview (DiaryPreview from the list) removes it: the list of set traps no longer shows it.
            Assert.True(h.Navigate("/Master/NavigationPage/DiarySetTrapList"));
            list = h.ViewModel<DiarySetTrapListViewModel>();
            h.Tap(list.GoDetailCommand, list.SetTrapGalleryBlockData.Single());
            var preview = h.ViewModel<DiaryPreviewViewModel>();
            Assert.Equal("SetTrapPreview", preview.FromView);
            // A saved edit shows on the preview as stored; a discarded one leaves it as it was.
            EditMemo(h, preview, "編集後メモA");
            Assert.Equal("編集後メモA", preview.DiaryData.Memo);
            EditMemo(h, preview, "破棄メモ", Save: false);
            Assert.Equal("編集後メモA", preview.DiaryData.Memo);
            h.Answer("OK", "OK");
            h.Tap(preview.SetRemoveTrap);
            Assert.True(preview.IsRemoved);
            Assert.True(h.Navigate("/Master/NavigationPage/DiarySetTrapList"));
            list = h.ViewModel<DiarySetTrapListViewModel>();
            Assert.Empty(list.SetTrapGalleryBlockData);
            h.OnMain(() => list.SelectedTrapStatus = list.TrapStatusList.Single(s => s.Key == 2));
            Assert.Equal("沢の入口", list.SetTrapGalleryBlockData.Single().TrapGalleryItem.SetupLocationName);
        }

        [Fact]
        public void LinkedUserSeesTheSharedSetTrapInDiarySetTrapSelect()
        {
            using var h = AppHarness.StartServer();
            var org = new BraneNixServer.Organization { OrganizationId = Guid.NewGuid(), Name = "北麓わな班", Type = 1, CreatedTime = DateTime.UtcNow };
            lock (h.Store.Gate) h.Store.Organizations.Add(org);
            BraneNixServer.Account Assigned(string Email)
            {
                var account = h.ServerAccount(Email, "Passw0rd!");
                lock (h.Store.Gate) h.Store.Members.Add(new BraneNixServer.Member { OrganizationId = org.OrganizationId, UserId = account.UserId, RoleFlg = (byte)MemberRoleType.Assign, CreatedTime = DateTime.UtcNow, LastUpdatedTime = DateTime.UtcNow });
                h.LoggedInLocally(account);
                var role = h.Local.CurrentUserRoleInInfo;
                role.UserRole = (byte)MemberRoleType.Assign;
                h.Local.CurrentUserRoleInInfo = role;
                return account;
            }

            // The first hunter shares his set trap with the group from its preview.
            var first = Assigned("first@example.com");
            var setTrap = Diaries.SetTrap(first.UserId, Diaries.Photo(first.UserId, DateTime.Now.AddMinutes(-30)));
            h.StartApp();
            var preview = Diaries.OpenPreview(h, setTrap);
            h.Answer("y", "OK");
            h.Tap(preview.TrapLink);
            Assert.True((bool)h.Store.SetTraps[setTrap.DiaryId]["IsLink"]);

            // The second hunter, on his own phone, picks a trap for his catch.
            h.NewDevice();
            var second = Assigned("second@example.com");
            var catchDiary = Diaries.Catch(second.UserId, Diaries.Photo(second.UserId, DateTime.Now.AddMinutes(-10)));
            h.StartApp();
            var catchPreview = Diaries.OpenPreview(h, catchDiary);
            h.Tap(catchPreview.WorkDiaryCopy);
            var select = h.ViewModel<DiarySetTrapSelectViewModel>();
            Assert.NotNull(select);
            h.Tap(select.RedoCommand);

            Assert.Contains(h.ViewModel<DiarySetTrapSelectViewModel>().SetTrapGalleryBlockData, b => b.TrapGalleryItem.DiaryId == setTrap.DiaryId && b.TrapGalleryItem.UserId == first.UserId);
        }
    }
}
