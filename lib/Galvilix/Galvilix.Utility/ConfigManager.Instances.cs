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

        /// <summary>A sync plan's settings file: instances\&lt;id&gt;.xml in the product data folder.</summary>
        public string PathToInstanceSettings(string id)
        {
            return Path.Combine(AppDataPath("instances"), id + ".xml");
        }
    }
}
