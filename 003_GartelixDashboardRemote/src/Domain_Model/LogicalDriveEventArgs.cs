using System;

namespace Gartelix.Dashboard.Remote.Domain_Model
{
    [Serializable()]
    public class LogicalDriveEventArgs
    {
        private char driveLetter;

        /// <summary>
        /// Holds the drive letter portion of the inserted or remove disk
        /// </summary>
        public char DriveLetter
        {
            get { return this.driveLetter; }
        }

        /// <summary>
        /// Creates a new args block for the LogicalDriveEventArgs including
        /// the specified letter of the disk.
        /// </summary>
        /// <param name="driveLetter"></param>
        public LogicalDriveEventArgs(char driveLetter)
        {
            // Only the letter is kept, for example 'E' for "E:\". The colon and separator are
            // dropped by the notifier.
            this.driveLetter = driveLetter;
        }
    }
}
