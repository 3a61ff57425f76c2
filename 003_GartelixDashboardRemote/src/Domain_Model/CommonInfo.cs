using System;

namespace Gartelix.Dashboard.Remote.Domain_Model
{
    /// <summary>
    /// Encapsulates the information shared by all diferent kind of Drives (physical or logical)
    /// </summary>
    [Serializable()]
    public class CommonInfo
    {
        /// <summary>
        /// The strings start empty rather than null, so callers can format or compare them before
        /// any setter has run.
        /// </summary>
        private string caption = string.Empty;
        private string description = string.Empty;
        private string id = string.Empty;
        /// <summary>
        /// This stays 0 until it is set. DiskInfo.GetUsedSpace subtracts free space from this
        /// value, so an unset size with free volumes gives a negative used space.
        /// </summary>
        private long size = 0;

        /// <summary>
        /// Exposes the caption of the drive
        /// </summary>
        public string Caption
        {
            get { return this.caption; }
            set { this.caption = value; }
        }

        /// <summary>
        /// Exposes the description of the drive
        /// </summary>
        public string Description
        {
            get { return this.description; }
            set { this.description = value; }
        }


        /// <summary>
        /// Exposes the ID of the drive
        /// </summary>
        public string ID
        {
            get { return this.id; }
            set { this.id = value; }
        }

        /// <summary>
        /// Exposes the size of the drive
        /// </summary>
        public long Size
        {
            get { return this.size; }
            set { this.size = value; }
        }

    }
}
