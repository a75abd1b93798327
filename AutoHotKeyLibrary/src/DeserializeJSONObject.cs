namespace AutoHotKeyLibrary
{
    using NLog;
    using Newtonsoft.Json;

    public class DeserializeJSONObject<T> where T : new()
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Null, empty or invalid text leaves IsValidJSONFormat false and JSONSchema an empty
        /// schema, so callers can read it without a null check.
        /// </summary>
        public DeserializeJSONObject(string jsonFile)
        {
            try
            {
                var schema = string.IsNullOrEmpty(jsonFile) ? default(T) : JsonConvert.DeserializeObject<T>(jsonFile);
                if (schema != null)
                {
                    JSONSchema = schema;
                    IsValidJSONFormat = true;
                }
            }
            catch (JsonException ex)
            {
                logger.Error(ex, "Invalid json for " + typeof(T).Name);
            }
        }

        public T JSONSchema { get; private set; } = new T();

        public bool IsValidJSONFormat { get; private set; }
    }
}
