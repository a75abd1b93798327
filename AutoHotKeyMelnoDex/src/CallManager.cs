/*
 * Polls a call statistics JSON once a second and turns the current user's call state into call
 * popup windows. StartCallManagerAsync downloads the JSON, rebuilds SchemaJSONPresence and, if
 * window notifications are on, hands it to SearchCallStatisticsToken. That method finds the user's
 * extension and either opens an outgoing or incoming window through CheckCallList or closes both
 * windows. CallManagerWindows owns every window; this class only tracks flags.
 * isCallManagerRunning, isCallInProgress and IsRemoteServerOnline carry state between loop
 * iterations, and StopCallManager ends the loop only at its next condition check.
 */
namespace AutoHotKeyMelnoDex
{
    using AutoHotKeyLibrary;
    using System;
    using System.Collections.Generic;
    using AutoHotKeyMelnoDex.Views;
    using NLog;
    using System.Net;
    using System.Threading.Tasks;

    public class CallManager : ICallManager
    {
        /// <summary>
        /// Incremented only by the parameterless constructor and logged on every loop iteration; it
        /// is shared by all instances.
        /// </summary>
        public static int instanceCount = 0;

        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Matched with Contains, so any call type that includes this text counts as outgoing; the
        /// incoming type is matched exactly.
        /// </summary>
        private const string PhoneCallTypeOutgoing = "out";

        private const string PhoneCallTypeIncoming = "incoming";

        /// <summary>
        /// Contacts used to swap the caller or callee name for a contact name;
        /// StartCallManagerAsync reloads it after refreshing the contact file.
        /// </summary>
        private DeserializeJSONObject<SchemaExtensionsAndContacts> _schemaExtensionsAndContacts;

        /// <summary>
        /// Set when a call window is opened; while true, CheckCallList ignores new call entries. It
        /// is cleared only when the user's extension reports zero calls.
        /// </summary>
        private bool isCallInProgress;

        private bool isCallManagerRunning;

        /// <summary>
        /// When false, the loop still downloads and rebuilds presence but never opens or closes
        /// call windows.
        /// </summary>
        private bool _isWindowNotificationOn = true;

        private CallManagerWindows callManagerWindows = new CallManagerWindows();

        public CallManager()
        {
            logger.Info("CallManager constructor called");
            // The registry is read here only, so a later change takes effect only when
            // UpdateWindowNotificationStatus is called again.
            UpdateWindowNotificationStatus();
            instanceCount++;
            logger.Debug("CallManager number of instances: " + instanceCount);
        }

        /// <summary>
        /// Builds presence from jsonFile and runs one token search at once. It skips the registry
        /// read and the instance count, so notifications stay at their initial true value. A
        /// non-empty contactsJSONFileContent replaces the FileManager contacts content.
        /// </summary>
        public CallManager(string jsonFile, string contactsJSONFileContent = null)
        {
            logger.Info("CallManager is called");

            if (String.IsNullOrEmpty(jsonFile))
            {
                throw new ArgumentException("CallManager: jsonFile can not be empty");
            }

            if (isCallManagerRunning == true)
            {
                logger.Info("CallManager is already running");
                return;
            }

            string contactsJSONFIle = FileManager.ContactsJSONContent;

            if (!String.IsNullOrEmpty(contactsJSONFileContent))
            {
                contactsJSONFIle = contactsJSONFileContent;
            }

            _schemaExtensionsAndContacts = new DeserializeJSONObject<SchemaExtensionsAndContacts>(contactsJSONFIle);

            SchemaJSONPresence = new DeserializeJSONPresence(jsonFile);
            SearchCallStatisticsToken();
        }

        /// <summary>
        /// Holds the last successful download for all instances; after a failed download it keeps
        /// the previous content.
        /// </summary>
        public static string CallStatisticsJSONfile { get; private set; } = string.Empty;

        public string FoundUsername { get; private set; } = string.Empty;

        public bool IsIncomingCallTokenFound { get; private set; } = false;

        public bool IsOutgoingCallTokenFound { get; private set; } = false;

        /// <summary>
        /// Starts as true, so the first failed download shows the offline window.
        /// </summary>
        public bool IsRemoteServerOnline { get; private set; } = true;

