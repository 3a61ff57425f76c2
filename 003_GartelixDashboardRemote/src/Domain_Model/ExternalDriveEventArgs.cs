using System;

namespace Gartelix.Dashboard.Remote.Domain_Model
{
    [Serializable()]
    public class ExternalDriveEventArgs
    {
        private string deviceName;

        /// <summary>
        /// Holds the device name, this name will conform to the
        /// friendly device name in the SalCompDASEntry file.
        /// </summary>
        public string DeviceName
        {
            get { return deviceName; }
        }

        /// <summary>
        /// Creates a new ExternalDriveEventArgs object using the
        /// specified device name.
        /// </summary>
        /// <param name="deviceName"></param>
        public ExternalDriveEventArgs(string deviceName)
        {
            // Holds the DeviceID the notifier recorded for the drive. It is set once here and is
            // read-only afterwards.
            this.deviceName = deviceName;
        }

    }
}
