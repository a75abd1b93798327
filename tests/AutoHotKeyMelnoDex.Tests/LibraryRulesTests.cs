/*
 * Checks library rules that need little or no network: how server error pages become exception
 * messages, and how invalid JSON is rejected without overwriting saved files. It also covers how
 * the registry call URL yields user, extension, password and request URLs, and how missing
 * registry values are seeded with defaults. The remaining tests cover the helpers for trimming
 * numbers, choosing caller names, picking the longest call and cutting substrings. TestPbx.Start
 * is called wherever registry settings or the server are needed, because it rewrites the call
 * settings and reloads the cached URLs.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using AutoHotKeyLibrary;
using Microsoft.Win32;
using Xunit;

namespace AutoHotKeyMelnoDex.Tests
{
    public class LibraryRulesTests
    {
        [Fact]
        public async Task ServerErrorsBecomeShortMessages()
        {
            TestPbx.Start();
            // An empty number is refused with ArgumentException. The direct request below sends an
            // empty number to the server, and the error text the server returns becomes the
            // WebException message.
            await Assert.ThrowsAsync<ArgumentException>(() => Utilities.CreateUserCallAsync(string.Empty));

            var emptyNumber = await Assert.ThrowsAsync<WebException>(() => Utilities.SendUserRequestAsync(
                new Uri("https://acme.zallenia.net/click2dial.php?number=&username=acme_201&password=pw201")));
            // The message is exactly the short text, with nothing else from the server page.
            Assert.Equal("Empty phone number", emptyNumber.Message);

            // SetCallSettings reloads RequestedUrls, so every later request, including the DND
            // check, uses the replaced password.
            TestPbx.SetCallSettings(TestPbx.CallUrl.Replace("pw201", "wrong"));
            var wrongPassword = await Assert.ThrowsAsync<WebException>(() => Utilities.CreateUserCallAsync("0301234567"));
            Assert.Equal("Wrong username or password", wrongPassword.Message);
            // A status check that gets no answer throws.
            await Assert.ThrowsAsync<Exception>(() => Utilities.IsUserDNDStatusOnAsync());
        }

        [Fact]
        public async Task InvalidJSONIsReportedAndNotSaved()
        {
            var pbx = TestPbx.Start();
            // This first good download leaves saved contacts to compare against later.
            Assert.True(await Utilities.UpdatingContactListFileAsync());

            // A JSON array is not the expected object, so the update returns false.
            pbx.ContactsJSON = "[\"not\", \"contacts\"]";
            Assert.False(await Utilities.UpdatingContactListFileAsync());
            pbx.TabsJSON = "{ broken";
            Assert.False(await Utilities.UpdatingContactTabsFileAsync());
            // LoadAllFiles rereads the saved files. The earlier contacts are still there, so
            // neither rejected text was written.
            FileManager.LoadAllFiles();
            Assert.Contains("Anna Berg", FileManager.ContactsJSONContent);

            // Null, empty, malformed and array input all give IsValidJSONFormat false and a
            // non-null, empty Contacts collection, since Assert.Empty would throw on null.
            foreach (var text in new[] { null, string.Empty, "{ broken", "[1]" })
            {
                var contacts = new DeserializeJSONObject<SchemaExtensionsAndContacts>(text);
                Assert.False(contacts.IsValidJSONFormat);
                Assert.Empty(contacts.JSONSchema.Contacts);
            }

            // Malformed presence text likewise yields an empty Extensions map.
            var presence = new DeserializeJSONPresence("{ broken");
            Assert.False(presence.IsValidJSONFormat);
            Assert.Empty(presence.PresenceExtensions.Extensions);
            // Only object-valued members are extensions.
            presence = new DeserializeJSONPresence("{\"acme_201\": {\"DND\": true}, \"time\": 5}");
            Assert.True(presence.IsValidJSONFormat);
            // The numeric time member is skipped, leaving acme_201 as the single extension, with
            // DND true.
            Assert.True(Assert.Single(presence.PresenceExtensions.Extensions).Value.DND);
        }

        [Fact]
        public void CallUrlGivesUserExtensionPasswordAndRequestUrls()
        {
            TestPbx.Start();

            // Each value matches the call URL set by Start. The username parameter acme_201 splits
            // at the underscore into user and extension, and the password parameter gives pw201.
            Assert.Equal("acme", RegistrySettings.GetRegistryUsername());
            Assert.Equal("201", RegistrySettings.GetRegistryExtensionNumber());
            Assert.Equal("pw201", RegistrySettings.GetRegistryPassword());
            Assert.Equal("acme_201", RegistrySettings.GetUsernameAndExtension());

            // Each request URL reuses the call URL's host and puts acme_201 and pw201 into that
            // endpoint's own parameter names. The recent-calls URL passes company, password and
            // extension separately.
            Assert.Equal("https://acme.zallenia.net/presence.php?username=acme_201&password=pw201",
                RequestedUrls.CreateCallStatisticsRequestedUrl().ToString());
            Assert.Equal("https://acme.zallenia.net/snom-dnd.php?user=acme_201&pass=pw201&dnd=on",
                RequestedUrls.CreateUserDNDStatusOnRequestedUrl().ToString());
            Assert.Equal("https://acme.zallenia.net/db_ng/ajax.php?op=last_calls&company=acme&pwd=pw201&extension=201&button=all",
                RequestedUrls.CreateRecentCallsRequestedUrl().ToString());

            // With an empty API password no Windows-user URL is built, and null is returned.
            Registry.SetValue(RegistrySettings.ApplicationRegistryKeyName, "windowsLoggedUserAPIPassword", string.Empty);
            Assert.Null(RequestedUrls.CreateWindowsLoggedUserRequestedUrl("anna"));
        }

        [Fact]
        public void RegistryDefaultsAreSeededWhenSettingsAreMissing()
        {
            TestPbx.Start();
            // Passing false to DeleteValue means values that are already missing are skipped
            // without throwing.
            using (var key = Registry.CurrentUser.OpenSubKey(@"Software\ZalleNia\Outlook Dialer", true))
            {
                foreach (var name in new[] { "HangupUrl", "CallManager", "userStartupOptions", "ContactNameFirstOption", "ContactNameOnlyOption" })
                {
                    key.DeleteValue(name, false);
                }
            }
            // Before seeding, the getters report defaults for missing values: call manager "0",
            // name-first false and an empty hangup URL.
            Assert.Equal("0", RegistrySettings.GetRegistryCallManagerStatus());
            Assert.False(RegistrySettings.IsContactNameFirst());
            Assert.Equal(string.Empty, RegistrySettings.GetRegistryUrlForHangupValue());

            // With HangupUrl gone, the check returns false. It writes the defaults read back
            // below: name first on, name only off, auto startup "1" and the SHIFT + F8 hotkey.
            Assert.False(RegistrySettings.CheckForConfigurationSettings());
            Assert.True(RegistrySettings.IsContactNameFirst());
            Assert.False(RegistrySettings.IsContactNameOnly());
            Assert.Equal("1", RegistrySettings.GetRegistryAutoStartupStatus());
            Assert.Equal("SHIFT + F8", RegistrySettings.GetRegistryUserDefinedCallDialogHotkeyString());

            // Start writes the call and hangup URLs again, after which the check returns true.
            TestPbx.Start();
            Assert.True(RegistrySettings.CheckForConfigurationSettings());
        }

        [Fact]
        public void PhoneNumbersAreTrimmed()
        {
            // A leading plus, 00, or both are stripped. A national 0 prefix stays, "+1" is
            // returned unchanged, and null passes through.
            Assert.Equal("49301234", Utilities.TrimPhoneNumber("+49301234"));
            Assert.Equal("49301234", Utilities.TrimPhoneNumber("0049301234"));
            Assert.Equal("49301234", Utilities.TrimPhoneNumber("+0049301234"));
            Assert.Equal("0301234", Utilities.TrimPhoneNumber("0301234"));
            Assert.Equal("+1", Utilities.TrimPhoneNumber("+1"));
            Assert.Null(Utilities.TrimPhoneNumber(null));
        }

        [Fact]
        public void CallerNameFollowsItsPrecedence()
        {
            var schema = new DeserializeJSONObject<SchemaExtensionsAndContacts>(
                "{\"Contacts\": {\"Dora\": {\"Numbers\": {\"+49301234\": \"mobile\"}}, \"Desk\": {\"Numbers\": {\"201\": \"office\"}}}," +
                " \"Extensions\": {\"acme_201\": {\"Name\": \"Anna\", \"PhoneNumber\": \"201\"}}}").JSONSchema;

            // A given name wins. An empty number with no name gives Unknown. 0049301234 matches
            // the contact number +49301234, as both trim to 49301234. Number 201 returns the
            // extension's name rather than the contact Desk that also lists 201. An unmatched
            // number with an empty name comes back trimmed, as 777.
            Assert.Equal("Given", Utilities.GetUsernameFromContactsSchema(schema, "201", "Given"));
            Assert.Equal("Unknown", Utilities.GetUsernameFromContactsSchema(schema, string.Empty, null));
            Assert.Equal("Dora", Utilities.GetUsernameFromContactsSchema(schema, "0049301234", null));
            Assert.Equal("Anna", Utilities.GetUsernameFromContactsSchema(schema, "201", null));
            Assert.Equal("777", Utilities.GetUsernameFromContactsSchema(schema, "+777", string.Empty));
        }

        [Fact]
        public void LongestCallIsChosen()
        {
            // Entries b and c tie at 9 seconds.
            var calls = new Dictionary<string, SchemaCallContent>
            {
                ["a"] = new SchemaCallContent { Duration = 3, CallType = "short" },
                ["b"] = new SchemaCallContent { Duration = 9, CallType = "long" },
                ["c"] = new SchemaCallContent { Duration = 9, CallType = "later" },
            };

            // On a tie, b is returned rather than c, the one listed after it.
            Assert.Equal("long", Utilities.GetLongestCallContent(calls).CallType);
            // Null input throws ArgumentException and an empty dictionary throws
            // InvalidOperationException.
            Assert.Throws<ArgumentException>(() => Utilities.GetLongestCallContent(null));
            Assert.Throws<InvalidOperationException>(() => Utilities.GetLongestCallContent(new Dictionary<string, SchemaCallContent>()));
        }

        [Fact]
        public void SubstringsBetweenBeforeAndAfterMarkers()
        {
            // Between runs from the first start marker to the last end marker, so x[ab]y] gives
            // ab]y. An end marker that comes before the start marker, or a missing marker, gives
            // empty.
            Assert.Equal("ab]y", "x[ab]y]".Between("[", "]"));
            Assert.Equal(string.Empty, "x]ab[y".Between("[", "]"));
            Assert.Equal(string.Empty, "xaby".Between("[", "]"));
            // Before and After return empty when the marker is absent or nothing follows it.
            Assert.Equal("acme", "acme_201".Before("_"));
            Assert.Equal(string.Empty, "acme".Before("_"));
            Assert.Equal("pw", "a=1&password=pw".After("password="));
            Assert.Equal(string.Empty, "a=1&password=".After("password="));
        }
    }
}
