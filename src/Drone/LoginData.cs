/*
 * Holds the signed-in user's info together with its token.
 */
using UnityEngine.Events;
using JALSALOR.ToolKit.Runtime;

namespace Drone { 
    public class LoginData
    {
        public UserInfo loginUserInfo;
        public string token;
    }
}
