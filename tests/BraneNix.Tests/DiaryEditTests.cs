using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BraneNix.Lib.Client;
using BraneNix.Lib.Client.Data.Entity;
using BraneNix.Lib.Client.Data.Extension;
using BraneNix.Lib.Client.Model;
using BraneNix.Lib.Core;
using BraneNix.MobileApp;
using BraneNix.MobileApp.ViewModels;
using BraneNix.MobileApp.Views;
using Xunit;

namespace BraneNix.Tests
{
    /// <summary>
    /// Job "Preview, edit and delete a diary entry; pick diaries and photos".
    /// </summary>
    [Collection("Device")]
    public class DiaryEditTests
    {
        [Fact]
        public void EditedFieldsAndPhotoAreSavedAndShownOnThePreview()
        {
            using var h = AppHarness.StartServer();
            var account = h.ServerAccount("hunter@example.com", "Passw0rd!");
            h.LoggedInLocally(account);
            var first = Diaries.Photo(account.UserId, DateTime.Now.AddMinutes(-30));
            var added = Diaries.Photo(account.UserId, DateTime.Now.AddMinutes(-20));
            var diary = Diaries.Catch(account.UserId, first);
            h.StartApp();

            var preview = Diaries.OpenPreview(h, diary);
            Assert.Equal("狩猟", preview.CatchIntent);
            Assert.Single(preview.ImagePathList);

            h.Tap(preview.DiaryEdit);
            Assert.IsType<DiaryEdit>(h.Page);
            var edit = h.ViewModel<DiaryEditViewModel>();
            Assert.Equal("狩猟", edit.SelectedCatchIntent.Value);
            h.OnMain(() =>
            {
                edit.SelectedCatchIntent = edit.CatchIntentList.First(d => d.Value == "有害鳥獣捕獲");
                edit.IndividualNumber = "A-123";
            });

            h.Tap(edit.PhotoPick);
            var pick = h.ViewModel<PhotoPickViewModel>();
            h.Tap(pick.TapCommand, pick.GallerySource.Single(p => p.PhotoId == added));
            h.Tap(pick.Select);
            Assert.Same(edit, h.ViewModel<DiaryEditViewModel>());
            Assert.Equal(new[] { first, added }, edit.DiaryData.PhotoIdList);

            h.Tap(edit.Save);
            Assert.IsType<DiaryPreview>(h.Page);

            var saved = Diaries.Load(account.UserId, diary.DiaryId);
            Assert.Equal(CatchIntent.RidVermin, saved.Catch.CatchIntent);
            Assert.Equal("A-123", saved.Catch.IndividualNumber);
            Assert.Equal(new[] { first, added }, saved.PhotoIdList);
            Assert.True(Diaries.PhotoRow(added).IsAssigned);

            preview = h.ViewModel<DiaryPreviewViewModel>();
            Assert.Equal("有害鳥獣捕獲", preview.CatchIntent);
            Assert.Equal("A-123", preview.IndividualNumber);
            Assert.Equal(new[] { first, added }, preview.ImagePathList.Select(p => p.PhotoId));

            // Edited again in another field only, the catch keeps its purpose.
            h.Tap(preview.DiaryEdit);
            edit = h.ViewModel<DiaryEditViewModel>();
            Assert.Equal("有害鳥獣捕獲", edit.SelectedCatchIntent.Value);
            h.OnMain(() => edit.AnimalWeight = "42");
            h.Tap(edit.Save);
            saved = Diaries.Load(account.UserId, diary.DiaryId);
            Assert.Equal((CatchIntent.RidVermin, (double?)42), (saved.Catch.CatchIntent, saved.Catch.Weight));
            Assert.Equal("有害鳥獣捕獲", h.ViewModel<DiaryPreviewViewModel>().CatchIntent);

            // A photo id without its photo record is passed over: the edit opens with the others.
            var lost = Diaries.Catch(account.UserId, first, Guid.NewGuid());
            h.Tap(Diaries.OpenPreview(h, lost).DiaryEdit);
            Assert.Equal(new[] { first }, h.ViewModel<DiaryEditViewModel>().ImagePathList.Select(p => p.PhotoId));
        }

