/*
 * Builds the Uri objects for the phone system's web endpoints by filling fixed URL templates
 * through plain string replacement. The username, extension and password are parsed from the call
 * URL stored through RegistrySettings. They are kept in static fields that are filled when the
 * class is first used and again whenever ReloadRegistrySettings runs, and read-only properties
 * expose them. Most builders put the username into both the subdomain and the query. The two
 * Windows-logged-user builders instead read separate API credentials from the registry on every
 * call and escape them. No method here sends a request; each one only returns a Uri, or null, for
 * a caller to use.
 */
using System;

namespace AutoHotKeyLibrary
{
    /// <summary>
    /// Builds the PBX request URLs from templates. Each template has a host placeholder and
    /// "&lt;%...%&gt;" query placeholders, filled from credentials cached from the call URL.
    /// </summary>
    public class RequestedUrls
    {
        /// <summary>
        /// The check templates only ask for the current state with check=1. The On and Off variants
        /// below differ from them only in the last parameter, snr= or dnd=. Placeholder text must
        /// match the Replace calls exactly, including the "&lt;%" and "%&gt;" marks, or it stays in
        /// the URL as literal text.
        /// </summary>
        private const string RequestedUrlSNRStatus = @"https://usernameInput.zallenia.net/snom-snr.php?user=<%username%>_<%extension%>&pass=<%password%>&check=1";
        private const string RequestedUrlDNDStatus = @"https://usernameInput.zallenia.net/snom-dnd.php?user=<%username%>_<%extension%>&pass=<%password%>&check=1";

        private const string RequestedUrlSNRStatusOn = @"https://usernameInput.zallenia.net/snom-snr.php?user=<%username%>_<%extension%>&pass=<%password%>&snr=on";
        private const string RequestedUrlSNRStatusOff = @"https://usernameInput.zallenia.net/snom-snr.php?user=<%username%>_<%extension%>&pass=<%password%>&snr=off";

        private const string RequestedUrlDNDStatusOn = @"https://usernameInput.zallenia.net/snom-dnd.php?user=<%username%>_<%extension%>&pass=<%password%>&dnd=on";
        private const string RequestedUrlDNDStatusOff = @"https://usernameInput.zallenia.net/snom-dnd.php?user=<%username%>_<%extension%>&pass=<%password%>&dnd=off";

        private const string RequestedUrlPresence = @"https://usernameInput.zallenia.net/presence.php?username=<%username%>_<%extension%>&password=<%password%>";
        private const string RequestedUrlAnswer = @"https://usernameInput.zallenia.net/phone.php?username=<%username%>_<%extension%>&password=<%password%>&action=answer";
        private const string RequestedUrlContacts = @"https://usernameInput.zallenia.net/dbcontacts.php?username=<%username%>_<%extension%>&password=<%password%>";
        private const string RequestedUrlTabs = @"https://usernameInput.zallenia.net/dbtabs.php?username=<%username%>_<%extension%>&password=<%password%>";
        /// <summary>
        /// Here the cached username fills the company parameter and the password fills pwd. The
        /// same three values therefore go into differently named fields than in the other
        /// templates.
        /// </summary>
        private const string RequestedUrlRecentCalls = @"https://usernameInput.zallenia.net/db_ng/ajax.php?op=last_calls&company=<%username%>&pwd=<%password%>&extension=<%extension%>&button=all";

        /// <summary>
        /// A different host and credential set: it uses the windowsLoggedUserAPI values, not the
        /// ones parsed from the call URL.
        /// </summary>
        private const string RequestedUrlWindowsLoggedUser = @"https://pbxapi.melnodex.com/Pbxextensions/adexport?username=<%username%>&password=<%password%>&winUser=<%windowsUsername%>";

        /// <summary>
        /// Cached once by the static constructor. Later registry edits are seen only after
        /// ReloadRegistrySettings is called.
        /// </summary>
        private static string _registryUsername = string.Empty;
        /// <summary>
        /// Like the username, these start as "" and keep that value until the static constructor or
        /// ReloadRegistrySettings assigns them.
        /// </summary>
        private static string _registryExtensionNumber = string.Empty;
        private static string _registryPassword = string.Empty;

        /// <summary>
        /// Re-reads all three values. The order matters because each getter re-parses the URL, and
        /// the extension and password depend on the earlier parts.
        /// </summary>
        public static void ReloadRegistrySettings()
        {
            // Each getter re-reads the registry and parses the URL again on its own.
            // GetRegistryPassword calls GetRegistryExtensionNumber, which calls
            // GetRegistryUsername, so one reload reads and parses the username three times.
            _registryUsername = RegistrySettings.GetRegistryUsername();
            _registryExtensionNumber = RegistrySettings.GetRegistryExtensionNumber();
            _registryPassword = RegistrySettings.GetRegistryPassword();
        }

