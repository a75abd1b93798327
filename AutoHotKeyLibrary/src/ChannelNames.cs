/*
 * Constant channel names: five window identifiers, a contacts window title update, and stop and
 * exit requests; the strings for the View constants end in "Window" rather than "View".
 */
namespace AutoHotKeyLibrary
{
    public static class ChannelNames
    {
        public const string ContactListView = "ContactsWindow";
        public const string UpdateContactsWindowTitle = "UpdateContactsWindowTitle";
        public const string ConfigurationView = "ConfigurationWindow";
        public const string HangupDialogView = "HangupDialogWindow";
        public const string CallDialogView = "CallDialogWindow";
        public const string AboutView = "AboutWindow";

        public const string StopCallManagerProcess = "StopCallManagerProcess";

        public const string ExitAutoHotKeyMelnoDexApplication = "ExitAutoHotKeyMelnoDexApplication";
    }
}
