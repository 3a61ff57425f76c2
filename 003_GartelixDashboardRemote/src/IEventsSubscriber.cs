using System;

using Gartelix.Dashboard.Remote.Domain_Model;

namespace Gartelix.Dashboard.Remote
{
    /// <summary>
    /// This interface is used by RemoteDashboard and DriveNotifiers to notify other
    /// components about important events like new drive removed or attached.
    /// </summary>
    public interface IEventsSubscriber
    {
        /// <summary>
        /// Each instance of this interface has a unique subscriber id.
        /// </summary>
        string SubscriberID { get; }

        /// <summary>
        /// Event used when a drive is inserted. These sends all drive's information.
        /// </summary>
        /// <param name="e">Drive information custom event arguments</param>
        void DeviceInserted(ExternalDriveEventArgs e);

        /// <summary>
        /// Event used when a drive is removed. Only Disk ID is used.
        /// </summary>
        /// <param name="e">Drive information custom event arguments</param>
        void DeviceRemoved(ExternalDriveEventArgs e);

        /// <summary>
        /// Event used when a drive is tested.
        /// percent is to show the test progress. status only accepts (NotTested, InProcess or Completed) states.
        /// InProcess when running the test. Completed application stops.
        /// </summary>
        /// <param name="percent">Percentage of the test progress</param>
        /// <param name="status">Progress status: NotTested, InProcess or Completed</param>
        void ReportDriveTestProgress(int percent, int status);

        /// <summary>
        /// Event used to call came method in order to keep the table of the dashboard updated
        /// </summary>
        void PeriodicUpdate();

        /// <summary>
        /// Event used when a new logical disk has been inserted.
        /// </summary>
        /// <param name="e"></param>
        void LogicalDiskInserted(LogicalDriveEventArgs e);  
        
        /// <summary>
        /// Gets all mapped Nas drives. Returns a collection with the UNC, Drive letter, and Userid.
        /// </summary>
        /// <returns></returns>
        System.Collections.Generic.Dictionary<string, System.Collections.Specialized.StringDictionary> GetAllMappedDrives();
    }
}
