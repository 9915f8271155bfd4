/*
 * Records login-screen use: a counter for each sign-in button, the reported user count and how the
 * screen was left, all sent together as one "LoginScreen" event.
 */
using System.Collections.Generic;

namespace Sydenor.Backend.Analytics
{
    public class LoginScreenAnalytics : ScreenAnalytics
    {
        /// <summary>
        /// Values stored under the ExitType key; the enum value itself goes into the dictionary,
        /// not a string or a number.
        /// </summary>
        public enum LoginScreenExit
        {
            Facebook,
            Twitter,
            SignUp,
            Remembered,
            Password
        }
        
        public void FaceBookClick()
        {
            ClickCounter("FaceBookClick");
        }
        
        public void TwitterClick()
        {
            ClickCounter("TwitterClick");
        }
        
        public void SignUpClick()
        {
            ClickCounter("SignUpClick");
        }
        
        public void PasswordClick()
        {
            ClickCounter("PasswordClick");
        }

        public void UsersCount(int count)
        {
            // Overwrites rather than adds, so only the last count reported before Send is kept.
            AddOrOverwrite("UsersCount", count);
        }

        public void ExitType(LoginScreenExit exitType)
        {
            AddOrOverwrite("ExitType", exitType);
        }

        protected override Dictionary<string, object> GetParameters()
        {
            return recordItems;
        }
        
        protected override string GetScreenName()
        {
            return "LoginScreen";
        }
    }
}
