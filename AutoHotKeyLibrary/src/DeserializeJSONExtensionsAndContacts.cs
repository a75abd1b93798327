/*
 * Loads the contacts file from the user's application-data folder, creating it empty when absent,
 * and deserializes it into SchemaExtensionsAndContacts, exposed as SchemaMixPbx. The constructor
 * does all the work: GetFileContent reads and deserializes once, then DeserializeJSON deserializes
 * the same text again and overwrites the result.
 */
namespace AutoHotKeyLibrary
{
    using System;
    using System.IO;
    using Newtonsoft.Json;

    public class DeserializeJSONExtensionsAndContacts
    {
        private SchemaExtensionsAndContacts schemaMixPbx;

        public SchemaExtensionsAndContacts SchemaMixPbx
        {
            get { return this.schemaMixPbx; }
        }
        public DeserializeJSONExtensionsAndContacts()
        {
            var fileContent = this.GetFileContent();
            this.DeserializeJSON(fileContent);
        }

        private string GetFileContent()
        {
            var jsonFile = "";
            //Create file if it does not exist
            var outputFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
    Utilities.ContactsFilename);
            // Creating the file first lets ReadAllText below succeed on a first run.
            if (File.Exists(outputFile) == false)
            {
                using (File.Create(outputFile))
                {
                }
            }
            try
            {
                jsonFile = File.ReadAllText(outputFile);
                // A malformed file throws JsonReaderException from here, unwrapped, before
                // DeserializeJSON runs.
                this.schemaMixPbx = JsonConvert.DeserializeObject<SchemaExtensionsAndContacts>(jsonFile);
            }
            catch (FileNotFoundException ex)
            {
                throw new FileNotFoundException("Can not find conacts file" + ex.Message);
            }
            return jsonFile;
        }

        private void DeserializeJSON(string fileContent)
        {
            try
            {
                this.schemaMixPbx = JsonConvert.DeserializeObject<SchemaExtensionsAndContacts>(fileContent);

            }
            catch (JsonReaderException ex)
            {
                // The rethrown exception keeps the type but carries only the original message, not
                // the original exception.
                throw new JsonReaderException("Invalid json: " + ex.Message);
            }
        }
    }
}
