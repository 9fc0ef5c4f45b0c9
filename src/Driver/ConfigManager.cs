using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;
using ElmeZa.UI.Driver.Profiles;

namespace ElmeZa.UI.Driver
{
    /// <summary>
    /// AppConfig.json, shipped beside the program and only read.
    /// </summary>
    public class JsonAppConfig
    {
        /// <summary>
        /// 1 never shows the main guide.
        /// </summary>
        public int DisableMainGuide { get; set; }

        /// <summary>
        /// The licence key that ActivateGUIDLicense hands to the SDK; none ships.
        /// </summary>
        public string LicenseGUID { get; set; } = string.Empty;
    }

    /// <summary>
    /// The user's settings, saved whenever one changes.
    /// </summary>
    public class JsonUserConfig
    {
        public List<string> EndpointOrder { get; set; } = new List<string>();
        public Dictionary<string, bool> EndpointShow { get; set; } = new Dictionary<string, bool>();
        public List<ProfileConfig> Profiles { get; set; } = new List<ProfileConfig>();
        public string CurrentProfileName { get; set; } = "Default";
        public List<AutoSwitchConfig> AutoSwitch { get; set; } = new List<AutoSwitchConfig>();
        public bool DisableMainGuide { get; set; }

        /// <summary>
        /// The hotkey that brings the window back, as user32 RegisterHotKey takes it; 0 sets none.
        /// </summary>
        public int HotKeyModifiers { get; set; }
        public int HotKeyVirtualKey { get; set; }
    }

    public class ConfigManager
    {
        /// <summary>
        /// A folder named after the product under the user's application data.
        /// </summary>
        public readonly string SettingsFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            typeof(ConfigManager).Assembly.GetCustomAttribute<AssemblyProductAttribute>().Product);

        public JsonAppConfig jsonAppConfig;
        public JsonUserConfig jsonUserConfig;

        private string UserConfigPath => Path.Combine(SettingsFolder, "UserConfig.json");

        public ConfigManager()
        {
            jsonAppConfig = JsonSerializer.Deserialize<JsonAppConfig>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "AppConfig.json")));
            jsonUserConfig = File.Exists(UserConfigPath) ? JsonSerializer.Deserialize<JsonUserConfig>(File.ReadAllText(UserConfigPath)) : new JsonUserConfig();
        }

        public void SaveUserConfig()
        {
            Directory.CreateDirectory(SettingsFolder);
            File.WriteAllText(UserConfigPath, JsonSerializer.Serialize(jsonUserConfig, new JsonSerializerOptions { WriteIndented = true }));
        }
    }
}