        public DeserializeJSONPresence SchemaJSONPresence { get; private set; }

        public void UpdateWindowNotificationStatus()
        {
            string windowNotificationStatus = RegistrySettings.GetRegistryWindowNotificationOption();

            // Only the exact string "1" turns notifications on; any other value, including null,
            // turns them off.
            if (windowNotificationStatus == "1")
            {
                logger.Info("Show windowNotification is turned on in registry settings");
                _isWindowNotificationOn = true;
                return;
            }

            logger.Info("Show windowNotification is turned off in registry settings");
            _isWindowNotificationOn = false;
        }

        public void StopCallManager()
        {
            logger.Info("Stopping CallManager");
            // Nothing is cancelled; the loop sees the flag after its current delay finishes and
            // then exits.
            isCallManagerRunning = false;
        }

        public async Task StartCallManagerAsync()
        {
            logger.Info("StartCallManagerAsync is called");

            if (isCallManagerRunning == true)
            {
                logger.Info("CallManager is already running");
                return;
            }

            string callManagerStatus = RegistrySettings.GetRegistryCallManagerStatus();

            // Any registry value other than "1" leaves the manager stopped, and later calls to
            // this method check the value again.
            if (callManagerStatus != "1")
            {
                logger.Info("CallManager is turn off in registry settings");
                return;
            }

            // A failed contact update is only logged; the manager still starts with whatever
            // content FileManager holds.
            bool isUpdateSuccessful = await Utilities.UpdatingContactListFileAsync();
            if (!isUpdateSuccessful)
            {
                logger.Error("CallManager contacts are not updated");
            }

            string contactsJSONFIle = FileManager.ContactsJSONContent;
            _schemaExtensionsAndContacts = new DeserializeJSONObject<SchemaExtensionsAndContacts>(contactsJSONFIle);

            logger.Info("Starting CallManager");
            isCallManagerRunning = true;

            while (isCallManagerRunning == true)
            {
                // Reset on every iteration, so it is non-null only when this iteration's download
                // threw a WebException; other exception types leave the loop.
                WebException lastException = null;
                try
                {
                    CallStatisticsJSONfile = await Utilities.DownloadCallStatisticsJSONFileAsync();
                    lastException = null;
                }
                catch (WebException ex)
                {
                    lastException = ex;
                }

                if (lastException != null)
                {
                    // The status window is created only on the switch from online to offline, so
                    // repeated failures do not stack windows; the method retries every 2 seconds.
                    if(this.IsRemoteServerOnline == true)
                    {
						String statusMessage = Utilities.HandleWebExceptionMessage(lastException);

						logger.Error(lastException, statusMessage);

						this.callManagerWindows.CreateServerStatusWindow(statusMessage, false);
                        this.IsRemoteServerOnline = false;
	                }

					await Task.Delay(2000);
                    continue;
				}
                else
                {

                    // On recovery, the offline window is closed and a success window is shown; on
                    // an unbroken run of successes this branch is skipped.
                    if (this.IsRemoteServerOnline == false)
                    {
                        this.callManagerWindows.CloseServerStatusWindow();
                        this.callManagerWindows.CreateServerStatusWindow("Connection is successful", true);
                    }

                    this.IsRemoteServerOnline = true;
                }

                // Presence is rebuilt on every successful poll, even when notifications are off,
                // so SchemaJSONPresence always reflects the last download.
                SchemaJSONPresence = new DeserializeJSONPresence(CallStatisticsJSONfile);

                if (_isWindowNotificationOn == true)
                {
                    SearchCallStatisticsToken();
                }

                logger.Info("StartCallManagerAsync while; instanceCount: " + instanceCount);

                await Task.Delay(1000);
            }

			logger.Info("CallManager stopped");
        }

