/*
 * Reads and writes the application's settings as string values under one current-user registry
 * key, plus one value under the per-user Run key that governs start at logon. Most getters follow
 * the same pattern: Registry.GetValue is called with the fallback "default", so a missing value
 * (fallback returned) and a missing key (null returned) both map to an empty string, a default
 * constant or false. The call URL is also cut apart with the SubstringExtensions helpers into a
 * username, an extension and a password, each located using the one before it.
 * CheckForConfigurationSettings seeds default options and hotkeys whenever either URL is absent.
 */
using Microsoft.Win32;
using NLog;
using System;
using System.Windows.Forms;

namespace AutoHotKeyLibrary
{
    public class RegistrySettings
    {
        /// <summary>
        /// Full path including the HKEY_CURRENT_USER root, the form Registry.GetValue and
        /// Registry.SetValue need; the delete methods name the same key without the root because
        /// they open it through Registry.CurrentUser.
        /// </summary>
        public const string ApplicationRegistryKeyName = @"HKEY_CURRENT_USER\Software\ZalleNia\Outlook Dialer";
        public const string RegistryKeyNameAutoStart = @"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Run";
        /// <summary>
        /// Same Run key as the line above but without the hive root, for
        /// Registry.CurrentUser.OpenSubKey in DeleteStatupOption.
        /// </summary>
        public const string CurrentUserKeyNameAutoStart = @"Software\Microsoft\Windows\CurrentVersion\Run";

        /// <summary>
        /// Hotkey constants come in pairs: the key form, where a leading + stands for Shift as the
        /// display string beside it shows, and the text shown to the user. SetShortcutSettings
        /// writes each pair to the registry.
        /// </summary>
        public const string UserDefinedContactsHotkey = "+F8";
        public const string UserDefinedContactsHotkeyString = "SHIFT + F8";

        public const string UserDefinedHangupHotkey = "+F12";
        public const string UserDefinedHangupHotkeyString = "SHIFT + F12";

        public const string UserDefinedCallDialogHotkey = "F8";
        public const string UserDefinedCallDialogHotkeyString = "F8";

