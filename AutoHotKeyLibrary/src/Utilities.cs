/*
 * Talks to the phone server over HTTP with WebRequest to place, answer and hang up calls, toggle
 * and query DND and SNR status, and download JSON for contacts, contact tabs, call statistics and
 * the logged Windows user's settings. Contact and tab downloads are validated with the JSON
 * deserializer classes, saved through FileManager and then reloaded. HandleWebExceptionMessage
 * turns web failures into short messages: several methods rethrow them as new WebExceptions, while
 * DownloadJSONFileContentAsync logs them and returns null. Helpers also normalize phone numbers
 * and pick a display name from the contacts schema.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using NLog;

namespace AutoHotKeyLibrary
{
    public class Utilities
    {
        #region Fields

        /// <summary>
        /// Compared with the Code field inside the DND and SNR JSON bodies, not with the HTTP
        /// status of the response.
        /// </summary>
        private const int ServerSuccessCode = 200;

        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        #endregion

        #region Methods

        /// <summary>
        /// Executes a call
        /// </summary>
        /// <param name="phoneNumber"></param>
        public static async Task<bool> CreateUserCallAsync(string phoneNumber)
        {
            // Null and empty numbers throw instead of returning false, so callers must catch
            // ArgumentException as well as WebException.
            if (string.IsNullOrEmpty(phoneNumber))
            {
                throw new ArgumentException("Phone number can not be empty");
            }

            var url = RegistrySettings.GetRegistryUrlForCall();

            // The number is escaped for the query, and every occurrence of "<%number%>" is
            // substituted.
            url = url.Replace("<%number%>", Uri.EscapeDataString(phoneNumber));
            try
            {
                // HttpWebRequest throws WebException for 4xx and 5xx responses, so they arrive in
                // the catch block; a success status other than 200, such as 204, falls through and
                // the method returns false.
                using (var response = (HttpWebResponse)await WebRequest.Create(url).GetResponseAsync())
                {
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        logger.Debug("Call is successful");

                        return true;
                    }
                }
            }
            catch (WebException e)
            {
                var message = HandleWebExceptionMessage(e);
                logger.Error(e, message);
                // The rethrown exception keeps the status and response but carries the mapped
                // message; its inner exception is the inner exception of e, not e itself.
                throw new WebException(message, e.InnerException, e.Status, e.Response);
            }

            return false;
        }

        /// <summary>
        /// Checks the status in a fixed order and returns on the first match. For example,
        /// ProtocolError with HTTP 404 gives "Empty phone number", and any status outside the four
        /// handled ones gives ex.Message.
        /// </summary>
        public static string HandleWebExceptionMessage(WebException ex)
        {
            string message = "";

            // Timeout
            if (ex.Status == WebExceptionStatus.Timeout)
            {
                logger.Error(ex, "HandleWebExceptionMessage timeout");

                message = "Response is timeout";

                return message;
            }

            // Can not resolve server’s name.
            if (ex.Status == WebExceptionStatus.NameResolutionFailure)
            {
                message = "Server Not Found. Check your settings.";

                return message;
            }

            // Can not connect to server.
            if (ex.Status == WebExceptionStatus.ConnectFailure)
            {
                message = "Connection Failed";

                return message;
            }

            // Protocol error.
            if (ex.Status == WebExceptionStatus.ProtocolError)
            {
                // ProtocolError without an HttpWebResponse, for example with a null Response,
                // gives "No http status code available".
                if (ex.Response is HttpWebResponse response)
                {
                    int statusCode = (int)response.StatusCode;

                    switch (statusCode)
                    {
                        case 403:
                            message = "Wrong username or password";
                            break;
                        case 404:
                            message = "Empty phone number";
                            break;
                        case 500:
                            message = "Call could not be launched";
                            break;
                        default:
                            // Any other status code is reported by number, e.g. 401 gives "Code:
                            // 401".
                            message = "Code: " + statusCode;
                            break;
                    }
                }
                else
                {
                    message = "No http status code available";
                }
            }
            else
            {
                message = ex.Message;
            }

            return message;
        }

        /// <summary>
        /// Downloads the call statistics.
        /// </summary>
        public static async Task<string> DownloadCallStatisticsJSONFileAsync()
        {
            logger.Debug("DownloadCallStatisticsJSONFileAsync; ");

            var requestedUrl = RequestedUrls.CreateCallStatisticsRequestedUrl();

            // Creates an HttpWebRequest for the specified URL.
            logger.Debug("Requesting: " + requestedUrl);
            var json = "";
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(requestedUrl);

                // GET method
                request.Method = "GET";
                request.Accept = "application/json; charset=utf-8";
                // End.

                var response = (HttpWebResponse)await request.GetResponseAsync();

                // Gets the stream associated with the response.
                using (var streamReader = new StreamReader(response.GetResponseStream()))
                {
                    // The body is returned as read, with no JSON check; an empty body yields an
                    // empty string.
                    json = await streamReader.ReadToEndAsync();
                    logger.Debug("Reading file is complete; ");
                }
            }
            catch (WebException e)
            {
                logger.Error(e, "Can not download file");
                // Unlike the call and request methods, this rethrow keeps the original message and
                // does not use HandleWebExceptionMessage.
                throw new WebException(e.Message, e.InnerException, e.Status, e.Response);
            }

            return json;
        }

        /// <summary>
        /// Downloads the windows logged user.
        /// </summary>
        /// <param name="requestedUrl"></param>
        public static async Task<string> DownloadWindowsLoggedUserJSONFileAsync(Uri requestedUrl)
        {
            // A null URL is logged and returns an empty string instead of throwing.
            if (requestedUrl == null)
            {
                logger.Error($"{nameof(DownloadWindowsLoggedUserJSONFileAsync)} {nameof(requestedUrl)} is null");
                return string.Empty;
            }

            logger.Debug("DownloadWindowsLoggedUserJSONFileAsync; ");

            logger.Debug("Requesting: " + requestedUrl);

            // Creates an HttpWebRequest for the specified URL.
            var file = string.Empty;

            try
            {
                var request = (HttpWebRequest)WebRequest.Create(requestedUrl);

                // GET method
                request.Method = "GET";
                request.Accept = "application/json; charset=utf-8";
                // End.

                var response = (HttpWebResponse)await request.GetResponseAsync();

                // Gets the stream associated with the response.
                using (var streamReader = new StreamReader(response.GetResponseStream()))
                {
                    file = await streamReader.ReadToEndAsync();

                    // Check if username or password are not correct
                    var accessDeniedJSON = "{\"return\":{\"code\":403,\"message\":\"Access denied 3\"}}";
                    // Exact string equality, so a body that differs only in spacing or field order
                    // is not matched. A match is only logged, and the body is still returned to
                    // the caller.
                    if (file == accessDeniedJSON)
                    {
                        logger.Debug("DownloadWindowsLoggedUserJSONFileAsync: username or password are not correct");
                        logger.Error("DownloadWindowsLoggedUserJSONFileAsync: username or password are not correct");
                    }

                    logger.Debug("Reading file is complete; ");
                }
            }
            catch (WebException e)
            {
                logger.Error(e, "Can not download file");
                throw new WebException(e.Message, e.InnerException, e.Status, e.Response);
            }
            return file;
        }

        public static async Task<bool> UpdatingContactListFileAsync()
        {
            logger.Info("UpdatingContactListFileAsync is called");

            // DownloadJSONFileContentAsync returns null on a web error, so this check covers both
            // a failed download and an empty body.
            var json = await DownloadJSONFileContentAsync(RequestedUrls.CreateDbContactListRequestedUrl());

            // Not possible to download file
            if (string.IsNullOrEmpty(json))
            {
                return false;
            }

            // Check JSON scheme so it can be loaded
            var schemeTest = new DeserializeJSONObject<SchemaExtensionsAndContacts>(json);

            // The download is checked against the schema before anything is written, so content
            // that fails the check never replaces the saved contacts file.
            if (!schemeTest.IsValidJSONFormat)
            {
                logger.Error("Can not SaveJSONContactsFileAsync: JSON is invalid");
                return false;
            }
            // JSON end

            // Saves to file
            if (await FileManager.SaveJSONContentToFileAsync(ContactsFilename, json))
            {
                // Reloading file
                FileManager.ReloadContacts();
            }
            else
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Only WebException is caught and mapped to null. Other exceptions, such as a null
        /// requestedUrl rejected by WebRequest.Create, reach the caller.
        /// </summary>
        public static async Task<string> DownloadJSONFileContentAsync(Uri requestedUrl)
        {
            try
            {
                // Creates an HttpWebRequest for the specified URL.
                var request = (HttpWebRequest)WebRequest.Create(requestedUrl);

                // GET method
                request.Method = "GET";
                request.Accept = "application/json; charset=utf-8";
                // End.

                var response = (HttpWebResponse)await request.GetResponseAsync();

                // Gets the stream associated with the response.
                using (StreamReader sr = new StreamReader(response.GetResponseStream()))
                {
                    logger.Debug("Reading file: " + requestedUrl);
                    return await sr.ReadToEndAsync();
                }
            }
            catch (WebException ex)
            {
                var message = HandleWebExceptionMessage(ex);
                logger.Error(ex, message);
                // Null marks a failed download; an empty string means the server sent an empty
                // body.
                return null;
            }
        }

        public static async Task<bool> UpdatingContactTabsFileAsync()
        {
            logger.Info("UpdatingContactTabsFileAsync is called");

            var json = await DownloadJSONFileContentAsync(RequestedUrls.CreateContactTabsRequestedUrl());

            // Not possible to download file
            if (string.IsNullOrEmpty(json))
            {
                return false;
            }

            // No tabs are available
            if (json == "no data!")
            {
                // Empty the tabs file
                await FileManager.SaveJSONContentToFileAsync(ContactsTabsFilename, string.Empty);
                FileManager.ReloadContactsTabs();
                logger.Info("Can not SaveJSONContactsTabsFileAsync: No tabs are available - emptying the tabs file");

                return false;
            }

            // Check JSON scheme so it can be loaded
            var schemeTest = new DeserializeJSONContactListTabs(json);

            if (!schemeTest.IsValidJSONFormat)
            {
                logger.Error("Can not SaveJSONContactsTabsFileAsync: JSON is invalid");
                return false;
            }
            // JSON end

            // Saves to file
            if (await FileManager.SaveJSONContentToFileAsync(ContactsTabsFilename, json))
            {
                // Reloading file
                FileManager.ReloadContactsTabs();
            }
            else
            {
                return false;
            }

            return true;
        }

        #region Contacts handler

        /// <summary>
        /// Removes "+" and "00" from beginning of phone numbers
        /// </summary>
        /// <param name="phoneNumber">Phone number</param>
        public static string TrimPhoneNumber(string phoneNumber)
        {
            if (string.IsNullOrEmpty(phoneNumber))
            {
                return phoneNumber;
            }

            // Strings shorter than three characters are returned unchanged, so "+1" and "00" stay
            // as they are.
            if (phoneNumber.Length < 3)
            {
                return phoneNumber;
            }

            if (phoneNumber[0] == '+')
            {
                phoneNumber = phoneNumber.Remove(0, 1);
            }
            // After a leading '+' is removed at least two characters remain, so index 1 is in
            // range. Examples: "+0041791234567" becomes "0041791234567" and then "41791234567";
            // "+00" becomes "".
            if (phoneNumber[0] == '0' && phoneNumber[1] == '0')
            {
                phoneNumber = phoneNumber.Remove(0, 2);
            }

            return phoneNumber;
        }

        #endregion Contacts handler

        /// <summary>
        /// Returns true only for HTTP 200. Web failures are rethrown with the message from
        /// HandleWebExceptionMessage, and other success codes return false.
        /// </summary>
        public static async Task<bool> SendUserRequestAsync(Uri url)
        {
            // Creates an HttpWebRequest for the specified URL.
            try
            {
                var response = (HttpWebResponse)await WebRequest.Create(url).GetResponseAsync();

                // The using block disposes the response on both the success and the fall-through
                // paths.
                using (response)
                {
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        logger.Debug(url + " is successful");
                        return true;
                    }
                }
            }
            catch (WebException e)
            {
                var message = HandleWebExceptionMessage(e);
                logger.Error(e, message);
                throw new WebException(message, e.InnerException, e.Status, e.Response);
            }

            return false;
        }

        /// <summary>
        /// Answers the ringing call on the user's phone
        /// </summary>
        public static Task<bool> CreateUserAnswerAsync()
        {
            // The answer URL comes from RequestedUrls, while the hangup URL below comes from
            // RegistrySettings.
            return SendUserRequestAsync(RequestedUrls.CreateUserAnswerRequestedUrl());
        }

        /// <summary>
        /// Hangs up the user's calls through the registry hangup URL
        /// </summary>
        public static Task<bool> CreateUserHangupAsync()
        {
            return SendUserRequestAsync(RegistrySettings.GetMandatoryRegistryHangupUrl());
        }

        /// <summary>
        /// Toggles On/Off DND phone status
        /// </summary>
        public static async Task ChangeUserDNDStatusAsync()
        {
            // Reads the current DND status first. Only a body with Code 200 and DND on leads to
            // the off request; every other parsed result, including DND on with a different code,
            // sends the on request.
            var deserializedJSONObject = new DeserializeJSONObject<SchemaDND>(await DownloadJSONFileContentAsync(RequestedUrls.CreateUserDNDStatusRequestedUrl()));

            if (deserializedJSONObject.JSONSchema.Code == ServerSuccessCode && deserializedJSONObject.JSONSchema.DNDStatus)
            {
                // Responses from the on and off requests are discarded, so the toggle reports no
                // success or failure.
                await DownloadJSONFileContentAsync(RequestedUrls.CreateUserDNDStatusOffRequestedUrl());
            }
            else
            {
                await DownloadJSONFileContentAsync(RequestedUrls.CreateUserDNDStatusOnRequestedUrl());
            }
        }

        /// <summary>
        /// Toggles On/Off SNR phone status
        /// </summary>
        public static async Task ChangeUserSNRStatusAsync()
        {
            // Same toggle as the DND method, applied to SNR: Code 200 with SNR on sends off,
            // anything else sends on.
            var deserializedJSONObject = new DeserializeJSONObject<SchemaSNR>(await DownloadJSONFileContentAsync(RequestedUrls.CreateUserSNRStatusRequestedUrl()));

            if (deserializedJSONObject.JSONSchema.Code == ServerSuccessCode && deserializedJSONObject.JSONSchema.SNRStatus)
            {
                await DownloadJSONFileContentAsync(RequestedUrls.CreateUserSNRStatusOffRequestedUrl());
            }
            else
            {
                await DownloadJSONFileContentAsync(RequestedUrls.CreateUserSNRStatusOnRequestedUrl());
            }
        }

        public static async Task<bool> IsUserDNDStatusOnAsync()
        {
            var content = await DownloadJSONFileContentAsync(RequestedUrls.CreateUserDNDStatusRequestedUrl());

            // A failed download (null) throws here, unlike the toggle methods above.
            if (content == null)
            {
                throw new Exception($"{nameof(IsUserDNDStatusOnAsync)}: No content");
            }

            var deserializedJSONObject = new DeserializeJSONObject<SchemaDND>(content);

            // Both conditions must hold: a body reporting DND on with a code other than 200 still
            // returns false.
            if (deserializedJSONObject.JSONSchema.Code == ServerSuccessCode && deserializedJSONObject.JSONSchema.DNDStatus)
            {
                return true;
            }

            return false;
        }

        public static async Task<bool> IsUserSNRStatusOnAsync()
        {
            var content = await DownloadJSONFileContentAsync(RequestedUrls.CreateUserSNRStatusRequestedUrl());

            if (content == null)
            {
                throw new Exception($"{nameof(IsUserSNRStatusOnAsync)}: No content");
            }

            var deserializedJSONObject = new DeserializeJSONObject<SchemaSNR>(content);

            // As with DND, SNR on with a code other than 200 returns false.
            if (deserializedJSONObject.JSONSchema.Code == ServerSuccessCode && deserializedJSONObject.JSONSchema.SNRStatus)
            {
                return true;
            }

            return false;
        }

        public static SchemaCallContent GetLongestCallContent(Dictionary<string, SchemaCallContent> calls)
        {
            // Null throws ArgumentException; an empty dictionary passes this check, and Max then
            // throws InvalidOperationException because the sequence has no elements.
            if (calls == null)
            {
                throw new ArgumentException($"{nameof(GetLongestCallContent)}: calls should not be empty");
            }

            SchemaCallContent result = new SchemaCallContent();

            int maxDuration = calls.Values.Max(c => c.Duration);

            // When several calls share the longest duration, the first one in the dictionary's
            // enumeration order is returned.
            result = calls.Values.FirstOrDefault(c => c.Duration == maxDuration);

            return result;
        }

        /// <summary>
        /// Precedence: a non-empty username is returned as given; an empty number gives "Unknown";
        /// otherwise a matching extension name beats a matching contact name, and with neither
        /// match the trimmed number itself is returned.
        /// </summary>
        public static string GetUsernameFromContactsSchema(SchemaExtensionsAndContacts schemaExtensionsAndContacts, string phoneNumber, string username)
        {
            if (!string.IsNullOrEmpty(username))
            {
                return username;
            }

            if (string.IsNullOrEmpty(phoneNumber))
            {
                return ("Unknown");
            }

            // Lookups compare against TrimmedNumbers keys and TrimmedPhoneNumber, so the input is
            // trimmed the same way first.
            phoneNumber = TrimPhoneNumber(phoneNumber);

            var finalUsername = "Unknown";

            var contactName = schemaExtensionsAndContacts.Contacts.Where(c => c.Value.TrimmedNumbers.ContainsKey(phoneNumber)).Select(c => c.Key).FirstOrDefault();

            if (contactName != null)
            {
                finalUsername = contactName;
            }

            // FirstOrDefault on a dictionary returns a default KeyValuePair when nothing matches,
            // which is why the next check tests Key for null.
            var result = schemaExtensionsAndContacts.Extensions.FirstOrDefault(e => e.Value.TrimmedPhoneNumber == phoneNumber);

            // An extension match overrides a contact match already found, so a number present in
            // both shows the extension's name.
            if (result.Key != null)
            {
                finalUsername = result.Value.Name;
            }
            else if (contactName == null)
            {
                // Reached only when neither list matches. For example, "0041791234567" with no
                // matches returns "41791234567".
                finalUsername = phoneNumber;
            }

            return finalUsername;
        }

        public static string GetLoggedUsername()
        {
            var loggedUsername = string.Empty;
            try
            {
                // A failure reading the user name is logged, and the method returns an empty
                // string.
                loggedUsername = Environment.UserName;
            }
            catch (Exception ex)
            {
                logger.Error(ex, $"{ex.Message}");
            }

            return loggedUsername;
        }

        /// <summary>
        /// Downloads user settings from the server
        /// </summary>
        public static async Task<SchemaWindowsLoggedUser> GetWindowsLoggedUserSettings()
        {
            // The downloaded body is reduced with SubstringExtensions.Between using "[" and "]",
            // and a null result counts as no content. ConfigureAwait(true) resumes on the captured
            // context.
            var jsonContent = SubstringExtensions.Between(await DownloadWindowsLoggedUserJSONFileAsync(RequestedUrls.CreateWindowsLoggedUserRequestedUrl()).ConfigureAwait(true), "[", "]");

            if (jsonContent == null)
            {
                throw new Exception($"{nameof(GetWindowsLoggedUserSettings)}: No content");
            }

            var deserializedJSONObject = new DeserializeJSONObject<SchemaWindowsLoggedUser>(jsonContent);

            var userSettings = deserializedJSONObject.JSONSchema;

            // Extension and Password are both required, so the caller gets settings with both
            // values or an exception.
            if (string.IsNullOrEmpty(userSettings.Extensions.Extension))
            {
                throw new Exception($"{nameof(GetWindowsLoggedUserSettings)}: Extension is empty");
            }
            if (string.IsNullOrEmpty(userSettings.Extensions.Password))
            {
                throw new Exception($"{nameof(GetWindowsLoggedUserSettings)}: Password is empty");
            }

            return userSettings;
        }
        #endregion Methods

        #region Utilities

        #region JSON file names

        /// <summary>
        /// Names of the files that FileManager writes and reloads for contacts and contact tabs.
        /// </summary>
        public const string ContactsFilename = "melnodex_contacts.json";
        public const string ContactsTabsFilename = "melnodex_contacts_tabs.json";

        public const string AllAvailableContactsTabName = "AllAvailableContacts";

        #endregion JSON file names

        #region Client and Server communication

        // Server
        public const string MainEndpointAddressURI = "net.pipe://mixpbxhotdialer/autohotkey/IPCAutoHotKeyManager";

        #endregion Client and Server communication

        #endregion Utilities
    }
}
