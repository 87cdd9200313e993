/*
 * Lets a UserAccount be assigned directly to a UserModel variable, copying its id, nickname, real
 * name and email through an implicit conversion operator.
 */
using System;
using BraneNix.Lib.Core.Auth;

namespace BraneNix.Lib.Client.Model
{
    public class UserModel
    {
        public Guid UserId { get; set; }
        public string Nickname { get; set; }
        public string Email { get; set; }
        public string RealName { get; set; }

        public static implicit operator UserModel(UserAccount Src)
        {
            return new UserModel()
            {
                UserId = Src.UserId,
                Nickname = Src.Nickname,
                RealName = Src.RealName,
                Email = Src.Email
            };
        }
    }
}
