/*
 * Checks for an update and, if one is found, shows an install form modally. The update data
 * decides whether the form gets the manager alone or the manager, a false flag and a URL.
 */
using System;
using Galvilix.Utility;

namespace Galvilix.BMU.Tools
{
    class CheckAvailableUpdate
    {
        public static void CheckAndDownloadUpdate()
        {
            DBG.INFO("CheckAvailableUpdate::CheckAndDownloadUpdate - checking for updates");
            //Only proceed if there is update version file available
            UpdateManager um = new UpdateManager();
            // The form is shown only for NoError. DirectDownload is compared with "True"
            // case-sensitively, and only this branch catches and logs form errors.
            if (um.HasUpdates() == CheckUpdateResultCode.NoError)
            {
                if (um.UpdateVersion.DirectDownload == bool.TrueString)
                {
                    try
                    {
                        //Launch Form
                        System.Windows.Forms.Form f = new InstallUpdateForm(um);
                        f.ShowDialog();
                    }
                    catch (Exception ex)
                    {
                        DBG.ERROR(ex.ToString());
                    }
                }
                else
                {
                    System.Windows.Forms.Form f = new InstallUpdateForm(um, false, um.UpdateVersion.URL);
                    f.ShowDialog();                    
                }                
            }
        }//CheckAndDownloadUpdate

    }//CheckAvailableUpdate
}
