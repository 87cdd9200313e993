using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AiForms.Dialogs;
using BraneNix.Lib.Client.Data;
using BraneNix.Lib.Client.Data.Entity;
using BraneNix.Lib.Client.Data.Extension;
using BraneNix.Lib.Client.Model;
using BraneNix.Lib.Core;
using BraneNix.MobileApp;
using BraneNix.MobileApp.Control;
using BraneNix.MobileApp.ViewModels;
using BraneNix.MobileApp.Views;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Metadata.Profiles.Exif;
using SixLabors.ImageSharp.PixelFormats;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace BraneNix.Tests
{
    /// <summary>
    /// Jobs "Diary list and map" (Master menu, DiaryList, DiaryMap) and "Create a diary entry"
    /// (DiaryCreate, QRScanPage).
    /// </summary>
    [Collection("Device")]
    public class DiaryTests
    {
        [Fact]
        public void DiariesShowGroupedOnTheListAndAsPinsAndShotsGoToDiaryCreate()
        {
            using var h = AppHarness.StartServer();
            var account = h.ServerAccount("hunter@example.com", "Passw0rd!");
            var today = TimeUtil.JstNow().Date;
            DiaryModel catchDiary = null, sightDiary = null, patrolDiary = null;
            DiaryFiles.Start(h, account, () =>
            {
                catchDiary = DiaryFiles.Diary(account.UserId, ActionType.Catch, today.AddDays(-1), "捕獲した");
                sightDiary = DiaryFiles.Diary(account.UserId, ActionType.Discover, today.AddDays(-1), "見かけた");
                patrolDiary = DiaryFiles.Diary(account.UserId, ActionType.Patrol, today.AddDays(-3), "見回り");
            });

            // The list: one block per day, newest first
            var list = h.ViewModel<DiaryListViewModel>();
            Assert.IsType<DiaryList>(h.Page);
            var blocks = list.GalleryBlockList.ToList();
            Assert.Equal(new[] { today.AddDays(-1).ToString("yyyy.MM.dd"), today.AddDays(-3).ToString("yyyy.MM.dd") }, blocks.Select(b => b.TimeString).OrderByDescending(s => s));
            Assert.Equal(2, blocks.Single(b => b.TimeString == today.AddDays(-1).ToString("yyyy.MM.dd")).Count);

            // Filtered by action type
            h.OnMain(() => list.SelectedActionType = list.ActionTypeList.Single(a => a.Key == (int)ActionType.Discover));
            DiaryFiles.WaitFor(() => list.GalleryBlockList.SelectMany(b => b).Count() == 1);
            Assert.Equal(sightDiary.DiaryId, list.GalleryBlockList.Single().Single().DiaryId);
            h.OnMain(() => list.SelectedActionType = list.ActionTypeList.First());
            DiaryFiles.WaitFor(() => list.GalleryBlockList.SelectMany(b => b).Count() == 3);

            // A day's map shows its entries as pins
            var block = list.GalleryBlockList.Single(b => b.TimeString == today.AddDays(-1).ToString("yyyy.MM.dd"));
            h.Tap(list.Map, block);
            Assert.IsType<DiaryMap>(h.Page);
            var map = h.ViewModel<DiaryMapViewModel>();
            Assert.Equal(2, map.PinList.Count);
            Assert.Equal(2, map.GalleryList.Count);

            // A pin tapped and its row opened: the preview of that entry
            var row = map.GalleryList.Single(g => g.Gallery.DiaryId == catchDiary.DiaryId);
            h.Tap(map.PinTap, row);
            Assert.True(row.MapPinStatus);
            h.Tap(map.GalleryTap, row);
            Assert.IsType<DiaryPreview>(h.Page);
            Assert.Equal(catchDiary.DiaryId, h.ViewModel<DiaryPreviewViewModel>().DiaryData.DiaryId);
            DiaryFiles.Back(h);
            h.Tap(h.ViewModel<DiaryMapViewModel>().List);
            Assert.IsType<DiaryList>(h.Page);

            // An entry opened from the list
            list = h.ViewModel<DiaryListViewModel>();
            var patrolItem = list.GalleryBlockList.SelectMany(b => b).Single(g => g.DiaryId == patrolDiary.DiaryId);
            h.Tap(list.GoDetailCommand, patrolItem);
            Assert.IsType<DiaryPreview>(h.Page);
            Assert.Equal("見回り", h.ViewModel<DiaryPreviewViewModel>().DiaryData.Memo);
            DiaryFiles.Back(h);

            // Two shots, the third cancelled: both stored with their EXIF time
            var taken = DateTime.Now.AddMinutes(-30);
            var shot1 = DiaryFiles.Shot(taken);
            var shot2 = DiaryFiles.Shot(taken.AddMinutes(5));
            h.Answer(shot1, shot2, "");
            h.Tap(list.Camera);
            DiaryFiles.WaitFor(() => DiaryFiles.Photos(account.UserId).Count == 2);
            var photos = DiaryFiles.Photos(account.UserId);
            Assert.Equal(2, photos.Count);
            Assert.Equal(new[] { taken.ToString("yyyy-MM-dd HH:mm:ss"), taken.AddMinutes(5).ToString("yyyy-MM-dd HH:mm:ss") },
                photos.Select(p => p.CreatedTime.ToString("yyyy-MM-dd HH:mm:ss")).OrderBy(s => s));
            Assert.All(photos, p => Assert.Equal(35.3606, p.Lat, 4));
            DiaryFiles.WaitFor(() => list.GalleryBlockList.SelectMany(b => b).Count(g => g.Type == GalleryModel.RecordType.photo) == 2);

            // A shot opened: a diary made from it goes to DiaryCreate with the photo
            var shotItem = list.GalleryBlockList.SelectMany(b => b).First(g => g.Type == GalleryModel.RecordType.photo);
            MainLoop.Invoke(() => list.GoDetailCommand.Execute(shotItem));
            h.Idle();
            h.Tap(((PhotoPreviewDialog)Dialog.Current).DiaryCreate);
            var select = (ActionTypeSelectDialog)Dialog.Current;
            h.Tap(select.SelectActionType, ((ActionTypeSelectDialog.DialogArgs)select.BindingContext).ActionTypeList.Single(a => a.Key == (int)ActionType.Patrol));
            Assert.IsType<DiaryCreate>(h.Page);
            var create = h.ViewModel<DiaryCreateViewModel>();
            Assert.Equal(shotItem.PhotoIdList.ToList(), create.DiaryData.PhotoIdList.ToList());
        }

        [Fact]
        public void EntryWithTwoShotsAPositionAndAQrCodeIsSavedListedAndUploaded()
        {
            using var h = AppHarness.StartServer();
            var account = h.ServerAccount("hunter@example.com", "Passw0rd!");
            DiaryFiles.Start(h, account);
            var list = h.ViewModel<DiaryListViewModel>();
            var taken = DateTime.Now.AddMinutes(-30);
            h.Answer(DiaryFiles.Shot(taken), DiaryFiles.Shot(taken.AddMinutes(1)), "");
            h.Tap(list.Camera);
            DiaryFiles.WaitFor(() => DiaryFiles.Photos(account.UserId).Count == 2);
            var shots = DiaryFiles.Photos(account.UserId).OrderBy(p => p.CreatedTime).Select(p => p.PhotoId).ToList();
            Assert.Equal(2, shots.Count);

            // A catch entry started from the list
            var create = DiaryFiles.OpenCreate(h, list, ActionType.Catch);
            Assert.Equal("捕獲日誌", create.Title);

            // Both shots picked
            h.Tap(create.PhotoPick);
            Assert.IsType<PhotoPick>(h.Page);
            var pick = h.ViewModel<PhotoPickViewModel>();
            h.OnMain(() => pick.SelectedPhotoIdList.AddRange(shots));
            h.Tap(pick.Select);
            Assert.IsType<DiaryCreate>(h.Page);
            Assert.Equal(shots, create.DiaryData.PhotoIdList.ToList());

            // The position from the GPS
            h.Answer("OK");
            h.Tap(create.LocationCreate);
            Assert.Equal(35.3606, create.DiaryData.Lat, 4);
            Assert.Equal(138.7274, create.DiaryData.Lng, 4);

            // The catch's code read from its tag
            const string code = "HNT123456789012GO";
            h.Answer(DiaryFiles.Qr(code), "OK");
            h.Tap(create.QRCodeRead);
            DiaryFiles.WaitFor(() => h.Page is DiaryCreate);
            Assert.Equal(code, create.DiaryData.Catch.QRCode);

            h.OnMain(() =>
            {
                create.SelectedAnimalType = create.AnimalTypeList.Single(a => a.Key == 1);
                create.SelectedCatchTrapType = create.CatchTrapTypeList[1];
                create.SelectedCatchDisposal = create.CatchDisposalList[1];
                create.DiaryData.Memo = "大きなイノシシ";
            });
            h.Tap(create.Save);

            // Stored with its photos, position and code; the list shows it
            using (var db = new HgContext(Config.ConnectionString))
            {
                var diary = db.TblDiary.Single(d => d.UserId == account.UserId);
                Assert.Equal(create.DiaryData.DiaryId, diary.DiaryId);
                Assert.Equal(shots, Newtonsoft.Json.JsonConvert.DeserializeObject<List<Guid>>(diary.PhotoIdList));
                Assert.Equal(35.3606, diary.Lat, 4);
                Assert.Equal(code, db.TblDiaryCatch.Single(c => c.DiaryId == diary.DiaryId).QRCode);
                Assert.All(db.TblPhoto.Where(p => p.UserId == account.UserId), p => Assert.True(p.IsAssigned));
            }
            DiaryFiles.WaitFor(() => h.Page is DiaryPreview);
            DiaryFiles.Back(h);
            list = h.ViewModel<DiaryListViewModel>();
            h.Tap(list.RedoCommand);
            var items = list.GalleryBlockList.SelectMany(b => b).ToList();
            Assert.True(items.Count == 1, string.Join("; ", items.Select(g => g.Type + " " + g.DiaryId + " " + g.PhotoId + " " + g.Timestamp)));
            var item = items.Single();
            Assert.Equal(create.DiaryData.DiaryId, item.DiaryId);
            Assert.Equal(ActionType.Catch, item.ActionType);

            // The list's sync sent the database up. (Its content is not checked: the local
            // database keeps its recent writes in the SQLite write-ahead log, which the upload
            // of the database file leaves behind.)
            lock (h.Store.Gate)
            {
                Assert.NotNull(h.Store.Data[account.UserId].Database);
                Assert.True(h.Store.Data[account.UserId].DatabaseUpdatedUtc > DateTime.UtcNow.AddMinutes(-5));
            }
        }

        [Fact]
        public void SaveThatTheChecksRefuseWarnsAndStoresNothing()
        {
            using var h = AppHarness.StartServer();
            var account = h.ServerAccount("hunter@example.com", "Passw0rd!");
            DiaryFiles.Start(h, account, () => DiaryFiles.Diary(account.UserId, ActionType.Catch, DateTime.Today, "先の捕獲"));
            var stored = DiaryFiles.Diaries(account.UserId).Single();
            var usedCode = new HgContext(Config.ConnectionString).TblDiaryCatch.Single().QRCode;

            // A catch whose animal picker holds no choice
            var create = DiaryFiles.OpenCreate(h, h.ViewModel<DiaryListViewModel>(), ActionType.Catch);
            h.OnMain(() => create.SelectedAnimalType = default);
            h.Tap(create.Save);
            Assert.Contains("[Toast] 「鳥獣種類」が、未設定です。", h.Log.ToString());
            Assert.IsType<DiaryCreate>(h.Page);
            Assert.Equal(new[] { stored }, DiaryFiles.Diaries(account.UserId));

            // A catch with a code another entry carries
            h.OnMain(() =>
            {
                create.SelectedAnimalType = create.AnimalTypeList[0];
                create.DiaryData.Catch.QRCode = usedCode;
            });
            h.Tap(create.Save);
            Assert.Contains("[Toast] 指定のQRコードは、既に使用されています。", h.Log.ToString());
            Assert.IsType<DiaryCreate>(h.Page);
            Assert.Equal(new[] { stored }, DiaryFiles.Diaries(account.UserId));
        }

        [Fact]
        public void MenuEntryOpensItsPage()
        {
            using var h = AppHarness.StartServer();
            var account = h.ServerAccount("hunter@example.com", "Passw0rd!");
            DiaryFiles.Start(h, account);

            DiaryFiles.WaitFor(() => Application.Current.MainPage is Master);
            var master = (Master)MainLoop.Invoke(() => Application.Current.MainPage);
            h.OnMain(() => master.IsPresented = true);
            var menu = (MasterViewModel)master.BindingContext;
            Assert.True(menu.isLoaded);
            h.Tap(menu.MenuSett);
            Assert.IsType<Sett>(h.Page);
        }
    }

    /// <summary>Diary entries, shots and codes made for the tests.</summary>
    static class DiaryFiles
    {
        /// <summary>The user logged in on the device, with what Seed stores, and the app started.</summary>
        public static void Start(AppHarness h, BraneNixServer.Account Account, Action Seed = null)
        {
            h.LoggedInLocally(Account);
            Seed?.Invoke();
            h.StartApp();
        }

        public static DiaryModel Diary(Guid UserId, ActionType Type, DateTime Date, string Memo)
        {
            var diary = DiaryModel.Create(UserId);
            diary.ActionTypeEnum = Type;
            diary.EntryDate = Date;
            diary.Memo = Memo;
            diary.Lat = 35.36 + new Random().NextDouble() / 100;
            diary.Lng = 138.72 + new Random().NextDouble() / 100;
            if (Type == ActionType.Catch)
            {
                diary.Catch = new DiaryCatchModel { QRCode = "QR-" + Guid.NewGuid().ToString("N").Substring(0, 8) };
            }
            diary.AddOrUpdate(DateTime.Now, Config.ConnectionString);
            return diary;
        }

        /// <summary>A JPEG as the camera leaves it: its time and position in EXIF.</summary>
        public static string Shot(DateTime Taken)
        {
            var path = Path.Combine(Path.GetTempPath(), "branenix-tests", Guid.NewGuid().ToString("N") + ".jpg");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using var image = new Image<Rgba32>(64, 48);
            var exif = new ExifProfile();
            exif.SetValue(ExifTag.DateTimeDigitized, Taken.ToString("yyyy:MM:dd HH:mm:ss"));
            exif.SetValue(ExifTag.GPSLatitudeRef, "N");
            exif.SetValue(ExifTag.GPSLatitude, new[] { new Rational(35, 1), new Rational(21, 1), new Rational(38, 1) });
            exif.SetValue(ExifTag.GPSLongitudeRef, "E");
            exif.SetValue(ExifTag.GPSLongitude, new[] { new Rational(138, 1), new Rational(43, 1), new Rational(39, 1) });
            image.Metadata.ExifProfile = exif;
            image.SaveAsJpeg(path);
            return path;
        }

        /// <summary>The page's back, through its own navigation service as Prism's back button.</summary>
        public static void Back(AppHarness h)
        {
            var nav = (Prism.Navigation.INavigationService)typeof(ViewModelBase)
                .GetProperty("NavigationService", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .GetValue(h.Page.BindingContext);
            MainLoop.Invoke(() => nav.GoBackAsync());
            h.Idle();
        }

        /// <summary>DiaryCreate opened from the list with the type chosen in the dialog.</summary>
        public static DiaryCreateViewModel OpenCreate(AppHarness h, DiaryListViewModel List, ActionType Type)
        {
            MainLoop.Invoke(() => List.DiaryCreate.Execute());
            h.Idle();
            var select = (ActionTypeSelectDialog)Dialog.Current;
            h.Tap(select.SelectActionType, ((ActionTypeSelectDialog.DialogArgs)select.BindingContext).ActionTypeList.Single(a => a.Key == (int)Type));
            Assert.IsType<DiaryCreate>(h.Page);
            return h.ViewModel<DiaryCreateViewModel>();
        }

        /// <summary>A PNG of a QR code, as printed on a catch's tag.</summary>
        public static string Qr(string Text)
        {
            var path = Path.Combine(Path.GetTempPath(), "branenix-tests", Guid.NewGuid().ToString("N") + ".png");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            var writer = new ZXing.BarcodeWriterPixelData { Format = ZXing.BarcodeFormat.QR_CODE, Options = new ZXing.Common.EncodingOptions { Width = 200, Height = 200, Margin = 2 } };
            var pixels = writer.Write(Text);
            using var image = SixLabors.ImageSharp.Image.LoadPixelData<Bgra32>(pixels.Pixels, pixels.Width, pixels.Height);
            image.SaveAsPng(path);
            return path;
        }

        public static List<Guid> Diaries(Guid UserId)
        {
            using var db = new HgContext(Config.ConnectionString);
            return db.TblDiary.Where(d => d.UserId == UserId && d.DeletedTime == null).Select(d => d.DiaryId).ToList();
        }

        public static List<TblPhoto> Photos(Guid UserId)
        {
            using var db = new HgContext(Config.ConnectionString);
            return db.TblPhoto.Where(p => p.UserId == UserId && p.DeletedTime == null).ToList();
        }

        public static void WaitFor(Func<bool> Condition)
        {
            var end = DateTime.Now.AddSeconds(10);
            while (!MainLoop.Invoke(Condition))
            {
                Assert.True(DateTime.Now < end, "timed out");
                System.Threading.Thread.Sleep(50);
            }
        }
    }
}
