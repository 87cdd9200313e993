/*
 * Gathers device details for the shared IDeviceInfoDic service through Xamarin.Essentials and the
 * Android ID. Each key is first added with a default value. Each lookup then runs in its own try,
 * so a failing lookup leaves its default in place.
 */
using System;
using System.Collections.Generic;
using Xamarin;
using Android;
using BraneNix.MobileApp;
using Xamarin.Essentials;

[assembly: Xamarin.Forms.Dependency(typeof(DeviceInfoDic.DeviceInfoDic_Droid))]

namespace DeviceInfoDic
{
    /// <summary>
    /// 端末情報作成の実装クラス
    /// </summary>
    public class DeviceInfoDic_Droid : IDeviceInfoDic
    {
        /// <summary>
        /// 端末情報ディクショナリを取得する
        /// </summary>
        /// <returns>端末情報のディクショナリ</returns>
        public Dictionary<string, string> GetDeviceInfo()
        {
            // Filling every key first means callers always get the same twelve keys. appVersion,
            // userID, email and agreeDateTime are never changed here, so they keep their defaults.
            var deviceInfoDic = new Dictionary<string, string>();
            deviceInfoDic.Add("deviceID", "");
            deviceInfoDic.Add("model", "");
            deviceInfoDic.Add("manufacturer", "");
            deviceInfoDic.Add("deviceName", "");
            deviceInfoDic.Add("version", "");
            deviceInfoDic.Add("platform", "");
            deviceInfoDic.Add("idiom", "");
            deviceInfoDic.Add("deviceType", "");
            deviceInfoDic.Add("appVersion","");
            deviceInfoDic.Add("userID", "");
            deviceInfoDic.Add("email","");
            deviceInfoDic.Add("agreeDateTime", "2000/01/01");

            try
            {

                // The lookup uses MainActivity's static resolver, so it needs
                // MainActivity.OnCreate to have run. An exception leaves deviceID empty.
                string deviceID = Android.Provider.Settings.Secure.GetString(BraneNix.MobileApp.Droid.MainActivity.myContentResolver, Android.Provider.Settings.Secure.AndroidId);
                deviceInfoDic["deviceID"] = deviceID;
            }
            catch (Exception ex)
            {
                var message = ex.Message;
            }

            try
            {
                // Each property gets its own try, so one failing lookup does not stop the ones
                // after it.
                deviceInfoDic["model"] = DeviceInfo.Model;
            }
            catch
            {
            }

            try
            {
                deviceInfoDic["manufacturer"] = DeviceInfo.Manufacturer;
            }
            catch
            {
            }

            try
            {
                deviceInfoDic["deviceName"] = DeviceInfo.Name;
            }
            catch
            {
            }

            try
            {
                deviceInfoDic["version"] = DeviceInfo.VersionString;
            }
            catch
            {
            }

            try
            {
                // Platform, idiom and device type are stored as the text returned by each value's
                // ToString.
                deviceInfoDic["platform"] = DeviceInfo.Platform.ToString();
            }
            catch
            {
            }

            try
            {
                deviceInfoDic["idiom"] = DeviceInfo.Idiom.ToString();
            }
            catch
            {
            }

            try
            {
                deviceInfoDic["deviceType"] = DeviceInfo.DeviceType.ToString();
            }
            catch
            {
            }

            return deviceInfoDic;
        }
    }
}
