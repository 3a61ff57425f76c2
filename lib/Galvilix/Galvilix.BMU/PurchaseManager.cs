using System;
using System.Text;
using Galvilix.Utility;
using XMLSettings;

namespace Galvilix.BMU
{
    /// <summary>
    /// Buying on the web site: when the product file (relative to baseDir, or to the install
    /// folder when baseDir is "") names a purchase page, the page is opened with the product
    /// type, OEM and region of that file; otherwise the caller goes on with the in-app purchase.
    /// </summary>
    public class PurchaseManager
    {
        private Settings mSettings;
        private string mSection;
        private string mUrlKey;
        private string[] mParamKeys;

        public PurchaseManager(string baseDir, string file, string section, string urlKey, string productTypeKey, string oemKey, string regionKey)
        {
            mSettings = new Settings(baseDir.Length > 0 ? baseDir : ConfigManager.Instance.InstallDir, file);
            mSection = section;
            mUrlKey = urlKey;
            mParamKeys = new string[] { productTypeKey, oemKey, regionKey };
        }

        /// <summary>True when the purchase page was opened.</summary>
        public bool DoRedirectPurchase()
        {
            string url = mSettings.GetSettingStr(mSection, mUrlKey, string.Empty);
            if (url.Length == 0)
            {
                return false;
            }
            StringBuilder sb = new StringBuilder(url);
            foreach (string key in mParamKeys)
            {
                string value = mSettings.GetSettingStr(mSection, key, string.Empty);
                if (value.Length > 0)
                {
                    sb.Append(sb.ToString().IndexOf('?') < 0 ? '?' : '&').Append(key).Append('=').Append(Uri.EscapeDataString(value));
                }
            }
            try
            {
                InternetBrowser.LaunchBrowser(sb.ToString());
                return true;
            }
            catch (Exception e)
            {
                DBG.ERROR("PurchaseManager::DoRedirectPurchase() - " + e.Message);
                return false;
            }
        }
    }
}