        public static string RegistryUsername
        {
            // Returns the cached field and never touches the registry, so its value is whatever
            // the last load stored.
            get { return _registryUsername; }
            // An empty setter, so assigning any of these properties has no effect. Only the static
            // fields change the values.
            private set { }
        }

        public static string RegistryExtensionNumber
        {
            get { return _registryExtensionNumber; }
            private set { }
        }

        public static string RegistryPassword
        {
            get { return _registryPassword; }
            private set { }
        }


        /// <summary>
        /// Runs on first use of the class. A missing call URL leaves all three values as "".
        /// </summary>
        static RequestedUrls()
        {
            // The getters here do not exit the process on a missing URL. An exception thrown here,
            // for example InvalidCastException when "Url" is stored as a non-string value,
            // surfaces as TypeInitializationException, and the class then stays unusable for the
            // rest of the process.
            _registryUsername = RegistrySettings.GetRegistryUsername();
            _registryExtensionNumber = RegistrySettings.GetRegistryExtensionNumber();
            _registryPassword = RegistrySettings.GetRegistryPassword();
        }

        /// <summary>
        /// Every Create method reads the properties at call time. A URL built after
        /// ReloadRegistrySettings therefore carries the new values, while one built earlier keeps
        /// the old ones.
        /// </summary>
        public static Uri CreateDbContactListRequestedUrl()
        {
            // "usernameInput" is replaced first and sets the subdomain, e.g. acme.zallenia.net.
            // Values are inserted without URL encoding, so a password containing "&" or "#"
            // changes the query.
            Uri requestedUri = new Uri(RequestedUrlContacts.Replace("usernameInput", RegistryUsername)
                                         .Replace("<%username%>", RegistryUsername)
                                         .Replace("<%extension%>", RegistryExtensionNumber)
                                         .Replace("<%password%>", RegistryPassword));
            return requestedUri;
        }

        /// <summary>
        /// Built exactly like the contacts URL. Only the template and so the script path differ.
        /// </summary>
        public static Uri CreateContactTabsRequestedUrl()
        {
            Uri requestedUri = new Uri(RequestedUrlTabs.Replace("usernameInput", RegistryUsername)
                                         .Replace("<%username%>", RegistryUsername)
                                         .Replace("<%extension%>", RegistryExtensionNumber)
                                         .Replace("<%password%>", RegistryPassword));
            return requestedUri;
        }

        /// <summary>
        /// Despite the method name, this fills the presence template shown above.
        /// </summary>
        public static Uri CreateCallStatisticsRequestedUrl()
        {
            Uri requestedUri = new Uri(RequestedUrlPresence.Replace("usernameInput", RegistryUsername)
                                         .Replace("<%username%>", RegistryUsername)
                                         .Replace("<%extension%>", RegistryExtensionNumber)
                                         .Replace("<%password%>", RegistryPassword));
            return requestedUri;
        }

        /// <summary>
        /// Does not check for empty credentials, unlike the overload below. Empty values produce
        /// "username=&amp;password=".
        /// </summary>
        public static Uri CreateWindowsLoggedUserRequestedUrl()
        {
            // Only the Windows user name comes from Utilities.GetLoggedUsername. The username and
            // password are the separate API credentials, read from the registry on each call
            // rather than taken from the cached fields.
            var loggedUsername = Utilities.GetLoggedUsername();
            var registryUsername = RegistrySettings.GetRegistryWindowsLoggedUserAPIUsernameString();
            var registryPassword = RegistrySettings.GetRegistryWindowsLoggedUserAPIPasswordString();

            // EscapeDataString encodes characters such as "&", "=" and "#" in the API credentials,
            // so "p&w" becomes "p%26w" and cannot split the query. The Windows user name is
            // inserted as given.
            Uri requestedUri = new Uri(RequestedUrlWindowsLoggedUser.Replace("<%username%>", Uri.EscapeDataString(registryUsername))
                                         .Replace("<%password%>", Uri.EscapeDataString(registryPassword))
                                         .Replace("<%windowsUsername%>", loggedUsername));
            return requestedUri;
        }

