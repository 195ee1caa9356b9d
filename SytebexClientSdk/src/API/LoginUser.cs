/*
 * Plain holder of the logged-in user's identity; GetLoginUser refills one shared instance on each
 * call.
 */
using UnityEngine;
using Sytebex.ClientSdk.Config;

namespace Sytebex.ClientSdk.API
{
    public class LoginUser
    {
        public UserType userType;
        public string userId;
        public string pgUsername;
        public string googleUsername;
        public string googleUserId;
        public string gameCenterUsername;
        public string gameCenterUserId;
    }
}
