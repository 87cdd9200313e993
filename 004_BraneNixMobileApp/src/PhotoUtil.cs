/*
 * Gets the device location, captures or picks photos, and stores each photo under the user's
 * folder with S, M and L JPEG thumbnails, recording it in the local database. The batch entry
 * points check camera and photo permissions first, then call the single-photo methods in a loop
 * until a null result ends it. A PhotoInfo whose Timestamp is DateTime.MinValue marks a failed
 * save and is not recorded. Each photo's time and position come from its EXIF tags, and a camera
 * shot's position is then replaced by a fresh GPS fix when one is available. Location lookups fall
 * back from GPS to the user's latest stored photo and then to MapUtil.DEFAULT_POSITION, while
 * getGPS returns (0,0) to mean no fix.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using ExifLib;
using Plugin.Geolocator;
using Plugin.ImageEdit;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Prism.Services;
using BraneNix.Lib.Client;
using BraneNix.Lib.Client.Data;
using BraneNix.Lib.Client.Data.Extension;
using BraneNix.Lib.Client.Model;
using BraneNix.Lib.Core;
using Acr.UserDialogs;

namespace BraneNix.MobileApp
{
    public static class PhotoUtil
    {
        /// <summary>
        /// Returns the last known GPS location when it can be read. Otherwise it shows an alert and
        /// falls back to the coordinates of this user's most recent stored photo, or to the default
        /// map position if the user has none.
        /// </summary>
        public static async Task<Xamarin.Essentials.Location> TakeLatestLocation(Guid UserId, IPageDialogService Dialog)
        {
            DataUtil Core = new DataUtil(Config.DatabaseFilePath);
            // Holds the default position until one of the branches below replaces it.
            Xamarin.Essentials.Location ret = new Xamarin.Essentials.Location(MapUtil.DEFAULT_POSITION.Lat, MapUtil.DEFAULT_POSITION.Lng);

            // Starts at the default position, but any GPS failure sets it to null below, so only a
            // real fix reaches the first branch.
            Xamarin.Essentials.Location mobileLatestLocation = new Xamarin.Essentials.Location(MapUtil.DEFAULT_POSITION.Lat, MapUtil.DEFAULT_POSITION.Lng);

            bool GPSFlg = false;
            if (await DeviceUtil.GpsDeviceStatus())
            {
                try
                {
                    // Any exception is swallowed, which leaves GPSFlg false and leads to the alert
                    // and the database fallback.
                    mobileLatestLocation = await DeviceUtil.GetLatestLocation();
                    if (mobileLatestLocation != null)
                    {
                        GPSFlg = true;
                    }
                }
                catch
                {
                }
            }
            // Runs both when GPS is reported unavailable and when reading the location failed or
            // returned null.
            if (GPSFlg == false)
            {
                await Dialog.DisplayAlertAsync("アラート", "GPSにアクセスできません\r\n設定を見直してください。\r\n位置情報は、ダミーが設定されます", "OK");
                mobileLatestLocation = null;
            }

            if (mobileLatestLocation != null)
            {
                ret = mobileLatestLocation;
            }
            else
            {
                // Queries the database at Config.DatabaseFilePath for the newest photo belonging
                // to UserId.
                PhotoModel model = (new PhotoModel()).SearchPhotoLatest(UserId, Core.ConnectionString);
                if (model != null)
                {
                    ret = new Xamarin.Essentials.Location(model.Lat, model.Lng);
                }
                else
                {
                    ret = new Xamarin.Essentials.Location(MapUtil.DEFAULT_POSITION.Lat, MapUtil.DEFAULT_POSITION.Lng); ;
                }
            }
            return ret;
        }

        /// <summary>
        /// Takes photos one after another until the camera step returns null, saving a database row
        /// for each successful shot. If the permission check fails, it returns an empty list
        /// without opening the camera.
        /// </summary>
        public static async Task<IEnumerable<PhotoInfo>> TakePhotos(Guid UserId, IPageDialogService Dialog, IUserDialogs AcrDialog)
        {
            List<PhotoInfo> ret = new List<PhotoInfo>();

            DataUtil Core = new DataUtil(Config.DatabaseFilePath);
            // (0,0) means "no known position", so the first TakePhoto call measures GPS itself.
            var pos = new Xamarin.Essentials.Location(0, 0);

            // Returns before any camera use if the camera or photo permission is refused. In that
            // case the user has already been alerted by TakePhotosCheck.
            if (!(await TakePhotosCheck(UserId, Dialog, AcrDialog)).Equals(true))
            {
                return ret;
            }

            // Repeats until TakePhoto returns null (camera closed or unavailable). Exceptions are
            // swallowed and the loop goes on; only photos with a valid timestamp are returned.
            while (true)
            {
                try
                {
                    var photoId = Guid.NewGuid();

                    // LoopIndex keeps its default of -1, so getGPS is called with ErrDispFlg false
                    // and no GPS alert interrupts the shooting loop.
                    var file = await TakePhoto(UserId, photoId, pos, Dialog,AcrDialog);

                    if (file == null)
                    {
                        break;
                    }
                    // Carries this photo's position into the next shot. For example, after a photo
                    // at (35.6, 139.7) the next TakePhoto uses it directly without measuring.
                    // After a photo at (0,0), the next call measures again.
                    pos.Latitude = file.Position.Lat;
                    pos.Longitude = file.Position.Lng;
                    if (file.Timestamp != DateTime.MinValue)
                    {
                        // Only photos whose save succeeded are written to the database and
                        // returned. A failed save still lets the loop continue.
                        new PhotoModel(UserId, file.PhotoId)
                        {
                            Lat = file.Position.Lat,
                            Lng = file.Position.Lng,
                            Timestamp = file.Timestamp
                        }.Add(Core);
                        ret.Add(file);
                    }
                }
                catch
                {
                }
            }

            return ret;
        }

        /// <summary>
        /// Works like TakeLatestLocation: it uses GPS first, then this user's newest stored photo,
        /// then the default position. It adds a final step that rejects any result with a negative
        /// latitude or longitude.
        /// </summary>
        public static async Task<Xamarin.Essentials.Location> TakeLocation(Guid UserId, IPageDialogService Dialog, IUserDialogs AcrDialog)
        {
            DataUtil Core = new DataUtil(Config.DatabaseFilePath);
            Xamarin.Essentials.Location ret = new Xamarin.Essentials.Location(
                MapUtil.DEFAULT_POSITION.Lat,
                MapUtil.DEFAULT_POSITION.Lng);

            // Stays null unless a fix is read, so the database fallback runs whenever GPS is off,
            // throws, or returns nothing.
            Xamarin.Essentials.Location mobileLatestLocation = null;

            bool GPSFlg = false;
            if (await DeviceUtil.GpsDeviceStatus())
            {
                try
                {
                    mobileLatestLocation = await DeviceUtil.GetLatestLocation();
                    if (mobileLatestLocation != null)
                    {
                        GPSFlg = true;
                    }
                }
                catch
                {
                    mobileLatestLocation = null;
                }
            }
            if (GPSFlg == false)
            {
                await Dialog.DisplayAlertAsync("アラート", "GPSにアクセスできません\r\n設定を見直してください。\r\n位置情報は、ダミーが設定されます", "OK");
                mobileLatestLocation = null;
            }

            if (mobileLatestLocation != null)
            {
                try
                {
                    // Copies only latitude and longitude into a new Location, so the timestamp and
                    // other fields of the GPS fix are not kept.
                    ret = new Xamarin.Essentials.Location(mobileLatestLocation.Latitude, mobileLatestLocation.Longitude);
                }
                catch
                {
                    ret = new Xamarin.Essentials.Location(
                        MapUtil.DEFAULT_POSITION.Lat,
                        MapUtil.DEFAULT_POSITION.Lng);
                }
            }
            else
            {
                // Falls back to this user's most recently stored photo position from the local
                // database.
                PhotoModel model = (new PhotoModel()).SearchPhotoLatest(UserId, Core.ConnectionString);
                if (model != null)
                {
                    ret = new Xamarin.Essentials.Location(model.Lat, model.Lng);
                }
                else
                {
                    ret = new Xamarin.Essentials.Location(
                        MapUtil.DEFAULT_POSITION.Lat,
                        MapUtil.DEFAULT_POSITION.Lng); ;
                }
            }

            try
            {
                // For example, (-33.9, 151.2) or (35.6, -0.1) is replaced by the default position.
                // Only results with both coordinates zero or positive are returned as found.
                if (ret.Latitude < 0 || ret.Longitude < 0)
                {
                    ret = new Xamarin.Essentials.Location(
                        MapUtil.DEFAULT_POSITION.Lat,
                        MapUtil.DEFAULT_POSITION.Lng);
                }
            }
            catch
            {
                ret = new Xamarin.Essentials.Location(
                    MapUtil.DEFAULT_POSITION.Lat,
                    MapUtil.DEFAULT_POSITION.Lng);
            }

            return ret;
        }

        /// <summary>
        /// Asks for camera permission first and then photo permission, showing an alert and
        /// returning false on the first one that is not granted. A camera denial therefore stops
        /// before the photo permission prompt.
        /// </summary>
        public static async Task<bool> TakePhotosCheck(Guid UserId, IPageDialogService Dialog, IUserDialogs AcrDialog)
        {
            if (await CheckCameraDeviceStatus() == false)
            {
                await Dialog.DisplayAlertAsync("アラート", "カメラにアクセスできません", "OK");
                return false;
            }

            // カメラ・ライブラリ参照機能権限チェック　必要ならば
            if (await CheckPhotosDeviceStatus() == false)
            {
                await Dialog.DisplayAlertAsync("アラート", "メモリーにアクセスできません", "OK");
                return false;
            }
            return true;
        }


        /// <summary>
        /// Lets the user pick existing photos one after another, recording each successfully saved
        /// one in the database. A null pick ends the loop, and so does any exception, unlike
        /// TakePhotos, which keeps going after an exception.
        /// </summary>
        public static async Task<IEnumerable<PhotoInfo>> TakePhotosPick(Guid UserId, IPageDialogService Dialog, IUserDialogs AcrDialog)
        {
            List<PhotoInfo> ret = new List<PhotoInfo>();

            DataUtil Core = new DataUtil(Config.DatabaseFilePath);

            if (!(await TakePhotosCheck(UserId, Dialog, AcrDialog)).Equals(true))
            {
                return ret;
            }

            bool BrakeFLG = false;
            do
            {
                // Reset on each pass so that only an exception in this iteration ends the loop.
                BrakeFLG = false;
                try
                {
                    var photoId = Guid.NewGuid();

                    var file = await TakePhotoPick(UserId, photoId, Dialog, AcrDialog);

                    if (file == null)
                    {
                        break;
                    }
                    if (file.Timestamp != DateTime.MinValue)
                    {
                        new PhotoModel(UserId, file.PhotoId)
                        {
                            Lat = file.Position.Lat,
                            Lng = file.Position.Lng,
                            Timestamp = file.Timestamp
                        }.Add(Core);
                        ret.Add(file);
                    }
                }
                catch
                {
                    BrakeFLG = true;
                }
            } while (BrakeFLG == false);

            return ret;
        }

        /// <summary>
        /// Captures one photo and returns its PhotoInfo. It returns null when the camera cannot be
        /// used or the capture yields no file, which ends the caller's loop. It returns a PhotoInfo
        /// with Timestamp MinValue when saving fails. A pos of (0,0) makes it measure GPS before
        /// shooting; LoopIndex 0 lets that measurement show an alert.
        /// </summary>
        public static async Task<PhotoInfo> TakePhoto(Guid UserId, Guid PhotoId, Xamarin.Essentials.Location pos, IPageDialogService Dialog, IUserDialogs AcrDialog, int LoopIndex = -1)
        {
            PhotoInfo ret = new PhotoInfo(PhotoId);
            try
            {
                // A false flag and an exception both lead to the same alert and a null result.
                if (CrossMedia.IsSupported == false)
                {
                    await Dialog.DisplayAlertAsync("エラー", "カメラを使用出来ません", "OK");
                    return null;
                }
            }
            catch
            {
                await Dialog.DisplayAlertAsync("エラー", "カメラを使用出来ません", "OK");
                return null;
            }
            try
            {
                // Initialize must finish before the availability flags below are read.
                await CrossMedia.Current.Initialize().ConfigureAwait(true);
            }
            catch
            {
                await Dialog.DisplayAlertAsync("エラー", "カメラを使用出来ません", "OK");
                return null;
            }

            // Requires all three capabilities, including photo picking, even though this method
            // only takes photos.
            if (CrossMedia.Current.IsCameraAvailable && CrossMedia.Current.IsTakePhotoSupported && CrossMedia.Current.IsPickPhotoSupported)
            {
                try
                {

                    // The continuation below writes to Status, and its text is appended to the
                    // dialogs shown after the capture.
                    string Status = "";
                    int Errindex = 0;
                    var imageMan = new ImageManager(Config.UserFilePath(UserId));
                    // The camera file is given the same name ImageManager uses for this PhotoId,
                    // which links the captured image to the stored photo.
                    var imageName = imageMan.PhotoFileInfo(PhotoId).Name;

                    Plugin.Media.Abstractions.Location InitLocation = new Plugin.Media.Abstractions.Location()
                    {
                        Latitude = 0,
                        Longitude = 0,
                        Timestamp = DateTime.Now
                    };

                    // With no carried position, a GPS fix is taken so it can be embedded in the
                    // image. If GPS is unavailable, getGPS yields (0,0) and that is embedded
                    // instead.
                    if (pos.Latitude == 0 && pos.Longitude == 0)
                    {
                        if (LoopIndex == 0)
                        {
                            var locate = await getGPS(Dialog, AcrDialog, true);
                            InitLocation.Latitude = locate.Latitude;
                            InitLocation.Longitude = locate.Longitude;
                        }
                        else
                        {
                            var locate = await getGPS(Dialog, AcrDialog, false);
                            InitLocation.Latitude = locate.Latitude;
                            InitLocation.Longitude = locate.Longitude;
                        }
                    }
                    else
                    {
                        InitLocation.Latitude = pos.Latitude;
                        InitLocation.Longitude = pos.Longitude;
                    }

                    // SaveMetaData together with Location writes the coordinates into the JPEG's
                    // EXIF. getPhotoLocale later reads them back from the same file.
                    var StoreCameraOptions = new StoreCameraMediaOptions
                    {
                        Directory = "BraneNix",
                        Name = imageName,
                        SaveToAlbum = true,
                        CompressionQuality = 90,
                        Location = InitLocation,
                        SaveMetaData = true,
                    };

                    // The continuation runs once the capture task has finished. A successful task
                    // returns its MediaFile at once. A faulted or canceled task makes the loop
                    // poll every 100 ms until 3 seconds pass, and then returns null.
                    using (var file = await CrossMedia.Current.TakePhotoAsync(StoreCameraOptions)
                        .ContinueWith(t =>
                        {
                            try
                            {
                                var st = DateTime.Now;
                                for (; ; )
                                {
                                    if (t.IsFaulted)
                                    {
                                        // Because IsFaulted is checked first, a faulted task never
                                        // reaches the success branch. After 3 seconds this text is
                                        // overwritten by the status name, for example "Faulted".
                                        Status = t.Exception.InnerException.ToString();
                                    }
                                    else if (t.IsCanceled)
                                    {
                                        Status = "";
                                    }
                                    else if (t.IsCompleted || t.IsCompletedSuccessfully)
                                    {
                                        Status = "";
                                        return t.Result;
                                    }

                                    // Example: the task was canceled. Status stays empty for about
                                    // 30 polls; then it becomes "Canceled", the loop breaks, and
                                    // null is returned.
                                    if (st.AddSeconds(3) < DateTime.Now)
                                    {
                                        Status = t.Status.ToString();
                                        break;
                                    }
                                    System.Threading.Thread.Sleep(100);
                                    Errindex++;
                                }
                                return null;
                            }
                            catch (Exception e)
                            {
                                Status = e.Message;
                                return null;
                            }
                        })
                        )
                    {
                        // The loading overlay is dismissed when this block exits, including
                        // through the early return below.
                        using (AcrDialog.Loading("保存処理中...", null, null, true, MaskType.Clear))
                        {
                            // A null file ends shooting. The "closing camera" dialog appears only
                            // when the continuation left a status message, so a plain null result
                            // from the camera returns silently.
                            if (file == null)
                            {
                                if (Status != "")
                                {
                                    await Dialog.DisplayAlertAsync("確認", "カメラを終了します\r\n" + Status, "OK");
                                }
                                return null;
                            }
                            if (Status != "")
                            {
                                await Dialog.DisplayAlertAsync("確認", "画像を保存します\r\n" + Status, "OK");
                            }
                            System.Threading.Thread.Sleep(500);
                            // Copies the captured file into the user's folder for this PhotoId.
                            // The returned FileInfo is the source for all three thumbnails.
                            var rawFileInfo = imageMan.WritePhoto(new System.IO.FileInfo(file.Path), false, PhotoId);

                            // Replaces ret with the timestamp and position read from the EXIF of
                            // the camera's file.
                            ret = getPhotoLocale(PhotoId,file.Path);

                            // Thumbnails are produced one after another from the stored copy, at
                            // 128, 256 and 1024 per PHOTO_SIZE.
                            await MakeThumbnail(PhotoSize.S, ret, rawFileInfo);
                            await MakeThumbnail(PhotoSize.M, ret, rawFileInfo);
                            await MakeThumbnail(PhotoSize.L, ret, rawFileInfo);
                        }
                    }
                }
                catch (Exception err)
                {
                    await Dialog.DisplayAlertAsync("エラー", "画像を保存できませんでした\r\n" + err.Message, "OK");
                    // Marks the failure for the caller, which then skips the database row but
                    // keeps shooting.
                    ret.Timestamp = DateTime.MinValue;
                    return ret;
                }
                // Takes a fresh fix without an alert. Any non-(0,0) result overrides the EXIF
                // position, so a photo keeps its embedded position only when this fix fails.
                Xamarin.Essentials.Location locals = await getGPS(Dialog, AcrDialog, false);
                if (locals.Latitude != 0 || locals.Longitude != 0)
                {
                    ret.Position.Lat = locals.Latitude;
                    ret.Position.Lng = locals.Longitude;
                }
                return ret;
            }
            else
            {
                await Dialog.DisplayAlertAsync("エラー", "カメラを起動できません", "OK");
                return null;
            }
        }

        /// <summary>
        /// Picks one existing photo from the library, copies it into the user's folder with
        /// thumbnails, and returns its EXIF time and position. It returns null when the media
        /// plugin is unusable or nothing was picked. It returns Timestamp MinValue when saving
        /// fails.
        /// </summary>
        public static async Task<PhotoInfo> TakePhotoPick(Guid UserId, Guid PhotoId, IPageDialogService Dialog, IUserDialogs AcrDialog)
        {
            PhotoInfo ret = new PhotoInfo(PhotoId);
            try
            {
                if (CrossMedia.IsSupported == false)
                {
                    await Dialog.DisplayAlertAsync("エラー", "カメラを使用出来ません", "OK");
                    return null;
                }
            }
            catch
            {
                await Dialog.DisplayAlertAsync("エラー", "カメラを使用出来ません", "OK");
                return null;
            }
            try
            {
                await CrossMedia.Current.Initialize().ConfigureAwait(true);
            }
            catch
            {
                await Dialog.DisplayAlertAsync("エラー", "カメラを使用出来ません", "OK");
                return null;
            }

            if (CrossMedia.Current.IsCameraAvailable && CrossMedia.Current.IsTakePhotoSupported && CrossMedia.Current.IsPickPhotoSupported)
            {
                try
                {
                    var imageMan = new ImageManager(Config.UserFilePath(UserId));
                    var optP = new PickMediaOptions
                    {
                    };

                    using (var file = await CrossMedia.Current.PickPhotoAsync(optP))
                    {
                        // A null pick returns null, which ends TakePhotosPick.
                        if (file == null)
                            return null;

                        using (AcrDialog.Loading("保存処理中...", null, null, true, MaskType.Clear))
                        {
                            var rawFileInfo = imageMan.WritePhoto(new System.IO.FileInfo(file.Path),false, PhotoId);

                            // These thumbnails get their file names from the PhotoInfo built from
                            // PhotoId, before the EXIF data has been read into ret.
                            await MakeThumbnail(PhotoSize.S, ret, rawFileInfo);
                            await MakeThumbnail(PhotoSize.M, ret, rawFileInfo);
                            await MakeThumbnail(PhotoSize.L, ret, rawFileInfo);
                            ret = getPhotoLocale(PhotoId, file.Path);
                        }
                        // Reads the EXIF of the picked file again after the overlay is gone; this
                        // result is the one returned.
                        ret = getPhotoLocale(PhotoId, file.Path);
                    }
                }
                catch (Exception err)
                {
                    await Dialog.DisplayAlertAsync("エラー", "画像を保存できませんでした\r\n" + err.Message, "OK");
                    ret.Timestamp = DateTime.MinValue;
                    return ret;
                }
                // Picked photos get no live GPS fallback. A photo without EXIF coordinates keeps
                // (0,0), and the user is told.
                if (ret.Position.Lat == 0 && ret.Position.Lng == 0)
                {
                    await Dialog.DisplayAlertAsync("アラート", "GPS情報が取得できませんでした。", "OK");
                }
                return ret;
            }
            else
            {
                await Dialog.DisplayAlertAsync("エラー", "カメラを起動できません", "OK");
                return null;
            }
        }

        /// <summary>
        /// Measures the current position, returning (0,0) with the current time whenever no fix is
        /// obtained. Callers treat (0,0) as "no position". ErrDispFlg controls only the alert for
        /// GPS being unavailable.
        /// </summary>
        public static async Task<Xamarin.Essentials.Location> getGPS(IPageDialogService Dialog, IUserDialogs AcrDialog, bool ErrDispFlg = true)
        {
            Xamarin.Essentials.Location ret = new Xamarin.Essentials.Location(0, 0, DateTime.Now);
            try
            {
                if (await DeviceUtil.GpsDeviceStatus())
                {
                    // If the geolocator is unsupported, unavailable or disabled, no alert is shown
                    // and (0,0) is returned.
                    if (CrossGeolocator.IsSupported && CrossGeolocator.Current.IsGeolocationAvailable && CrossGeolocator.Current.IsGeolocationEnabled)
                    {
                        // Shows a loading overlay while measuring; it is dismissed on both success
                        // and failure.
                        using (AcrDialog.Loading("測位中...", null, null, true, MaskType.Clear))
                        {
                            try
                            {
                                Xamarin.Essentials.Location locale = await DeviceUtil.GetCurrentLocation();
                                if (locale != null)
                                {
                                    ret = locale;
                                }
                                else
                                {
                                    ret = new Xamarin.Essentials.Location(0, 0, DateTime.Now);
                                }
                            }
                            catch
                            {
                                ret = new Xamarin.Essentials.Location(0, 0, DateTime.Now);
                            }
                        }
                    }
                }
                else
                {
                    // Only this branch can show an alert. TakePhoto's shooting loop passes false
                    // to stay silent.
                    if (ErrDispFlg)
                    {
                        await Dialog.DisplayAlertAsync("アラート", "GPSにアクセスできません\r\n設定を見直してください。\r\n位置情報は、ダミーが設定されます", "OK");
                    }
                }
            }
            catch
            {
                ret = new Xamarin.Essentials.Location(0, 0, DateTime.Now);
            }
            return ret;
        }

        /// <summary>
        /// Reads the capture time and GPS coordinates from a JPEG's EXIF tags into a new PhotoInfo.
        /// It falls back to the current JST time and to position (0,0) when a tag is missing or
        /// unreadable.
        /// </summary>
        private static PhotoInfo getPhotoLocale(Guid PhotoId, string filePath)
        {
            PhotoInfo ret = new PhotoInfo(PhotoId);

            try
            {
                using (var er = new ExifReader(filePath))
                {
                    try
                    {
                        DateTime mTime;
                        // Uses DateTimeDigitized, not DateTimeOriginal. A missing tag or a read
                        // error falls back to JstNow.
                        if (er.GetTagValue<DateTime>(ExifTags.DateTimeDigitized, out mTime))
                        {
                            ret.Timestamp = mTime;
                        }
                        else
                        {
                            ret.Timestamp = BraneNix.Lib.Core.TimeUtil.JstNow();
                        }
                    }
                    catch
                    {
                        ret.Timestamp = BraneNix.Lib.Core.TimeUtil.JstNow();
                    }
                    try
                    {
                        // The boolean results of these reads are ignored. Missing coordinate
                        // arrays are caught by the null check below, and a missing reference
                        // string causes an exception that yields (0,0).
                        double[] mLat; er.GetTagValue<double[]>(ExifTags.GPSLatitude, out mLat);
                        double[] mLng; er.GetTagValue<double[]>(ExifTags.GPSLongitude, out mLng);
                        string north; er.GetTagValue<string>(ExifTags.GPSLatitudeRef, out north);
                        string east; er.GetTagValue<string>(ExifTags.GPSLongitudeRef, out east);
                        if (mLat != null && mLng != null)
                        {
                            // Converts degrees, minutes and seconds by folding from seconds
                            // upward. For example, [35, 30, 36] reversed is [36, 30, 35]; 36/60+30
                            // = 30.6, then 30.6/60+35 = 35.51. "S" negates the latitude, and "W"
                            // negates the longitude on the next line.
                            double lat = mLat.Reverse().Aggregate((s, v) => s / 60 + v) * (north.Equals("S") ? -1 : 1);
                            double lng = mLng.Reverse().Aggregate((s, v) => s / 60 + v) * (east.Equals("W") ? -1 : 1);
                            ret.Position = new Position(lat,lng);
                        }
                        else
                        {
                            ret.Position = new Position(0, 0);
                        }
                    }
                    catch
                    {
                        ret.Position = new Position(0, 0);
                    }
                }
            }
            catch
            {
                // If the file cannot be opened as EXIF, a bare PhotoInfo is returned with whatever
                // defaults its constructor sets.
                ret = new PhotoInfo(PhotoId);
            }
            return ret;
        }
        /// <summary>
        /// Target size passed to Resize for each thumbnail tier: S=128, M=256, L=1024.
        /// </summary>
        private static readonly Dictionary<PhotoSize, int> PHOTO_SIZE = new Dictionary<PhotoSize, int>()
        {
            {PhotoSize.S, 128},
            {PhotoSize.M, 256},
            {PhotoSize.L, 1024}
        };

        /// <summary>
        /// Decodes the stored photo, resizes it to the tier's size, and writes it as JPEG beside
        /// the source file. It is called once per tier with the same source.
        /// </summary>
        private static async Task MakeThumbnail(PhotoSize Size, PhotoInfo PhotoInfo, System.IO.FileInfo SrcFileInfo)
        {
            using (var strm = SrcFileInfo.OpenRead())
            using (var editableImage = await CrossImageEdit.Current.CreateImageAsync(strm))
            {
                editableImage.Resize(PHOTO_SIZE[Size]);
                var data = editableImage.ToJpeg();

                // Takes the file name for this tier from PhotoInfo.Files. First throws if
                // PhotoInfo has no entry for that size, and the caller's catch then turns this
                // into a failed save.
                var fileName = PhotoInfo.Files.First(d => d.PhotoSize == Size).FileName;
                // The thumbnail goes in the same directory as the stored photo.
                using (var writer = new System.IO.FileInfo(System.IO.Path.Combine(SrcFileInfo.Directory.FullName, fileName)).OpenWrite())
                {
                    writer.Write(data, 0, data.Length);
                }
            }
        }

        // カメラの厳正チェック
        public static async Task<bool> CheckCameraDeviceStatus()
        {
            // Prompts the user only when permission is not already granted. Any result other than
            // Granted after the request returns false.
            var status = await CrossPermissions.Current.CheckPermissionStatusAsync<CameraPermission>();
            if (status != PermissionStatus.Granted)
            {
                status = await CrossPermissions.Current.RequestPermissionAsync<CameraPermission>();
            }

            if (status != PermissionStatus.Granted)
            {
                return false;
            }

            return true;
        }

        // ストレージアクセス厳正チェック
        public static async Task<bool> CheckPhotosDeviceStatus()
        {
            var ret = true;
            // Prompts for photo library access only if it is not already granted.
            var status = await CrossPermissions.Current.CheckPermissionStatusAsync<PhotosPermission>();
            if (status != PermissionStatus.Granted)
            {
                status = await CrossPermissions.Current.RequestPermissionAsync<PhotosPermission>();
            }

            if (status != PermissionStatus.Granted)
            {
                ret = false;
            }

            var medStatus = await CrossPermissions.Current.CheckPermissionStatusAsync<MediaLibraryPermission>();

            // The result depends only on the photos permission; the media library status read
            // above does not change it.
            return ret;
        }
        // ストレージアクセス厳正チェック
        public static async Task<bool> CheckStorageDeviceStatus()
        {
            try
            {
                // Storage permission is requested only when it is not already granted.
                var status = await CrossPermissions.Current.CheckPermissionStatusAsync<StoragePermission>();
                if (status != PermissionStatus.Granted)
                {
                    status = await CrossPermissions.Current.RequestPermissionAsync<StoragePermission>();
                }

                if (status != PermissionStatus.Granted)
                {
                    return false;
                }
            }
            catch
            {
                // エラーの場合はとりあえず無視して、写真撮影に進む。
            }
            // Reached when permission is granted and also after any exception, so only an explicit
            // non-granted result returns false.
            return true;
        }
    }
}
