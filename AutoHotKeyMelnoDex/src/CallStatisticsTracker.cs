/*
 * Sets each contact's call status (stand-by, in call, do-not-disturb, or both) from a
 * call-statistics JSON. Two shared collections drive this: the contact list and the
 * extension-to-name map. Each extension in the JSON is translated to a name, and the contact with
 * that name gets the status. Every extension changed this way is remembered, so the next pass can
 * return it to StandBy before new statuses are applied. UpdateContactsWindowStatusAsync repeats
 * that pass while it polls CallManager for the file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using System.Threading.Tasks;
using AutoHotKeyLibrary;

namespace AutoHotKeyMelnoDex {
    public class CallStatisticsTracker {
        static Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Holds extensions whose contact was moved away from StandBy since the last reset; as a
        /// set, it stores an extension only once even when it changes again.
        /// </summary>
        HashSet<string> changedStatusExtensions = new HashSet<string>();
        private List<Contact> _contactsDBFile = new List<Contact>();
        private Dictionary<string, SchemaExtensionContent> _extentionNamesDBFile = new Dictionary<string, SchemaExtensionContent>();

        /// <summary>
        /// Replaces the list that the polling loop updates; the loop refuses to start if this list
        /// or the extension map is empty.
        /// </summary>
        public List<Contact> ContactList {
            set { _contactsDBFile = value; }
        }

        public Dictionary<string, SchemaExtensionContent> ExtentionNames {
            set { _extentionNamesDBFile = value; }
        }        

        public List<Contact> SearchCallStatisticsJSONFile(string jsonFile) {
            var schemaSettings = new DeserializeJSONExtensionsAndContacts();
            // Both collections are reloaded here, so anything given through the setters is
            // replaced before the JSON is applied.
            _contactsDBFile = CallUtilities.GetContactList();
            _extentionNamesDBFile = schemaSettings.SchemaMixPbx.Extensions;
            SearchCallStatisticsToken(jsonFile);
            return _contactsDBFile;
        }

        public async Task UpdateContactsWindowStatusAsync(TaskCallManagerIPCCallBack taskCallManagerCallBack) {
            if (_contactsDBFile.Count == 0 || _extentionNamesDBFile.Count == 0) {
                taskCallManagerCallBack.Invoke(false, "Call statistics tracker could not found contacts");
                return;
            }

            string CallStatisticsJSONfile = "";            
            int waitingAttemptsCounter = 0;
            // Each pass reads the file name anew. An empty name resets statuses and retries after
            // one second, and ten empty reads in total end the loop with a failure callback. A
            // non-empty name resets, reapplies the JSON, reports success and waits two seconds, so
            // otherwise the loop runs without end.
            while (true) {
                if (waitingAttemptsCounter == 10) {
                    logger.Error("Update contact status failed: (waiting 10 times failure)");
                    taskCallManagerCallBack?.Invoke(false, "(waiting 10 times failure)");
                    return;
                }
                CallStatisticsJSONfile = CallManager.CallStatisticsJSONfile;
                if (string.IsNullOrEmpty(CallStatisticsJSONfile)) {
                    logger.Error("Update contact status failed: (waiting to start)");
                    ResetContactsStatus();
                    taskCallManagerCallBack?.Invoke(false, " waiting " + waitingAttemptsCounter + " times");                    
                    await Task.Delay(1000);
                    waitingAttemptsCounter++;
                } else {
                    ResetContactsStatus();
                    SearchCallStatisticsToken(CallStatisticsJSONfile);
                    taskCallManagerCallBack?.Invoke(true, "Success");                    
                    await Task.Delay(2000);
                }
            }
        }

        private void ResetContactsStatus() {
            foreach (string changedStatusExtension in changedStatusExtensions) {
                // FirstOrDefault over a dictionary yields a default pair with a null Key when
                // nothing matches, which is why the Key is tested rather than the pair.
                var foundExtentionName = _extentionNamesDBFile.FirstOrDefault(e => e.Key == changedStatusExtension);
                if (foundExtentionName.Key != null) {
                    string username = foundExtentionName.Value.Name;
                    var foundContact = _contactsDBFile.FirstOrDefault(c => c.Name == username);
                    foundContact.CallType = CallType.StandBy;
                }
            }
            changedStatusExtensions.Clear();
        }

        private void SearchCallStatisticsToken(string jsonFile) {
            var schemaMixPbx = new DeserializeJSONExtensions(jsonFile);            
            foreach (var jsonExtension in schemaMixPbx.SchemaExtensions.Extensions) {
                try {                    
                    string number = jsonExtension.Key;
                    // DND together with an active call is checked first and ends this extension's
                    // handling with continue, so the two checks below run only when at most one of
                    // the flags holds.
                    if (jsonExtension.Value.DND && (jsonExtension.Value.Calls != null)) {
                        logger.Debug(number + " in call and DND; ");
                        ChangeContactStatus(number, CallType.InProgressAndDND);
                        continue;
                    }

                    if (jsonExtension.Value.DND) {
                        ChangeContactStatus(number, CallType.DND);
                    }

                    if (jsonExtension.Value.Calls != null) {
                        logger.Debug(number + " in call; ");
                        ChangeContactStatus(number, CallType.InProgress);
                    }
                } catch (Exception exc) {
                    logger.Error(exc, nameof(SearchCallStatisticsToken));
                }
            }            
        }

        private void ChangeContactStatus(string jsonExtension, CallType callType) {            
            var foundExtentionName = _extentionNamesDBFile.FirstOrDefault(e => e.Key == jsonExtension);
            if (foundExtentionName.Key != null) {
                string username = foundExtentionName.Value.Name;
                var foundContact = _contactsDBFile.FirstOrDefault(c => c.Name == username);
                foundContact.CallType = callType;
                // Recording the extension lets ResetContactsStatus put this contact back to
                // StandBy on the next pass.
                changedStatusExtensions.Add(jsonExtension);
            }
        }
    }
}
