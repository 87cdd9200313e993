/*
 * Static helpers for device, network and location state, plus a small request type that maps
 * direct-navigation actions to page paths. DeviceUsageCheck collects device and user details and
 * starts DeviceUsageConfirm without awaiting it. It then polls App.IsDeviceUsageConfirm, which
 * that request sets to "OK", "CA" or "NG". The CheckConnectingNetwork overloads work the same way:
 * they start DataSyncUtil.IsConnectingUrl and poll App.IsConnectingUrl. Static flags on App are
 * therefore the only channel between the callers and the background requests. The location helpers
 * wrap Geolocation and turn exceptions into null or false.
 */
using Acr.UserDialogs;
using BraneNix.Lib.Client.Auth;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Xaml;

namespace BraneNix.MobileApp
{
    public static class DeviceUtil
    {
        /// <summary>
        /// Holds the HttpClient of the latest DeviceUsageConfirm call; the using block there
        /// disposes it when that request ends.
        /// </summary>
        static HttpClient client;
        /// <summary>
        /// Replaced by a new source on each GetCurrentLocation call; its token is the one handed to
        /// GetLocationAsync.
        /// </summary>
        static System.Threading.CancellationTokenSource cts;

        /// <summary>
        /// 端末使用可能性判定
        /// サーバー側に端末使用可能性を照会する
        /// </summary>
        public static string DeviceUsageCheck()
        {
            // Cleared so the poll below can tell when a new result has been written; "" means no
            // answer yet.
            App.IsDeviceUsageConfirm = "";

            // Without internet the status stays "" and is returned that way, and IsConnectingUrl
            // is set to false below.
            try
            {
                // ネットワーク接続可能確認
                if (IsConnectingNetwork)
                {
                    // The platform service's dictionary is reused as the request body; the keys
                    // below are overwritten or added before it is posted.
                    var MyDeviceInfo = DependencyService.Get<DeviceInfoDic.IDeviceInfoDic>().GetDeviceInfo();
                    var DataUtil = new Lib.Client.Data.DataUtil(Config.DatabaseFilePath);
                    MyDeviceInfo["appVersion"] = GetAppVersion();
                    // Format "N" gives 32 hex digits with no hyphens.
                    MyDeviceInfo["userID"] = DataUtil.CurrentLoggedInInfo.UserId.ToString("N");
                    MyDeviceInfo["email"] = DataUtil.CurrentLoggedInInfo.Email;
                    MyDeviceInfo["agreeDateTime"] = DataUtil.CurrentUserInInfo.AgreeDateTime.ToString();
                    // The platform device ID wins; the stored one only fills an empty value. If
                    // the dictionary has no "deviceID" key, the indexer throws and the catch turns
                    // the result into "NG".
                    if (string.IsNullOrEmpty(MyDeviceInfo["deviceID"]) && !string.IsNullOrEmpty(DataUtil.CurrentUserInInfo.DeviceID))
                    {
                        MyDeviceInfo["deviceID"] = DataUtil.CurrentUserInInfo.DeviceID;
                    }
                    // Not awaited, so the result arrives only through App.IsDeviceUsageConfirm.
                    // When App.HttpDeviceFlg is already false, the call writes nothing and the
                    // poll ends as "" and then "NG".
                    DeviceUsageConfirm(MyDeviceInfo);

                    // Webとの通信に時間が必要のため、Sleep
                    for (var i = 1; i <= 15; i++)
                    {
                        // Blocks the calling thread for up to 15 × 200 ms = 3 s, the same span as
                        // the 3000 ms HttpClient timeout.
                        System.Threading.Thread.Sleep(200);
                        if (App.IsDeviceUsageConfirm != "")
                        {
                            break;
                        }
                    }

                    // "CA" means the server answered with a status other than 200, so the current
                    // user is logged out locally.
                    if (App.IsDeviceUsageConfirm == "CA")
                    {
                        // ログアウトする
                        DataUtil.LoggedOut(DataUtil.CurrentLoggedInInfo.UserId);
                    }
                    else if (App.IsDeviceUsageConfirm == "")
                    {
                        // Webとの通信に時間がかかって行う使用端末を判定できない場合使用不可
                        App.IsDeviceUsageConfirm = "NG";
                    }
                }
            }
            catch
            {
                // Covers failures from the dependency service, DataUtil or a missing dictionary
                // key.
                App.IsDeviceUsageConfirm = "NG";
            }

            // 端末使用可能性チェックが終わっても、通信障害などで動作不能にならないようにする
            if (App.IsDeviceUsageConfirm == "OK" || App.IsDeviceUsageConfirm == "CA")
            {
                // "CA" still counts as the server being reachable, because a response was
                // received.
                App.IsConnectingUrl = true;
            }
            else
            {
                App.IsConnectingUrl = false;
            }

            // Returns "OK", "CA" or "NG", or "" when there was no internet access.
            return App.IsDeviceUsageConfirm;
        }

