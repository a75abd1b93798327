/*
 * Maps a snapshot of extension presence onto the ContactModel list shown in the contacts window.
 * FindContactsStatus loads the contacts file, builds the model list and applies one presence
 * input. UpdateContactsWindowStatusAsync then polls CallManager once a second and reapplies its
 * current presence data. It stops when IsCallStatisticsTrackerRunning turns false or after ten
 * failed waits in a row. Each pass runs UpdateDisplayedContacts, which first resets the contacts
 * matched on the previous pass. It then finds each extension's contact by name and updates SNR,
 * DND and forwarding, plus the state, duration, type, party and background of that contact's
 * longest call.
 */
namespace AutoHotKeyMelnoDex
{
    using AutoHotKeyLibrary;
    using Autofac;
    using NLog;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Threading.Tasks;

    public class ContactsStatusTracker
    {
        /// <summary>
        /// Prefix shown before a forwarding target in CallingContent.
        /// </summary>
        public const char DownwardsArrow = '⮡';

        /// <summary>
        /// Incremented by each constructor call and written to the debug log.
        /// </summary>
        public static int instanceCount = 0;
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        private IList<ContactModel> _contactsModel = new List<ContactModel>();
        /// <summary>
        /// Contacts matched in the latest UpdateDisplayedContacts pass. ResetPresenceContacts
        /// clears their call fields at the start of the next pass.
        /// </summary>
        private List<ContactModel> _contactsToReset = new List<ContactModel>();
        /// <summary>
        /// Fixed culture, so the call duration text does not depend on the machine's settings.
        /// </summary>
        private readonly CultureInfo _cultureInfo = new CultureInfo("en-US", false);

        /// <summary>
        /// Replaced by FindContactsStatus. Its Extensions map extension keys to the names used to
        /// find contacts.
        /// </summary>
        public SchemaExtensionsAndContacts SchemaExtensionsAndContacts { get; set; } = new SchemaExtensionsAndContacts();

        /// <summary>
        /// Clearing this ends the polling loop after its current pass, and the loop then returns
        /// true.
        /// </summary>
        public bool IsCallStatisticsTrackerRunning { get; set; } = true;

        public ContactsStatusTracker()
        {
            logger.Info("CallStatisticsTracker constructor called");
            ++instanceCount;
            logger.Debug("CallStatisticsTracker number of instances: " + instanceCount);
        }

        /// <summary>
        /// Write-only. It replaces the list that later passes update; FindContactsStatus replaces
        /// it as well.
        /// </summary>
        public IList<ContactModel> ContactsModel { set { _contactsModel = value; } }

        /// <summary>
        /// Returns the same list instance that later polling passes keep updating, so bound views
        /// see the changes. An empty argument throws before anything is loaded.
        /// </summary>
        public IList<ContactModel> FindContactsStatus(string jsonPresenceFile)
        {
            if (string.IsNullOrEmpty(jsonPresenceFile))
            {
                throw new ArgumentException("ContactsStatusTracker: jsonFile can not be empty");
            }

            FileManager.LoadAllFiles();
            var extractedContactsJSONContent = FileManager.ContactsJSONContent;
            var deserializeJSONObject = new DeserializeJSONObject<SchemaExtensionsAndContacts>(extractedContactsJSONContent);
            SchemaExtensionsAndContacts = deserializeJSONObject.JSONSchema;
            // GetContactList loads the files again itself. Its result replaces any list set
            // through ContactsModel.
            _contactsModel = Helpers.GetContactList();

            var jsonPresenceContent = new DeserializeJSONPresence(jsonPresenceFile);
            var presenceContactsDictionary = jsonPresenceContent.PresenceExtensions.Extensions;

            UpdateDisplayedContacts(presenceContactsDictionary);

            return _contactsModel;
        }

