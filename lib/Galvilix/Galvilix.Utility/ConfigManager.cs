using System;
using System.Configuration;
using System.IO;

namespace Galvilix.Utility
{
    /// <summary>
    /// The install folder, the product type and the paths derived from them.
    /// </summary>
    public partial class ConfigManager
    {
        private static ConfigManager mInstance;

        public static ConfigManager Instance
        {
            get
            {
                if (mInstance == null)
                {
                    mInstance = new ConfigManager();
                }
                return mInstance;
            }
        }

        /// <summary>
        /// The folder that holds the suite's programs and this library.
        /// </summary>
        public string InstallDir
        {
            get { return Path.GetDirectoryName(typeof(ConfigManager).Assembly.Location); }
        }

        /// <summary>
        /// "Sync" for the AutoSync product, anything else for Backup (setting "ProductType").
        /// </summary>
        public string ProductType
        {
            get { return ConfigurationManager.AppSettings["ProductType"]; }
        }

        /// <summary>
        /// The per-user log folder: the "LogDir" setting under the user's application data, or
        /// "logs" in the product data folder when it is not set.
        /// </summary>
        public string LogDir
        {
            get
            {
                string dir = ConfigurationManager.AppSettings["LogDir"];
                if (string.IsNullOrEmpty(dir))
                {
                    return Path.Combine(Branding.GetProductDataPath(), "logs");
                }
                return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + dir;
            }
        }

        /// <summary>
        /// Absolute path of a file or folder given relative to the install folder.
        /// </summary>
        public string PathToConfig(string relativePath)
        {
            return Path.Combine(InstallDir, relativePath);
        }
    }
}
