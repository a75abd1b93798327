/*
 * Parses the tabs file text into a SchemaContactListTabs and exposes it as ContactListTabs; the
 * value is never null.
 */
namespace AutoHotKeyLibrary
{
    public class DeserializeJSONContactListTabs : DeserializeJSONObject<SchemaContactListTabs>
    {
        public DeserializeJSONContactListTabs(string jsonFile) : base(jsonFile)
        {
        }

        public SchemaContactListTabs ContactListTabs
        {
            get { return JSONSchema; }
        }
    }
}
