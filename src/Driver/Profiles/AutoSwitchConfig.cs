namespace ElmeZa.UI.Driver.Profiles
{
    /// <summary>
    /// The profile that becomes current when the program at appPath comes to the foreground.
    /// </summary>
    public class AutoSwitchConfig
    {
        public string appPath { get; set; }
        public string bindingProfileName { get; set; }
    }
}
