/*
 * Holds the outcome of a login: a result string, a bearer token and the user's Guid.
 */
using System;
using BraneNix.Lib.Core.Auth;

namespace BraneNix.Lib.Client.Auth
{
    public class LoginResult
    {
        public string Result { get; set; }
        public BearerToken Token { get; set; }
        public Guid UserId { get; set; }
    }
}
