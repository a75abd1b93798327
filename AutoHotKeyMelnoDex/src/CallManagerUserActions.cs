/*
 * Sends answer and hang-up requests through Utilities. A WebException becomes a status window plus
 * a false result, while any other exception reaches the caller.
 */
using System;
using System.Threading.Tasks;
using System.Net;
using NLog;
using AutoHotKeyLibrary;


namespace AutoHotKeyMelnoDex {
    public class CallManagerUserActions {
        public async static Task<bool> SendUserAnswerAsync() {
            bool isUserAnswered = false;
            try {
                isUserAnswered = await Utilities.CreateUserAnswerAsync();
            } catch (WebException exc) {
                // Show opens the window without blocking, so the method returns false at once
                // instead of waiting for the user.
                var statusWindow = new Views.ServerStatusWindowView(exc.Message, false);
                statusWindow.Show();
                return false;
            }
            return isUserAnswered;            
        }

        public async static Task<bool> SendUserHangupAsync() {
            bool isUserHangup = false;
            try {
                isUserHangup = await Utilities.CreateUserHangupAsync();
            } catch (WebException exc) {
                var statusWindow = new Views.ServerStatusWindowView(exc.Message, false);
                statusWindow.Show();
                return false;
            }
            return isUserHangup;
        }        
    }
}