        /// <summary>
        /// Returns false at once when there are no contacts or no extensions. It also returns false
        /// after ten consecutive failed waits. It returns true only once
        /// IsCallStatisticsTrackerRunning is false. Every pass reports through the callback, and it
        /// reports true only after a successful update.
        /// </summary>
        public async Task<bool> UpdateContactsWindowStatusAsync(ViewModels.TaskCallManagerIPCCallBack taskCallManagerCallBack)
        {
            if (_contactsModel.Count == 0 || SchemaExtensionsAndContacts.Extensions.Count == 0)
            {
                taskCallManagerCallBack?.Invoke(false, "Call statistics tracker could not found contacts");
                return false;
            }

            string jsonPresaneContent = string.Empty;
            var waitingAttemptsCounter = 0;
            while (IsCallStatisticsTrackerRunning)
            {
                // The counter is shared by all three wait reasons and reset after a success, so ten
                // failed seconds in a row end the loop.
                if (waitingAttemptsCounter == 10)
                {
                    logger.Error($"Update contact status failed: (waiting 10 times failure)");
                    taskCallManagerCallBack?.Invoke(false, "(waiting 10 times failure)");
                    return false;
                }
                // An empty statistics string means no data yet. The loop waits a second and counts
                // a failure.
                jsonPresaneContent = CallManager.CallStatisticsJSONfile;

                if (string.IsNullOrEmpty(jsonPresaneContent))
                {
                    logger.Error($"Update contact status failed: (waiting to start)");
                    taskCallManagerCallBack?.Invoke(false, $" waiting {waitingAttemptsCounter} times");
                    await Task.Delay(1000);
                    ++waitingAttemptsCounter;
                    continue;
                }

                // CallManager is resolved from App.AutofacContainer. An offline server or an
                // invalid presence format each cost a one-second wait and a counted failure, just
                // like missing data.
                using (var scope = App.AutofacContainer.BeginLifetimeScope())
                {
                    var callManager = App.AutofacContainer.Resolve<CallManager>();

                    if (!callManager.IsRemoteServerOnline)
                    {
                        logger.Error("UpdateContactsWindowStatusAsync: IsRemoteServerOnline");
                        taskCallManagerCallBack?.Invoke(false, " Remote server is offline");
                        await Task.Delay(1000);
                        ++waitingAttemptsCounter;
                        continue;
                    }

                    if (!callManager.SchemaJSONPresence.IsValidJSONFormat)
                    {
                        logger.Error("UpdateContactsWindowStatusAsync: IsValidExtensionFile");
                        taskCallManagerCallBack?.Invoke(false, " Could not read extentions");
                        await Task.Delay(1000);
                        ++waitingAttemptsCounter;
                        continue;
                    }
                }

                // A successful update resets the failure counter, so only ten failures in a row
                // end the loop. The one-second delay below sets the polling rate.
                FindContactsStatusTokens();
                waitingAttemptsCounter = 0;

                taskCallManagerCallBack?.Invoke(true, Properties.Resources.Success);
                await Task.Delay(1000);
            }
            return true;
        }

        /// <summary>
        /// Reads the presence map from CallManager's current SchemaJSONPresence, not from the
        /// statistics string checked in the loop.
        /// </summary>
        private void FindContactsStatusTokens()
        {
            Dictionary<string, SchemaCalls> presenceContactsDictionary;
            using (var scope = App.AutofacContainer.BeginLifetimeScope())
            {
                var callManager = App.AutofacContainer.Resolve<CallManager>();
                presenceContactsDictionary = callManager.SchemaJSONPresence.PresenceExtensions.Extensions;
            }

            UpdateDisplayedContacts(presenceContactsDictionary);
        }

        /// <summary>
        /// Clears only the call fields of the previous pass's contacts. DND, SNR, CallingContent
        /// and ForwardNumber stay, and UpdateDisplayedContacts sets them again for every contact it
        /// still matches. A contact missing from the new snapshot therefore loses its call colour
        /// but keeps its flags.
        /// </summary>
        private void ResetPresenceContacts()
        {
            foreach (var contactForUpdate in _contactsToReset)
            {
                contactForUpdate.CallDurationSeconds = 0;
                contactForUpdate.CallDuration = string.Empty;
                contactForUpdate.ContactBackground = ContactModel.WhiteColor;
                contactForUpdate.ContactCallType = ContactModel.CallType.None;
                contactForUpdate.CallChannelState = ContactModel.ChannelState.None;
            }

            // Started afresh, so the next reset covers only contacts matched in this pass.
            _contactsToReset = new List<ContactModel>();
        }

