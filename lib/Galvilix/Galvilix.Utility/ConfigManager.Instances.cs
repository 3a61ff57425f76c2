using System.IO;

namespace Galvilix.Utility
{
    public partial class ConfigManager
    {
        /// <summary>A path in the product data folder (Branding.GetProductDataPath).</summary>
        public string AppDataPath(string relativePath)
        {
            return Path.Combine(Branding.GetProductDataPath(), relativePath);
        }

        /// <summary>
        /// A sync plan's settings file: instances\&lt;id&gt;\&lt;id&gt;.xml in the product data folder,
        /// beside the plan's error file.
        /// </summary>
        public string PathToInstanceSettings(string id)
        {
            return Path.Combine(Path.Combine(AppDataPath("instances"), id), id + ".xml");
        }
    }
}
