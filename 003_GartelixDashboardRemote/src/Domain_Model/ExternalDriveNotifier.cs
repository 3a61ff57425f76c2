using System;
using System.Collections;
using System.Management;
using Gartelix.Common;
using Galvilix.Utility;

namespace Gartelix.Dashboard.Remote.Domain_Model
{
    /// <summary>
    /// Component in charge of notifying when new external drives are connected and disconnected.
    /// </summary>
    public sealed class ExternalDriveNotifier
    {
        /// <summary>
        /// Drive event handling delegate
        /// </summary>
        public delegate void ExternalDriveEventHandler(object sender, ExternalDriveEventArgs e);

        /// <summary>
        /// Holds a reference to the singleton instance
        /// </summary>
        private static ExternalDriveNotifier instance = null;

        /// <summary>
        /// Holds a list of the inserted drives
        /// </summary>
        private Hashtable insertedDrivesHashtable;

        /// <summary>
        /// Constant defining the event query we want to connect to.
        /// </summary>
        const string QUERY_CONDITION_DD = "TargetInstance ISA 'Win32_DiskDrive'";

        /// <summary>
        /// How often we check for new drives.
        /// </summary>
        const int POOLING_INTERVAL = 2; // seconds

        /// <summary>
        /// Scope is set at the local WMI namespace as it provides faster notifying for our operations
        /// </summary>
        const string MANAGEMENT_SCOPE = "root\\CIMV2";

        /// <summary>
        /// USB drives interface type
        /// </summary>
        const string USB_INTERFACE_TYPE = "USB";

        /// <summary>
        /// 1394 FireWire interface type
        /// </summary>
        const string FIREWIRE_INTERFACE_TYPE = "1394";


        /// <summary>
        /// Contains a reference to the watcher listening for USB and FireWire
        /// device insertion into the system.
        /// </summary>
        private ManagementEventWatcher insertedManagementEventWatcherDD;

        /// <summary>
        /// Contains a reference to the watcher listening for USB and FireWire
        /// device extraction from the system.
        /// </summary>
        private ManagementEventWatcher removeManagementEventWatcherDD;

        /// <summary>
        /// Use this event to listen for when the drive is inserted.
        /// </summary>
        public event ExternalDriveEventHandler ExternalDriveInserted = delegate { };

        /// <summary>
        /// Use this event to listen for when the drive is removed.
        /// </summary>
        public event ExternalDriveEventHandler ExternalDriveRemoved = delegate { };

        /// <summary>
        /// Private default constructor
        /// </summary>
        private ExternalDriveNotifier()
        {
            // Watches the local root\CIMV2 namespace. EnablePrivileges turns on the caller's
            // privileges for the WMI connection.
            ManagementScope scope = new ManagementScope(MANAGEMENT_SCOPE);
            scope.Options.EnablePrivileges = true;
            
            #region Physical Drive queries

            WqlEventQuery queryDriveInsert = new WqlEventQuery();
            queryDriveInsert.EventClassName = "__InstanceCreationEvent";
            // WithinInterval makes WMI poll for Win32_DiskDrive instance changes every 2 seconds,
            // so an insert or removal can be reported up to that long after it happens.
            queryDriveInsert.WithinInterval = new TimeSpan(0, 0, POOLING_INTERVAL);
            queryDriveInsert.Condition = QUERY_CONDITION_DD;

            // The watchers are only built here. Nothing is delivered until Start subscribes and
            // starts them.
            insertedManagementEventWatcherDD = new ManagementEventWatcher(scope, queryDriveInsert);

            WqlEventQuery queryDriveRemove = new WqlEventQuery();
            queryDriveRemove.EventClassName = "__InstanceDeletionEvent";
            queryDriveRemove.WithinInterval = new TimeSpan(0, 0, POOLING_INTERVAL);
            queryDriveRemove.Condition = QUERY_CONDITION_DD;
            removeManagementEventWatcherDD = new ManagementEventWatcher(scope, queryDriveRemove);


            #endregion

            // Maps each PnP device ID to the DeviceID reported at insertion. Removal events look
            // up by PnP ID and return that stored DeviceID. Synchronized, as the insert and removal
            // watchers and AddDrive write it from their own threads.
            insertedDrivesHashtable = Hashtable.Synchronized(new Hashtable());
        }