        [Fact]
        public void DeleteAsksFirstAndNoKeepsTheEntry()
        {
            using var h = AppHarness.StartServer();
            var account = h.ServerAccount("hunter@example.com", "Passw0rd!");
            h.LoggedInLocally(account);
            var diary = Diaries.Catch(account.UserId, Diaries.Photo(account.UserId, DateTime.Now.AddMinutes(-30)), Diaries.Photo(account.UserId, DateTime.Now.AddMinutes(-20)));
            var other = Diaries.Photo(account.UserId, DateTime.Now.AddMinutes(-10));
            h.StartApp();
            var preview = Diaries.OpenPreview(h, diary);
            h.Tap(preview.DiaryEdit);
            var edit = h.ViewModel<DiaryEditViewModel>();
            Assert.True(edit.isVisibleTrash);
            // An unsaved photo change: the second photo swapped for another.
            h.Tap(edit.PhotoPick);
            var pick = h.ViewModel<PhotoPickViewModel>();
            h.Tap(pick.TapCommand, pick.GallerySource.Single(p => p.PhotoId == diary.PhotoIdList.Last()));
            h.Tap(pick.TapCommand, pick.GallerySource.Single(p => p.PhotoId == other));
            h.Tap(pick.Select);
            Assert.Equal(new[] { diary.PhotoIdList.First(), other }, edit.DiaryData.PhotoIdList);

            h.Answer("n");
            h.Tap(edit.DiaryDelete);
            Assert.IsType<DiaryEdit>(h.Page);
            Assert.NotNull(Diaries.Load(account.UserId, diary.DiaryId));

            h.Answer("y");
            h.Tap(edit.DiaryDelete);
            Assert.IsType<DiaryList>(h.Page);
            Assert.Null(Diaries.Load(account.UserId, diary.DiaryId));
            Assert.Contains("未登録日誌に戻します", h.Log.ToString());
            Assert.All(diary.PhotoIdList, p => Assert.False(Diaries.PhotoRow(p).IsAssigned));
        }

        [Fact]
        public void TwoPhotosPickedReachThePageThatAsked()
        {
            using var h = AppHarness.StartServer();
            var account = h.ServerAccount("hunter@example.com", "Passw0rd!");
            h.LoggedInLocally(account);
            var first = Diaries.Photo(account.UserId, DateTime.Now.AddMinutes(-40));
            var a = Diaries.Photo(account.UserId, DateTime.Now.AddMinutes(-30));
            var b = Diaries.Photo(account.UserId, DateTime.Now.AddMinutes(-20));
            var diary = Diaries.Catch(account.UserId, first);
            h.StartApp();
            var preview = Diaries.OpenPreview(h, diary);
            h.Tap(preview.DiaryEdit);
            var edit = h.ViewModel<DiaryEditViewModel>();

            h.Tap(edit.PhotoPick);
            Assert.IsType<PhotoPick>(h.Page);
            var pick = h.ViewModel<PhotoPickViewModel>();
            // The entry's own first photo comes first, checked and locked.
            Assert.Equal(new[] { first, b, a }, pick.GallerySource.Select(p => p.PhotoId));
            Assert.True(pick.GallerySource[0].isLock);
            h.Answer("OK");
            h.Tap(pick.TapCommand, pick.GallerySource[0]);
            Assert.Contains("最初の写真は、変更できません。", h.Log.ToString());
            h.Tap(pick.TapCommand, pick.GallerySource.Single(p => p.PhotoId == a));
            h.Tap(pick.TapCommand, pick.GallerySource.Single(p => p.PhotoId == b));
            h.Tap(pick.Select);

            Assert.IsType<DiaryEdit>(h.Page);
            Assert.Equal(new[] { first, a, b }, edit.DiaryData.PhotoIdList);
            Assert.Equal(new[] { first, a, b }, edit.ImagePathList.Select(p => p.PhotoId));
        }
    }

