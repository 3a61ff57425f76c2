/*
 * Keeps a cache of external disks and passes drive events on to remoting clients that subscribe.
 * The constructor loads the cache from WMI, hooks the drive notifiers, test progress and power
 * events, and starts two timers. The finalizer undoes those same hookups. Insert and remove
 * handlers, the disk timer, and the NAS and POGOPLUG inserts change disksCache under lockObject
 * and tell subscribers through NotifyObserver. Client calls find disks in the cache through
 * FindDisk and forward LED, power and test requests to DriveSettingsManager. Capacity LEDs are
 * recomputed from used space at start, on each LED-timer tick, on resume, for newly cached disks
 * and when the LED is switched on, except that the timer and resume refreshes pause while
 * TestDrive runs.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Threading;
using System.Collections.Specialized;
using System.Management;
using System.Configuration;
using Gartelix.Common;
using Galvilix.Utility;
using Gartelix.Dashboard.Remote.Domain_Model;


namespace Gartelix.Dashboard.Remote
{
    /// <summary>
    /// Contains the implementation of the RemoteServer object. This object provides 
    /// remote access to Drive Management toolset from dashboard dll.
    /// </summary>
    [Serializable]
    public class RemoteServerImpl : MarshalByRefObject, IRemoteServer
    {
        #region members

        /// <summary>
        /// Held by every writer of disksCache: insert, remove, refresh, and the NAS and POGOPLUG
        /// adds. Readers such as FindDisk, GetAllExternalDrives and the timer loops enumerate the
        /// list without taking it.
        /// </summary>
        private object lockObject = new object();
        /// <summary>
        /// Serializes RefreshCapacityLedState calls and the matching CapacityLedsOnCount update.
        /// These can come at once from the LED timer, the power watcher, drive insertion and
        /// SetLedState, each on its own thread.
        /// </summary>
        private object lockOnCapacityLedRefreshObject = new object();
        /// <summary>
        /// The cached disks: WMI-detected drives plus the NAS and POGOPLUG entries added by hand.
        /// UpdateDiskData replaces the whole list; the other writers add, remove or overwrite
        /// entries in place.
        /// </summary>
        private List<DiskInfo> disksCache = new List<DiskInfo>();
        /// <summary>
        /// The subscriber list is never changed in place. Add and remove build a new list and swap
        /// the reference, so loops over the old list keep running unchanged.
        /// </summary>
        private List<IEventsSubscriber> mObservers = new List<IEventsSubscriber>();
        /// <summary>
        /// Number of disk-timer ticks that will re-poll WMI after a new disk is cached. See
        /// mUpdateDisksTimer_Elapsed.
        /// </summary>
        private const int DISK_CACHE_TOKEN_COUNT = 2;

        private const string POWER_MANAGEMENT_EVENT = "Win32_PowerManagementEvent";
        private const int POWER_MANAGEMENT_EVENT_RESUME = 7;

        private ManagementEventWatcher powerEventWatcher;
        /// <summary>
        /// Set to DISK_CACHE_TOKEN_COUNT when ExternalDriveInserted caches a new disk. Each
        /// disk-timer tick that runs UpdateDiskData takes one. At zero, the timer ticks do nothing.
        /// </summary>
        private int mDiskCacheUpdateTokens = 0;
        /// <summary>
        /// Set while TestDrive runs and cleared when it returns or throws; while set, the timer and
        /// resume refreshes are skipped.
        /// </summary>
        bool mTestInProgressFlag = false;
        /// <summary>
        /// Ticks every LedUpdateTime seconds (default 300) to refresh free space, send a periodic
        /// update and recompute capacity LEDs.
        /// </summary>
        System.Timers.Timer mUpdateLedsTimer;
        /// <summary>
        /// Ticks every DiskUpdateTime seconds (default 30), but only re-polls WMI while update
        /// tokens remain.
        /// </summary>
        System.Timers.Timer mUpdateDisksTimer;
        DiskInfo mSelectedDisk;

       
        #endregion members

        #region setup

        /// <summary>
        /// Constructor of the Remote Server object. Initializes the necessary infrastructure classes. Fetches the list of the drives and caches it. Registers to Drive 
        /// notifications in order to catch drive inserted/removed events.
        /// </summary>
        public RemoteServerImpl()
        {
            try
            {
                DBG.INFO("RemoteServerImpl::RemoteServerImpl() - CTOR: Initializing RemoveServer. Getting disks, registering for drive notifications ...");
                // Passing null asks WMI for a fresh list with no earlier cache to merge.
                // UpdateDiskData passes the current cache instead.
                disksCache = WMIManager.GetDisksFromSystem(null);

                ExternalDriveNotifier.Instance.ExternalDriveInserted += new ExternalDriveNotifier.ExternalDriveEventHandler(ExternalDriveInserted);
                ExternalDriveNotifier.Instance.ExternalDriveRemoved += new ExternalDriveNotifier.ExternalDriveEventHandler(ExternalDriveRemoved);
                // Each notifier gets its handlers before Start, so no insert or remove raised
                // right after starting is missed.
                ExternalDriveNotifier.Instance.Start();

                LogicalDriveNotifier.Instance.LogicalDriveInserted += new LogicalDriveNotifier.LogicalDriveEventHandler(LogicalDriveInserted);
                LogicalDriveNotifier.Instance.LogicalDriveRemoved += new LogicalDriveNotifier.LogicalDriveEventHandler(LogicalDriveRemoved);
                LogicalDriveNotifier.Instance.Start();

                DBG.INFO("RemoteServerImpl::RemoteServerImpl() - CTOR: Registering for progress reports and starting timers...");
                DriveSettingsManager.Instance.TestProgress += new DriveTestProgresEventHandler(NotifyOfTestProgress);

                // Both timers start here and can fire on pool threads while the rest of the
                // constructor is still running.
                InitLedsTimer();
                InitDisksTimer();

                //to set LEDs state on start up
                for (int idx = 0; idx < disksCache.Count; idx++)
                {
                    DiskInfo diskInfo = disksCache[idx];
                    DBG.INFO("RemoteServerImpl::RemoteServerImpl() - Set capacity LEDs.");
                    // Not forced: a disk whose CapacityLedsOnCount already matches the computed
                    // count gets no device call.
                    DoRefreshCapacityLed(diskInfo, false);
                }

                // Listens for WMI Win32_PowerManagementEvent instances. The handler acts only on
                // the resume event type.
                WqlEventQuery query = new WqlEventQuery(POWER_MANAGEMENT_EVENT);
                powerEventWatcher = new ManagementEventWatcher(query);
                powerEventWatcher.EventArrived += new EventArrivedEventHandler(powerEventWatcher_EventArrived);
                powerEventWatcher.Start();
                DBG.INFO("Done.");
            }
            catch (Exception ex)
            {
                // Any failure is logged and swallowed. The object is still built, but the steps
                // after the failing one are not done, such as timers not being created or the
                // power watcher not being started.
                DBG.INFO("RemoteServerImpl::RemoteServerImpl() - " + ex.Message + ex.StackTrace);
            }
        }

        /// <summary>
        /// Destructor. Unregisters for drive notifications. Clears the drive cache.
        /// </summary>
        ~RemoteServerImpl()
        {
            try
            {
                DBG.INFO("RemoteServerImpl::~RemoteServerImpl() - DESCTOR: Unregister for events, stoping timers, cleanup...");
                ExternalDriveNotifier.Instance.Stop();
                // Removing a new delegate instance works because delegates compare equal by target
                // and method, so this matches the one added in the constructor.
                ExternalDriveNotifier.Instance.ExternalDriveInserted -= new ExternalDriveNotifier.ExternalDriveEventHandler(ExternalDriveInserted);
                ExternalDriveNotifier.Instance.ExternalDriveRemoved -= new ExternalDriveNotifier.ExternalDriveEventHandler(ExternalDriveRemoved);
                LogicalDriveNotifier.Instance.Stop();
                LogicalDriveNotifier.Instance.LogicalDriveInserted -= new LogicalDriveNotifier.LogicalDriveEventHandler(LogicalDriveInserted);
                LogicalDriveNotifier.Instance.LogicalDriveRemoved -= new LogicalDriveNotifier.LogicalDriveEventHandler(LogicalDriveRemoved);

                DriveSettingsManager.Instance.TestProgress -= new DriveTestProgresEventHandler(NotifyOfTestProgress);

                // Each timer is stopped and unhooked before Dispose, so no Elapsed handler is left
                // attached to a disposed timer.
                mUpdateLedsTimer.Stop();
                mUpdateLedsTimer.Enabled = false;
                mUpdateLedsTimer.Elapsed -= new System.Timers.ElapsedEventHandler(mUpdateTimer_Elapsed);
                mUpdateLedsTimer.Dispose();

                mUpdateDisksTimer.Stop();
                mUpdateDisksTimer.Enabled = false;
                mUpdateDisksTimer.Elapsed -= new System.Timers.ElapsedEventHandler(mUpdateDisksTimer_Elapsed);
                mUpdateDisksTimer.Dispose();

                // The cache is cleared before the power watcher is stopped. If a resume arrives in
                // between, its loop finds nothing to refresh.
                disksCache.Clear();

                powerEventWatcher.Stop();
                powerEventWatcher.EventArrived -= new EventArrivedEventHandler(powerEventWatcher_EventArrived);
                powerEventWatcher.Dispose();
                DBG.INFO("Done.");
            }
            catch (Exception ex)
            {
                DBG.INFO("RemoteServerImpl::~RemoteServerImpl() - " + ex.Message + ex.StackTrace);
            }
        }

        /// <summary>
        /// Overrides the base object's method. The remote object is served forever.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            // A null lease means the remoting lease manager never expires this object, so clients
            // keep the same server for the life of the host.
            return null;
        }

        public void AddEventsObserver(IEventsSubscriber observer)
        {
            try
            {
                DBG.INFO("RemoteServerImpl::AddEventsObserver() - Attaching observer...");
                // A null observer is ignored and the list is left as it was.
                if (observer == null)
                {
                    DBG.INFO("RemoteServerImpl::AddEventsObserver() - Observer to attach is null.");
                    return;
                }

                // Drops every entry with the same SubscriberID and every entry whose proxy throws,
                // so a client that reconnects is held once and dead proxies are cleared. A copy is
                // changed and then replaces the list, so a notification going through it is not
                // disturbed.
                List<IEventsSubscriber> observers = new List<IEventsSubscriber>(this.mObservers);
                int count = observers.RemoveAll(delegate(IEventsSubscriber subscriber)
                {
                    return IsRemovableSubscriber(observer, subscriber);
                });

                DBG.INFO(String.Format("RemoteServerImpl::AddEventsObserver() - Removed {0} previous instances.", count));

                // The new observer goes last, after every surviving entry.
                observers.Add(observer);
                this.mObservers = observers;
                DBG.INFO("RemoteServerImpl::AddEventsObserver() - Observer attached.");
            }
            catch (Exception ex)
            {
                DBG.INFO("RemoteServerImpl::AddEventsObserver() - Error attaching observer.\n " + ex.Message + ex.StackTrace);
                // Rethrown so the remote caller sees the failure. The list is left unchanged,
                // because the swap has not happened yet.
                throw;
            }
        }
        
        public void RemoveEventsObserver(IEventsSubscriber observer)
        {
            try
            {
                // A null observer is ignored. Otherwise every entry with its SubscriberID is
                // dropped, so one call can remove several reconnected copies.
                if (observer == null)
                {
                    DBG.INFO("RemoteServerImpl::RemoveEventsObserverObserver() - Observer to remove is null.");
                    return;
                }
                DBG.INFO("RemoteServerImpl::RemoveEventsObserver() - Removing observer(s)...");
                // Removes by SubscriberID rather than by reference; entries that throw when asked
                // are removed too. As in AddEventsObserver, a changed copy replaces the list.
                List<IEventsSubscriber> observers = new List<IEventsSubscriber>(this.mObservers);
                int count = observers.RemoveAll(delegate(IEventsSubscriber subscriber)
                {
                    return IsRemovableSubscriber(observer, subscriber);
                });
                this.mObservers = observers;
                DBG.INFO(String.Format("RemoteServerImpl::RemoveEventsObserver() - Observer(s) removed: {0}.", count));
            }
            catch (Exception ex)
            {
                DBG.INFO("RemoteServerImpl::RemoveEventsObserver() - Error removing observer.\n " + ex.Message + ex.StackTrace);
                throw;
            }
        }

        #endregion setup

        #region RemoteServer public methods

        /// <summary>
        /// Returns the list of all external drives.
        /// </summary>
        public List<DiskInfo> GetAllExternalDrives()
        {
            try
            {
                DBG.INFO("RemoteServerImpl::GetAllExternalDrives() - Returning all cached drives. count=" + this.disksCache.Count);
                // No refresh is done here. The result reflects the last WMI poll and the insert
                // and remove events handled since.
                return this.disksCache;
            }
            catch (Exception ex)
            {
                DBG.ERROR("RemoteServerImpl::GetAllExternalDrives() - " + ex.Message + ex.StackTrace);
                throw;
            }
        }

        public bool SetPowerState(DiskPowerState state, string diskID)
        {
            DBG.INFO(String.Format("RemoteServerImpl::SetPowerState()"));
            // diskID is not passed to the manager. It is used only afterwards to update the cached
            // PowerState.
            bool result = DriveSettingsManager.Instance.SetPowerState(state);
            if (result)
            {
                FindDisk(diskID);
                int index = disksCache.FindIndex(delegate(DiskInfo d)
                {
                    return string.Compare(d.ID, diskID, true) == 0;
                });
                // ID match ignores case. If the manager succeeded but the disk is no longer
                // cached, the call still reports false.
                if (index != -1)
                {
                    disksCache[index].PowerState = state;
                }
                else
                {
                    DBG.ERROR("RemoteServerImpl::SetPowerState() - Disk not found: " + diskID);
                    // The manager's state has already changed by now, but the cache entry was not
                    // updated.
                    return false;
                }
            }
            return result;
        }

        public DiskPowerState GetPowerState(string diskID)
        {
            return DriveSettingsManager.Instance.GetPowerState(diskID);
        }
        
        public DiskPowerState GetPowerStateDefault(string diskID)
        {
            return DriveSettingsManager.Instance.GetPowerStateDefault(diskID);
        }

        public bool SetLedState(bool ledOn, string diskID)
        {
            DiskInfo diskInfo = FindDisk(diskID);
            if (diskInfo != null)
            {
                DBG.INFO(String.Format("RemoteServerImpl::SetLedState()"));
                // The manager call takes only the on/off flag. diskID serves only to confirm the
                // disk is cached.
                bool result = DriveSettingsManager.Instance.SetLedState(ledOn);
                if (!result)
                {
                    DBG.ERROR(String.Format("RemoteServerImpl::SetLedState() return {0}", result));
                }
                if (ledOn)
                {
                    // Forced, so the device is sent the current fill percentage even if the LED
                    // count has not changed. This restores the capacity display when the LED is
                    // switched back on.
                    DoRefreshCapacityLed(diskInfo, true);
                }
                return result;
            }
            else
            {
                DBG.ERROR("RemoteServerImpl::SetLedState() - Disk not found: " + diskID);
                return false;
            }
        }

        public bool SetCapacityLedState(bool ledOn, string diskID, int percentage)
        {
            DiskInfo diskInfo = FindDisk(diskID);
            if (diskInfo != null)
            {
                // bCapacityLedSupported above zero marks capacity-LED hardware. Other disks return
                // false without calling the manager.
                if (diskInfo.DeviceInfo.bCapacityLedSupported > 0)
                {
                    DBG.INFO(String.Format("RemoteServerImpl::SetCapacityLedState() - bCapacityLedSupported={0} percentage={1}%", diskInfo.DeviceInfo.bCapacityLedSupported, percentage));
                    return DriveSettingsManager.Instance.SetCapacityLedState(ledOn, percentage);
                }
                else
                {
                    DBG.INFO(String.Format("RemoteServerImpl::SetCapacityLedState() Not support for {0}", diskID));
                    return false;
                }
            }
            else
            {
                DBG.ERROR("RemoteServerImpl::SetLedState() - Disk not found: " + diskID);
                return false;
            }
        }

        public bool GetLedState(ref bool ledOn, string diskID)
        {
            DiskInfo diskInfo = FindDisk(diskID);
            if (diskInfo != null)
            {
                return DriveSettingsManager.Instance.GetLedState(ref ledOn);
            }
            else
            {
                DBG.ERROR("RemoteServerImpl::GetLedState() - Disk not found: " + diskID);
                return false;
            }
        }

        public bool GetCapacityLedState(ref bool ledOn, string diskID)
        {
            DiskInfo diskInfo = FindDisk(diskID);
            if (diskInfo != null)
            {
                if (diskInfo.DeviceInfo.bCapacityLedSupported > 0)
                {
                    return DriveSettingsManager.Instance.GetCapacityLedState(ref ledOn);
                }
                else
                {
                    // A disk without capacity LEDs reports its plain LED state instead, so callers
                    // always get some on/off value.
                    return DriveSettingsManager.Instance.GetLedState(ref ledOn);
                }
            }
            else
            {
                DBG.ERROR("RemoteServerImpl::GetLedState() - Disk not found: " + diskID);
                return false;
            }
        }

        public bool TestDrive(string diskID)
        {
            try
            {
                DiskInfo diskInfo = FindDisk(diskID);
                if (diskInfo != null)
                {
                    // TestDrive blocks until the test ends. The flag covers that whole call, and
                    // the LED timer, disk timer and resume handler check it.
                    mTestInProgressFlag = true;
                    bool testResult = DriveSettingsManager.Instance.TestDrive(diskInfo);
                    // Reset on the normal path here and on the exception path in the catch, so an
                    // aborted test does not leave periodic refreshes stopped.
                    mTestInProgressFlag = false;

                    if (testResult)
                    {
                        DBG.INFO("RemoteServerImpl::TestDrive() - Test Drive returned, result= " + testResult.ToString());
                        return true;
                    }
                    else
                    {
                        DBG.ERROR("RemoteServerImpl::TestDrive() - Test Drive returned, result= " + testResult.ToString());
                        return false;
                    }
                }
                DBG.ERROR("RemoteServerImpl::TestDrive() - Disk not found: " + diskID);
                return false;
            }
            catch (Exception ex)
            {
                // Exceptions become a false result rather than reaching the remote caller.
                mTestInProgressFlag = false;
                DBG.ERROR("RemoteServerImpl::TestDrive() - " + ex.Message + ex.StackTrace);
                return false;
            }
        }

        public bool SetSelectedDevice(string diskID)
        {
            try
            {
                // don't send device detail if device is a NAS
                if (diskID.Contains(NasUtilities.NAS_SIGNATURE)
                    || diskID.Contains("POGOPLUG"))
                {
                    // NAS and POGOPLUG IDs succeed without calling the manager and leave
                    // mSelectedDisk as it was. A null diskID throws here and is returned as false
                    // by the catch.
                    return true;
                }

                bool result = DriveSettingsManager.Instance.SetSelectedDevice(diskID);
                if (result)
                {
                    // The manager may accept an ID that is not cached, in which case mSelectedDisk
                    // becomes null while the result stays true.
                    mSelectedDisk = FindDisk(diskID);
                    if (mSelectedDisk != null)
                    {
                        DBG.INFO("RemoteServerImpl::SetSelectedDevice() - Set new device:" + mSelectedDisk.DeviceInfo.cProductID + " - " + mSelectedDisk.ID);
                    }
                    else
                    {
                        DBG.INFO("RemoteServerImpl::SetSelectedDevice() - Set new device...NOT found: " + diskID);
                    }
                }
                return result;
            }
            catch (Exception ex)
            {

                DBG.ERROR("RemoteServerImpl::SetSelectedDevice() - " + ex.Message + ex.StackTrace);
                return false;
            }
        }


        /// <summary>
        /// Takes a string of drive letters, for example "EFG". Letters already used by a cached
        /// volume are dropped, and each remaining letter becomes a new POGOPLUG disk.
        /// </summary>
        public void InsertDetectedPogoDevices(string driveLetters)
        {
            string driveLettersTemp = driveLetters;

            // remove drive letters of cached disks
            foreach(DiskInfo d in disksCache)
            {
                foreach (PartitionInfo p in d.Partitions.Values)
                {
                    foreach (VolumeInfo v in p.Volumes.Values)
                    {
                        // Only the first occurrence of the volume's first character is removed,
                        // and the match is case-sensitive. If E: is cached, "EFG" becomes "FG",
                        // while "EEF" becomes "EF" and still adds an E device.
                        int index = driveLettersTemp.IndexOf(v.ID[0]);
                        if (index != -1)
                        {
                            driveLettersTemp = driveLettersTemp.Remove(index,1);
                        }
                    }
                }
            }

            // build disk info
            // default: pogoplug + GUID, just build base information
            foreach(char c in driveLettersTemp)
            {
                 // Each letter gets its own new GUID-based disk, so calling this twice with the
                 // same uncached letter adds two entries.
                 AddPogoPlugDevice(c);
            }
        }

        #endregion RemoteServer public methods

        #region implementation

        private void InitDisksTimer()
        {
            int disksUpdateTime;
            // A missing or non-numeric setting falls back to 30 seconds.
            if (!int.TryParse(ConfigurationManager.AppSettings["DiskUpdateTime"], out disksUpdateTime))
            {
                disksUpdateTime = 30;
            }
            DBG.INFO(string.Format("RemoteServerImpl::RemoteServerImpl() - Disks updateTime is {0} seconds.", disksUpdateTime));
            mUpdateDisksTimer = new System.Timers.Timer();
            mUpdateDisksTimer.AutoReset = true;
            // Seconds become milliseconds, so 30 gives 30000. A value of zero or less makes the
            // Interval setter throw, and the constructor's catch logs it.
            mUpdateDisksTimer.Interval = disksUpdateTime * 1000;
            mUpdateDisksTimer.Elapsed += new System.Timers.ElapsedEventHandler(mUpdateDisksTimer_Elapsed);
            // AutoReset makes the timer fire repeatedly. Setting Enabled and calling Start both
            // leave it running.
            mUpdateDisksTimer.Enabled = true;
            mUpdateDisksTimer.Start();
        }

        private void InitLedsTimer()
        {
            int ledsUpdateTime;

            // A missing or non-numeric setting falls back to 300 seconds, which becomes an
            // interval of 300000 ms.
            if (!int.TryParse(ConfigurationManager.AppSettings["LedUpdateTime"], out ledsUpdateTime))
            {
                ledsUpdateTime = 300;
            }
            DBG.INFO(string.Format("RemoteServerImpl::RemoteServerImpl() - Leds updateTime is {0} seconds.", ledsUpdateTime));
            mUpdateLedsTimer = new System.Timers.Timer();
            mUpdateLedsTimer.AutoReset = true;
            mUpdateLedsTimer.Interval = ledsUpdateTime * 1000;
            mUpdateLedsTimer.Elapsed += new System.Timers.ElapsedEventHandler(mUpdateTimer_Elapsed);
            mUpdateLedsTimer.Enabled = true;
            mUpdateLedsTimer.Start();
        }

        private bool IsRemovableSubscriber(IEventsSubscriber observer, IEventsSubscriber subscriber)
        {
            bool retValue = false;
            try
            {
                // Reading SubscriberID on a remote proxy whose client has gone away throws. Such a
                // failure makes the entry count as removable.
                retValue = subscriber.SubscriberID == observer.SubscriberID;
            }
            catch (Exception)
            {
                DBG.INFO("RemoteServerImpl::Add(Remove)EventsObserver() - Subscriber already disposed.");
                // A throw from either side counts. So if the passed-in observer's own ID cannot be
                // read, every entry in the list is removed.
                retValue = true;
            }
            return retValue;
        }

        /// <summary>
        /// Notify observers of a change in the drive status. The change could be insertion or removal of a drive.
        /// </summary>
        private void NotifyObserver(EventType type, ExternalDriveEventArgs e)
        {
            try
            {
                DBG.INFO(string.Format("RemoteServerImpl::NotifyObserver() - Notifying observers...\nEvent type: {0}, DriveID: {1}", type.ToString(), ((e != null) ? e.DeviceName : String.Empty)));
                // A throwing observer, such as a client that has gone away, is logged and the rest
                // are still notified.
                foreach (IEventsSubscriber observer in mObservers)
                {
                    try
                    {
                        // For PeriodicUpdate, e is null and is not used. The insert and remove
                        // cases pass e through to the client.
                        switch (type)
                        {
                            case EventType.DriveInserted:
                                observer.DeviceInserted(e);
                                break;
                            case EventType.DriveRemoved:
                                observer.DeviceRemoved(e);
                                break;
                            case EventType.PeriodicUpdate:
                                observer.PeriodicUpdate();
                                break;
                            default:
                                DBG.WARNING("RemoteServerImpl::NotifyObserver() - Unhandled event arrived: " + type.ToString());
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        DBG.ERROR("RemoteServerImpl::NotifyObserver() - " + ex.Message + ex.StackTrace);
                    }
                }
            }
            catch (Exception ex)
            {
                DBG.ERROR("RemoteServerImpl::NotifyObserver() - " + ex.Message + ex.StackTrace);
            }
        }

        private void UpdateDiskData()
        {
            DBG.VERBOSE("RemoteServerImpl::UpdateDiskData() - Updating disk cache...");
            // Readers do not take this lock. They go on seeing the old list until the new one is
            // assigned at the end.
            lock (lockObject)
            {
                //keep POGO devices during wmi polling
                List<DiskInfo> pogoDevices = disksCache.FindAll(PredicateNasDevice);

                // The old cache is passed in and the returned list, once complete, replaces it
                // under lockObject, so no entry added meanwhile is lost and no caller going
                // through the cache sees the refresh change it.
                List<DiskInfo> disks = WMIManager.GetDisksFromSystem(disksCache);
                // Strips any NAS or POGOPLUG entries the refresh kept so the saved copies are not added twice.
                disks.RemoveAll(PredicateNasDevice);

                disks.AddRange(pogoDevices);
                disksCache = disks;
            }

            // Sent after the lock is released, so slow client callbacks do not hold up handlers
            // that are waiting on lockObject.
            NotifyObserver(EventType.PeriodicUpdate, null);
        }

        private bool PredicateNasDevice(DiskInfo target)
        {
            // A case-sensitive substring test on the ID. It marks the entries that WMI does not
            // produce and that must be kept by hand.
            return target.ID.Contains(NasUtilities.NAS_SIGNATURE) || target.ID.Contains("POGOPLUG");
        }

        private DiskInfo FindDisk(string diskID)
        {
            // ID match ignores case. The first match is returned, or null if none.
            return disksCache.Find(delegate(DiskInfo d)
            {
                return string.Compare(d.ID, diskID, true) == 0;
            });
        }

        private void AddPogoPlugDevice(char driveLetter)
        {
            // pogoplug + GUID
            Guid guid = Guid.NewGuid();
            DiskInfo disk = new DiskInfo();
            // The ID is unique per call thanks to the GUID. The "POGOPLUG" prefix is what
            // PredicateNasDevice and SetSelectedDevice test for.
            disk.ID = "POGOPLUG" + guid.ToString();
            disk.Name = disk.ID;

            PartitionInfo partitionInfo = new PartitionInfo();

            VolumeInfo volumeInfo = new VolumeInfo();
            volumeInfo.ID = string.Format("{0}:", driveLetter);
            volumeInfo.Name = volumeInfo.ID;
            DriveInfo[] driveInfo = DriveInfo.GetDrives();
            foreach (DriveInfo info in driveInfo)
            {
                // Compares the letter with the first character of the root path, for example 'E'
                // against "E:\". If no drive matches, Size and FreeSpace keep their defaults.
                if (info.RootDirectory.Name[0] == driveLetter)
                {
                    // TotalSize throws on a drive that is not ready, and the exception leaves
                    // InsertDetectedPogoDevices uncaught.
                    volumeInfo.Size = info.TotalSize;
                    volumeInfo.FreeSpace = info.TotalFreeSpace;
                    break;
                }
            }

            partitionInfo.Volumes.Add(volumeInfo.ID, volumeInfo);
            // The partition key is a separate fresh GUID, because nothing else looks this
            // partition up by key.
            disk.Partitions.Add(Guid.NewGuid().ToString(), partitionInfo);

            lock (lockObject)
            {
                // Added under lockObject, so a concurrent UpdateDiskData either sees this entry
                // and keeps it, or finishes first.
                disksCache.Add(disk);
            }
            // Name repeats the POGOPLUG ID, so observers, refreshes and removals can match it.
            ExternalDriveEventArgs e = new ExternalDriveEventArgs(disk.Name);
            NotifyObserver(EventType.DriveInserted, e);
        }

        private void UpdateDiskFilledSpace()
        {
            DriveInfo[] driveInfo = DriveInfo.GetDrives();
            // Only FreeSpace is updated; Size and the cache list are left alone. The loop indexes
            // the live cache without taking lockObject.
            for (int idx = 0; idx < disksCache.Count; idx++)
            {
                DiskInfo diskInfo = disksCache[idx];
                foreach (PartitionInfo partitionInfo in diskInfo.Partitions.Values)
                {
                    foreach (VolumeInfo volumeInfo in partitionInfo.Volumes.Values)
                    {
                        foreach (DriveInfo info in driveInfo)
                        {
                            //skip A letter
                            if (info.Name.ToLower().Contains("a"))
                            {
                                DBG.VERBOSE("Skip letter A");
                                continue;
                            }

                            // "E:\" minus the backslash and lowercased gives "e:", which is
                            // compared with the volume name "E:" lowercased. Drives that are not
                            // ready are skipped.
                            if (info.IsReady && info.Name.Replace("\\", "").ToLower() == volumeInfo.Name.ToLower())
                            {
                                // Every ready drive with a matching name updates the volume;
                                // normally there is at most one.
                                volumeInfo.FreeSpace = info.TotalFreeSpace;
                            }
                        }
                    }
                }
            }
        }

        private void DoRefreshCapacityLed(DiskInfo diskInfo, bool bForced)
        {
            DBG.INFO("DoRefreshCapacityLed");
            DBG.VERBOSE(String.Format("diskInfo.DeviceInfo.bCapacityLedSupported={0}", diskInfo.DeviceInfo.bCapacityLedSupported));
            if (diskInfo.DeviceInfo.bCapacityLedSupported > 0)
            {
                //Capacity LED percentage filled
                int percentageFilled = (int)(diskInfo.GetUsedSpace() * 100 / diskInfo.Size);
                // percentageFilled is used space times 100 divided by Size, cast to int, so 40 GB
                // used of 100 GB gives 40. That maps to 2 LEDs.
                int capacityLedsOn = GetCapacityLedsNoByPercentage(percentageFilled);
                DBG.VERBOSE(String.Format("leds: {0} diskInfo.CapacityLedsOnCount: {1}", capacityLedsOn, diskInfo.CapacityLedsOnCount));
                // Set new capacity LEDs
                if (capacityLedsOn != diskInfo.CapacityLedsOnCount || bForced)
                {
                    // The device is called only when the LED count changes or the refresh is
                    // forced. At 45% and then 48% (2 LEDs both times) nothing is sent; at 52% (3
                    // LEDs) the new percentage is sent.
                    lock (lockOnCapacityLedRefreshObject)
                    {
                        DriveSettingsManager.Instance.RefreshCapacityLedState(diskInfo.ID, percentageFilled);
                        diskInfo.CapacityLedsOnCount = capacityLedsOn;
                        DBG.INFO(String.Format("RemoteServerImpl::DoRefreshCapacityLed() - Set new CapacityLedsOnCount={0} ", diskInfo.CapacityLedsOnCount));
                    }
                }
            }
        }

        private void NotifyOfTestProgress(int percent, int status)
        {
            try
            {
                // As in NotifyObserver, a throwing observer does not stop the rest from receiving
                // progress.
                foreach (IEventsSubscriber observer in mObservers)
                {
                    try
                    {
                        observer.ReportDriveTestProgress(percent, status);
                    }
                    catch (Exception ex)
                    {
                        DBG.ERROR("RemoteServerImpl::NotifyOfTestProgress() - " + ex.Message + ex.StackTrace);
                    }
                }
            }
            catch (Exception ex)
            {
                DBG.ERROR("RemoteServerImpl::NotifyOfTestProgress() - " + ex.Message + ex.StackTrace);
            }
        }

        private int GetCapacityLedsNoByPercentage(int percentFilled)
        {
            // 0–25% lights 1 LED, 26–50% lights 2, 51–85% lights 3, and 86% and above lights 4.
            // Negative input gives 1.
            if (percentFilled < 26) return 1;
            if (percentFilled < 51) return 2;
            if (percentFilled < 86) return 3;
            return 4;
        }

        public void InsertDetectedNas(DiskInfo diNas)
        {
            // No duplicate check is made here. Callers use IsNasAdded first to avoid adding the
            // same NAS twice.
            lock (lockObject)
            {
                disksCache.Add(diNas);
            }
            NotifyObserver(EventType.DriveInserted, new ExternalDriveEventArgs(diNas.Name));
        }

        public bool IsNasAdded(NASDetectionInformation newNas)
        {
            // Matches on NasIP ignoring case, against the live cache and without lockObject.
            DiskInfo disk = disksCache.Find(delegate(DiskInfo di)
            {
                return string.Compare(di.NasIP, newNas.IP, true) == 0;
            });
            return disk != null;
        }
        #endregion implementation

        #region event handlers

        private void powerEventWatcher_EventArrived(object sender, EventArrivedEventArgs e)
        {
            // Runs on a WMI thread. EventType is read from the arriving event instance.
            int eventType = Convert.ToInt32(e.NewEvent.Properties["EventType"].Value);

            if (eventType == POWER_MANAGEMENT_EVENT_RESUME) // Resume from disk
            {
                // Only non-forced refreshes are done, so disks whose LED count is unchanged get no
                // device call.
                if (!mTestInProgressFlag) // Do not do anything when test is in progress 
                {
                    for (int idx = 0; idx < disksCache.Count; idx++)
                    {
                        DiskInfo diskInfo = disksCache[idx];
                        DBG.VERBOSE(String.Format("RemoteServerImpl::powerEventWatcher_EventArrived() - bCapacityLedSupported: {0} DriveLetter: {1} ID: {2}", diskInfo.DeviceInfo.bCapacityLedSupported, diskInfo.DeviceInfo.cDriveLetter, diskInfo.ID));
                        DoRefreshCapacityLed(diskInfo, false);
                    }
                }
            }
        }

        /// <summary>
        /// Handling periodic disk update event.
        /// </summary>
        private void mUpdateDisksTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                // Ticks with no subscribers, or during a test, use no token. Tokens therefore wait
                // until there is someone to tell.
                if (mObservers != null && mObservers.Count > 0 && !mTestInProgressFlag)
                {
                    // After a new disk, tokens are 2. The next two qualifying ticks each re-poll
                    // WMI, then the disk timer stays idle until another new disk arrives.
                    if (mDiskCacheUpdateTokens > 0)
                    {
                        // once timer update
                        DBG.INFO("RemoteServerImpl::mUpdateDisksTimer_Elapsed() - Token # before decrement= " + mDiskCacheUpdateTokens.ToString());
                        UpdateDiskData();
                        // The decrement happens after the refresh, so if UpdateDiskData throws,
                        // the token is kept for the next tick.
                        mDiskCacheUpdateTokens--;
                    }
                }
            }
            catch (Exception ex)
            {
                DBG.ERROR("RemoteServerImpl::mUpdateDisksTimer_Elapsed() - " + ex.Message + ex.StackTrace);
            }
        }

        private void mUpdateTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                if (!mTestInProgressFlag) // Do not do anything when test is in progress
                {
                    // Free space is refreshed first, so both the periodic update and the LED
                    // percentages below use current values.
                    UpdateDiskFilledSpace();
                    if (mObservers != null && mObservers.Count > 0)
                    {
                        // The null argument matches the PeriodicUpdate case, which ignores event
                        // args.
                        NotifyObserver(EventType.PeriodicUpdate, null);
                    }

                    for (int idx = 0; idx < disksCache.Count; idx++)
                    {
                        DiskInfo diskInfo = disksCache[idx];
                        DBG.VERBOSE(String.Format("RemoteServerImpl::mUpdateTimer_Elapsed() - bCapacityLedSupported: {0} DriveLetter: {1} ID: {2}", diskInfo.DeviceInfo.bCapacityLedSupported, diskInfo.DeviceInfo.cDriveLetter, diskInfo.ID));
                        // The loop reads the live cache by index without lockObject.
                        DoRefreshCapacityLed(diskInfo, false);
                    }
                }
            }
            catch (Exception ex)
            {
                DBG.ERROR("RemoteServerImpl::mUpdateTimer_Elapsed() - " + ex.Message + ex.StackTrace);
            }
        }

        private void ExternalDriveInserted(object sender, ExternalDriveEventArgs e)
        {
            try
            {
                DBG.INFO("RemoteServerImpl::ExternalDriveInserted() - Inserted drive: " + e.DeviceName);
                lock (lockObject)
                {
                    // The WMI lookup and all notifications below run while lockObject is held, so
                    // other cache writers wait for the client callbacks.
                    DiskInfo newDiskInfo = WMIManager.GetDiskByName(e.DeviceName);

                    if (newDiskInfo != null)
                    {
                        int pos = disksCache.FindIndex(delegate(DiskInfo diskInfo)
                        {
                            return string.Compare(diskInfo.ID, newDiskInfo.ID, true) == 0;
                        });
                        // A disk already cached by ID is replaced with the fresh data and
                        // announced as a periodic update, not as a new insert.
                        if (pos != -1)
                        {
                            disksCache[pos] = newDiskInfo;
                            NotifyObserver(EventType.PeriodicUpdate, e);
                        }
                        else
                        {
                            DBG.INFO("RemoteServerImpl::ExternalDriveInserted() - Setting update tokens...");
                            // A new disk triggers the two follow-up WMI polls on the disk timer.
                            // This lets partitions or volumes that appear after the device be
                            // picked up.
                            mDiskCacheUpdateTokens = DISK_CACHE_TOKEN_COUNT;

                            DBG.INFO("RemoteServerImpl::ExternalDriveInserted() - Adding disk to cache...");
                            disksCache.Add(newDiskInfo);
                            NotifyObserver(EventType.DriveInserted, e);
                            // Not forced: the new entry's CapacityLedsOnCount starts at whatever
                            // DiskInfo holds, and the LEDs are sent only if the computed count
                            // differs.
                            DoRefreshCapacityLed(newDiskInfo, false);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DBG.INFO("RemoteServerImpl::ExternalDriveInserted() - " + ex.Message + ex.StackTrace);
            }
        }

        private void ExternalDriveRemoved(object sender, ExternalDriveEventArgs e)
        {
            try
            {
                DBG.INFO("RemoteServerImpl::ExternalDriveRemoved() - Removed drive: " + e.DeviceName);
                // Matches on the cached Name, not the ID, ignoring case. The search runs outside
                // lockObject and only the removal is locked.
                DiskInfo diskInfo = disksCache.Find(delegate(DiskInfo di)
                {
                    return di.Name.ToLower() == e.DeviceName.ToLower();
                });

                if (diskInfo != null)
                {
                    lock (lockObject)
                    {
                        disksCache.Remove(diskInfo);
                    }

                    NotifyObserver(EventType.DriveRemoved, e);
                }
                else
                {
                    DBG.INFO("RemoteServerImpl::ExternalDriveRemoved() - Could not find drive: " + e.DeviceName);
                }
            }
            catch (Exception ex)
            {
                DBG.INFO("RemoteServerImpl::ExternalDriveRemoved() - " + ex.Message + ex.StackTrace);
            }
        }

        private void LogicalDriveRemoved(object sender, LogicalDriveEventArgs e)
        {
            try
            {
                DiskInfo diskInfo = null;
                // Finds the disk that owns a volume starting with the removed letter, then removes
                // the whole disk.
                foreach (DiskInfo di in disksCache)
                {
                    foreach (PartitionInfo partitionInfo in di.Partitions.Values)
                    {
                        foreach (VolumeInfo volumeInfo in partitionInfo.Volumes.Values)
                        {
                            if (volumeInfo.ID[0] == e.DeviceLetter)
                            {
                                diskInfo = di;
                                // The break leaves only the volume loop, so the search goes on
                                // through later disks and the last matching disk is the one
                                // removed.
                                break;
                            }
                        }
                    }
                }
                if (diskInfo != null)
                {
                    lock (lockObject)
                    {
                        disksCache.Remove(diskInfo);
                    }

                    // Clients get the disk's Name, the same key ExternalDriveRemoved matches on.
                    NotifyObserver(EventType.DriveRemoved, new ExternalDriveEventArgs(diskInfo.Name));
                }
            }
            catch (Exception ex)
            {
                DBG.ERROR("RemoteServerImpl::LogicalDriveRemoved() - " + ex.Message + ex.StackTrace);
            }
        }

        private void LogicalDriveInserted(object sender, LogicalDriveEventArgs e)
        {
            try
            {
                // Only forwarded to clients. The cache is unchanged until a WMI refresh or an
                // external insert adds the volume.
                foreach (IEventsSubscriber observer in mObservers)
                {
                    try
                    {
                        observer.LogicalDiskInserted(e);
                    }
                    catch (Exception ex)
                    {
                        DBG.ERROR("RemoteServerImpl::LogicalDriveInserted() - " + ex.Message + ex.StackTrace);
                    }
                }
            }
            catch (Exception ex)
            {
                DBG.ERROR("RemoteServerImpl::LogicalDriveInserted() - " + ex.Message + ex.StackTrace);
            }
        }

        #endregion event handlers

        #region IRemoteServer Members


        public Dictionary<string, StringDictionary> GetAllMappedDrives()
        {
            Dictionary<string, StringDictionary> retDrives = new Dictionary<string, StringDictionary>();

            // The server holds no drive mappings itself. It asks its subscribers for them.
            if (mObservers.Count > 0)
            {
                // call one of observer
                foreach (IEventsSubscriber observer in this.mObservers)
                {
                    try
                    {
                        // Observers are tried in list order. A throwing one is logged and skipped;
                        // the first one that answers ends the loop.
                        retDrives = observer.GetAllMappedDrives();

                        // break after first successfull call
                        break;
                    }
                    catch (Exception ex)
                    {
                        DBG.ERROR("RemoteServerImpl::GetAllMappedDrives() - " + ex.Message + ex.StackTrace);
                    }
                } 
            }

            // If there are no subscribers, or all of them throw, the caller gets an empty
            // dictionary.
            return retDrives;
        }

        #endregion
    }
}
