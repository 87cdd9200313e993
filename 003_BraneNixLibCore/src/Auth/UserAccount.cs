using System;
using System.Collections.Generic;

namespace BraneNix.Lib.Core.Auth
{
    /// <summary>
    /// A user's account as the server sends it and as it is kept on the device.
    /// </summary>
    public class UserAccount
    {
        public Guid UserId { get; set; }
        public string LoginId { get; set; }
        public string Nickname { get; set; }
        public string RealName { get; set; }
        public string Email { get; set; }
        public bool EmailConfirmed { get; set; }
        public LoginTypeEnum LoginType { get; set; }
        [Newtonsoft.Json.JsonIgnore]
        public ILoginInfo LoginInfo { get; set; }
        public bool IsDeviceManager { get; set; }
        public bool IsSystemAdmin { get; set; }
        public DateTime CreatedTime { get; set; }
        public DateTime LastUpdatedTime { get; set; }
        public DateTime? LastLoginTime { get; set; }
        public DateTime DataTimestamp { get; set; }
        /// <summary>
        /// The highest member role flag the user holds in any organization, and the users whose
        /// shared traps the user sees; the server sends both with the account.
        /// </summary>
        public byte UserRole { get; set; }
        public List<Guid> GroupUserIDList { get; set; }
    }

    /// <summary>
    /// The OAuth-style token of a login, with the JSON names the server uses.
    /// </summary>
    public class BearerToken
    {
        public string access_token { get; set; }
        public string token_type { get; set; }
        public int expires_in { get; set; }
        public string refresh_token { get; set; }
    }

    /// <summary>
    /// Login details kept as a serialized string; the password is kept only as a hash.
    /// </summary>
    public class PasswordLoginInfo : ILoginInfo
    {
        public LoginTypeEnum LoginType { get; set; } = LoginTypeEnum.Password;
        public string PasswordHash { get; set; }

        public string Serialize()
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(this);
        }

        public ILoginInfo Deserialize(string Src)
        {
            return string.IsNullOrEmpty(Src) ? new PasswordLoginInfo { LoginType = LoginType }
                : Newtonsoft.Json.JsonConvert.DeserializeObject<PasswordLoginInfo>(Src);
        }
    }

    public static class LoginTypeUtil
    {
        public static ILoginInfo Create(LoginTypeEnum LoginType, string Src)
        {
            var info = new PasswordLoginInfo { LoginType = LoginType }.Deserialize(Src);
            info.LoginType = LoginType;
            return info;
        }
    }
}
