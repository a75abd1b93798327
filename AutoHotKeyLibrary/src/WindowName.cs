/*
 * Five named values identifying application windows, dialogs and a process stop.
 */
namespace AutoHotKeyLibrary
{
    public enum WindowName
    {
        ContactListWindow,
        ConfigurationWindow,
        HangupDialog,
        AboutWindow,
        StopCallManagerProcess,
    }
}
