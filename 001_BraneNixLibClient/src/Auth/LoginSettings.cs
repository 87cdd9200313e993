/*
 * Carries a user's login details and turns them into JSON text and back with Newtonsoft.Json's
 * default settings. Deseriarize fills the properties by matching JSON names.
 */
using System;
using Newtonsoft.Json;

namespace BraneNix.Lib.Client.Auth
{
    public class LoginSettings
    {
        public Guid UserId { get; set; }
        public String Nickname { get; set; }

        public String Realname { get; set; }

        public String Email { get; set; }

        public String Password { get; set; }

        public static string Seriarize(LoginSettings Src)
        {
            return JsonConvert.SerializeObject(Src);
        }

        /// <summary>
        /// Malformed text makes JsonConvert throw rather than return an object.
        /// </summary>
        public static LoginSettings Deseriarize(String Src)
        {
            return JsonConvert.DeserializeObject<LoginSettings>(Src);
        }
    }

}
