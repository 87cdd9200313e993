/*
 * Holds app-wide settings: a web API base address, validation patterns, and platform-specific
 * storage locations. On iOS, the database files and per-user folders go under a Library/Databases
 * directory that iosFilePath creates on demand. On other platforms they sit in the local
 * application data folder. The connection string properties are built from the database path
 * properties, so each read repeats the platform check and, on iOS, may create the directory.
 */
using System;
using System.IO;

namespace BraneNix.MobileApp
{
    public static class Config
    {
        /// <summary>
        /// The environment variable is read on every access, and the fallback address is used only
        /// when the variable is not set.
        /// </summary>
        public static string WebApiBaseUrl => Environment.GetEnvironmentVariable("BRANENIX_WEBAPI") ?? "https://webapi-debug.example/api";

        // APIキー
        public const string ApiKey = "YOUR_API_KEY";

        // パスワードの正規表現
        public const string PasswordRegex = @"^(?=.*?[a-z])(?=.*?\d)(?=.*?[!-\/:-@[-`{-~])[!-~]{8,100}$";

        // Emailの正規表現　_に非対応の為に追加
        public const string EmailRegex = @"^[a-zA-Z0-9.!#$%&'*+\/=?^_`{|}~-]+@[a-zA-Z0-9-]+(?:\.[a-zA-Z0-9-]+)*$";

        // File path to the sqlite3 database.
        public static string DatabaseFilePath
        {
            get
            {
                // Lower-casing the platform name makes the check case-insensitive, so "iOS" and
                // "IOS" both match.
                if (DeviceUtil.GetPlatform().ToLower() == "ios")
                {
                    return Path.Combine(iosFilePath(), "BraneNix.db3");
                }
                var basePath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                return Path.Combine(basePath, "BraneNix.db3");
            }
        }

        // File path to the import sqlite3 database.
        public static string ImportDatabaseFilePath
        {
            get
            {
                if (DeviceUtil.GetPlatform().ToLower() == "ios")
                {
                    return Path.Combine(iosFilePath(), "BraneNixImport.db3");
                }
                var basePath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                return Path.Combine(basePath, "BraneNixImport.db3");
            }
        }

        // Contect string to the sqlite3 database.
        public static string ConnectionString
        {
            get
            {
                // The string is rebuilt on each access, so it always follows the current platform
                // path.
                return "Data Source=" + DatabaseFilePath;
            }
        }

        // Import Contect string to the sqlite3 database.
        public static string ImportConnectionString
        {
            get
            {
                return "Data Source=" + ImportDatabaseFilePath;
            }
        }

        // 画像を保存するファイルのディレクトリPath
        public static string UserFilePath(Guid UserId)
        {

            if (DeviceUtil.GetPlatform().ToLower() == "ios")
            {
                // The folder is named by the GUID's default hyphenated string, giving each user a
                // separate directory; this method does not create it.
                return Path.Combine(iosFilePath(), UserId.ToString());
            }
            var basePath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            return Path.Combine(basePath, UserId.ToString());
        }

        // iOSのファイルパス
        public static String iosFilePath()
        {
            // iOSの場合DB保存　ローカルフォルダに　..上Documents filemanagerのpathsは使えない
            var directoryPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "..", "Library", "Databases");
            if (!Directory.Exists(directoryPath))
            {
                // CreateDirectory also creates any missing parent folders.
                Directory.CreateDirectory(directoryPath);
            }

            return directoryPath;
        }
    }
}