        /// <summary>
        /// ネットワークチェック処理(ネットワーク接続の状態を取得する)
        /// </summary>
        /// <returns></returns>
        public static bool IsConnectingNetwork
        {
            // Only full internet access counts; local-only or constrained access is treated as
            // offline.
            get => Connectivity.NetworkAccess == NetworkAccess.Internet;
        }

        /// <summary>
        /// ネットワークチェック処理
        /// 共通ダイアログ戻り付き
        /// </summary>
        /// <returns></returns>
        public static async System.Threading.Tasks.Task<bool> CheckConnectingNetwork(Prism.Services.IPageDialogService dialogService, bool UrlFlg = true)
        {
            // インターネットに非接続の場合、Falseを返却する
            if (!IsConnectingNetwork)
            {
                // The user sees the alert before false is returned and the URL flag is cleared.
                await dialogService.DisplayAlertAsync("エラー", "インターネットに接続されていません。\n\nモバイル通信／Wi-FiをONにして、再度お試しください。", "OK");
                App.IsConnectingUrl = false;

                return false;
            }

            // When UrlFlg is false, the server check is skipped and the flag is forced to true.
            if (UrlFlg)
            {
                // アプリの稼働状態を確認する
                DataSyncUtil.IsConnectingUrl();

                // Webとの通信に時間が必要のため、Sleep
                for (var i = 1; i <= 10; i++)
                {
                    // Waits, without blocking the calling thread, for up to 10 × 1 s = 10 s for
                    // DataSyncUtil to set App.IsConnectingUrl; the flag is not cleared first, so a
                    // true value left from an earlier check ends the wait at once.
                    await System.Threading.Tasks.Task.Delay(1000);
                    if (App.IsConnectingUrl)
                    {
                        break;
                    }
                }

                // アプリが稼働していない場合、稼働中の共通ダイアログを表示する
                if (!App.IsConnectingUrl)
                {
                    await dialogService.DisplayAlertAsync("エラー", "サーバーに接続できません。\n\n通信状況の良い場所に移動して、再度お試しください。", "OK");
                }
                // False here means no positive answer arrived within about 10 s.
                return App.IsConnectingUrl;
            }
            else
            {
                App.IsConnectingUrl = true;
            }
            return true;
        }

        /// <summary>
        /// ネットワークチェック処理
        /// </summary>
        /// <returns></returns>
        public static bool CheckConnectingNetwork()
        {
            // インターネットに非接続の場合、Falseを返却する
            if (!IsConnectingNetwork)
            {
                // The flag is cleared so later readers of App.IsConnectingUrl see the offline
                // state.
                App.IsConnectingUrl = false;
                return false;
            }

            // アプリの稼働状態を確認する
            DataSyncUtil.IsConnectingUrl();

            // Webとの通信に時間が必要のため、Sleep
            // 最大値の7.5秒間処理を待たず早々と返却する
            for (var i = 1; i <= 15; i++)
            {
                // Blocks for up to 15 × 500 ms = 7.5 s. The flag is not cleared first, so a true
                // value from an earlier check returns after the first 500 ms.
                System.Threading.Thread.Sleep(500);
                if (App.IsConnectingUrl)
                {
                    break;
                }
            }
            return App.IsConnectingUrl;
        }

        /// <summary>
        /// ネットワークチェック処理
        /// </summary>
        /// <returns></returns>
        public static bool CheckConnectingNetwork(Guid UserId)
        {
            // Created before the network check but used only after the server check; an offline
            // return leaves isServerOnline unchanged.
            var DataUtil = new Lib.Client.Data.DataUtil(Config.DatabaseFilePath);
            // インターネットに非接続の場合、Falseを返却する
            if (!IsConnectingNetwork)
            {
                App.IsConnectingUrl = false;
                return false;
            }

            // If starting the check throws, it is retried once, and a second failure is swallowed.
            // The worst case is 2 × 5 s of waiting.
            try
            {
                // アプリの稼働状態を確認する
                DataSyncUtil.IsConnectingUrl(UserId);

                // Webとの通信に時間が必要のため、Sleep
                // 最大値の5秒間処理を待たず早々と返却する
                for (var i = 1; i <= 10; i++)
                {
                    // Blocks for up to 10 × 500 ms = 5 s per attempt.
                    System.Threading.Thread.Sleep(500);
                    if (App.IsConnectingUrl)
                    {
                        break;
                    }
                }
            }
            catch
            {
                // 失敗した場合、一度だけ再確認する
                try
                {
                    DataSyncUtil.IsConnectingUrl(UserId);

                    for (var i = 1; i <= 10; i++)
                    {
                        System.Threading.Thread.Sleep(500);
                        if (App.IsConnectingUrl)
                        {
                            break;
                        }
                    }
                }
                catch
                {
                }
            }
            // The result is read, changed and written back as a whole object.
            UserRoleInfo UserRoleInfo = DataUtil.CurrentUserRoleInInfo;
            UserRoleInfo.isServerOnline = App.IsConnectingUrl;
            DataUtil.CurrentUserRoleInInfo = UserRoleInfo;

            return App.IsConnectingUrl;
        }