    [Collection("Device")]
    public class DiaryPreviewTrapTests
    {
        [Fact]
        public void SetTrapIsSharedThenRemovedAndTheServerGetsEachChange()
        {
            using var h = AppHarness.StartServer();
            var account = h.ServerAccount("hunter@example.com", "Passw0rd!");
            h.LoggedInLocally(account);
            var diary = Diaries.SetTrap(account.UserId, Diaries.Photo(account.UserId, DateTime.Now.AddMinutes(-30)));
            h.StartApp();
            // Joined a group after the start: the role the app keeps says so.
            var org = new BraneNixServer.Organization { OrganizationId = Guid.NewGuid(), Name = "北麓わな班", Type = 1, CreatedTime = DateTime.UtcNow };
            var member = new BraneNixServer.Member { OrganizationId = org.OrganizationId, UserId = account.UserId, RoleFlg = (byte)MemberRoleType.Wating, CreatedTime = DateTime.UtcNow, LastUpdatedTime = DateTime.UtcNow };
            lock (h.Store.Gate)
            {
                h.Store.Organizations.Add(org);
                h.Store.Members.Add(member);
            }
            var preview = Diaries.OpenPreview(h, diary);
            Assert.True(preview.TrapSetVisible);
            Assert.True(preview.MenuVisible);
            Assert.False(preview.IsLink);

            // No group to share with yet (the application still waits): told so, nothing sent.
            h.Answer("OK");
            h.Tap(preview.TrapLink);
            Assert.Contains("共有できるわな設置グループがありません", h.Log.ToString());
            Assert.Empty(h.Store.SetTraps);

            member.RoleFlg = (byte)MemberRoleType.Assign;
            var role = h.Local.CurrentUserRoleInInfo;
            role.UserRole = (byte)MemberRoleType.Assign;
            h.Local.CurrentUserRoleInInfo = role;
            h.Answer("y", "OK");
            h.Tap(preview.TrapLink);
            Assert.Contains("北麓わな班", h.Log.ToString());
            Assert.Contains("共有されました", h.Log.ToString());
            Assert.True(preview.IsLink);
            Assert.True((bool)h.Store.SetTraps[diary.DiaryId]["IsLink"]);
            Assert.Empty(h.Local.CurrentUserRoleInInfo.SetTrapUnsentList);
            Assert.True(Diaries.SetTrapRow(account.UserId, diary.DiaryId).IsLink);

            h.Answer("y", "OK");
            h.Tap(preview.SetRemoveTrap);
            Assert.Contains("撤去されました", h.Log.ToString());
            Assert.True(preview.IsRemoved);
            Assert.False(preview.MenuVisible);
            Assert.True((bool)h.Store.SetTraps[diary.DiaryId]["IsRemoved"]);
            Assert.True(Diaries.SetTrapRow(account.UserId, diary.DiaryId).IsRemoved);
        }
    }

    [Collection("Device")]
    public class DiaryPickTests
    {
        [Fact]
        public void PickListsTheEntriesWithTheRoutesAndOpensTheRequestForTheOneTapped()
        {
            using var h = AppHarness.StartServer();
            var account = h.ServerAccount("hunter@example.com", "Passw0rd!");
            h.LoggedInLocally(account);
            var diary = Diaries.Catch(account.UserId, Diaries.Photo(account.UserId, DateTime.Now.AddMinutes(-30)));
            h.StartApp();

            // Not in any group with a request route: told so and sent back.
            h.Answer("OK");
            h.Navigate("/Master/NavigationPage/DiaryList/DiaryPick");
            Assert.Contains("申請のルートが登録されていません。", h.Log.ToString());
            Assert.IsNotType<DiaryPick>(h.Page);

            lock (h.Store.Gate)
            {
                h.Store.Members.Add(new BraneNixServer.Member { OrganizationId = new Guid("0a000000-0000-0000-0000-000000000002"), UserId = account.UserId, RoleFlg = (byte)MemberRoleType.Assign, CreatedTime = DateTime.UtcNow, LastUpdatedTime = DateTime.UtcNow });
            }
            Assert.True(h.Navigate("/Master/NavigationPage/DiaryList/DiaryPick"));
            var pick = h.ViewModel<DiaryPickViewModel>();
            Assert.Equal("捕獲報奨金申請", pick.RequestRouteList.Single().Label);
            var entry = pick.GalleryList.Single(g => g.DiaryList.DiaryId == diary.DiaryId);

            h.Tap(pick.DiaryTap, entry);
            Assert.IsType<MyRequestEdit>(h.Page);
        }
    }

    /// <summary>Entries and photos made through the app's own model classes, and the preview opened as DiaryList does.</summary>
    static class Diaries
    {
        static readonly string Jpeg = Path.Combine(AppContext.BaseDirectory, "photo.jpg");

        public static Guid Photo(Guid UserId, DateTime Taken)
        {
            var id = Guid.NewGuid();
            var imgMan = new ImageManager(Config.UserFilePath(UserId));
            if (!File.Exists(Jpeg))
            {
                using var image = new SixLabors.ImageSharp.Image<SixLabors.ImageSharp.PixelFormats.Rgb24>(64, 48);
                SixLabors.ImageSharp.ImageExtensions.SaveAsJpeg(image, Jpeg);
            }
            var raw = imgMan.WritePhoto(new FileInfo(Jpeg), false, id);
            var info = new PhotoInfo(id);
            foreach (var f in info.Files)
            {
                var dest = Path.Combine(imgMan.PhotoDirPath, f.FileName);
                if (!File.Exists(dest)) File.Copy(raw.FullName, dest);
            }
            new PhotoModel(UserId, id) { Timestamp = Taken, Lat = 35.36, Lng = 138.72 }
                .Add(new BraneNix.Lib.Client.Data.DataUtil(Config.DatabaseFilePath));
            return id;
        }

