using Microsoft.Win32;

namespace Galvilix.Utility
{
    /// <summary>
    /// The product's values in the current user's registry, under Software\&lt;company&gt;\&lt;product&gt;
    /// as the branding file names them.
    /// </summary>
    public partial class RegistryConfigInfo
    {
        private static RegistryConfigInfo mInstance;

        public static RegistryConfigInfo Instance
        {
            get
            {
                if (mInstance == null)
                {
                    mInstance = new RegistryConfigInfo();
                }
                return mInstance;
            }
        }

        /// <summary>
        /// The product's key below HKEY_CURRENT_USER.
        /// </summary>
        public string RegistryBase
        {
            get
            {
                Branding b = Branding.Instance;
                return @"Software\" + b.GetName("Name.Company") + @"\" + b.GetName(Branding.NameType.ProductOnly);
            }
        }

        public object GetValue(string name, object defaultValue)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryBase))
            {
                return key == null ? defaultValue : key.GetValue(name, defaultValue);
            }
        }
    }
}
