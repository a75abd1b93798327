namespace AutoHotKeyLibrary
{
    using System.Collections.Generic;

    /// <summary>
    /// The presence text: one entry per extension key ("user_ext"), each with its calls and
    /// phone status.
    /// </summary>
    public class SchemaExtensions
    {
        public Dictionary<string, SchemaCalls> Extensions { get; set; } = new Dictionary<string, SchemaCalls>();
    }

    public class SchemaCalls
    {
        public enum SNRMode
        {
            Inactive,
            Active
        }

        /// <summary>
        /// Keyed by call id. An extension that is not in a call has no entries.
        /// </summary>
        public Dictionary<string, SchemaCallContent> Calls { get; set; } = new Dictionary<string, SchemaCallContent>();

        public bool DND { get; set; }

        public SNRMode SNR { get; set; }

        public SchemaForwards Forwards { get; set; }
    }

    public class SchemaForwards
    {
        /// <summary>
        /// The number calls are forwarded to; empty when forwarding is off.
        /// </summary>
        public string Target { get; set; }
    }

    public class SchemaCallContent
    {
        /// <summary>
        /// Seconds since the call started.
        /// </summary>
        public int Duration { get; set; }

        /// <summary>
        /// "incoming", or a type containing "out" for an outgoing call.
        /// </summary>
        public string CallType { get; set; }

        /// <summary>
        /// "ringing" or "up".
        /// </summary>
        public string ChannelState { get; set; }

        public SchemaCallParty Called { get; set; } = new SchemaCallParty();

        public SchemaCallParty Calling { get; set; } = new SchemaCallParty();
    }

    public class SchemaCallParty
    {
        public string Number { get; set; }

        public string Name { get; set; }
    }
}