        private void UpdateDisplayedContacts(Dictionary<string, SchemaCalls> JSONPresenceContent)
        {
            ResetPresenceContacts();
            var isContactNameFirst = RegistrySettings.IsContactNameFirst();
            var isContactNameOnly = RegistrySettings.IsContactNameOnly();

            // An exception for one extension is logged, and the loop moves on, so one bad entry
            // does not stop the rest of the pass.
            foreach (var trackerExtention in JSONPresenceContent)
            {
                try
                {
                    var trackerExtentionName = trackerExtention.Key;
                    // FirstOrDefault over a dictionary yields a default pair with a null Key when
                    // nothing matches. The null check below relies on this.
                    var extensionContact = SchemaExtensionsAndContacts.Extensions.FirstOrDefault(e => e.Key == trackerExtentionName);

                    var contactForupdate = new ContactModel(isContactNameFirst, isContactNameOnly);

                    if (extensionContact.Key != null)
                    {
                        var username = extensionContact.Value.Name;
                        // Takes the first contact whose Name equals the extension's Name.
                        // Extensions without such a contact, and unknown extension keys, are
                        // skipped.
                        contactForupdate = _contactsModel.FirstOrDefault(c => c.Name == username);
                        if (contactForupdate == null)
                        {
                            continue;
                        }

                        // Recorded before the updates below, so the contact is reset next pass
                        // even if one of them throws.
                        _contactsToReset.Add(contactForupdate);
                    }
                    else
                    {
                        continue;
                    }

                    UpdateContactSNRStatus(contactForupdate, trackerExtention);
                    UpdateContactDNDStatus(contactForupdate, trackerExtention);
                    // Forwarding sets CallingContent first. If the contact is in an incoming or
                    // outgoing call, UpdateCalledInfo then overwrites it with the other party.
                    UpdateContactForwardNumber(contactForupdate, trackerExtention.Value.Forwards.Target);

                    var extensionSchemaCalls = trackerExtention.Value.Calls;
                    CheckContactForCalls(contactForupdate, extensionSchemaCalls);
                }
                catch (Exception e)
                {
                    logger.Error(e, "SearchCallStatisticsToken");
                }
            }
        }

        /// <summary>
        /// Only the longest call is shown. Channel state and duration must be set before
        /// SetContactBackgroundInCall reads them. Call type must be set before UpdateCalledInfo
        /// chooses which party to show.
        /// </summary>
        private void CheckContactForCalls(ContactModel contactForUpdate, Dictionary<string, SchemaCallContent> callsContent)
        {
            if (callsContent.Count > 0)
            {
                logger.Debug(contactForUpdate.Name + " in call; ");
                var longestCallContent = Utilities.GetLongestCallContent(callsContent);
                UpdateCallChannelState(contactForUpdate, longestCallContent);
                UpdateContactCallDuration(contactForUpdate, longestCallContent.Duration);
                UpdateContactCallType(contactForUpdate, longestCallContent);
                UpdateCalledInfo(contactForUpdate, longestCallContent);
                contactForUpdate.SetContactBackgroundInCall();
            }
            else
            {
                // Clearing runs only when duration text is present. An idle contact with empty
                // text keeps its current background, such as the DND colour set just before.
                if (string.IsNullOrEmpty(contactForUpdate.CallDuration) == false)
                {
                    contactForUpdate.CallDurationSeconds = 0;
                    contactForUpdate.CallDuration = string.Empty;
                    contactForUpdate.ContactBackground = ContactModel.WhiteColor;
                    contactForUpdate.ContactCallType = ContactModel.CallType.None;
                    contactForUpdate.CallChannelState = ContactModel.ChannelState.None;
                }
            }
        }

        /// <summary>
        /// An outgoing call shows the called party and an incoming call the calling party, both
        /// looked up in the contacts schema. With CallType.None, CallingContent keeps the
        /// forwarding text.
        /// </summary>
        private void UpdateCalledInfo(ContactModel contactForUpdate, SchemaCallContent call)
        {
            if (contactForUpdate.ContactCallType == ContactModel.CallType.Outgoing)
            {
                var callingNumber = call.Called.Number;
                var callingName = call.Called.Name;
                contactForUpdate.CallingContent = Utilities.GetUsernameFromContactsSchema(SchemaExtensionsAndContacts, callingNumber, callingName);
            }
            if (contactForUpdate.ContactCallType == ContactModel.CallType.Incoming)
            {
                var callingNumber = call.Calling.Number;
                var callingName = call.Calling.Name;
                contactForUpdate.CallingContent = Utilities.GetUsernameFromContactsSchema(SchemaExtensionsAndContacts, callingNumber, callingName);
            }
        }