        /// <summary>
        /// The key comes from RegistrySettings.GetUsernameAndExtension. If that key is missing,
        /// nothing changes and any open call window stays open. One or more calls go to
        /// CheckCallList. An empty call list resets all call flags and closes both call windows.
        /// </summary>
        private void SearchCallStatisticsToken()
        {
            if (SchemaJSONPresence == null)
            {
                logger.Error("_deserializeJSONExtensions is null");
                return;
            }

            var usernameValue = RegistrySettings.GetUsernameAndExtension();

            var userDescription = SchemaJSONPresence.PresenceExtensions.Extensions;

            bool isUsernameFound = userDescription.ContainsKey(usernameValue);
            if (isUsernameFound == true)
            {
                var schemascalls = userDescription[usernameValue];

                if (schemascalls.Calls.Count > 0)
                {
                    logger.Debug("Call token found - call in progress");

                    var callList = schemascalls.Calls;
                    CheckCallList(callList);
                }
                else
                {
                    logger.Debug("Call token not found;");
                    isCallInProgress = false;
                    IsIncomingCallTokenFound = false;
                    IsOutgoingCallTokenFound = false;

                    this.callManagerWindows.CloseIncomingCallWindow();
                    this.callManagerWindows.CloseOutgoingCallWindow();
                }
            }
            else
            {
                logger.Debug("Could not find extention content");
            }
        }

        /// <summary>
        /// The caller only passes a non-empty list, so the throw guards direct use. Only the first
        /// enumerated entry is examined, because of the break. That entry is tested as outgoing and
        /// then as incoming, so at most one of the two windows opens for it.
        /// </summary>
        private void CheckCallList(Dictionary<string, SchemaCallContent> callList)
        {
            if (callList.Count == 0)
            {
                logger.Error("Call list can not be empty");
                throw new ArgumentException("Call list can not be empty");
            }

            if (isCallInProgress == true)
            {
                logger.Debug("CallInProgress");
                return;
            }

            try
            {
                foreach (var callDescription in callList)
                {
                    CheckForOutgoingCall(callDescription);
                    CheckForIncomingCall(callDescription);
                    break;
                }
            }
            catch (InvalidOperationException lastException)
            {
                // The inner message is appended straight after the text, without a separator.
                throw new InvalidOperationException("Invalid operation" + lastException.Message);
            }
        }

        /// <summary>
        /// Returns without effect unless the call type contains "out". If Called.Number is null,
        /// the name stays empty and a null number goes to the contact lookup. A found call opens
        /// the outgoing window and marks the call as in progress.
        /// </summary>
        private void CheckForOutgoingCall(KeyValuePair<string, SchemaCallContent> callDescription)
        {
            string callType = callDescription.Value.CallType;
            string number = string.Empty;
            string name = string.Empty;

            bool isCallTypeOutgoingFound = callType.Contains(PhoneCallTypeOutgoing);
            if (isCallTypeOutgoingFound == true)
            {
                number = callDescription.Value.Called.Number;

                if (number != null)
                {
                    name = callDescription.Value.Called.Name;
                    number = Utilities.TrimPhoneNumber(number);
                }
            }
            else
            {
                return;
            }

            // The contacts lookup may replace the name from the call data; it receives the trimmed
            // number.
            name = Utilities.GetUsernameFromContactsSchema(_schemaExtensionsAndContacts.JSONSchema, number, name);

            logger.Debug("Outgoing call user: " + name + "; " + "Number: " + number);

            // CallManagerWindows skips creation when an outgoing window is already open, but the
            // flags below are set either way.
            this.callManagerWindows.CreateOutgoingCallWindow(name, number);

            IsOutgoingCallTokenFound = true;
            FoundUsername = name;
            isCallInProgress = true;
		}

        private void CheckForIncomingCall(KeyValuePair<string, SchemaCallContent> callDescription)
        {
            string callType = callDescription.Value.CallType;
            string number = string.Empty;
            string name = string.Empty;

            // An exact, case-sensitive comparison; for example "Incoming" would not match.
            if(callType == PhoneCallTypeIncoming)
            {
                name = callDescription.Value.Calling.Name;
                number = callDescription.Value.Calling.Number;
                // Unlike the outgoing path, a null Number is passed straight to TrimPhoneNumber.
                number = Utilities.TrimPhoneNumber(number);
            }
            else
            {
                return;
            }

            name = Utilities.GetUsernameFromContactsSchema(_schemaExtensionsAndContacts.JSONSchema, number, name);

            logger.Debug("Incoming call user: " + name + "; " + "Number: " + number);

            this.callManagerWindows.CreateIncomingCallWindow(name, number);

            IsIncomingCallTokenFound = true;
            FoundUsername = name;
            isCallInProgress = true;
        }
    }
}
