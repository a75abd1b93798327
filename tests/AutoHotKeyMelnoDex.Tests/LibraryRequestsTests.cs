/*
 * Runs the Utilities request methods against the PBX started by TestPbx.Start. Each test checks
 * the effect by downloading the presence document again, so state can be compared before and after
 * a call, hangup, answer or toggle. Other tests check that the contact and tab downloads are
 * stored through FileManager and the roaming application-data folder. The last test checks that
 * the Windows user's settings are fetched with API credentials taken from the registry.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using AutoHotKeyLibrary;
using Microsoft.Win32;
using Xunit;

namespace AutoHotKeyMelnoDex.Tests
{
    public class LibraryRequestsTests
    {
        /// <summary>
        /// Fails when the downloaded text does not parse. Indexing Extensions throws when the key
        /// is absent.
        /// </summary>
        private static async Task<SchemaCalls> DownloadPresenceOf(string extensionKey)
        {
            var presence = new DeserializeJSONPresence(await Utilities.DownloadCallStatisticsJSONFileAsync());
            Assert.True(presence.IsValidJSONFormat);
            return presence.PresenceExtensions.Extensions[extensionKey];
        }

        [Fact]
        public async Task PlacedCallShowsInPresenceUntilHangup()
        {
            TestPbx.Start();

            Assert.True(await Utilities.CreateUserCallAsync("0301234567"));

            // Single also fails if more than one call is listed for the extension.
            var call = (await DownloadPresenceOf("acme_201")).Calls.Values.Single();
            Assert.Equal("outgoing", call.CallType);
            Assert.Equal("0301234567", call.Called.Number);
            Assert.Equal("201", call.Calling.Number);

            Assert.True(await Utilities.CreateUserHangupAsync());
            Assert.Empty((await DownloadPresenceOf("acme_201")).Calls);
        }

        [Fact]
        public async Task AnswerPicksUpTheRingingCall()
        {
            var pbx = TestPbx.Start();
            using (var client = new WebClient())
            {
                // Requests the ring page directly, which puts an incoming ringing call from the
                // given number and name on acme_201 for Utilities to answer.
                client.DownloadString(new Uri(pbx.BaseAddress, "ring.php?username=acme_201&number=0301234&name=Bob"));
            }
            Assert.Equal("ringing", (await DownloadPresenceOf("acme_201")).Calls.Values.Single().ChannelState);

            Assert.True(await Utilities.CreateUserAnswerAsync());

            var call = (await DownloadPresenceOf("acme_201")).Calls.Values.Single();
            Assert.Equal("up", call.ChannelState);
            Assert.Equal("Bob", call.Calling.Name);
            // Hangs up because the PBX object is shared across tests, so an open call would stay
            // in its presence data.
            await Utilities.CreateUserHangupAsync();
        }

        [Fact]
        public async Task ContactsAndTabsFilesFollowTheServer()
        {
            var pbx = TestPbx.Start();

            Assert.True(await Utilities.UpdatingContactListFileAsync());
            Assert.True(await Utilities.UpdatingContactTabsFileAsync());

            // Both downloads keep the server's text unchanged in FileManager's contents.
            Assert.Equal(pbx.ContactsJSON, FileManager.ContactsJSONContent);
            Assert.Equal(pbx.TabsJSON, FileManager.ContactsTabsJSONContent);
            var contacts = new DeserializeJSONExtensionsAndContacts().SchemaMixPbx;
            Assert.Equal("Anna Berg", contacts.Extensions["acme_201"].Name);

            // The server has no tabs any more: the tabs file is emptied, not kept.
            pbx.TabsJSON = null;
            // With no tabs on the server, the update reports false but still empties both the
            // stored content and the tabs file in ApplicationData.
            Assert.False(await Utilities.UpdatingContactTabsFileAsync());
            Assert.Equal(string.Empty, FileManager.ContactsTabsJSONContent);
            var tabsFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Utilities.ContactsTabsFilename);
            Assert.Equal(string.Empty, File.ReadAllText(tabsFile));
            Assert.False(File.Exists("no data!"));
        }

        [Fact]
        public async Task DNDAndSNRAreCheckedAndToggled()
        {
            TestPbx.Start();

            // Each Change call flips the state, so two calls bring it back to off. The presence
            // entry shows that the server holds the new value.
            Assert.False(await Utilities.IsUserDNDStatusOnAsync());
            await Utilities.ChangeUserDNDStatusAsync();
            Assert.True(await Utilities.IsUserDNDStatusOnAsync());
            Assert.True((await DownloadPresenceOf("acme_201")).DND);
            await Utilities.ChangeUserDNDStatusAsync();
            Assert.False(await Utilities.IsUserDNDStatusOnAsync());

            Assert.False(await Utilities.IsUserSNRStatusOnAsync());
            await Utilities.ChangeUserSNRStatusAsync();
            Assert.True(await Utilities.IsUserSNRStatusOnAsync());
            Assert.Equal(SchemaCalls.SNRMode.Active, (await DownloadPresenceOf("acme_201")).SNR);
            await Utilities.ChangeUserSNRStatusAsync();
            Assert.False(await Utilities.IsUserSNRStatusOnAsync());
        }

        [Fact]
        public async Task WindowsUserSettingsAreDownloaded()
        {
            TestPbx.Start();
            // Writes the API credentials that the Windows-user lookup reads. The password includes
            // & and + characters.
            Registry.SetValue(RegistrySettings.ApplicationRegistryKeyName, "windowsLoggedUserAPIUsername", "api");
            Registry.SetValue(RegistrySettings.ApplicationRegistryKeyName, "windowsLoggedUserAPIPassword", "api&secret+1");

            var settings = await Utilities.GetWindowsLoggedUserSettings();
            Assert.Equal("201", settings.Extensions.Extension);
            Assert.Equal("pw201", settings.Extensions.Password);

            // Wrong API credentials get the access-denied text, which holds no settings.
            Registry.SetValue(RegistrySettings.ApplicationRegistryKeyName, "windowsLoggedUserAPIPassword", "wrong");
            // ThrowsAsync matches the exact type Exception, not a subclass. The message must name
            // the empty extension.
            var error = await Assert.ThrowsAsync<Exception>(() => Utilities.GetWindowsLoggedUserSettings());
            Assert.Contains("Extension is empty", error.Message);

            // With the username already gone, the password is still deleted.
            RegistrySettings.DeleteRegistryWindowsLoggedUserAPIUsernameString();
            // Deleting the settings after the username is already gone must not throw. Afterwards
            // the password getter returns an empty string.
            RegistrySettings.DeleteRegistryWindowsLoggedUserAPISettings();
            Assert.Equal(string.Empty, RegistrySettings.GetRegistryWindowsLoggedUserAPIPasswordString());
        }
    }
}
