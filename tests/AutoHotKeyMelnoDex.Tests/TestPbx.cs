using System;
using System.IO;
using AutoHotKeyLibrary;
using Microsoft.Win32;
using PbxServer;
using Xunit;

// Settings live in the registry and RequestedUrls caches them, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AutoHotKeyMelnoDex.Tests
{
    /// <summary>
    /// One PBX stand-in for the test run, with the library's hosts sent to it, and the settings of
    /// the user acme_201 in the registry.
    /// </summary>
    public static class TestPbx
    {
        public const string CallUrl = "https://acme.zallenia.net/click2dial.php?number=<%number%>&username=acme_201&password=pw201";
        public const string HangupUrl = "https://acme.zallenia.net/phone.php?username=acme_201&password=pw201&action=hangup";

        private static PbxStandIn pbx;

        public static string DataFolder => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");

        public static PbxStandIn Start()
        {
            if (pbx == null)
            {
                // The export API knows this machine's user as acme_201's owner.
                var folder = Path.Combine(Path.GetTempPath(), "pbxdata-" + Guid.NewGuid());
                Directory.CreateDirectory(folder);
                foreach (var file in Directory.GetFiles(DataFolder))
                {
                    File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
                }
                var accounts = Path.Combine(folder, "accounts.json");
                File.WriteAllText(accounts, File.ReadAllText(accounts).Replace("\"anna\"", "\"" + Environment.UserName + "\""));
                pbx = new PbxStandIn(folder);
                pbx.RedirectLibraryHosts();
                Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
            }

            pbx.ContactsJSON = File.ReadAllText(Path.Combine(DataFolder, "contacts.json"));
            pbx.TabsJSON = File.ReadAllText(Path.Combine(DataFolder, "tabs.json"));
            SetCallSettings(CallUrl);
            return pbx;
        }

        public static void SetCallSettings(string callUrl)
        {
            Registry.SetValue(RegistrySettings.ApplicationRegistryKeyName, "Url", callUrl);
            Registry.SetValue(RegistrySettings.ApplicationRegistryKeyName, "HangupUrl", HangupUrl);
            RequestedUrls.ReloadRegistrySettings();
        }
    }
}
