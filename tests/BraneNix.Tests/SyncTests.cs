using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using BraneNix.Lib.Client;
using BraneNix.Lib.Client.Data.Entity;
using BraneNix.Lib.Client.Data.Extension;
using BraneNix.Lib.Client.Model;
using BraneNix.Lib.Core;
using BraneNix.MobileApp;
using BraneNix.MobileApp.ViewModels;
using BraneNix.MobileApp.Views;
using BraneNixServer;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Metadata.Profiles.Exif;
using SixLabors.ImageSharp.PixelFormats;
using Xunit;

namespace BraneNix.Tests
{
    /// <summary>What a user leaves on the device, made through the app's own model classes.</summary>
    static class SyncDevice
    {
        /// <summary>An assigned team member, as the server answers with role 4 and above.</summary>
        public static Account AssignedMember(AppHarness h, string Email)
        {
            var account = h.ServerAccount(Email, "Passw0rd!");
            lock (h.Store.Gate)
            {
                h.Store.Members.Add(new Member { OrganizationId = h.Store.Organizations.First().OrganizationId, UserId = account.UserId, RoleFlg = (byte)MemberRoleType.Assign, CreatedTime = DateTime.UtcNow, LastUpdatedTime = DateTime.UtcNow });
            }
            return account;
        }

        /// <summary>The role a login leaves for an assigned member.</summary>
        public static void AssignedLocally(AppHarness h, Account Account)
        {
            h.LoggedInLocally(Account);
            var local = h.Local;
            local.CurrentUserRoleInInfo = new BraneNix.Lib.Client.Auth.UserRoleInfo { UserRole = (byte)MemberRoleType.Assign, GroupUserIDList = new List<Guid> { Account.UserId } };
        }

        /// <summary>A picked photo (its sizes written by the app) and a catch entry showing it, queued for upload.</summary>
        public static (Guid DiaryId, Guid PhotoId) Entry(Guid UserId, string Memo)
        {
            var src = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".jpg");
            using (var image = new Image<Rgba32>(64, 48))
            {
                var exif = new ExifProfile();
                exif.SetValue(ExifTag.GPSLatitudeRef, "N");
                exif.SetValue(ExifTag.GPSLatitude, new[] { new Rational(35, 1), new Rational(21, 1), new Rational(38, 1) });
                exif.SetValue(ExifTag.GPSLongitudeRef, "E");
                exif.SetValue(ExifTag.GPSLongitude, new[] { new Rational(138, 1), new Rational(43, 1), new Rational(39, 1) });
                image.Metadata.ExifProfile = exif;
                image.SaveAsJpeg(src);
            }
            var photoId = Guid.NewGuid();
            var input = Console.In;
            Console.SetIn(new StringReader(src + Environment.NewLine));
            var info = PhotoUtil.TakePhotoPick(UserId, photoId, null, Acr.UserDialogs.UserDialogs.Instance).Result;
            Console.SetIn(input);

            var dataUtil = new BraneNix.Lib.Client.Data.DataUtil(Config.DatabaseFilePath);
            new PhotoModel { UserId = UserId, PhotoId = photoId, Timestamp = info.Timestamp, Lat = 35.36, Lng = 138.72 }.Add(dataUtil);
            var diary = DiaryModel.Create(UserId);
            diary.ActionTypeEnum = ActionType.Catch;
            diary.Memo = Memo;
            diary.Lat = 35.36;
            diary.Lng = 138.72;
            diary.PhotoIdList = new List<Guid> { photoId };
            diary.AddOrUpdate(TimeUtil.JstNow(), dataUtil.ConnectionString);

            var role = dataUtil.CurrentUserRoleInInfo;
            role.DiaryUpdateList.Add(diary.DiaryId);
            role.PhotoUpdateList.Add(Guid.Empty);
            dataUtil.CurrentUserRoleInInfo = role;
            return (diary.DiaryId, photoId);
        }

        public static bool WaitFor(Func<bool> Condition, int Seconds = 30)
        {
            var end = DateTime.UtcNow.AddSeconds(Seconds);
            while (DateTime.UtcNow < end)
            {
                if (Condition()) return true;
                Thread.Sleep(200);
            }
            return Condition();
        }

