namespace AutoHotKeyLibrary
{
    /// <summary>
    /// The answer of the DND check and toggle requests.
    /// </summary>
    public class SchemaDND
    {
        public int Code { get; set; }

        public bool DNDStatus { get; set; }
    }

    /// <summary>
    /// The answer of the SNR (parallel ringing) check and toggle requests.
    /// </summary>
    public class SchemaSNR
    {
        public int Code { get; set; }

        public bool SNRStatus { get; set; }
    }
}
