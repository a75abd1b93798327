namespace AutoHotKeyLibrary
{
    public class DeserializeJSONContactListTabs : DeserializeJSONObject<SchemаContactListTabs>
    {
        public DeserializeJSONContactListTabs(string jsonFile) : base(jsonFile)
        {
        }

        public SchemаContactListTabs ContactListTabs
        {
            get { return JSONSchema; }
        }
    }
}
