using System;
using System.IO;
using Galvilix.Utility;

namespace Galvilix.DataClad.DetectExternalDeviceManager
{
    /// <summary>
    /// Looks for an external drive of the OEM among the ready drives: one whose volume label or
    /// mount point names the OEM. No OEM configured means no drive is looked for.
    /// </summary>
    public class DetectExternalDeviceManager
    {
        private bool mDetected;

        public void CreateDetectExternalDevice(string oem, Branding.NameType nameType, bool displayPrompt)
        {
            mDetected = false;
            if (string.IsNullOrEmpty(oem))
            {
                return;
            }
            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                try
                {
                    if (drive.IsReady && (drive.VolumeLabel.IndexOf(oem, StringComparison.OrdinalIgnoreCase) >= 0 || drive.Name.IndexOf(oem, StringComparison.OrdinalIgnoreCase) >= 0))
                    {
                        DBG.INFO("DetectExternalDeviceManager::CreateDetectExternalDevice() - " + oem + " drive " + drive.Name);
                        mDetected = true;
                        return;
                    }
                }
                catch (IOException e)
                {
                    DBG.VERBOSE("DetectExternalDeviceManager::CreateDetectExternalDevice() - " + drive.Name + " - " + e.Message);
                }
            }
        }

        public bool ExternalDeviceWasDetected()
        {
            return mDetected;
        }
    }
}
