using System;

namespace Gartelix.Dashboard.Remote.Domain_Model
{
    public partial class LogicalDriveEventArgs
    {
        private char driveLetter;

        /// <summary>
        /// Holds the drive letter portion of the inserted or remove disk
        /// </summary>
        public char DriveLetter
        {
            get { return this.driveLetter; }
        }
    }
}
