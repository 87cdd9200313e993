/*
 * Holds one user's stored row, with the user's traps, diaries and photos as navigation
 * collections; no conversion to a model is defined here.
 */
using System;
using System.Collections.Generic;

namespace BraneNix.Lib.Client.Data.Entity
{

    public class MstUser
    {
        public MstUser()
        {
            // All three collections start empty, so related rows can be added to a new user
            // without null checks.
            this.MstTrap = new HashSet<MstTrap>();
            this.TblDiary = new HashSet<TblDiary>();
            this.TblPhoto = new HashSet<TblPhoto>();
        }
    
        public System.Guid UserId { get; set; }
        public string Nickname { get; set; }
        public string Realname { get; set; }
        public string Email { get; set; }
        public string LoginId { get; set; }
        public int LoginMethod { get; set; }
        public string LoginInfo { get; set; }
        public System.DateTime CreatedTime { get; set; }
        public System.DateTime LastUpdatedTime { get; set; }
        public Nullable<System.DateTime> LastLoginTime { get; set; }
        public System.DateTime DataTimestamp { get; set; }
        public bool IsSystemAdmin { get; set; }
        public bool EmailConfirmed { get; set; }
    
        public virtual ICollection<MstTrap> MstTrap { get; set; }
        public virtual ICollection<TblDiary> TblDiary { get; set; }
        public  virtual ICollection<TblPhoto> TblPhoto { get; set; }
    }
}
