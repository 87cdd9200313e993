/*
 * Holds a user's role byte, grouped user Guids and online and diary-update flags. These start as
 * 0, an empty list and false, and they convert to and from JSON through Newtonsoft.Json.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace BraneNix.Lib.Client.Model
{
    public class UserLinkModel
    {
        public byte UserRole { get; set; }
        public List<Guid> GroupUserIDList { get; set; }
        public bool isServerOnline { get; set; }

        public bool isDiaryUpdate { get; set; }


        public UserLinkModel()
        {
            UserRole = 0x00;
            GroupUserIDList = new List<Guid>();
            isServerOnline = false;
            isDiaryUpdate = false;
        }

        public static string Serialize(UserLinkModel Src)
        {
            return JsonConvert.SerializeObject(Src);
        }

        public static UserLinkModel Deserialize(string Src)
        {
            // An absent GroupUserIDList keeps the constructor's empty list, while an explicit JSON
            // null sets it to null.
            return JsonConvert.DeserializeObject<UserLinkModel>(Src);
        }
    }
}
