namespace Gartelix.Dashboard.Remote
{
    /// <summary>
    /// Events to be supported
    /// </summary>
    public enum EventType
    {
        /// <summary>
        /// Event used when a drive is inserted
        /// </summary>
        DriveInserted,
        /// <summary>
        /// Event used when a drive is removed
        /// </summary>
        DriveRemoved,
        /// <summary>
        /// Event used when the main dashboard polls for all the drives
        /// </summary>
        PeriodicUpdate
    }
}