        public static DiaryModel Catch(Guid UserId, params Guid[] Photos)
        {
            var diary = new DiaryModel(UserId, Guid.NewGuid())
            {
                ActionTypeEnum = ActionType.Catch,
                EntryDate = DateTime.Today,
                Lat = 35.36,
                Lng = 138.72,
                PhotoIdList = Photos.ToList(),
                Memo = "",
            };
            diary.Catch = new DiaryCatchModel(UserId, diary.DiaryId) { CatchIntent = CatchIntent.Hunt, AnimalType = (AnimalType)1, ToolType = ToolType.Gun, TrapId = Guid.Empty };
            var db = new BraneNix.Lib.Client.Data.DataUtil(Config.DatabaseFilePath);
            diary.AddOrUpdate(TimeUtil.JstNow(), db.ConnectionString);
            foreach (var p in PhotoModelExtensions.Get(new PhotoModel(), UserId, diary.PhotoIdList, db.ConnectionString).ToList())
            {
                p.IsAssinged = true;
                p.Update(db.ConnectionString);
            }
            return diary;
        }

        public static DiaryPreviewViewModel OpenPreview(AppHarness h, DiaryModel Diary)
        {
            Assert.True(h.Navigate("/Master/NavigationPage/DiaryList"));
            var list = h.ViewModel<DiaryListViewModel>();
            var item = list.GalleryBlockList.SelectMany(b => b).FirstOrDefault(g => g.DiaryId == Diary.DiaryId)
                ?? new GalleryModel { Type = GalleryModel.RecordType.Diary, DiaryId = Diary.DiaryId, UserId = Diary.UserId, PhotoIdList = Diary.PhotoIdList, Files = PhotoFileName.Create(Diary.PhotoIdList.First()), ActionType = Diary.ActionTypeEnum };
            h.Tap(list.GoDetailCommand, item);
            Assert.IsType<DiaryPreview>(h.Page);
            return h.ViewModel<DiaryPreviewViewModel>();
        }

        public static DiaryModel SetTrap(Guid UserId, params Guid[] Photos)
        {
            var diary = new DiaryModel(UserId, Guid.NewGuid())
            {
                ActionTypeEnum = ActionType.SetTrap,
                EntryDate = DateTime.Today,
                Lat = 35.36,
                Lng = 138.72,
                PhotoIdList = Photos.ToList(),
                Memo = "",
            };
            var db = new BraneNix.Lib.Client.Data.DataUtil(Config.DatabaseFilePath);
            var now = TimeUtil.JstNow();
            diary.AddOrUpdate(now, db.ConnectionString);
            new DiarySetTrapModel
            {
                UserId = UserId, DiaryId = diary.DiaryId, IsLink = false, IsRemoved = false, EntryDate = diary.EntryDate,
                PhotoIdList = diary.PhotoIdList, Lat = diary.Lat, Lng = diary.Lng, SetupLocationName = "沢の入口", OwnerName = "hunter",
                TrapType = TrapType.TrapTypeRectangularB,
            }.AddOrUpdate(now, db.ConnectionString);
            return diary;
        }

        public static DiarySetTrapModel SetTrapRow(Guid UserId, Guid DiaryId)
        {
            var db = new BraneNix.Lib.Client.Data.DataUtil(Config.DatabaseFilePath);
            return DiarySetTrapModelExtensions.GetByDiaryID(new DiarySetTrapModel(), DiaryId, db.ConnectionString, new ImageManager(Config.UserFilePath(UserId)).PhotoDirPath, false);
        }

        public static DiaryModel Load(Guid UserId, Guid DiaryId)
        {
            var db = new BraneNix.Lib.Client.Data.DataUtil(Config.DatabaseFilePath);
            var found = DiaryModelExtensions.GetId(new DiaryModel(), UserId, DiaryId, db.ConnectionString, new ImageManager(Config.UserFilePath(UserId)).PhotoDirPath).Result;
            return found == null || found.DiaryId == Guid.Empty ? null : found;
        }

        public static TblPhoto PhotoRow(Guid PhotoId)
        {
            using var ctx = new HgContext(Config.ConnectionString);
            return ctx.TblPhoto.Single(p => p.PhotoId == PhotoId);
        }
    }
}