        /// <summary>The memos of the entries in the database the server keeps for the user.</summary>
        public static List<string> ServerMemos(AppHarness h, Guid UserId)
        {
            byte[] bytes;
            lock (h.Store.Gate) bytes = h.Store.DataOf(UserId).Database;
            if (bytes == null) return new List<string>();
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".db3");
            File.WriteAllBytes(file, bytes);
            using var db = new HgContext("Data Source=" + file + ";Pooling=False");
            try
            {
                return db.TblDiary.Where(d => d.UserId == UserId).Select(d => d.Memo).ToList();
            }
            catch (Microsoft.Data.Sqlite.SqliteException)
            {
                return new List<string>();  // not the full database yet
            }
        }

        public static List<string> ServerPhotos(AppHarness h, Guid UserId)
        {
            lock (h.Store.Gate) return h.Store.DataOf(UserId).Photos.Keys.OrderBy(k => k).ToList();
        }

        public static List<string> LocalMemos(Guid UserId)
        {
            using var db = new HgContext(Config.ConnectionString);
            return db.TblDiary.Where(d => d.UserId == UserId).Select(d => d.Memo).ToList();
        }
    }

    /// <summary>
    /// Job "Sync with the server": DataSyncUtil uploads and downloads the database and photos.
    /// </summary>
    [Collection("Device")]
    public class SyncTests
    {
        static string[] Sized(Guid PhotoId) => new[] { PhotoSize.L, PhotoSize.M, PhotoSize.S }.Select(s => ServerStore.PhotoName(PhotoId, s)).OrderBy(n => n).ToArray();

        [Fact]
        public void EntriesReachTheServerOnStartAndAreThereAfterLoginOnANewDevice()
        {
            using var h = AppHarness.StartServer();
            var account = SyncDevice.AssignedMember(h, "hunter@example.com");
            SyncDevice.AssignedLocally(h, account);
            var (diaryId, photoId) = SyncDevice.Entry(account.UserId, "鹿 一頭");

            h.StartApp();

            Assert.True(SyncDevice.WaitFor(() => SyncDevice.ServerMemos(h, account.UserId).Contains("鹿 一頭")));
            Assert.Equal(Sized(photoId), SyncDevice.ServerPhotos(h, account.UserId));
            Assert.True(SyncDevice.WaitFor(() => !h.Local.CurrentUserRoleInInfo.DiaryUpdateList.Any()));
            Assert.False(new ImageManager(Config.UserFilePath(account.UserId)).PhotoFileInfo(photoId).Exists);

            // The old phone is given up (its logout frees the account), then a new one logs in.
            lock (h.Store.Gate) account.DeviceId = null;
            h.NewDevice();
            h.StartApp();
            h.Tap(h.ViewModel<AgreeCheckViewModel>().OKTap);
            var login = h.ViewModel<LoginViewModel>();
            Assert.NotNull(login);
            h.OnMain(() => { login.Form.Email = account.Email; login.Form.Password = "Passw0rd!"; });
            h.Tap(login.Login);

            Assert.True(SyncDevice.WaitFor(() => h.Page is DiaryList));
            Assert.Equal(new[] { "鹿 一頭" }, SyncDevice.LocalMemos(account.UserId));
            using var db = new HgContext(Config.ConnectionString);
            Assert.Equal(photoId, db.TblPhoto.Single(p => p.UserId == account.UserId).PhotoId);
            Assert.Contains(photoId.ToString(), db.TblDiary.Single(d => d.DiaryId == diaryId).PhotoIdList);
        }

        [Fact]
        public void WithTheServerStoppedTheSyncSaysSoAndChangesNothing()
        {
            using var h = AppHarness.StartServer();
            var account = SyncDevice.AssignedMember(h, "hunter@example.com");
            SyncDevice.AssignedLocally(h, account);
            h.StartApp();
            Assert.IsType<BraneNix.MobileApp.Views.DiaryList>(h.Page);
            var (diaryId, photoId) = SyncDevice.Entry(account.UserId, "猪 一頭");

            h.Server.StopAsync().Wait();
            h.Answer("OK");
            h.Tap(h.ViewModel<BraneNix.MobileApp.ViewModels.DiaryListViewModel>().RedoCommand);

            Assert.True(SyncDevice.WaitFor(() => h.Log.ToString().Contains("データ同期が出来ませんでした"), 20));
            Assert.Contains(diaryId, h.Local.CurrentUserRoleInInfo.DiaryUpdateList);
            Assert.True(new ImageManager(Config.UserFilePath(account.UserId)).PhotoFileInfo(photoId).Exists);
            Assert.DoesNotContain("猪 一頭", SyncDevice.ServerMemos(h, account.UserId));
        }
    }
}
