/*
 * Wraps call and hang-up requests from Utilities with completion callbacks and server notification
 * windows, and builds the contact list from the extensions-and-contacts schema. Each request
 * reports true to its callback once the request returns, and false plus a notification window when
 * a WebException is thrown.
 */
using System.Threading.Tasks;
using NLog;
using System.Net;
using AutoHotKeyLibrary;
using System.Collections.Generic;

namespace AutoHotKeyMelnoDex {
    public class CallUtilities {
        public static async Task<bool> SendUserCallAsync(string phoneNumber, TaskCallCompletedCallBack taskCallCompletedCallBack) {
            bool isUserAnswered = false;
            try {                
                isUserAnswered = await Utilities.CreateUserCallAsync(phoneNumber);
                // The callback gets true even when the returned flag is false; it signals only
                // that no WebException occurred.
                taskCallCompletedCallBack?.Invoke(true);
            } catch (WebException exc) {
                taskCallCompletedCallBack?.Invoke(false);
                var notificationWindow = new ServerNotificationWindow(exc.Message);
                notificationWindow.Show();
                return false;
            }
            return isUserAnswered;
        }

        public static async Task<bool> SendUserHangupAsync(TaskHangupCompletedCallBack taskCompletedCallBack) {
            bool isUserHangup = false;
            try {
                isUserHangup = await Utilities.CreateUserHangupAsync();
                taskCompletedCallBack?.Invoke(true);
            } catch (WebException exc) {
                taskCompletedCallBack?.Invoke(false);
                var notificationWindow = new ServerNotificationWindow(exc.Message);
                notificationWindow.Show();
                return false;
            }
            return isUserHangup;
        }

        public static List<Contact> GetContactList() {
            Contact contacts;
            List<Contact> contactList = new List<Contact>();            
            var schema = new DeserializeJSONExtensionsAndContacts();
            // With no schema loaded, the result is an empty list rather than null.
            if (schema.SchemaMixPbx == null) {
                return contactList;
            }
            foreach (KeyValuePair<string, SchemaContactContent> item in schema.SchemaMixPbx.Contacts) {                
                string name = item.Key;
                string number = "";
                var value = item.Value;
                var numbers = new Dictionary<string, string>();
                numbers = value.Numbers;
                // Contacts without a Numbers map are left out of the list entirely.
                if (numbers != null) {
                    // Only the key enumerated last survives, so a contact whose numbers are "101"
                    // then "102" gets "102"; with an empty Numbers map the phone number stays "".
                    foreach (KeyValuePair<string, string> number_item in numbers) {
                        number = number_item.Key;
                    }                    
                    contacts = new Contact {
                        Name = name,
                        PhoneNumber = number,
                        CallType = CallType.StandBy
                    };
                    contactList.Add(contacts);
                }
            }
            return contactList;
        }        
    }
}
