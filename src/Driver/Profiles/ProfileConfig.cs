using System.Collections.Generic;

namespace ElmeZa.UI.Driver.Profiles
{
    public class ProfileConfig
    {
        public string profileName { get; set; }

        /// <summary>
        /// Per endpoint instance ID, the values of its profile properties.
        /// </summary>
        public Dictionary<string, Dictionary<string, int>> values { get; set; } = new Dictionary<string, Dictionary<string, int>>();
    }
}
