/*
 * Tests the contact-window models. Adapters turn the contacts and tabs JSON into contact and tab
 * lists, a status tracker maps a presence document onto those contacts, and ContactModel applies
 * its colour and label rules. The name options are read from the application registry key, so
 * SetContactNameOptions writes them before any adapter is built. The presence test first refreshes
 * the contact list from the server so the tracker has contacts to match. Expected values come from
 * contacts.json and tabs.json in the data folder, which hold five contacts.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AutoHotKeyLibrary;
using Microsoft.Win32;
using Xunit;

namespace AutoHotKeyMelnoDex.Tests
{
    public class ContactsWindowTests
    {
        /// <summary>
        /// Writes both options as strings to the application key. With "0" and "0" the number comes
        /// before the name and both are kept, which the PhoneAndName check below relies on.
        /// </summary>
        private static void SetContactNameOptions(string nameFirst, string nameOnly)
        {
            Registry.SetValue(RegistrySettings.ApplicationRegistryKeyName, "ContactNameFirstOption", nameFirst);
            Registry.SetValue(RegistrySettings.ApplicationRegistryKeyName, "ContactNameOnlyOption", nameOnly);
        }

        [Fact]
        public void ContactsCarryTheirExtensionAndTabs()
        {
            SetContactNameOptions("0", "0");
            var contactsJSON = File.ReadAllText(Path.Combine(TestPbx.DataFolder, "contacts.json"));
            var tabsJSON = File.ReadAllText(Path.Combine(TestPbx.DataFolder, "tabs.json"));

            // Keyed by contact name, so two contacts with the same name would make ToDictionary
            // throw.
            var contacts = new ContactListContentAdapter(contactsJSON, tabsJSON).ContactsModelList.ToDictionary(c => c.Name);
            var tabs = new ContactListTabsAdapter(tabsJSON);

            Assert.Equal(5, contacts.Count);
            Assert.Equal("acme_202", contacts["Ben Carter"].Extension);
            // Sorting makes the check independent of the order in which AutoTabNames yields its
            // tabs.
            Assert.Equal(new[] { "sales", "support" }, contacts["Ben Carter"].AutoTabNames.OrderBy(t => t));
            Assert.Equal("+49301234567 Dora Evans", contacts["Dora Evans"].PhoneAndName);
            // A contact with no extension gets a null Extension and no automatic tabs.
            Assert.Null(contacts["Dora Evans"].Extension);
            Assert.Empty(contacts["Dora Evans"].AutoTabNames);

            // Assert.Equal compares the keys in order, so this also checks that the all-contacts
            // tab comes first, ahead of the server's tabs.
            Assert.Equal(new[] { Utilities.AllAvailableContactsTabName, "sales", "support" }, tabs.TabNames.Keys);
            Assert.Equal("All", tabs.TabNames[Utilities.AllAvailableContactsTabName].Name);
            Assert.Equal("Support", tabs.TabNames["support"].Name);
            Assert.Equal("2", tabs.TabNames["support"].TemplateSize);

            // Empty tabs text gives an empty TabListByExtensions rather than an exception.
            Assert.Empty(new ContactListTabsAdapter(string.Empty).TabListByExtensions);

            // A contact whose numbers are null gets an empty number.
            var noNumbers = new ContactListContentAdapter("{\"Contacts\": {\"Nora\": {\"Numbers\": null}}}", string.Empty).ContactsModelList;
            Assert.Equal(string.Empty, Assert.Single(noNumbers).PhoneNumber);
        }

        [Fact]
        public async Task PresenceSetsEachContactsStatus()
        {
            // Start resets the server data and call settings. The contact list is then downloaded
            // so the names looked up below exist.
            TestPbx.Start();
            Assert.True(await Utilities.UpdatingContactListFileAsync());
            // Extension acme_201 is idle with DND and a forward. Extension acme_202 has a 5-second
            // ringing incoming call, a 2-second outgoing call and SNR 1. Extension acme_203 has an
            // outbound call of 3725 seconds. Extension acme_299 is never looked up below.
            const string presence = "{" +
                "\"acme_201\": {\"Calls\": {}, \"DND\": true, \"SNR\": 0, \"Forwards\": {\"Target\": \"0301234\"}}," +
                "\"acme_202\": {\"Calls\": {" +
                    "\"c1\": {\"Duration\": 5, \"CallType\": \"incoming\", \"ChannelState\": \"ringing\", \"Calling\": {\"Number\": \"+49301234567\", \"Name\": \"\"}, \"Called\": {\"Number\": \"202\"}}," +
                    "\"c2\": {\"Duration\": 2, \"CallType\": \"outgoing\", \"ChannelState\": \"up\", \"Calling\": {\"Number\": \"202\"}, \"Called\": {\"Number\": \"203\"}}}," +
                    " \"DND\": true, \"SNR\": 1, \"Forwards\": {\"Target\": \"\"}}," +
                "\"acme_203\": {\"Calls\": {\"c3\": {\"Duration\": 3725, \"CallType\": \"outbound\", \"ChannelState\": \"up\", \"Calling\": {\"Number\": \"203\"}, \"Called\": {\"Number\": \"+441234567\"}}}," +
                    " \"DND\": false, \"SNR\": 0, \"Forwards\": {\"Target\": \"0301234\"}}," +
                "\"acme_299\": {\"Calls\": {}, \"DND\": true, \"SNR\": 0, \"Forwards\": {\"Target\": \"\"}}}";

            var contacts = new ContactsStatusTracker().FindContactsStatus(presence).ToDictionary(c => c.Name);

            var anna = contacts["Anna Berg"];
            Assert.Equal(ContactModel.HexColorDND, anna.ContactBackground);
            Assert.Equal(ContactModel.HexColorContactBorder, anna.ContactBorderBrush);
            // With no call, the forward target follows DownwardsArrow and two spaces, and
            // CallDuration stays empty.
            Assert.Equal(ContactsStatusTracker.DownwardsArrow + "  0301234", anna.CallingContent);
            Assert.Equal(string.Empty, anna.CallDuration);

            // The longest call is shown; the ringing colour replaces the DND colour.
            var ben = contacts["Ben Carter"];
            // Call c1 lasts 5 s against 2 s for c2, so c1 is shown. Its caller number resolves to
            // the contact that owns +49301234567. On the ringing scale tested below, 4 s gives
            // #ffc299 and 8 s gives the next step, so 5 s gives #ffc299.
            Assert.Equal("0:00:05", ben.CallDuration);
            Assert.Equal("Dora Evans", ben.CallingContent);
            Assert.Equal("#ffc299", ben.ContactBackground);
            Assert.Equal(ContactModel.HexColorSNR, ben.ContactBorderBrush);

            // The call's party replaces the forwarding text.
            var carl = contacts["Carl Frost"];
            // The duration is shown as hours, minutes and seconds: 3725 = 3600 + 120 + 5, giving
            // 1:02:05.
            Assert.Equal("1:02:05", carl.CallDuration);
            Assert.Equal("Emil Gray", carl.CallingContent);
            // An outbound call in state up is green. ForwardNumber still holds the forward target
            // even though CallingContent shows the called party.
            Assert.Equal(ContactModel.GreenCallColor, carl.ContactBackground);
            Assert.Equal("0301234", carl.ForwardNumber);

            // A contact with no extension has no presence entry and stays white.
            Assert.Equal(ContactModel.WhiteColor, contacts["Dora Evans"].ContactBackground);
        }

        [Fact]
        public void ContactColoursFollowCallTypeStateAndRingingTime()
        {
            var contact = new ContactModel(false, false) { ContactCallType = ContactModel.CallType.Incoming, CallChannelState = ContactModel.ChannelState.Ringing };
            // The ringing background steps with the seconds rung: 0 gives yellow, 4 and 8 give two
            // intermediate colours, and 12 reaches MaxOrangeColor.
            var expected = new[] { (0, ContactModel.YellowCallColor), (4, "#ffc299"), (8, "#ffa366"), (12, ContactModel.MaxOrangeColor) };
            foreach (var (seconds, colour) in expected)
            {
                contact.CallDurationSeconds = seconds;
                // The colour is only expected to change once SetContactBackgroundInCall runs after
                // each duration change.
                contact.SetContactBackgroundInCall();
                Assert.Equal(colour, contact.ContactBackground);
            }

            // Once the call is up it turns green, and with CallType.None the background goes back
            // to white.
            contact.CallChannelState = ContactModel.ChannelState.Up;
            contact.SetContactBackgroundInCall();
            Assert.Equal(ContactModel.GreenCallColor, contact.ContactBackground);
            contact.ContactCallType = ContactModel.CallType.None;
            contact.SetContactBackgroundInCall();
            Assert.Equal(ContactModel.WhiteColor, contact.ContactBackground);

            // No recompute call follows these setters, so SNR and DND apply their colours on
            // assignment. DND replaces the white background.
            contact.SNR = SchemaCalls.SNRMode.Active;
            Assert.Equal(ContactModel.HexColorSNR, contact.ContactBorderBrush);
            contact.DND = true;
            Assert.Equal(ContactModel.HexColorDND, contact.ContactBackground);
        }

        [Fact]
        public void ContactLabelsFollowTheNameOptions()
        {
            ContactModel Contact(bool nameFirst, bool nameOnly) => new ContactModel(nameFirst, nameOnly) { Name = "Anna", PhoneNumber = "201" };

            // nameOnly drops the number from PhoneAndName only when nameFirst is false. With both
            // options true, both parts are still shown, name first. ToolTipLabel always keeps both
            // parts, and it puts the name first when nameOnly is set.
            Assert.Equal("201 Anna", Contact(false, false).PhoneAndName);
            Assert.Equal("Anna 201", Contact(true, true).PhoneAndName);
            Assert.Equal("Anna", Contact(false, true).PhoneAndName);
            Assert.Equal("Anna 201", Contact(false, true).ToolTipLabel);
            Assert.Equal("201 Anna", Contact(false, false).ToolTipLabel);
        }
    }
}
