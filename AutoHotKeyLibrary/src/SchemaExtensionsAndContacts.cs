/*
 * Models the contacts file as Newtonsoft.Json reads it: contacts with their numbers, and
 * extensions with a name and phone number. The JsonIgnore properties derive
 * Utilities.TrimPhoneNumber forms on each read and are never written back to the file.
 */
namespace AutoHotKeyLibrary
{
    using System.Collections.Generic;
    using Newtonsoft.Json;

    /// <summary>
    /// The contacts file: contacts keyed by name and the PBX extensions keyed by "user_ext".
    /// </summary>
    public class SchemaExtensionsAndContacts
    {
        public Dictionary<string, SchemaContactContent> Contacts { get; set; } = new Dictionary<string, SchemaContactContent>();

        public Dictionary<string, SchemaExtensionContent> Extensions { get; set; } = new Dictionary<string, SchemaExtensionContent>();
    }

    public class SchemaContactContent
    {
        /// <summary>
        /// Keyed by phone number.
        /// </summary>
        public Dictionary<string, string> Numbers { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// Numbers keyed by their Utilities.TrimPhoneNumber form.
        /// </summary>
        [JsonIgnore]
        public Dictionary<string, string> TrimmedNumbers
        {
            get
            {
                // A fresh dictionary is built on every read, so edits to it never reach Numbers.
                var trimmedNumbers = new Dictionary<string, string>();
                // The JSON text can set Numbers to null, which yields an empty result.
                if (Numbers != null)
                {
                    foreach (var number in Numbers)
                    {
                        // The indexer is used, so two numbers that trim to the same key keep the
                        // later value instead of throwing.
                        trimmedNumbers[Utilities.TrimPhoneNumber(number.Key)] = number.Value;
                    }
                }
                return trimmedNumbers;
            }
        }
    }

    public class SchemaExtensionContent
    {
        public string Name { get; set; }

        public string PhoneNumber { get; set; }

        [JsonIgnore]
        public string TrimmedPhoneNumber
        {
            get { return Utilities.TrimPhoneNumber(PhoneNumber); }
        }
    }
}
