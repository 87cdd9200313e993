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
        }

        [Fact]
        public void DeleteAsksFirstAndNoKeepsTheEntry()
        {
            using var h = AppHarness.StartServer();
            var account = h.ServerAccount("hunter@example.com", "Passw0rd!");
            h.LoggedInLocally(account);
            var diary = Diaries.Catch(account.UserId, Diaries.Photo(account.UserId, DateTime.Now.AddMinutes(-30)));
            h.StartApp();
            var preview = Diaries.OpenPreview(h, diary);
            h.Tap(preview.DiaryEdit);
            var edit = h.ViewModel<DiaryEditViewModel>();
            Assert.True(edit.isVisibleTrash);

            h.Answer("n");
            h.Tap(edit.DiaryDelete);
            Assert.IsType<DiaryEdit>(h.Page);
            Assert.NotNull(Diaries.Load(account.UserId, diary.DiaryId));

            h.Answer("y");
            h.Tap(edit.DiaryDelete);
            Assert.IsNotType<DiaryEdit>(h.Page);
            Assert.Null(Diaries.Load(account.UserId, diary.DiaryId));
            Assert.Contains("未登録日誌に戻します", h.Log.ToString());
            Assert.False(Diaries.PhotoRow(diary.PhotoIdList.First()).IsAssigned);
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
            var db = new BraneNix.Lib.Client.Data.DataUtil(Config.DatabaseFilePath);
            var parameters = new Prism.Navigation.NavigationParameters();
            parameters.Add("DiaryModel", Load(Diary.UserId, Diary.DiaryId));
            parameters.Add("IsApplied", false);
            parameters.Add("Serial", "");
            Assert.True(h.Navigate("DiaryPreview", parameters));
            Assert.IsType<DiaryPreview>(h.Page);
            return h.ViewModel<DiaryPreviewViewModel>();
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
