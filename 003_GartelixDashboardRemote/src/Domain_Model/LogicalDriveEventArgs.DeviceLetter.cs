using System;

using Gartelix.Common;
using System.Management;

namespace Gartelix.Dashboard.Remote.Domain_Model
{
    /// <summary>
    /// Information of drive data exchanged between local and remote dashboard
    /// </summary>
    [Serializable]
    public partial class LogicalDriveEventArgs
    {
        /// <summary>
        /// Logical drive letter
        /// </summary>
        private char deviceLetter;
        public char DeviceLetter{
            get { return deviceLetter; }
        }

        /// <summary>
        /// Constructors
        /// </summary>
        /// <param name="deviceLetter">Drive's letter</param>
        public LogicalDriveEventArgs(char deviceLetter)
        {
            // The letter is fixed at construction and has no setter, so it cannot change while the
            // object is passed between the service and the interface.
            this.deviceLetter = deviceLetter;
            this.driveLetter = deviceLetter;
        }

    }

}