        /// <summary>
        /// Option values are stored as the strings "0" and "1"; IsContactNameFirst and
        /// IsContactNameOnly compare against "1".
        /// </summary>
        public const string DefaultCallManagerSetting = "0";
        public const string DefaultStartupOptions = "1";
        public const string DefaultContactNameFirstOption = "0";
        public const string DefaultWindowNotificationOption = "0";

        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Returns the stored call URL or ends the process: a missing value yields the "default"
        /// fallback, which shows the warning box and calls Environment.Exit(0), so the return is
        /// reached only with a real value.
        /// </summary>
        public static string GetRegistryUrlForCall()
        {
            string registryUrlForCallValue = String.Empty;
            string messageText = "Registry call url not found. Please, add registry settings.";

            try
            {
                // When the key itself does not exist GetValue returns null, so ToString throws
                // NullReferenceException and the first catch logs, warns and exits instead.
                registryUrlForCallValue = Registry.GetValue(ApplicationRegistryKeyName, "Url", "default").ToString();

                if (registryUrlForCallValue == null || registryUrlForCallValue == "default")
                {
                    MessageBox.Show(messageText, Properties.Resources.ApplicationName,
                                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    Environment.Exit(0);
                }
            }
            catch (NullReferenceException nex)
            {
                logger.Error(nex, messageText);
                MessageBox.Show(messageText, Properties.Resources.ApplicationName,
                                MessageBoxButtons.OK, MessageBoxIcon.Warning);
                Environment.Exit(0);
            }
            catch (Exception ex)
            {
                logger.Error(ex, messageText);
                MessageBox.Show(messageText, Properties.Resources.ApplicationName,
                                MessageBoxButtons.OK, MessageBoxIcon.Warning);
                Environment.Exit(0);
            }

            return registryUrlForCallValue;
        }

        /// <summary>
        /// Same flow as GetRegistryUrlForCall, applied to the HangupUrl value, with the result
        /// wrapped in a Uri.
        /// </summary>
        public static Uri GetMandatoryRegistryHangupUrl()
        {
            string registryUrlForHangupValue = String.Empty;
            string messageText = "Registry hangup url not found. Please, add registry settings.";

            try
            {
                registryUrlForHangupValue = Registry.GetValue(ApplicationRegistryKeyName, "HangupUrl", "default").ToString();

                if (registryUrlForHangupValue == null || registryUrlForHangupValue == "default")
                {
                    MessageBox.Show(messageText, "Message", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    Environment.Exit(0);
                }
            }
            catch (NullReferenceException nex)
            {
                logger.Error(nex, messageText);
                MessageBox.Show(messageText, Properties.Resources.ApplicationName,
                                MessageBoxButtons.OK, MessageBoxIcon.Warning);
                Environment.Exit(0);
            }
            catch (Exception ex)
            {
                logger.Error(ex, messageText);
                MessageBox.Show(messageText, Properties.Resources.ApplicationName,
                                MessageBoxButtons.OK, MessageBoxIcon.Warning);
                Environment.Exit(0);
            }

            // The Uri constructor runs outside the try, so a stored value that is not an absolute
            // URI raises UriFormatException to the caller rather than showing the warning box.
            return new Uri(registryUrlForHangupValue);
        }

        /// <summary>
        /// Non-exiting form of the call URL lookup: absence becomes an empty string that callers
        /// must check.
        /// </summary>
        public static string GetRegistryUrlForCallValue()
        {
            string registryUrlForCallValue = (string)Registry.GetValue(ApplicationRegistryKeyName, "Url", "default");

            // A missing value returns the "default" fallback and is not logged here; only a
            // missing key (null) or an empty stored string reaches this log line.
            if (String.IsNullOrEmpty(registryUrlForCallValue))
            {
                string text = "Missing registry configuration settings.";
                logger.Error(text);
            }

            if (registryUrlForCallValue == null || registryUrlForCallValue == "default")
            {
                return String.Empty;
            }

            return registryUrlForCallValue;
        }

        public static string GetRegistryUrlForHangupValue()
        {
            string registryUrlForHangupValue = (string)Registry.GetValue(ApplicationRegistryKeyName, "HangupUrl", "default");

            if (registryUrlForHangupValue == null || registryUrlForHangupValue == "default")
            {
                return String.Empty;
            }

            return registryUrlForHangupValue;
        }

        /// <summary>
        /// Any exception while reading, such as a non-string value failing the cast, counts as
        /// absent and is written to the console rather than the logger.
        /// </summary>
        public static bool IsRegistryUrlForCallPresent()
        {
            try
            {
                string registryUrlForCallValue = (string)Registry.GetValue(ApplicationRegistryKeyName, "Url", "default");
                if (registryUrlForCallValue == null || registryUrlForCallValue == "default")
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Unlike the call URL check, this has no try, so read failures propagate to the caller.
        /// </summary>
        public static bool IsRegistryHangupUrlPresent()
        {
            string registryUrlForHangupValue = (string)Registry.GetValue(ApplicationRegistryKeyName, "HangupUrl", "default");
            if (registryUrlForHangupValue == null || registryUrlForHangupValue == "default")
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Takes the text between the scheme and the fixed host suffix of the call URL; an empty or
        /// non-matching URL yields an empty string through Between.
        /// </summary>
        public static string GetRegistryUsername()
        {
            return GetRegistryUrlForCallValue().Between("https://", ".zallenia.net/click2dial").Trim();
        }

        /// <summary>
        /// Reads the URL again and locates the extension after the username and an underscore. With
        /// username acme and the URL fragment &amp;username=acme_205&amp;password=pw, the result is
        /// 205; an empty username turns the marker into &amp;username=_.
        /// </summary>
        public static string GetRegistryExtensionNumber()
        {
            var registryUrlForCallValue = GetRegistryUrlForCallValue();
            var registryUsername = GetRegistryUsername();

            return registryUrlForCallValue.Between($"&username={registryUsername}_", "&password=").Trim();
        }

        public static string GetRegistryPassword()
        {
            var registryUrlForCallValue = GetRegistryUrlForCallValue();
            var registryExtensionNumber = GetRegistryExtensionNumber();

            // Continuing the example, the marker is 205&password= and After returns pw, everything
            // past its last occurrence. If the extension came back empty, the marker is just
            // &password=, so the text after the last one is still returned.
            return registryUrlForCallValue.After($"{registryExtensionNumber}&password=").Trim();
        }

        public static string GetUsernameAndExtension()
        {
            // Reads the raw value, so no "default" mapping applies; for the example URL it returns
            // acme_205. A missing value gives the text default, which contains neither marker, so
            // the result is empty.
            string usernameAndExtension = Registry.GetValue(ApplicationRegistryKeyName, "Url", "default").ToString().Between("number=<%number%>&username=", "&password=").Trim();
            return usernameAndExtension;
        }

        /// <summary>
        /// Logs each step at Info level and falls back to DefaultCallManagerSetting when the value
        /// or key is absent; any other stored string is returned unchanged.
        /// </summary>
        public static string GetRegistryCallManagerStatus()
        {
            logger.Info("GetRegistryCallManagerStatus is called");
            string callManagerStatus = (string)Registry.GetValue(ApplicationRegistryKeyName, "CallManager", "default");
            logger.Info("callManagerStatus: " + callManagerStatus);
            if (callManagerStatus == null || callManagerStatus == "default")
            {
                logger.Info("Registry not found");
                return DefaultCallManagerSetting;
            }
            logger.Info("callManagerStatus to return: " + callManagerStatus);
            return callManagerStatus;
        }

        /// <summary>
        /// Same lookup pattern as the call manager status, for the window notification option, with
        /// DefaultWindowNotificationOption as the fallback.
        /// </summary>
        public static string GetRegistryWindowNotificationOption()
        {
            logger.Info("GetRegistryShowWindowNotifications is called");
            string windowNotificationOptionStatus = (string)Registry.GetValue(ApplicationRegistryKeyName, "windowNotificationOption", "default");
            logger.Info("GetRegistryShowWindowNotifications: " + windowNotificationOptionStatus);
            if (windowNotificationOptionStatus == null || windowNotificationOptionStatus == "default")
            {
                logger.Info("Registry not found");
                return DefaultWindowNotificationOption;
            }
            logger.Info("GetRegistryShowWindowNotifications to return: " + windowNotificationOptionStatus);
            return windowNotificationOptionStatus;
        }

        public static string GetRegistryAutoStartupStatus()
        {
            logger.Info("GetRegistryAutoStartupStatus is called");
            // When absent, this returns the literal "0" rather than one of the constants above, so
            // an unset startup option reads as off.
            string userStartupOptionStatus = (string)Registry.GetValue(ApplicationRegistryKeyName, "userStartupOptions", "default");
            logger.Info("userStartupOptionStatus: " + userStartupOptionStatus);
            if (userStartupOptionStatus == null || userStartupOptionStatus == "default")
            {
                logger.Info("GetRegistryAutoStartupStatus registry not found");
                return "0";
            }
            logger.Info("userStartupOption to return: " + userStartupOptionStatus);
            return userStartupOptionStatus;
        }

        /// <summary>
        /// Same lookup pattern, returning DefaultContactNameFirstOption when the value or key is
        /// missing.
        /// </summary>
        public static string GetRegistryContactNameFirstOption()
        {
            logger.Info("GetRegistryContactNameFirstOption is called");
            string contactNameFirstOption = (string)Registry.GetValue(ApplicationRegistryKeyName, "ContactNameFirstOption", "default");
            logger.Info("GetRegistryContactNameFirstOption: " + contactNameFirstOption);
            if (contactNameFirstOption == null || contactNameFirstOption == "default")
            {
                logger.Info("Registry not found");
                return DefaultContactNameFirstOption;
            }
            logger.Info("GetRegistryContactNameFirstOption to return: " + contactNameFirstOption);
            return contactNameFirstOption;
        }

        public static string GetRegistryContactNameOnlyOption()
        {
            logger.Info("GetRegistryContactNameOnlyOption is called");
            // An absent value falls back to DefaultContactNameFirstOption, whose value "0" makes
            // IsContactNameOnly return false.
            string contactNameOnlyOption = (string)Registry.GetValue(ApplicationRegistryKeyName, "ContactNameOnlyOption", "default");
            logger.Info("GetRegistryContactNameOnlyOption: " + contactNameOnlyOption);
            if (contactNameOnlyOption == null || contactNameOnlyOption == "default")
            {
                logger.Info("Registry not found");
                return DefaultContactNameFirstOption;
            }
            logger.Info("GetRegistryContactNameOnlyOption to return: " + contactNameOnlyOption);
            return contactNameOnlyOption;
        }

        /// <summary>
        /// True only for the exact string "1"; any other stored value, including "true", counts as
        /// false.
        /// </summary>
        public static bool IsContactNameOnly()
        {
            if (GetRegistryContactNameOnlyOption() == "1")
            {
                return true;
            }

            return false;
        }

        public static bool IsContactNameFirst()
        {
            if (GetRegistryContactNameFirstOption() == "1")
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Missing value or key maps to an empty string rather than to the display text of the
        /// default hotkey.
        /// </summary>
        public static string GetRegistryUserDefinedCallDialogHotkeyString()
        {
            string registryUserDefinedCallDialogHotkeyString = (string)Registry.GetValue(ApplicationRegistryKeyName, "userDefinedCallDialogHotkeyString", "default");
            if (registryUserDefinedCallDialogHotkeyString == null || registryUserDefinedCallDialogHotkeyString == "default")
            {
                return String.Empty;
            }
            return registryUserDefinedCallDialogHotkeyString;
        }

        public static bool IsRegistryAutoStartPresent()
        {
            logger.Info("IsRegistryAutoStartPresent is called");
            // Looks for the AutoHotKey value under the per-user Run key, using the full path form.
            string registryAutoStartPresent = (string)Registry.GetValue(RegistryKeyNameAutoStart, "AutoHotKey", "default");
            if (registryAutoStartPresent == null || registryAutoStartPresent == "default")
            {
                logger.Info("IsRegistryAutoStartPresent: false");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns false when there is no Run entry at the outset or the delete fails. Returns true
        /// when the value was deleted or the Run key cannot be opened.
        /// </summary>
        public static bool DeleteStatupOption()
        {
            logger.Info("DeleteStatupOption is called");
            bool isRegistryAutoStartPresent = IsRegistryAutoStartPresent();
            if (!isRegistryAutoStartPresent)
            {
                return false;
            }

            // Opened writable, which DeleteValue requires; the using block disposes the handle on
            // every return path.
            using (var key = Registry.CurrentUser.OpenSubKey(CurrentUserKeyNameAutoStart, true))
            {
                if (key == null)
                {
                    logger.Info("DeleteStatupOption key doesn't exist");
                    return true;
                }

                try
                {
                    logger.Info("DeleteStatupOption deleting key");
                    // This overload throws ArgumentException when the named value does not exist,
                    // which the first catch turns into false.
                    key.DeleteValue("AutoHotkey");
                }
                catch (ArgumentException ex)
                {
                    logger.Error(ex, "DeleteStatupOption");
                    return false;
                }
                catch (Exception ex)
                {
                    logger.Error(ex, "DeleteStatupOption");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns true only when both URLs are present. Otherwise it writes the default options
        /// and hotkeys and returns false, overwriting any preferences already stored, on every run
        /// while a URL is missing.
        /// </summary>
        public static bool CheckForConfigurationSettings()
        {
            logger.Info("Check for configuration settings");
            // Check if the registry url for call and hangup are present
            if (!IsRegistryUrlForCallPresent() || !IsRegistryHangupUrlPresent())
            {
                logger.Info("Check for configuration settings");
                logger.Info("Setting userStartupOptions on");
                // Set default settings if there is no
                Registry.SetValue(ApplicationRegistryKeyName, "CallManager", DefaultCallManagerSetting);
                Registry.SetValue(ApplicationRegistryKeyName, "userStartupOptions", DefaultStartupOptions);
                Registry.SetValue(ApplicationRegistryKeyName, "ContactNameFirstOption", "1");
                Registry.SetValue(ApplicationRegistryKeyName, "windowNotificationOption", DefaultWindowNotificationOption);
                SetShortcutSettings();

                return false;
            }

            return true;
        }

        /// <summary>
        /// Writes three hotkey pairs under the application key, each as key form plus display text.
        /// For example, userDefinedCallDialogHotkey receives +F8 and userDefinedHotkey receives F8.
        /// </summary>
        public static void SetShortcutSettings()
        {
            Registry.SetValue(ApplicationRegistryKeyName, "userDefinedCallDialogHotkey", UserDefinedContactsHotkey);
            Registry.SetValue(ApplicationRegistryKeyName, "userDefinedCallDialogHotkeyString", UserDefinedContactsHotkeyString);

            Registry.SetValue(ApplicationRegistryKeyName, "userDefinedHangupHotkey", UserDefinedHangupHotkey);
            Registry.SetValue(ApplicationRegistryKeyName, "userDefinedHangupHotkeyString", UserDefinedHangupHotkeyString);

            Registry.SetValue(ApplicationRegistryKeyName, "userDefinedHotkey", UserDefinedCallDialogHotkey);
            Registry.SetValue(ApplicationRegistryKeyName, "userDefinedHotkeyString", UserDefinedCallDialogHotkeyString);
        }

        public static string GetRegistryWindowsLoggedUserAPIUsernameString()
        {
            // Missing value or key yields an empty string, which
            // IsWindowsLoggedUserAPIRegistrySettingsAreAvailable treats as not configured.
            string registryWindowsLoggedUserAPIUsernameString = (string)Registry.GetValue(ApplicationRegistryKeyName, "windowsLoggedUserAPIUsername", "default");
            if (registryWindowsLoggedUserAPIUsernameString == null || registryWindowsLoggedUserAPIUsernameString == "default")
            {
                return String.Empty;
            }
            return registryWindowsLoggedUserAPIUsernameString;
        }

        public static string GetRegistryWindowsLoggedUserAPIPasswordString()
        {
            string registryWindowsLoggedUserAPIPasswordString = (string)Registry.GetValue(ApplicationRegistryKeyName, "windowsLoggedUserAPIPassword", "default");
            if (registryWindowsLoggedUserAPIPasswordString == null || registryWindowsLoggedUserAPIPasswordString == "default")
            {
                return String.Empty;
            }
            return registryWindowsLoggedUserAPIPasswordString;
        }

        public static bool DeleteRegistryWindowsLoggedUserAPIUsernameString()
        {
            // Relative to Registry.CurrentUser, this names the same key as
            // ApplicationRegistryKeyName.
            const string path = @"Software\ZalleNia\Outlook Dialer";
            using (var key = Registry.CurrentUser.OpenSubKey(path, true))
            {
                // False means the application key is absent, so there was nothing to delete.
                if (key == null)
                {
                    return false;
                }

                // An absent value is not an error, so the password delete that follows still runs.
                key.DeleteValue("windowsLoggedUserAPIUsername", false);
                return true;
            }
        }

        public static bool DeleteRegistryWindowsLoggedUserAPIPasswordString()
        {
            const string path = @"Software\ZalleNia\Outlook Dialer";
            using (var key = Registry.CurrentUser.OpenSubKey(path, true))
            {
                if (key == null)
                {
                    return false;
                }

                key.DeleteValue("windowsLoggedUserAPIPassword", false);
                return true;
            }
        }

        /// <summary>
        /// Both values must be non-empty, because the getters map absence to an empty string;
        /// either one missing makes this false.
        /// </summary>
        public static bool IsWindowsLoggedUserAPIRegistrySettingsAreAvailable()
        {
            var registryWindowsLoggedUserAPIUsernameString = GetRegistryWindowsLoggedUserAPIUsernameString();
            var registryWindowsLoggedUserAPIPasswordString = GetRegistryWindowsLoggedUserAPIPasswordString();

            // This isn't a valid configuration
            if (String.IsNullOrEmpty(registryWindowsLoggedUserAPIUsernameString) ||
                String.IsNullOrEmpty(registryWindowsLoggedUserAPIPasswordString))
            {
                logger.Info("registryWindowsLoggedUserAPIUsernameString is empty");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Runs the username delete first. An absent username value does not stop the password
        /// delete.
        /// </summary>
        public static void DeleteRegistryWindowsLoggedUserAPISettings()
        {
            DeleteRegistryWindowsLoggedUserAPIUsernameString();
            DeleteRegistryWindowsLoggedUserAPIPasswordString();
        }
    }
}
