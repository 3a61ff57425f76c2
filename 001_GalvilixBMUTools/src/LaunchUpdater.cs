/*
 * Starts an external updater program for the product at startup, unless the build type selects the
 * in-process update check instead. The updater is looked for under Program Files, in a company and
 * product folder. Those names come from settings, or else from a fixed default and the passed
 * product name.
 */
using System;
using Galvilix.Utility;
using System.Diagnostics;
using System.IO;
using System.Configuration;


namespace Galvilix.BMU.Tools
{
    class LaunchUpdater
    {
        /// <summary>
        /// this function will launch the update that needs to be installed at next startup;
        /// true when it checked for updates or launched the updater
        /// </summary>
        public static bool CheckAndLaunchUpdater(string productName, string gartelixUpdater)
        {
            // For these two build types the in-process check runs and true is returned whatever it
            // finds.
            if (VersionInfo.GetBuildType().Equals("wd")||VersionInfo.GetBuildType().Equals("wdm"))
            {
                CheckAvailableUpdate.CheckAndDownloadUpdate();
                return true;
            }

            try
            {
                string copyPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles);
                
                string company = ConfigurationManager.AppSettings["CompanyName"];
                string product = ConfigurationManager.AppSettings["ProductName"];
                if (company == null || company.Equals("")){
                    company = "Gartelix";
                }
                if(product == null || product.Equals("")){
                    product = productName;
                }
                
                // The path is ProgramFiles\company\product\ followed by gartelixUpdater; false is
                // returned when that file is missing or anything throws.
                copyPath = string.Format("{0}\\{1}\\{2}\\{3}", copyPath, company, product, gartelixUpdater);

                if (File.Exists(copyPath))
                {
                    Process.Start(copyPath);
                    DBG.INFO("LaunchUpdater::CheckAndLaunchUpdater() - Launched GartelixUpdater.");
                    return true;
                }
            }
            catch (Exception e)
            {
                DBG.ERROR("LaunchUpdater::CheckAndLaunchUpdater() - Exception thrown when launching GartelixUpdater.exe - " + e.ToString());
            }
            return false;
        }
    }
}