        private void UpdateCallChannelState(ContactModel contactForUpdate, SchemaCallContent call)
        {
            // Any value other than lowercase "ringing" or "up" maps to None. For an incoming call,
            // None leaves the background as it was.
            switch (call.ChannelState)
            {
                case "ringing":
                    contactForUpdate.CallChannelState = ContactModel.ChannelState.Ringing;
                    return;

                case "up":
                    contactForUpdate.CallChannelState = ContactModel.ChannelState.Up;
                    return;

                default:
                    contactForUpdate.CallChannelState = ContactModel.ChannelState.None;
                    return;
            }
        }

        private void UpdateContactCallType(ContactModel contactForUpdate, SchemaCallContent call)
        {
            // Exact "incoming" maps to Incoming, any other value containing "out" maps to
            // Outgoing, and everything else stays None. A null CallType throws at Contains, and
            // the exception reaches the handler in UpdateDisplayedContacts.
            contactForUpdate.ContactCallType = ContactModel.CallType.None;

            if (call.CallType == "incoming")
            {
                contactForUpdate.ContactCallType = ContactModel.CallType.Incoming;
                return;
            }

            var isOutgoing = call.CallType.Contains("out");
            if (isOutgoing)
            {
                contactForUpdate.ContactCallType = ContactModel.CallType.Outgoing;
            }
        }

        private void UpdateContactDNDStatus(ContactModel contactForUpdate, KeyValuePair<string, SchemaCalls> trackerExtention)
        {
            // DND is cleared only when it is set, so an idle contact's background is not rewritten
            // to white on every pass.
            if (trackerExtention.Value.DND == true)
            {
                contactForUpdate.DND = true;
                return;
            }
            if (contactForUpdate.DND)
            {
                contactForUpdate.DND = false;
            }
        }

        private void UpdateContactForwardNumber(ContactModel contactForUpdate, string forwardNumber)
        {
            if (string.IsNullOrEmpty(forwardNumber) == false)
            {
                // DownwardsArrow followed by two spaces, so "100" shows as "⮡  100".
                var unicodeSymbol = DownwardsArrow;
                var spaceSymbol = " ";
                var delimeter = spaceSymbol + spaceSymbol;
                var callwarding = unicodeSymbol + delimeter + forwardNumber;
                contactForUpdate.CallingContent = callwarding;
                contactForUpdate.ForwardNumber = forwardNumber;
            }
            else
            {
                // With no forward target, CallingContent is cleared but ForwardNumber keeps its
                // last value.
                contactForUpdate.CallingContent = string.Empty;
            }
        }

        private void UpdateContactCallDuration(ContactModel contactForUpdate, int longestCallDuration)
        {
            // The exception reaches the handler in UpdateDisplayedContacts. The channel state is
            // already updated, but call type, party and background keep their old values for this
            // pass.
            if (longestCallDuration < 0)
            {
                throw new ArgumentException("Contact call duration can not be negative");
            }

            contactForUpdate.CallDurationSeconds = longestCallDuration;
            TimeSpan callDurationTimeSpan = TimeSpan.FromSeconds(longestCallDuration);
            // Hours are not zero-padded and whole days are dropped. For example, 3725 seconds
            // gives "1:02:05" and 90061 seconds gives "1:01:01".
            string shortDuration = callDurationTimeSpan.ToString(@"h\:mm\:ss", _cultureInfo);
            contactForUpdate.CallDuration = shortDuration;
        }

        private void UpdateContactSNRStatus(ContactModel contactForUpdate, KeyValuePair<string, SchemaCalls> trackerExtention)
        {
            // Any mode other than Inactive is stored as Active. Inactive is written only over
            // Active, so an already inactive contact's border is not rewritten each pass.
            if (trackerExtention.Value.SNR == SchemaCalls.SNRMode.Inactive)
            {
                if (contactForUpdate.SNR == SchemaCalls.SNRMode.Active)
                {
                    contactForUpdate.SNR = SchemaCalls.SNRMode.Inactive;
                }
            }
            else
            {
                contactForUpdate.SNR = SchemaCalls.SNRMode.Active;
            }
        }
    }
}
