namespace AutoHotKeyLibrary
{
    using System;
    using System.IO;
    using System.Threading.Tasks;
    using NLog;

    /// <summary>
    /// Keeps the contacts and tabs files in the user's application data folder and their text in
    /// memory. A missing file reads as empty.
    /// </summary>
    public static class FileManager
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        static FileManager()
        {
            LoadAllFiles();
        }

        public static string ContactsJSONContent { get; private set; } = string.Empty;

        public static string ContactsTabsJSONContent { get; private set; } = string.Empty;

        public static void LoadAllFiles()
        {
            ReloadContacts();
            ReloadContactsTabs();
        }

        public static void ReloadContacts()
        {
            ContactsJSONContent = ReadFile(Utilities.ContactsFilename);
        }

        public static void ReloadContactsTabs()
        {
            ContactsTabsJSONContent = ReadFile(Utilities.ContactsTabsFilename);
        }

        /// <summary>
        /// Replaces the file's text. Returns false, after logging, when it cannot be written.
        /// </summary>
        public static async Task<bool> SaveJSONContentToFileAsync(string filename, string json)
        {
            try
            {
                using (var writer = new StreamWriter(GetFilePath(filename), false))
                {
                    await writer.WriteAsync(json);
                }
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                logger.Error(ex, "Can not save " + filename);
                return false;
            }

            return true;
        }

        private static string ReadFile(string filename)
        {
            var path = GetFilePath(filename);
            return File.Exists(path) ? File.ReadAllText(path) : string.Empty;
        }

        private static string GetFilePath(string filename)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), filename);
        }
    }
}
