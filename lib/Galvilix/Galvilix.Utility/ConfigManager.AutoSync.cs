using System.Globalization;
using System.IO;
using XMLSettings;

namespace Galvilix.Utility
{
    /// <summary>
    /// The AutoSync program's settings files and product key. A settings file ships with its
    /// defaults as config\&lt;name&gt;.xml in the install folder; the user's changes go to the same
    /// name in the product data folder and are read first.
    /// </summary>
    public partial class ConfigManager
    {
        public enum ConfigFile { AutoSync, Shared, Backup }

        private Settings UserSettings(ConfigFile file)
        {
            return new Settings(string.Empty, AppDataPath(Path.Combine("config", file + ".xml")));
        }

        public string GetSettingStr(ConfigFile file, string section, string key, string defaultValue)
        {
            string value = UserSettings(file).GetSettingStr(section, key, null);
            if (value == null)
            {
                value = new Settings(string.Empty, PathToConfig(Path.Combine("config", file + ".xml"))).GetSettingStr(section, key, defaultValue);
            }
            return value;
        }

        public int GetSettingInt(ConfigFile file, string section, string key, int defaultValue)
        {
            int value;
            return int.TryParse(GetSettingStr(file, section, key, null), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
        }

        public void SaveSettingStr(ConfigFile file, string section, string key, string value)
        {
            Directory.CreateDirectory(AppDataPath("config"));
            UserSettings(file).SaveSettingStr(section, key, value);
        }

        /// <summary>The licence key kept in the product's registry key; empty when unregistered.</summary>
        public string ProductKey
        {
            get
            {
                string key = RegistryConfigInfo.Instance.GetValue("ProductKey", string.Empty) as string;
                return (key != null) ? key : string.Empty;
            }
            set { RegistryConfigInfo.Instance.SetValue("ProductKey", (value != null) ? value : string.Empty); }
        }
    }
}
