/*
 * Static WPF helpers that keep no state of their own. They check for and focus open windows, send
 * call and HTTP requests that show a popup on network errors, and build the contact list from the
 * contacts file. They also set the contacts window title and put an element's rendered image on a
 * DataObject. Each helper reads Application.Current.Windows, FileManager or registry settings at
 * the time it is called.
 */
namespace AutoHotKeyMelnoDex
{
    using AutoHotKeyLibrary;
    using AutoHotKeyMelnoDex.Properties;
    using AutoHotKeyMelnoDex.ViewModels;
    using AutoHotKeyMelnoDex.Views;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;

    public class Helpers
    {
        /// <summary>
        /// With no name, any open window of type T counts. Otherwise a window's Name must match
        /// exactly, case included.
        /// </summary>
        public static bool IsWindowOpen<T>(string name = "") where T : Window
        {
            bool found = string.IsNullOrEmpty(name)
               ? Application.Current.Windows.OfType<T>().Any()
               : Application.Current.Windows.OfType<T>().Any(w => w.Name.Equals(name));
            return found;
        }

        /// <summary>
        /// The callback reports true once the request completes, even if it returned false. Only a
        /// WebException reports false and shows the server message in a notification window; other
        /// exceptions propagate to the caller.
        /// </summary>
        public static async Task<bool> SendUserCallAsync(string phoneNumber, TaskCallCompletedCallBack taskCallCompletedCallBack)
        {
            var isCallSucceed = false;
            try
            {
                isCallSucceed = await Utilities.CreateUserCallAsync(phoneNumber);
                taskCallCompletedCallBack?.Invoke(true, Resources.Call);
            }
            catch (WebException webEx)
            {
                taskCallCompletedCallBack?.Invoke(false, Resources.Call);

                var serverNotificationWindowView = new ServerNotificationWindowView(webEx.Message);
                serverNotificationWindowView.Show();

                return false;
            }

            return isCallSucceed;
        }

        /// <summary>
        /// Works like SendUserCallAsync, but passes the caller's message to the callback.
        /// </summary>
        public static async Task<bool> SendUserRequestAsync(Uri url, string message, TaskCallCompletedCallBack taskCompletedCallBack)
        {
            var isSucceed = false;
            try
            {
                isSucceed = await Utilities.SendUserRequestAsync(url);
                taskCompletedCallBack?.Invoke(true, message);
            }
            catch (WebException webEx)
            {
                taskCompletedCallBack?.Invoke(false, message);

                var serverNotificationWindowView = new ServerNotificationWindowView(webEx.Message);
                serverNotificationWindowView.Show();

                return false;
            }

            return isSucceed;
        }

        /// <summary>
        /// Returns an empty list when the contacts file does not deserialize. Each contact takes
        /// the last key enumerated from its Numbers map as its phone number. Contacts without a
        /// Numbers map are left out, while an empty map still adds the contact with an empty
        /// number.
        /// </summary>
        public static List<ContactModel> GetContactList()
        {
            var contactsModel = new List<ContactModel>();
            FileManager.LoadAllFiles();
            var extractedContactsJSONContent = FileManager.ContactsJSONContent;
            var contactsDeserializer = new DeserializeJSONObject<SchemaExtensionsAndContacts>(extractedContactsJSONContent);
            var JSONobject = contactsDeserializer.JSONSchema;
            if (JSONobject == null)
            {
                return contactsModel;
            }
            var isContactNameFirst = RegistrySettings.IsContactNameFirst();
            var isContactNameOnly = RegistrySettings.IsContactNameOnly();
            foreach (var contact in JSONobject.Contacts)
            {
                var contactName = contact.Key;
                string phoneNumber = string.Empty;
                var internalDictionary = contact.Value;
                var phoneNumbers = internalDictionary.Numbers;
                if (phoneNumbers != null)
                {
                    foreach (KeyValuePair<string, string> internalPair in phoneNumbers)
                    {
                        phoneNumber = internalPair.Key;
                    }

                    contactsModel.Add(new ContactModel(isContactNameFirst, isContactNameOnly)
                    {
                        Name = contactName,
                        PhoneNumber = phoneNumber,
                    });
                }
            }

            return contactsModel;
        }

        /// <summary>
        /// Every open ContactsWindowView is restored if minimized, activated, and gets keyboard
        /// focus in its Filter box.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "<Pending>")]
        public static void SetContactsWindowFocus()
        {
            foreach (Window w in Application.Current.Windows)
            {
                if (w.GetType() == typeof(ContactsWindowView))
                {
                    var window = w as ContactsWindowView;
                    if (window.WindowState == WindowState.Minimized)
                    {
                        window.WindowState = WindowState.Normal;
                    }
                    _ = window.Activate();
                    _ = window.Filter.Focus();
                }
            }
        }

        /// <summary>
        /// The title changes only when a hotkey is configured; otherwise each contacts window keeps
        /// its title.
        /// </summary>
        public static void UpdateContactsTitle()
        {
            foreach (Window w in Application.Current.Windows)
            {
                if (w.GetType() == typeof(ContactsWindowView))
                {
                    var window = w as ContactsWindowView;
                    var hotkey = RegistrySettings.GetRegistryUserDefinedCallDialogHotkeyString();
                    if (!string.IsNullOrEmpty(hotkey))
                    {
                        window.Title = "ZalleNia Extensions (Shortcut: " + hotkey + ")";
                    }
                }
            }
        }

        /// <summary>
        /// Size comes from ActualWidth and ActualHeight rounded to whole pixels at 96 DPI; for
        /// example, 120.6 by 40.4 gives a 121 by 40 bitmap. Drawing through a VisualBrush into a
        /// new DrawingVisual places the element at the origin, so its offset inside its parent does
        /// not shift the copy. The true argument to SetData allows conversion to other formats.
        /// </summary>
        public static void SetImageCopy(FrameworkElement element, DataObject dataObject)
        {
            var width = element.ActualWidth;
            var height = element.ActualHeight;
            var bmpCopied = new RenderTargetBitmap((int)Math.Round(width), (int)Math.Round(height), 96, 96, PixelFormats.Default);
            var dv = new DrawingVisual();
            using (DrawingContext dc = dv.RenderOpen())
            {
                var vb = new VisualBrush(element);
                dc.DrawRectangle(vb, null, new Rect(new Point(), new Size(width, height)));
            }
            bmpCopied.Render(dv);
            dataObject.SetData(DataFormats.Bitmap, bmpCopied, true);
        }
    }
}
