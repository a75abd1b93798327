/*
 * Parses a JSON string and collects each top-level property whose value is an object into
 * SchemaExtensions, keyed by the property name and converted to SchemaCalls. Malformed JSON is
 * logged rather than thrown, so IsValidJSONFormat stays false and the collection stays empty.
 */
namespace AutoHotKeyLibrary
{
    using NLog;
    using System;
    using System.Windows.Forms;
    using Newtonsoft.Json.Linq;
    using Newtonsoft.Json;

    public class DeserializeJSONExtensions
    {
        private const string MessageBoxTitle = "AutoHotKey";
        private SchemaExtensions _schemaCallStatistics = new SchemaExtensions();
        private static Logger logger = LogManager.GetCurrentClassLogger();

        public DeserializeJSONExtensions(string jsonFile)
        {
            if (string.IsNullOrEmpty(jsonFile))
            {
                throw new ArgumentException("Empty json content");
            }
            // Starts as an empty object so that, if parsing fails, the loop below runs over
            // nothing.
            var extensionContent = new JObject();
            try
            {
                extensionContent = JObject.Parse(jsonFile);
                IsValidJSONFormat = true;
            }
            catch (JsonReaderException ex)
            {
                // The exception is swallowed here, so callers must check IsValidJSONFormat, which
                // is still false at this point.
                logger.Error(ex, "InvalidCastException");
            }

            foreach (var extensionProperty in extensionContent)
            {
                // Properties holding arrays, strings or other non-object values are skipped.
                if (extensionProperty.Value.Type == JTokenType.Object)
                {
                    var extensionCalls = extensionProperty.Key;
                    var calls = extensionProperty.Value.ToObject<SchemaCalls>();
                    this.SchemaExtensions.Extensions.Add(extensionCalls, calls);
                }
            }
        }
        public SchemaExtensions SchemaExtensions
        {
            get { return _schemaCallStatistics; }
        }

        public bool IsValidJSONFormat { get; private set; }
    }
}
