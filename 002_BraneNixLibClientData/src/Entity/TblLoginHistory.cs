/*
 * Records one login action and its result for a user at a given time, as stored ints, with no
 * model conversion.
 */
using System;

namespace BraneNix.Lib.Client.Data.Entity
{
    public class TblLoginHistory
    {
        public System.Guid UserId { get; set; }
        public System.DateTime Timestamp { get; set; }
        public int LoginActionEnum { get; set; }
        public int LoginResultEnum { get; set; }
    
        public virtual MstUser User { get; set; }
    }
}
