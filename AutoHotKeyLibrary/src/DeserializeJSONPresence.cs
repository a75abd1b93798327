namespace AutoHotKeyLibrary
{
    /// <summary>
    /// The presence text parsed by DeserializeJSONExtensions.
    /// </summary>
    public class DeserializeJSONPresence : DeserializeJSONExtensions
    {
        public DeserializeJSONPresence(string jsonFile) : base(jsonFile)
        {
        }

        public SchemaExtensions PresenceExtensions
        {
            get { return SchemaExtensions; }
        }
    }
}
