using System;

namespace AutoHotKeyMelnoDex.Views
{
    /// <summary>
    /// Shows why a request to the server failed, in a status window that stays until it is closed.
    /// </summary>
    public class ServerNotificationWindowView : ServerStatusWindowView
    {
        public ServerNotificationWindowView(String message) : base(message, false)
        {
        }
    }
}
