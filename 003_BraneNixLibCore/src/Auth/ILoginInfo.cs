/*
 * Defines login info as a login type and password hash that round-trips through a string, plus
 * enums for the login type and for the login result.
 */
using Newtonsoft.Json;

namespace BraneNix.Lib.Core.Auth
{
    public interface ILoginInfo
    {
        LoginTypeEnum LoginType { get; set; }
        string PasswordHash { get; set; }
        public string Serialize();
        public ILoginInfo Deserialize(string Src);
    }
    public enum LoginTypeEnum
    {
        Password = 1,
        UserKeyOnly = 2
    }
    public enum LoginResultEnum
    {
        Success = 1,
        Failure = 2,
    }
 }
