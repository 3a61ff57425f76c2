using System.Collections.Generic;
using System.Collections.Specialized;

using Gartelix.Common;
using Gartelix.Dashboard.Remote.Domain_Model;

namespace Gartelix.Dashboard.Remote
{
    /// <summary>
    /// Interface that defines all the remote functions. This is used by RemoteDashboard as the main interface.
    /// </summary>
    public interface IRemoteServer
    {
        /// <summary>
        /// Gets all the external drives. 
        /// </summary>
        /// <returns>List of external DiskInfo information</returns>
        List<DiskInfo> GetAllExternalDrives();

        /// <summary>
        /// Sets the drive led state
        /// </summary>
        /// <param name="ledOn">True to enable led</param>
        /// <param name="diskID">Drive ID to set led state</param>
        /// <returns>True if the operation succeed, false otherwise.</returns>
        bool SetLedState(bool ledOn, string diskID);

        /// <summary>
        /// Sets the drive capacity led state
        /// </summary>
        /// <param name="ledOn">True to enable led.</param>
        /// <param name="diskID">Drive ID to set capacity led state.</param>
        /// <param name="percentage"></param>
        /// <returns>True if the operation succeed, false otherwise.</returns>
        bool SetCapacityLedState(bool ledOn, string diskID, int percentage);

        /// <summary>
        /// Function used to Test a drive
        /// </summary>
        /// <param name="diskID">Drive ID to be tested.</param>
        /// <returns>True if the operation succeed, otherwise false.</returns>
        bool TestDrive(string diskID);

        /// <summary>
        /// Gets the led state from a given drive.
        /// </summary>
        /// <param name="ledOn">[OUT] True if the led is on, otherwise false.</param>
        /// <param name="diskID">Disk ID that will be used to query the led state.</param>
        /// <returns>True if the operation succeed, otherwise false.</returns>
        bool GetLedState(ref bool ledOn, string diskID);

        /// <summary>
        /// Gets the capacity led state from a given drive.
        /// </summary>
        /// <param name="ledOn">[OUT] True if the capacity led is on, otherwise false.</param>
        /// <param name="diskID">Disk ID that will be used to query the led state.</param>
        /// <returns>True if the operation succeed, otherwise false.</returns>
        bool GetCapacityLedState(ref bool ledOn, string diskID);

        /// <summary>
        /// Sets the selected power state of the given device
        /// </summary>
        /// <param name="state">State to set the drive.</param>
        /// <param name="diskID">Drive ID that will be affected.</param>
        /// <returns>True if the operation succeed, false otherwise.</returns>
        bool SetPowerState(DiskPowerState state, string diskID);

        /// <summary>
        /// Gets the selected power state.
        /// </summary>
        /// <param name="diskID"></param>
        /// <returns></returns>
        DiskPowerState GetPowerState(string diskID);

        /// <summary>
        /// Gets the default power state.
        /// </summary>
        /// <param name="diskID"></param>
        /// <returns></returns>
        DiskPowerState GetPowerStateDefault(string diskID);

        /// <summary>
        /// Sets the selected device.
        /// </summary>
        /// <param name="diskID"></param>
        /// <returns></returns>
        bool SetSelectedDevice(string diskID);
        
        /// <summary>
        /// Adds an observer to the addrequest list. Observers are an instance of IEventsSuscriber. These
        /// observers are notified when drives are inserted or removed.
        /// </summary>
        /// <param name="observer"></param>
        void AddEventsObserver(IEventsSubscriber observer);
   
        /// <summary>
        /// Removes an observer from the request list.
        /// </summary>
        /// <param name="observer"></param>
        void RemoveEventsObserver(IEventsSubscriber observer);

        /// <summary>
        /// Only use this to detect the Pogoplug, If you use to detect Nas, Pogoplug will bluew up.
        /// </summary>
        /// <param name="driveLetters">Letter(s) of the drive inserted.</param>
        void InsertDetectedPogoDevices(string driveLetters);

        /// <summary>
        /// Insert detected NAS to addrequest list.
        /// </summary>
        /// <param name="diNas">New NAS inserted.</param>
        void InsertDetectedNas(DiskInfo diNas);

        /// <summary>
        /// Before adding a nas, we check if the nas already exists.
        /// </summary>
        /// <param name="newNas">NAS to be added.</param>
        bool IsNasAdded(NASDetectionInformation newNas);

        /// <summary>
        /// Gets all the mapped Nas drives. Returns a collection with the UNC, Drive letter, and Userid.
        /// </summary>
        /// <returns></returns>
        Dictionary<string, StringDictionary> GetAllMappedDrives();
    }
}
