/*
 * Reads and updates rows of the MstUser table through an HgContext opened from a caller-supplied
 * connection string. Each method creates and disposes its own context, so calls share no state and
 * need no set order. Get maps one stored row onto a UserAccount, and ChangeProfile writes profile
 * fields from a UserAccount back to its row.
 */
using BraneNix.Lib.Client.Data.Entity;
using BraneNix.Lib.Core.Auth;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BraneNix.Lib.Client.Data.Extension
{
    public static class UserAccountExtensions
    {
        public static List<Guid> GetAllUseID(string ConnectionString)
        {
            List<Guid> list = new List<Guid>();
            try
            {
                using HgContext dbContext = new HgContext(ConnectionString);
                if (dbContext.MstUser.Any())
                {
                    dbContext.MstUser.ToList().ForEach(delegate (MstUser item)
                    {
                        list.Add(item.UserId);
                    });
                }
            }
            catch (Exception ex)
            {
                // The exception is swallowed, so if the query fails, callers get an empty list
                // instead of an error.
                string message = ex.Message;
            }
            return list;
        }

        public static UserAccount Get(this UserAccount Model, Guid UserId, string ConnectionString)
        {
            using HgContext dbContext = new HgContext(ConnectionString);
            // Returns null when no row has this id.
            MstUser mstUser = dbContext.MstUser.FirstOrDefault((MstUser _) => _.UserId == UserId);
            if (mstUser == null)
            {
                return null;
            }

            // Enum.ToObject does not validate, so a stored number with no matching LoginTypeEnum
            // member passes through as an undefined value.
            LoginTypeEnum loginTypeEnum = (LoginTypeEnum)Enum.ToObject(typeof(LoginTypeEnum), mstUser.LoginMethod);
            // IsDeviceManager is always false here and is not read from the row.
            return new UserAccount
            {
                UserId = mstUser.UserId,
                CreatedTime = mstUser.CreatedTime,
                DataTimestamp = mstUser.DataTimestamp,
                Email = mstUser.Email,
                LastLoginTime = mstUser.LastLoginTime,
                LastUpdatedTime = mstUser.LastUpdatedTime,
                LoginInfo = LoginTypeUtil.Create(loginTypeEnum, mstUser.LoginInfo),
                LoginType = loginTypeEnum,
                Nickname = mstUser.Nickname,
                RealName = mstUser.Realname,
                EmailConfirmed=mstUser.EmailConfirmed,
                IsDeviceManager = false,
                IsSystemAdmin = mstUser.IsSystemAdmin,
                LoginId=mstUser.LoginId
            };
        }

        public static bool ChangeProfile(this UserAccount Model, string ConnectionString)
        {
            using HgContext dbContext = new HgContext(ConnectionString);
            MstUser mstUser = dbContext.MstUser.FirstOrDefault((MstUser _) => _.UserId == Model.UserId);
            if (mstUser == null)
            {
                return false;
            }

            // Nickname is always overwritten, even with null or blank text, while a blank RealName
            // leaves the stored value unchanged.
            mstUser.Nickname = Model.Nickname;
            if (!string.IsNullOrWhiteSpace(Model.RealName))
            {
                mstUser.Realname = Model.RealName;
            }

            // Update marks the whole entity as modified, so SaveChanges writes every column of the
            // row.
            dbContext.MstUser.Update(mstUser);
            dbContext.SaveChanges();
            return true;
        }
    }

}