        /// <summary>
        /// センサーの過去履歴情報を取得
        /// </summary>
        /// <returns></returns>
        public static async System.Threading.Tasks.Task<Location> GetLatestLocation()
        {
            // May return null when no location is cached; unlike GetCurrentLocation, exceptions
            // reach the caller.
            return await Geolocation.GetLastKnownLocationAsync();
        }

        /// <summary>
        /// 直近センサー情報取得
        /// </summary>
        /// <returns></returns>
        public async static System.Threading.Tasks.Task<Location> GetCurrentLocation()
        {
            try
            {
                // Asks for the best accuracy and gives up after 10 s.
                var request = new GeolocationRequest(GeolocationAccuracy.Best, TimeSpan.FromSeconds(10));
                cts = new System.Threading.CancellationTokenSource();
                return await Geolocation.GetLocationAsync(request, cts.Token);
            }
            catch (FeatureNotSupportedException fnsEx)
            {
                // Handle not supported on device exception
                _ = fnsEx.Message;
            }
            catch (FeatureNotEnabledException fneEx)
            {
                // Handle not enabled on device exception
                _ = fneEx.Message;
            }
            catch (PermissionException pEx)
            {
                // Handle permission exception
                _ = pEx.Message;
            }
            catch (Exception ex)
            {
                // Unable to get location
                _ = ex.Message;
            }

            // Reached on any exception, so callers must handle null.
            return null;
        }

        /// <summary>
        /// アプリバージョン情報を取得
        /// </summary>
        /// <returns></returns>
        public static string GetAppVersion()
        {
            // Track is called before reading the version; DeviceUsageCheck sends this value as
            // appVersion.
            VersionTracking.Track();
            return VersionTracking.CurrentVersion;
        }

        /// <summary>
        /// アプリビルド情報を取得
        /// </summary>
        /// <returns></returns>
        public static string GetAppBuild()
        {
            VersionTracking.Track();
            return VersionTracking.CurrentBuild;
        }

        /// <summary>
        /// プラットフォーム情報を取得
        /// </summary>
        /// <returns></returns>
        public static string GetPlatform()
        {
            // Gives the platform's name as text.
            return DeviceInfo.Platform.ToString();
        }

        /// <summary>
        /// URLを開く
        /// </summary>
        /// <param name="Url"></param>
        [Obsolete]
        public static void OpenUrl(string Url)
        {
            // new Uri throws on a relative or malformed URL.
            Device.OpenUri(new Uri(Url));
        }

        /// <summary>
        /// デバイスチェック
        /// </summary>
        public static async System.Threading.Tasks.Task DeviceCheck()
        {
            // カメラチェック処理
            await PhotoUtil.CheckCameraDeviceStatus();

            // 写真チェック処理
            await PhotoUtil.CheckPhotosDeviceStatus();

            // ストレージチェック処理
            await PhotoUtil.CheckStorageDeviceStatus();

            // GPSチェック処理
            await GpsDeviceStatus();
        }

        /// <summary>
        /// GPSの状態を確認する。
        /// 直近の位置情報が取得できる場合はTrueを返却する。
        /// </summary>
        public async static System.Threading.Tasks.Task<bool> GpsDeviceStatus()
        {
            try
            {
                // Uses only the cached fix, so a device with GPS on but no cached location reports
                // false.
                var location = await Geolocation.GetLastKnownLocationAsync();

                if (location != null)
                {
                    Console.WriteLine($"Latitude: {location.Latitude}, Longitude: {location.Longitude}, Altitude: {location.Altitude}");

                    return true;
                }
            }
            catch (FeatureNotSupportedException fnsEx)
            {
                // Handle not supported on device exception
                _ = fnsEx.Message;
            }
            catch (FeatureNotEnabledException fneEx)
            {
                // Handle not enabled on device exception
                _ = fneEx.Message;
            }
            catch (PermissionException pEx)
            {
                // Handle permission exception
                _ = pEx.Message;
            }
            catch (Exception ex)
            {
                // Unable to get location
                _ = ex.Message;
            }

            // False covers both a missing cached location and any exception.
            return false;
        }