        /// <summary>
        /// Gets a reference to the singleton
        /// </summary>
        public static ExternalDriveNotifier Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new ExternalDriveNotifier();
                }
                return instance;
            }
        }

        /// <summary>
        /// Add a friendly drive name, this is used by the UI to notify the addition of a 
        /// new drive to the system.
        /// </summary>
        /// <param name="pnpDeviceID"></param>
        /// <param name="deviceID"></param>
        public void AddDrive(string pnpDeviceID, string deviceID)
        {
            // Lets drives attached before Start, or found by other means, be tracked so that their
            // later removal is reported.
            DBG.VERBOSE(string.Format("ExternalDriveNotifier::AddDrive() - Drive added from outside of detector. {0}-{1}", pnpDeviceID, deviceID));
            // A PnP ID that is already present keeps its first DeviceID, and the new one is
            // ignored.
            lock (insertedDrivesHashtable.SyncRoot)
            {
                if (!insertedDrivesHashtable.ContainsKey(pnpDeviceID))
                {
                    insertedDrivesHashtable.Add(pnpDeviceID, deviceID);
                }
            }

        }

        /// <summary>
        /// Starts the monitor of drive events mainly insert and remove within
        /// the USB and Firewire buses.
        /// </summary>
        public void Start()
        {
            // Each handler is attached before its watcher starts, so no event arrives without a
            // handler. Calling Start twice without Stop attaches the handlers twice, and every
            // event is then handled twice.
            insertedManagementEventWatcherDD.EventArrived += new System.Management.EventArrivedEventHandler(insertEventArrived);
            insertedManagementEventWatcherDD.Start();
            removeManagementEventWatcherDD.EventArrived += new System.Management.EventArrivedEventHandler(removeEventArrived);
            removeManagementEventWatcherDD.Start();
            DBG.INFO("ExternalDriveNotifier::Start() - Started listening for DiskDrive events...");
        }

        /// <summary>
        /// Stops listening for insert and remove events on USB and Firewire buses.
        /// </summary>
        public void Stop()
        {
            // Stops before detaching. The -= with a new delegate works because delegates compare
            // equal by target and method.
            insertedManagementEventWatcherDD.Stop();
            insertedManagementEventWatcherDD.EventArrived -= new System.Management.EventArrivedEventHandler(insertEventArrived);
            removeManagementEventWatcherDD.Stop();
            removeManagementEventWatcherDD.EventArrived -= new System.Management.EventArrivedEventHandler(removeEventArrived);
            DBG.INFO("ExternalDriveNotifier::Start() - Stopped listening for Disk Drive events.");
        }

        /// <summary>
        /// Evaluates a string to determine if its an external interface
        /// </summary>
        /// <param name="interfaceType"></param>
        /// <returns></returns>
        private bool IsExternalInterface(string interfaceType)
        {
            // Case-insensitive match against "USB" and "1394". A null interface type matches
            // neither and returns false.
            return (string.Compare(interfaceType, USB_INTERFACE_TYPE, true) == 0)
                        || (string.Compare(interfaceType, FIREWIRE_INTERFACE_TYPE, true) == 0);
        }

        /// <summary>
        /// Finds drive properties for insert events
        /// </summary>
        /// <param name="properties"></param>
        /// <returns></returns>
        private string FindInsertedDiskDriveData(PropertyDataCollection properties)
        {
            // The loop looks for the embedded object, which is the event's TargetInstance
            // Win32_DiskDrive. The first such property decides the result.
            foreach (PropertyData property in properties)
            {
                ManagementBaseObject p = null;
                if ((p = property.Value as ManagementBaseObject) != null)
                {
                    string PnPDeviceID = p.Properties["PNPDeviceID"].Value.ToString();
                    string deviceID = p.Properties["DeviceID"].Value.ToString();
                    string interfaceType = p.Properties["InterfaceType"].Value.ToString();

                    // Validate this insert event was triggered by our insertion
                    DBG.INFO(string.Format("ExternalDriveNotifier::FindInsertedDiskDriveData() - Investigating for insertion device: {0} - {1} - {2}", PnPDeviceID, deviceID, interfaceType));
                    if (IsExternalInterface(interfaceType))
                    {
                        // Only external drives are recorded, so internal disks never produce a
                        // removal event later.
                        insertedDrivesHashtable[PnPDeviceID] = deviceID;
                        DBG.INFO("Interface is external. Added entry.");
                        return (string)insertedDrivesHashtable[PnPDeviceID];
                    }
                    else
                    {
                        // Could be an eSATA device! ( FULL RISK OF FAILURE DUE CALLING NON SUPPORTED NATIVE METHOD )
                        bool result;
                        // For any other interface, the native library is asked whether it
                        // recognises the device. result is true only when the call returns 0 and
                        // reports the device as valid.
                        DriveSettingsManager.Instance.GetDeviceExtendedInfo(deviceID, out result);
                        if (result)
                        {
                            insertedDrivesHashtable[PnPDeviceID] = deviceID;
                            DBG.INFO("Interface is eSata. Added entry.");
                            return (string)insertedDrivesHashtable[PnPDeviceID];
                        }
                        else
                        {
                            DBG.INFO("Interface is NOT external nor eSata. Filtered out.");
                        }
                    }
                }
            }
            // null tells insertEventArrived to log the event and skip raising
            // ExternalDriveInserted.
            return null;
        }

        /// <summary>
        /// Finds the drive name for the removed device
        /// </summary>
        /// <param name="properties"></param>
        /// <returns></returns>
        private string FindRemovedDiskDriveData(PropertyDataCollection properties)
        {
            foreach (PropertyData property in properties)
            {
                ManagementBaseObject p = null;
                if ((p = property.Value as ManagementBaseObject) != null)
                {
                    string PnPDeviceID = p.Properties["PNPDeviceID"].Value.ToString();
                    string deviceID = p.Properties["DeviceID"].Value.ToString();
                    string interfaceType = p.Properties["InterfaceType"].Value.ToString();
                    
                    // Validate the entry was in the inserted drives list.
                    DBG.INFO(string.Format("ExternalDriveNotifier::FindRemovedDiskDriveData() - Investigating for remove device: {0} - {1} - {2}", PnPDeviceID, deviceID, interfaceType));
                    // Only drives recorded at insertion or through AddDrive are reported. The
                    // entry is removed, so a second removal event for the same PnP ID is logged as
                    // not found.
                    if (insertedDrivesHashtable.ContainsKey(PnPDeviceID))
                    {
                        string dev = (string)insertedDrivesHashtable[PnPDeviceID];
                        insertedDrivesHashtable.Remove(PnPDeviceID);
                        DBG.INFO(string.Format("ExternalDriveNotifier::FindRemovedDiskDriveData() - Device entry found and removed: {0}-{1}", PnPDeviceID, dev));
                        return dev;
                    }
                    else
                    {
                        DBG.ERROR("ExternalDriveNotifier::FindRemovedDiskDriveData() - Device entry not found: " + PnPDeviceID);
                    }
                }
            }
            return null;
        }


        /// <summary>
        /// Callback method for the insert event on a given bus.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void insertEventArrived(object sender, EventArrivedEventArgs e)
        {
            DBG.INFO("ExternalDriveNotifier::insertEventArrived() - Insert Event Arrived.");
            if (ExternalDriveInserted != null)
            {
                // Runs on the WMI watcher's thread, not the thread that called Start, so handlers
                // that touch UI must marshal back themselves.
                string driveName = this.FindInsertedDiskDriveData(e.NewEvent.Properties);
                if (!string.IsNullOrEmpty(driveName))
                {
                    DBG.INFO(string.Format("ExternalDriveNotifier::insertEventArrived() - deviceName={0} firing insert event further.", driveName));
                    ExternalDriveInserted(this, new ExternalDriveEventArgs(driveName));
                }
                else
                {
                    DBG.ERROR("ExternalDriveNotifier::insertEventArrived() - deviceName=NULL");
                }
            }
        }

        /// <summary>
        /// Callback method for the remove event on a given bus.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void removeEventArrived(object sender, EventArrivedEventArgs e)
        {
            DBG.INFO("ExternalDriveNotifier::removeEventArrived() - Remove Event Arrived.");
            if (ExternalDriveRemoved != null)
            {
                // Returns the DeviceID stored at insertion, not the one in this event, so handlers
                // receive the same name for insert and removal.
                string deviceName = this.FindRemovedDiskDriveData(e.NewEvent.Properties);
                if (!string.IsNullOrEmpty(deviceName))
                {
                    DBG.INFO(string.Format("ExternalDriveNotifier::removeEventArrived() - deviceName={0} firing remove event further.", deviceName));
                    ExternalDriveRemoved(this, new ExternalDriveEventArgs(deviceName));
                }
                else
                {
                    DBG.ERROR("ExternalDriveNotifier::removeEventArrived() - deviceName=NULL");
                }
            }
        }
    }
}
