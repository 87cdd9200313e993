/*
 * Keeps a local database path and a set of persisted session values. Each property reads or writes
 * one JSON entry through SettingsManager under a fixed key. A value set here lasts until it is
 * overwritten or set to null, which removes the key. InsertOrUpdate writes the signing-in user's
 * row through a context opened on ConnectionString, then records the same LoginSettings as
 * CurrentLoggedInInfo. LoggedOut clears that entry and the access token and marks the stored
 * UserSettings as logged out.
 */
using BraneNix.Lib.Client.Auth;
using BraneNix.Lib.Client.Data.Entity;
using BraneNix.Lib.Core;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace BraneNix.Lib.Client.Data
{
    public class DataUtil
    {
        /// <summary>
        /// Path of the database file; it is the Data Source in ConnectionString and the file that
        /// ExistsDatabase checks.
        /// </summary>
        private String _DatabasePath;

        /// <summary>
        /// Built on each access by plain concatenation; a path of app.db gives "Data
        /// Source=app.db", with no quoting or escaping.
        /// </summary>
        public String ConnectionString => "Data Source=" + _DatabasePath;
        /// <summary>
        /// Only stores the path; nothing is opened or checked, so the file need not exist yet.
        /// </summary>
        public DataUtil(String DatabasePath)
        {
            _DatabasePath = DatabasePath;
        }

        /// <summary>
        /// The persisted key is "LastUserInfo", not the property name. Reads return null until a
        /// value is saved, and assigning null deletes the entry.
        /// </summary>
        public UserSettings CurrentUserInInfo
        {
            get => SettingsManager.Read<UserSettings>("LastUserInfo");
            set => SettingsManager.Save("LastUserInfo", value);
        }

        /// <summary>
        /// This property and the next two share the LoginSettings type but use separate keys, so
        /// each holds its own copy.
        /// </summary>
        public LoginSettings NewUserInInfo
        {
            get => SettingsManager.Read<LoginSettings>("NewUserInInfo");
            set => SettingsManager.Save("NewUserInInfo", value);
        }

        public LoginSettings PasswordReminderInfo
        {
            get => SettingsManager.Read<LoginSettings>("PasswordReminderInfo");
            set => SettingsManager.Save("PasswordReminderInfo", value);
        }

        public LoginSettings ChangeEmailInfo
        {
            get => SettingsManager.Read<LoginSettings>("ChangeEmailInfo");
            set => SettingsManager.Save("ChangeEmailInfo", value);
        }

        /// <summary>
        /// Stored under "LastLoggedInInfo"; InsertOrUpdate sets it after a database write and
        /// LoggedOut removes it by assigning null.
        /// </summary>
        public LoginSettings CurrentLoggedInInfo
        {
            get => SettingsManager.Read<LoginSettings>("LastLoggedInInfo");
            set => SettingsManager.Save("LastLoggedInInfo", value);
        }

        /// <summary>
        /// Serialized to JSON like the other properties; LoggedOut removes it by assigning null.
        /// </summary>
        public Auth.Token CurrentAccessToken
        {
            get => SettingsManager.Read<Auth.Token>("CurrentAccessToken");
            set => SettingsManager.Save("CurrentAccessToken", value);
        }

        public UserRoleInfo CurrentUserRoleInInfo
        {
            get => SettingsManager.Read<UserRoleInfo>("CurrentUserRoleInInfo");
            set => SettingsManager.Save("CurrentUserRoleInInfo", value);
        }

        public UserDefault CurrentUserDefault
        {
            get => SettingsManager.Read<UserDefault>("CurrentUserDefault");
            set => SettingsManager.Save("CurrentUserDefault", value);
        }

        public UserDefaultSettings UserDefaultData
        {
            get => SettingsManager.Read<UserDefaultSettings>("UserDefaultData");
            set => SettingsManager.Save("UserDefaultData", value);
        }

        /// <summary>
        /// A new FileInfo is created on every read, so the result reflects the file at that moment.
        /// </summary>
        public bool ExistsDatabase => new FileInfo(_DatabasePath).Exists;

        /// <summary>
        /// Looks up MstUser by Setting.UserId and either updates that row or inserts one, each in
        /// its own transaction. If anything in the try block throws, the catch inserts a fresh row
        /// built from Setting in a second transaction. An exception there leaves the method, and
        /// the CurrentLoggedInInfo assignment at the end does not run.
        /// </summary>
        public async Task InsertOrUpdate(LoginSettings Setting)
        {
            using (HgContext context = new HgContext(this.ConnectionString))
            {
                // The query is deferred: Any and First each run it against the database.
                var qq = context.MstUser.Where(_ => _.UserId == Setting.UserId);
                // Taken once so that every time field set below gets the same value.
                var currentTime = TimeUtil.JstNow();
                try
                {
                    if (qq.Any())
                    {
                        var user = qq.First();
                        using (var tran = await context.Database.BeginTransactionAsync())
                        {
                            user.Nickname = Setting.Nickname;
                            user.Email = Setting.Email;
                            user.Realname = Setting.Realname;
                            // LoginId is copied from Email. LastUpdatedTime is not changed on this
                            // path.
                            user.LoginId = Setting.Email;
                            user.LastLoginTime = currentTime;
                            // The tracked changes on user are written inside tran; leaving the
                            // using block without Commit would roll them back.
                            await context.SaveChangesAsync();
                            tran.Commit();
                        }
                    }
                    else
                    {
                        using (var tran = await context.Database.BeginTransactionAsync())
                        {
                            // New rows get LoginMethod 1, EmailConfirmed true, IsSystemAdmin
                            // false, and a LoginId copied from Email.
                            MstUser user = new MstUser
                            {
                                UserId = Setting.UserId,
                                Nickname = Setting.Nickname,
                                Email = Setting.Email,
                                CreatedTime = currentTime,
                                DataTimestamp = new DateTime(1970, 1, 1),
                                LastLoginTime = currentTime,
                                LastUpdatedTime = currentTime,
                                LoginMethod = 1,
                                LoginInfo = "",
                                EmailConfirmed = true,
                                IsSystemAdmin = false,
                                LoginId = Setting.Email,
                                Realname = Setting.Realname
                            };
                            context.MstUser.Add(user);
                            await context.SaveChangesAsync();
                            tran.Commit();
                        }
                    }
                }
                catch (Exception ex)
                {
                    var errmsg = ex.Message;
                    // Builds the same row as the insert branch, with the same currentTime,
                    // whichever branch failed.
                    using (var tran2 = await context.Database.BeginTransactionAsync())
                    {
                        MstUser user = new MstUser
                        {
                            UserId = Setting.UserId,
                            Nickname = Setting.Nickname,
                            Email = Setting.Email,
                            CreatedTime = currentTime,
                            DataTimestamp = new DateTime(1970, 1, 1),
                            LastLoginTime = currentTime,
                            LastUpdatedTime = currentTime,
                            LoginMethod = 1,
                            LoginInfo = "",
                            EmailConfirmed = true,
                            IsSystemAdmin = false,
                            LoginId = Setting.Email,
                            Realname = Setting.Realname
                        };
                        context.MstUser.Add(user);
                        await context.SaveChangesAsync();
                        tran2.Commit();
                    }
                }
            }

            // Reached only after one of the writes committed.
            this.CurrentLoggedInInfo = Setting;
        }

        /// <summary>
        /// Removes the login info and access token entries, then rewrites the stored user profile
        /// with LoginStatus false.
        /// </summary>
        public void LoggedOut(Guid UserId)
        {
            this.CurrentLoggedInInfo = null;
            this.CurrentAccessToken = null;
            // Read returns null when no "LastUserInfo" entry has been stored; there is then no
            // profile to mark.
            UserSettings Setting = this.CurrentUserInInfo;
            if (Setting == null)
            {
                return;
            }
            // The change is made on a deserialized copy, so it persists only because the setter
            // below saves it back.
            Setting.LoginStatus = false;
            this.CurrentUserInInfo = Setting;
        }
    }
}