        /// <summary>
        /// Returns null instead of a Uri when either API credential is missing, so callers must
        /// check for null.
        /// </summary>
        public static Uri CreateWindowsLoggedUserRequestedUrl(string windowsUsername)
        {
            // Both values are read fresh on every call, so edits to the registry take effect
            // without any reload.
            var registryUsername = RegistrySettings.GetRegistryWindowsLoggedUserAPIUsernameString();
            var registryPassword = RegistrySettings.GetRegistryWindowsLoggedUserAPIPasswordString();
            // This follows the same rule as IsWindowsLoggedUserAPIRegistrySettingsAreAvailable:
            // both values must be non-empty. The windowsUsername argument itself is not checked. A
            // null argument leaves winUser= empty, because String.Replace treats a null
            // replacement as an empty string.
            if (String.IsNullOrEmpty(registryUsername) || 
                String.IsNullOrEmpty(registryPassword))
            {
                return null;
            }

            Uri requestedUri = new Uri(RequestedUrlWindowsLoggedUser.Replace("<%username%>", Uri.EscapeDataString(registryUsername))
                                         .Replace("<%password%>", Uri.EscapeDataString(registryPassword))
                                         .Replace("<%windowsUsername%>", windowsUsername));
            return requestedUri;
        }

        /// <summary>
        /// Uses the same username, extension and password substitution as the other templates and
        /// adds action=answer.
        /// </summary>
        public static Uri CreateUserAnswerRequestedUrl()
        {
            Uri requestedUri = new Uri(RequestedUrlAnswer.Replace("usernameInput", RegistryUsername)
                                         .Replace("<%username%>", RegistryUsername)
                                         .Replace("<%extension%>", RegistryExtensionNumber)
                                         .Replace("<%password%>", RegistryPassword));
            return requestedUri;
        }

        /// <summary>
        /// Status query only, with check=1. Its DND counterpart below is built the same way against
        /// snom-dnd.php.
        /// </summary>
        public static Uri CreateUserSNRStatusRequestedUrl()
        {
            Uri requestedUri = new Uri(RequestedUrlSNRStatus.Replace("usernameInput", RegistryUsername)
                                         .Replace("<%username%>", RegistryUsername)
                                         .Replace("<%extension%>", RegistryExtensionNumber)
                                         .Replace("<%password%>", RegistryPassword));
            return requestedUri;
        }

        /// <summary>
        /// Same as the status URL except for snr=on. The Off method below differs only in snr=off.
        /// </summary>
        public static Uri CreateUserSNRStatusOnRequestedUrl()
        {
            Uri requestedUri = new Uri(RequestedUrlSNRStatusOn.Replace("usernameInput", RegistryUsername)
                                         .Replace("<%username%>", RegistryUsername)
                                         .Replace("<%extension%>", RegistryExtensionNumber)
                                         .Replace("<%password%>", RegistryPassword));
            return requestedUri;
        }

        public static Uri CreateUserSNRStatusOffRequestedUrl()
        {
            Uri requestedUri = new Uri(RequestedUrlSNRStatusOff.Replace("usernameInput", RegistryUsername)
                                         .Replace("<%username%>", RegistryUsername)
                                         .Replace("<%extension%>", RegistryExtensionNumber)
                                         .Replace("<%password%>", RegistryPassword));
            return requestedUri;
        }

        public static Uri CreateUserDNDStatusRequestedUrl()
        {
            Uri requestedUri = new Uri(RequestedUrlDNDStatus.Replace("usernameInput", RegistryUsername)
                                         .Replace("<%username%>", RegistryUsername)
                                         .Replace("<%extension%>", RegistryExtensionNumber)
                                         .Replace("<%password%>", RegistryPassword));
            return requestedUri;
        }

        /// <summary>
        /// The DND On and Off builders mirror the SNR pair, using dnd=on or dnd=off against
        /// snom-dnd.php.
        /// </summary>
        public static Uri CreateUserDNDStatusOnRequestedUrl()
        {
            Uri requestedUri = new Uri(RequestedUrlDNDStatusOn.Replace("usernameInput", RegistryUsername)
                                         .Replace("<%username%>", RegistryUsername)
                                         .Replace("<%extension%>", RegistryExtensionNumber)
                                         .Replace("<%password%>", RegistryPassword));
            return requestedUri;
        }

        public static Uri CreateUserDNDStatusOffRequestedUrl()
        {
            Uri requestedUri = new Uri(RequestedUrlDNDStatusOff.Replace("usernameInput", RegistryUsername)
                                         .Replace("<%username%>", RegistryUsername)
                                         .Replace("<%extension%>", RegistryExtensionNumber)
                                         .Replace("<%password%>", RegistryPassword));
            return requestedUri;
        }

        /// <summary>
        /// This endpoint passes the username as "company" and the extension as a separate
        /// parameter, rather than the combined "user_ext" form.
        /// </summary>
        public static Uri CreateRecentCallsRequestedUrl()
        {
            Uri requestedUri = new Uri(RequestedUrlRecentCalls
                                         .Replace("usernameInput", RegistryUsername)
                                         .Replace("<%username%>", RegistryUsername)
                                         .Replace("<%extension%>", RegistryExtensionNumber)
                                         .Replace("<%password%>", RegistryPassword));
            return requestedUri;
        }
    }
}
