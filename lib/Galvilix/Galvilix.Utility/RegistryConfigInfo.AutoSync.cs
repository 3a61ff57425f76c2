using System;
using System.Security.Principal;
using Microsoft.Win32;

namespace Galvilix.Utility
{
    /// <summary>
    /// The AutoSync program's registry members. A subkey is a full path below its hive (the
    /// current user's unless one is given); booleans are stored as "True"/"False".
    /// </summary>
    public partial class RegistryConfigInfo
    {
        /// <summary>The product's key below HKEY_USERS: the user's SID (user name under Mono) and RegistryBase.</summary>
        public string UsersRegistryBase
        {
            get
            {
                string user;
                try
                {
                    user = WindowsIdentity.GetCurrent().User.Value;
                }
                catch (NotImplementedException)
                {
                    user = Environment.UserName;
                }
                return user + @"\" + RegistryBase;
            }
        }

        /// <summary>The key where the shell extension leaves the folder the user picked.</summary>
        public string ShellExtKey
        {
            get { return RegistryBase + @"\ShellExt"; }
        }

        public object GetValue(string subKey, string name, object defaultValue)
        {
            return GetValue(Registry.CurrentUser, subKey, name, defaultValue);
        }

        public object GetValue(RegistryKey hive, string subKey, string name, object defaultValue)
        {
            using (RegistryKey key = hive.OpenSubKey(subKey))
            {
                return key == null ? defaultValue : key.GetValue(name, defaultValue);
            }
        }

        public bool RegistryExists(RegistryKey hive, string subKey)
        {
            using (RegistryKey key = hive.OpenSubKey(subKey))
            {
                return key != null;
            }
        }

        public void SetValue(string name, object value)
        {
            Store(Registry.CurrentUser, RegistryBase, name, value is bool ? value.ToString() : value);
        }

        public void SetValue(string subKey, string name, string value)
        {
            SetValue(Registry.CurrentUser, subKey, name, value);
        }

        public void SetValue(RegistryKey hive, string subKey, string name, string value)
        {
            Store(hive, subKey, name, value);
        }

        private static void Store(RegistryKey hive, string subKey, string name, object value)
        {
            using (RegistryKey key = hive.CreateSubKey(subKey))
            {
                key.SetValue(name, value);
            }
        }

        /// <summary>Deletes a value; a missing value or key is no error.</summary>
        public void DeleteValue(string subKey, string name)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(subKey, true))
            {
                if (key != null)
                {
                    key.DeleteValue(name, false);
                }
            }
        }
    }
}
