using System;
using System.Configuration; 
using Microsoft.Win32;
using System.Security.AccessControl;

namespace Galvilix.BMU.Tools
{
    public class ConfigurationInfo
    {
        public static string GetLogDir()
        {
            string logDir = string.Empty;

            try
            {
                // The configured subdirectory is appended as plain text with no separator, so the
                // setting must start with a backslash. For example "\Logs" gives
                // "...\Roaming\Logs".
                logDir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

                //get the subdirectory from the configuration file
                string subdir = ConfigurationManager.AppSettings["LogDir"];

                //Move to the application data subdirectory 
                logDir += subdir;
            }
            catch { }

            // Any failure is swallowed, and the result is then whatever was built so far, possibly
            // empty.
            return logDir;
        }//GetLogDir

        /// <summary>
        /// Builds the path the same way as GetLogDir, from the "SubDir" setting instead.
        /// </summary>
        public static string GetAppDataSubDir()
        {
            string appDataSubDir = string.Empty;

            try
            {
                appDataSubDir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

                //get the subdirectory from the configuration file
                string subdir = ConfigurationManager.AppSettings["SubDir"];

                //Move to the application data subdirectory 
                appDataSubDir += subdir;
            }
            catch { }

            // Empty only if reading the ApplicationData folder failed; a missing setting appends
            // nothing.
            return appDataSubDir;
        }//GetAppDataSubDir
   }
}
