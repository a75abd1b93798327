namespace AutoHotKeyLibrary
{
    /// <summary>
    /// The PBX settings of a Windows user, as the export API gives them.
    /// </summary>
    public class SchemaWindowsLoggedUser
    {
        public SchemaWindowsLoggedUserExtensions Extensions { get; set; } = new SchemaWindowsLoggedUserExtensions();
    }

    public class SchemaWindowsLoggedUserExtensions
    {
        public string Extension { get; set; }

        public string Password { get; set; }
    }
}