        /// <summary>
        /// 端末使用可能性判定
        /// </summary>
        /// <param name="MyDeviceInfo"> 端末情報Dic </param>
        public async static System.Threading.Tasks.Task DeviceUsageConfirm(Dictionary<string, string> MyDeviceInfo)
        {

            try
            {
                // When either condition fails, nothing is written to the status, but the flag is
                // still set back to true at the end.
                if (App.HttpDeviceFlg && IsConnectingNetwork)
                {
                    // HTTP中断用のフラグ
                    App.HttpDeviceFlg = false;

                    // WebAPI稼働する場合、端末使用可能性を問い合わせし、判定結果を設定する
                    // 開発時の接続用URL
                    var StrUrl = Config.WebApiBaseUrl + "/Auth/DeviceUsageConfirm";

                    // The using disposes the client after the request, although the static field
                    // keeps the reference.
                    using (client = new HttpClient())
                    using (var content = new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(MyDeviceInfo), Encoding.UTF8, "application/json"))
                    {
                        // The key is added to the content headers, so it travels with the request
                        // body.
                        content.Headers.Add("BRANENIX-ACCESS-KEY", Config.ApiKey);
                        content.Headers.ContentType.MediaType = "application/json";
                        // A timeout throws, and the catch maps it to "NG".
                        client.Timeout = TimeSpan.FromMilliseconds(3000);

                        // ConfigureAwait(false) lets the status be written on a pool thread. This
                        // matters because DeviceUsageCheck blocks its own thread while polling, so
                        // resuming on that thread could not happen until the poll had already
                        // ended.
                        using (var response =
                            await client.PostAsync(StrUrl, content).ConfigureAwait(false))
                        {
                            // Only exactly 200 counts as "OK"; any other status, such as 204,
                            // becomes "CA" and logs the user out in DeviceUsageCheck.
                            if (response.StatusCode == HttpStatusCode.OK)
                            {
                                App.IsDeviceUsageConfirm = "OK";
                            }
                            else
                            {
                                App.IsDeviceUsageConfirm = "CA";
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _ = ex.Message;
                // Network errors and timeouts end here as "NG".
                App.IsDeviceUsageConfirm = "NG";
            }
            // HTTP中断用のフラグ
            App.HttpDeviceFlg = true;
        }

        /// <summary>
        /// 半角英数記号のみで構成されているかを判定する。
        /// </summary>
        /// <param name="str">判定文字</param>
        /// <returns>使用可の場合は、Trueが返却される</returns>
        public static bool isOneByteChar(String str)
        {
            // Each character is checked for membership in this list, which holds all 26 letters in
            // both cases, the digits and ASCII symbols, but no space. For example, "Ab1!" passes,
            // while "a b" fails on the space.
            var regex_str = "abcdefghijklmnopqrstuvwzyxABCDEFGHIJKLMNOPQRSTUVWZYX01234567890!\"#$%&'()=~|-^\\`@[{;+:*]},<.>/?_";
            int illigal = 0;
            foreach (var character in str)
            {
                // Uses char IndexOf, so the match is exact and case-sensitive.
                if (regex_str.IndexOf(character) < 0)
                {
                    ++illigal;
                }
            }

            // An empty string has no characters to reject and returns true.
            if (illigal == 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 座標（日本）
        /// </summary>
        public static Xamarin.Forms.GoogleMaps.MapSpan regionInit = Xamarin.Forms.GoogleMaps.MapSpan.FromCenterAndRadius(
                                                    new Xamarin.Forms.GoogleMaps.Position(35.000000, 140.000000),
                                                    Xamarin.Forms.GoogleMaps.Distance.FromKilometers(1000.0));
    }

    /// <summary>
    /// 画面直接遷移の要求情報。
    /// 遷移先のpath情報はNavigationPathで定義する。
    /// </summary>
    public class DirectViewRequest
    {
        /// <summary>
        /// Each value has an entry in NavigationPath giving its target page.
        /// </summary>
        public enum RequestAction
        {
            ConfirmNewUser,
            ResetPassword,
            ConfirmEmail
        }

        public RequestAction Action { get; set; }

        /// <summary>
        /// Parameters for the target page; null unless set.
        /// </summary>
        public Dictionary<string, string> ParamList { get; set; }


        /// <summary>
        /// Each path opens the target page inside a NavigationPage.
        /// </summary>
        internal Dictionary<RequestAction, string> NavigationPath = new Dictionary<RequestAction, string>()
        {
            {RequestAction.ConfirmNewUser , "/NavigationPage/ConfirmNewUserPassword"},
            {RequestAction.ResetPassword , "/NavigationPage/PasswordReminderRenew"},
            {RequestAction.ConfirmEmail , "/NavigationPage/ConfirmEmail"}
        };

        /// <summary>
        /// Action defaults to ConfirmNewUser, the enum's zero value, until it is set.
        /// </summary>
        public DirectViewRequest() { }
    }
}
