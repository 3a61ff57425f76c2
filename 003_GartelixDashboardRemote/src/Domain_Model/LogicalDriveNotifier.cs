using System;
using System.Collections.Generic;
using System.Management;
using System.IO;
using System.Threading;
using Gartelix.Common;
using Galvilix.Utility;

namespace Gartelix.Dashboard.Remote.Domain_Model
{
    /// <summary>
    /// Component in charge of notifying when new logical drives are created and destroyed.
    /// </summary>
    public sealed class LogicalDriveNotifier
    {
        /// <summary>
        /// Drive event handling delegate
        /// </summary>
        public delegate void LogicalDriveEventHandler(object sender, LogicalDriveEventArgs e);

        /// <summary>
        /// Holds a reference to the singleton instance
        /// </summary>
        private static LogicalDriveNotifier instance = null;

        /// <summary>
        /// How often we check for new drives.
        /// </summary>
        const int POOLING_INTERVAL = 2; // seconds

        /// <summary>
        /// Use this event to listen for when the drive is inserted.
        /// </summary>
        public event LogicalDriveEventHandler LogicalDriveInserted = delegate { };

        /// <summary>
        /// Use this event to listen for when the drive is removed.
        /// </summary>
        public event LogicalDriveEventHandler LogicalDriveRemoved = delegate { };

        /// <summary>
        /// Monitor timer to determine newly inserted or removed drives.
        /// </summary>
        private Timer mMonitorTimer;

        /// <summary>
        /// Used to look up newly inserted or removed logical disks
        /// </summary>
        private List<string> drivesLookup = new List<string>(26);

        /// <summary>
        /// Private default constructor
        /// </summary>
        private LogicalDriveNotifier()
        {
            // Seeds the lookup with the drives present at creation, so they do not raise insert
            // events on the first check.
            DriveInfo[] currentInfos = DriveInfo.GetDrives();
            foreach ( DriveInfo drive in currentInfos )
            {
                if ( !drivesLookup.Contains( drive.Name  ))
                {
                    drivesLookup.Add( drive.Name );
                }
            }
        }

        /// <summary>
        /// Method called at every specified pooling interval,
        /// will check for drive changes to produce our
        /// insert and remove events. Synchronized, so a check that takes longer than the
        /// interval makes the next one wait.
        /// </summary>
        /// <param name="o"></param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        private void MonitorDrives(object o)
        {
            DriveInfo[] currentInfos = DriveInfo.GetDrives();

            // First check to see if we have any new drives.
            foreach ( DriveInfo drive in currentInfos )
            {
                if ( !drivesLookup.Contains( drive.Name ))
                {
                    // We found a new drive, add it to our lookup and fire our event.
                    drivesLookup.Add(drive.Name);
                    // DriveInfo.Name is the root path, for example "E:\", so [0] gives the letter
                    // 'E'.
                    DBG.INFO("LogicalDriveNotifier::MonitorDrives() - Insert Event throw: " + drive.Name[0]);
                    // Raised with a null sender on the timer's thread-pool thread.
                    LogicalDriveInserted(null, new LogicalDriveEventArgs(drive.Name[0]));
                }
            }

            // Now check to see if we lost any drives.
            for ( int i = 0; i < drivesLookup.Count; i++ )
            {
                // Entries in the lookup that no longer appear in GetDrives are treated as removed
                // and dropped from the lookup.
                string currentDrive = drivesLookup[i];
                
                bool driveFound = false;
                foreach (DriveInfo drive in currentInfos)
                {
                    if ( string.Compare( drive.Name, currentDrive, true ) == 0)
                    {
                        driveFound = true;
                        break;
                    }
                }
                if ( !driveFound )
                {
                    // We did not found a drive we once had, this means it was removed
                    // fire out the remove event.
                    DBG.INFO("LogicalDriveNotifier::MonitorDrives() - Remove Event throw: " + currentDrive[0]);
                    drivesLookup.Remove(currentDrive);
                    // the next entry moved to this index
                    i--;
                    LogicalDriveRemoved(null, new LogicalDriveEventArgs(currentDrive[0]));
                }
            }
        }

        /// <summary>
        /// Gets a reference to the singleton
        /// </summary>
        public static LogicalDriveNotifier Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new LogicalDriveNotifier();
                }
                return instance;
            }
        }

        /// <summary>
        /// Starts the event monitor, will report new disks and when they are removed.
        /// </summary>
        public void Start()
        {
            // A due time of 0 runs the first check at once. After that it runs every 2000 ms on a
            // thread-pool thread.
            mMonitorTimer = new System.Threading.Timer(MonitorDrives, null, 0, POOLING_INTERVAL * 1000);
            DBG.INFO("LogicalDriveNotifier::Start() - Started listening for LogicalDisk events...");
        }

        /// <summary>
        /// Stops the notifier from monitoring events, any event handlers will be idle after calling this method.
        /// </summary>
        public void Stop()
        {
            // Start must have run first, because the timer is null until then. A callback that is
            // already running may still finish after Dispose returns.
            mMonitorTimer.Dispose();
            DBG.INFO("LogicalDriveNotifier::Stop() - Stopped listening for LogicalDisk events.");
        }
    }



}
