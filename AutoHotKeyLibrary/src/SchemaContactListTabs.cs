namespace AutoHotKeyLibrary
{
    using System.Collections.Generic;

    /// <summary>
    /// The tabs file: the contacts window's tabs keyed by tab key, each listing its extensions.
    /// </summary>
    public class SchemaContactListTabs
    {
        public Dictionary<string, SchemaTabs> ContactTabs { get; set; } = new Dictionary<string, SchemaTabs>();
    }

    public class SchemaTabs
    {
        public string Name { get; set; }

        public string TemplateSize { get; set; }

        public List<SchemaTabExtension> Extensions { get; set; } = new List<SchemaTabExtension>();
    }

    public class SchemaTabExtension
    {
        /// <summary>
        /// An extension key ("user_ext") of the contacts file.
        /// </summary>
        public string ExtensionName { get; set; }
    }
}
