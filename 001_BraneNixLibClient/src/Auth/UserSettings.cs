/*
 * Defines per-user client settings, role and state records, and per-feature default dictionaries.
 * Most of these types round-trip through JSON with a static Seriarize and Deseriarize pair built
 * on Newtonsoft.Json. Their constructors fill strings with empty text, Guids with Guid.Empty and
 * lists with new empty lists. Newtonsoft runs those parameterless constructors before applying
 * JSON values, so properties missing from the text keep the constructor defaults.
 * UserDefaultSettings has no constructor, and Token has no JSON helpers.
 */
using System;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace BraneNix.Lib.Client.Auth
{
    public class UserSettings
    {
        public String Email { get; set; }

        public String ResetEmail { get; set; }
        public String Password { get; set; }
        public String ResetPassword { get; set; }

        public Guid UserId { get; set; }
        public String DeviceID { get; set; }

        public Boolean isCheck { get; set; }
        public Boolean LoginStatus { get; set; }

        public DateTime AgreeDateTime { get; set; }
        public DateTime AgreeOrganizDateTime { get; set; }

        public byte RoleFlg { get; set; }

        public string AppVersion { get; set; }

        public UserSettings()
        {
            this.Email = "";
            this.ResetEmail = "";
            this.Password = "";
            this.ResetPassword = "";

            this.UserId = System.Guid.Empty;
            this.DeviceID = "";

            this.isCheck = false;
            this.LoginStatus = false;

            // Both agreement times start at the same fixed value with DateTime.Kind Unspecified,
            // and they keep it after Deseriarize when the JSON omits them.
            this.AgreeDateTime = new DateTime(2000, 1, 1);
            this.AgreeOrganizDateTime = new DateTime(2000, 1, 1);

            this.RoleFlg = 0;

            this.AppVersion = "";
        }

        public static string Seriarize(UserSettings Src)
        {
            return JsonConvert.SerializeObject(Src);
        }

        /// <summary>
        /// A JSON null for a string overrides the constructor's empty string, so strings can still
        /// come back null.
        /// </summary>
        public static UserSettings Deseriarize(String Src)
        {
            return JsonConvert.DeserializeObject<UserSettings>(Src);
        }
    }


    public class UserRoleInfo
    {
        public byte UserRole { get; set; }
        public List<Guid> GroupUserIDList { get; set; }
        public List<BraneNix.Lib.Client.Model.OrganizationModel> OrganizationList { get; set; }

        public List<Guid> SetTrapUnsentList { get; set; }
        public List<Guid> WorkDiaryUnsentList { get; set; }
        public List<Guid> PhotoUpdateList { get; set; }
        public List<Guid> DiaryUpdateList { get; set; }

        public Boolean isServerOnline { get; set; }

        public Boolean isDiaryUpdate { get; set; }


        /// <summary>
        /// Sets role 0 and six empty lists, so callers can add to any list without a null check.
        /// </summary>
        public UserRoleInfo()
        {
            this.UserRole = 0x00;
            this.GroupUserIDList = new List<Guid>();
            this.OrganizationList = new List<BraneNix.Lib.Client.Model.OrganizationModel>();
            this.SetTrapUnsentList = new List<Guid>();
            this.WorkDiaryUnsentList = new List<Guid>();
            this.PhotoUpdateList = new List<Guid>();
            this.DiaryUpdateList = new List<Guid>();
            this.isServerOnline = false;
            this.isDiaryUpdate = false;
        }

        public static string Seriarize(UserRoleInfo Src)
        {
            return JsonConvert.SerializeObject(Src);
        }

        public static UserRoleInfo Deseriarize(String Src)
        {
            // With Newtonsoft's default object creation handling, JSON list items are added into
            // the lists the constructor already created.
            return JsonConvert.DeserializeObject<UserRoleInfo>(Src);
        }

    }

    public class UserDefault
    {
        /// <summary>
        /// JSON turns the int keys into strings, and Deseriarize parses them back to int. The
        /// values come back as whatever Newtonsoft builds: for example, 5 becomes a long and an
        /// object becomes a JObject, not the original type.
        /// </summary>
        public Dictionary<int, object> Default { get; set; }

        public UserDefault()
        {
            this.Default = new Dictionary<int, object>();
        }

        public static string Seriarize(UserDefault Src)
        {
            return JsonConvert.SerializeObject(Src);
        }

        public static UserDefault Deseriarize(String Src)
        {
            return JsonConvert.DeserializeObject<UserDefault>(Src);
        }

    }

    /// <summary>
    /// A plain holder with no JSON helpers. TokenExpire keeps whatever DateTime kind it is given.
    /// </summary>
    public class Token
    {
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
        public DateTime TokenExpire { get; set; }
    }

    public class UserDefaultSettings
    {


        /// <summary>
        /// No constructor creates these dictionaries, so each stays null unless it is assigned or
        /// appears in the deserialized JSON.
        /// </summary>
        public Dictionary<string, object> Catch { get; set; }

        public Dictionary<string, object> Discover { get; set; }

        public Dictionary<string, object> TrapSet { get; set; }

        public Dictionary<string, object> WorkDiary { get; set; }

        public Dictionary<string, object> Patrol { get; set; }

        public static string Seriarize(UserDefaultSettings Src)
        {
            return JsonConvert.SerializeObject(Src);
        }

        public static UserDefaultSettings Deseriarize(String Src)
        {
            return JsonConvert.DeserializeObject<UserDefaultSettings>(Src);
        }
    }
}
