/*
 * Builds DiskInfo snapshots of the system's disk drives from WMI. Each disk is either checked
 * through DriveSettingsManager's extended-info call or matched against a cache of earlier results.
 * Its partitions are then walked, and each partition's logical volumes, through related-object
 * queries into nested dictionaries. Both public methods take the same static lock, so their WMI
 * enumerations never overlap. VolumeInfo holds one logical volume's fields. Its label is read live
 * from the drive unless the ID marks a NAS or POGOPLUG device, in which case a stored value is
 * used instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Gartelix.Common;
using Galvilix.Utility;
using System.Management;

namespace Gartelix.Dashboard.Remote.Domain_Model
{
    /// <summary>
    /// WMI manager that query all disk devices and returns the information in a disk structure
    /// </summary>
    public static class WMIManager
    {
        #region Constants
        /// <summary>
        /// WMI class names. The disk drive class is enumerated directly; the partition and logical
        /// disk classes are reached only through GetRelated from a disk or partition object.
        /// </summary>
        private const string WMI_DISK_DRIVE = "Win32_Diskdrive";
        private const string WMI_PARTITION = "Win32_DiskPartition";
        private const string WMI_VOLUME = "Win32_LogicalDisk";
        
        #endregion

        #region Static methods
        /// <summary>
        /// Returns a disk with the given name
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static DiskInfo GetDiskByName(string name)
        {
            // Shares lockObject with GetDisksFromSystem, so a lookup by name cannot run while a
            // full enumeration is in progress.
            lock (lockObject)
            {
                DBG.INFO("WMIManager::GetDiskByName() - Getting Disk Info for: " + name);

                using (ManagementClass mc = new ManagementClass(WMI_DISK_DRIVE))
                using (ManagementObjectCollection instances = mc.GetInstances())
                foreach (ManagementObject disk in instances)
                {
                    // Exact, case-sensitive match on the WMI Name property. The first matching
                    // disk ends the search either way: accepted gives a DiskInfo, rejected gives
                    // null without checking later disks.
                    if ((string)disk["Name"] == name)
                    {
                        bool accepted;
                        // The driver decides acceptance before any DiskInfo is built, so rejected
                        // disks cost no partition or volume queries.
                        DEVICE_INFO deviceInfo = DriveSettingsManager.Instance.GetDeviceExtendedInfo(name, out accepted);

                        if (accepted)
                        {
                            // The power state queries below are keyed by returnDisk.ID (the WMI
                            // DeviceID), not by the name passed in, so they rely on CreateDiskInfo
                            // having filled ID.
                            DiskInfo returnDisk = WMIManager.CreateDiskInfo(disk);
                            returnDisk.PowerState = DriveSettingsManager.Instance.GetPowerState(returnDisk.ID);
                            returnDisk.PowerStateDefault = DriveSettingsManager.Instance.GetPowerStateDefault(returnDisk.ID);
                            returnDisk.DeviceInfo = deviceInfo;
                            DBG.INFO("WMIManager::GetDiskByName() - Info Obtained successfully for: " + returnDisk.ID);
                            return returnDisk;
                        }
                        else
                            return null;
                    }
                }

                // Reached when no disk's Name equals the argument, including a null name if no
                // disk has a null Name.
                return null;
            }
        }

        /// <summary>
        /// Gets all external drives from the WMI.
        /// </summary>
        /// <returns></returns>
        public static List<DiskInfo> GetDisksFromSystem(List<DiskInfo> disksCache)
        {
            // Same lock as GetDiskByName, covering the whole enumeration including the nested
            // partition and volume queries.
            lock (lockObject)
            {
                DBG.INFO("WMIManager::GetDisksFromSystem() - Getting all disk from system...");

                // A new list is built on every call; the cache passed in is only read, never
                // changed.
                List<DiskInfo> diskDrives = new List<DiskInfo>();

                using (ManagementClass mc = new ManagementClass(WMI_DISK_DRIVE))
                using (ManagementObjectCollection instances = mc.GetInstances())
                foreach (ManagementObject disk in instances)
                {
                    string deviceID = (string)disk["DeviceID"];
                    string PNPDeviceID = (string)disk["PNPDeviceID"];
                    DBG.VERBOSE(string.Format("WMIManager::GetDisksFromSystem() - Filtering device: {0}-{1}", PNPDeviceID, deviceID));

                    // A null or empty cache means full discovery: every disk is checked through
                    // the driver, and each accepted one is registered with ExternalDriveNotifier.
                    // Otherwise the call is a refresh: only disks already present in the cache are
                    // returned, and disks not in the cache are skipped without being checked.
                    if (disksCache == null || disksCache.Count == 0)
                    {
                        bool accepted;
                        DEVICE_INFO deviceInfo = DriveSettingsManager.Instance.GetDeviceExtendedInfo(deviceID, out accepted);

                        if (accepted)
                        {
                            DiskInfo returnDisk = WMIManager.CreateDiskInfo(disk);
                            returnDisk.PowerState = DriveSettingsManager.Instance.GetPowerState(returnDisk.ID);
                            returnDisk.PowerStateDefault = DriveSettingsManager.Instance.GetPowerStateDefault(returnDisk.ID);
                            returnDisk.DeviceInfo = deviceInfo;
                            diskDrives.Add(returnDisk);

                            DBG.INFO(string.Format("WMIManager::GetDisksFromSystem() - Device accepted: {0}-{1}", PNPDeviceID, deviceID));

                            // load up the disk into our PNP Notifier engine so we can detect device removal 
                            // (this is in case a device is already connected at start)
                            ExternalDriveNotifier.Instance.AddDrive(PNPDeviceID, deviceID);
                        }
                    }
                    else
                    {
                        // Case-insensitive match of the WMI DeviceID against the cached Name; Find
                        // takes the first match. For example, "\\.\PHYSICALDRIVE2" matches a
                        // cached "\\.\physicaldrive2".
                        DiskInfo tmpDisk = disksCache.Find(di => di.Name.ToLower() == deviceID.ToLower());
                        if (tmpDisk != null)
                        {
                            DiskInfo returnDisk = WMIManager.CreateDiskInfo(disk);
                            // The refresh path copies power states, device info and the capacity
                            // LED count from the cached entry instead of asking the driver again,
                            // so only the WMI fields, partitions and volumes are re-read.
                            returnDisk.PowerState = tmpDisk.PowerState;
                            returnDisk.PowerStateDefault = tmpDisk.PowerStateDefault;
                            returnDisk.DeviceInfo = tmpDisk.DeviceInfo;
                            // CapacityLedsOnCount is carried over only here; discovered disks keep
                            // whatever default DiskInfo gives it.
                            returnDisk.CapacityLedsOnCount = tmpDisk.CapacityLedsOnCount;
                            diskDrives.Add(returnDisk);

                            DBG.INFO(string.Format("WMIManager::GetDisksFromSystem() - Device info refreshed: {0}-{1}", PNPDeviceID, deviceID));
                        } 
                    }
                    // CreateDiskInfo has already read every property and related object it needs
                    // from disk, so the object can be disposed before moving on.
                    disk.Dispose();
                }

                return diskDrives;
            }
        }

        /// <summary>
        /// Helper method used to create the disk info structure
        /// </summary>
        /// <param name="queryObj"></param>
        /// <returns></returns>
        private static DiskInfo CreateDiskInfo(ManagementObject queryObj)
        {
            // Each WMI property is copied only when it is non-null, so a missing property leaves
            // the DiskInfo default in place. Numeric values go through ToString and Parse; for
            // example, a Size of 500107862016 becomes that Int64. A value too large for the Int32
            // targets would throw and end the whole enumeration.
            DiskInfo returnDisk = new DiskInfo();
            
            if (queryObj["BytesPerSector"] != null) returnDisk.BytesPerSector = Int32.Parse(queryObj["BytesPerSector"].ToString());
            if (queryObj["Caption"] != null) returnDisk.Caption = queryObj["Caption"].ToString();
            if (queryObj["Description"] != null) returnDisk.Description = queryObj["Description"].ToString();
            if (queryObj["DeviceID"] != null) returnDisk.ID = queryObj["DeviceID"].ToString();
            if (queryObj["Index"] != null) returnDisk.Index = Int32.Parse(queryObj["Index"].ToString());
            if (queryObj["InterfaceType"] != null) returnDisk.InterfaceType = queryObj["InterfaceType"].ToString();
            if (queryObj["Manufacturer"] != null) returnDisk.Manufacturer = queryObj["Manufacturer"].ToString();
            if (queryObj["MediaType"] != null) returnDisk.MediaType = queryObj["MediaType"].ToString();
            if (queryObj["Model"] != null) returnDisk.Model = queryObj["Model"].ToString();
            if (queryObj["Partitions"] != null) returnDisk.PartitionsNumber = Int32.Parse(queryObj["Partitions"].ToString());
            if (queryObj["PNPDeviceID"] != null) returnDisk.PNPDeviceID = queryObj["PNPDeviceID"].ToString();
            if (queryObj["SectorsPerTrack"] != null) returnDisk.SectorsPerTrack = Int32.Parse(queryObj["SectorsPerTrack"].ToString());
            if (queryObj["Signature"] != null) returnDisk.Signature = Int64.Parse(queryObj["Signature"].ToString());
            if (queryObj["Size"] != null) returnDisk.Size = Int64.Parse(queryObj["Size"].ToString());
            if (queryObj["Status"] != null) returnDisk.Status = queryObj["Status"].ToString();
            if (queryObj["TotalCylinders"] != null) returnDisk.TotalCylinders = Int32.Parse(queryObj["TotalCylinders"].ToString());
            if (queryObj["TotalHeads"] != null) returnDisk.TotalHeads = Int32.Parse(queryObj["TotalHeads"].ToString());
            if (queryObj["TotalSectors"] != null) returnDisk.TotalSectors = Int64.Parse(queryObj["TotalSectors"].ToString());
            if (queryObj["TotalTracks"] != null) returnDisk.TotalTracks = Int64.Parse(queryObj["TotalTracks"].ToString());
            if (queryObj["TracksPerCylinder"] != null) returnDisk.TracksPerCylinder = Int32.Parse(queryObj["TracksPerCylinder"].ToString());
            if (queryObj["Name"] != null) returnDisk.Name = queryObj["Name"].ToString();
            // Partitions are loaded eagerly, and each partition loads its volumes the same way.
            // One disk therefore costs one partition query plus one volume query per partition.
            returnDisk.Partitions = GetPartitionsFromDisk(queryObj);

            return returnDisk;
        }

        /// <summary>
        /// Helper method that queries the partition from a given disk
        /// </summary>
        /// <param name="disk"></param>
        /// <returns></returns>
        private static Dictionary<string, PartitionInfo> GetPartitionsFromDisk(ManagementObject disk)
        {
            // Keyed by each partition's DeviceID, so callers can look up a partition by its WMI
            // ID.
            Dictionary<string, PartitionInfo> returnPartitions = new Dictionary<string, PartitionInfo>();
            
            // GetRelated with a class name returns only the instances of that class associated
            // with this disk.
            using (ManagementObjectCollection parts = disk.GetRelated(WMI_PARTITION))
            foreach (ManagementObject part in parts)
            {
                PartitionInfo returnPart = new PartitionInfo();
                if (part["BlockSize"] != null) returnPart.BlockSize = Int32.Parse(part["BlockSize"].ToString());
                // Boolean.Parse accepts only the "True" or "False" text that ToString gives for a
                // WMI boolean.
                if (part["Bootable"] != null) returnPart.Bootable = Boolean.Parse(part["Bootable"].ToString());
                if (part["BootPartition"] != null) returnPart.BootPartition = Boolean.Parse(part["BootPartition"].ToString());
                if (part["Caption"] != null) returnPart.Caption = part["Caption"].ToString();
                if (part["Description"] != null) returnPart.Description = part["Description"].ToString();
                if (part["DeviceID"] != null) returnPart.ID = part["DeviceID"].ToString();
                if (part["DiskIndex"] != null) returnPart.DiskIndex = Int32.Parse(part["DiskIndex"].ToString());
                if (part["HiddenSectors"] != null) returnPart.HiddenSectors = Int32.Parse(part["HiddenSectors"].ToString());
                if (part["Index"] != null) returnPart.Index = Int32.Parse(part["Index"].ToString());
                if (part["NumberOfBlocks"] != null) returnPart.NumberOfBlocks = Int64.Parse(part["NumberOfBlocks"].ToString());
                if (part["PrimaryPartition"] != null) returnPart.PrimaryPartition = Boolean.Parse(part["PrimaryPartition"].ToString());
                if (part["RewritePartition"] != null) returnPart.RewritePartition = Boolean.Parse(part["RewritePartition"].ToString());
                if (part["Size"] != null) returnPart.Size = Int64.Parse(part["Size"].ToString());
                if (part["StartingOffset"] != null) returnPart.StartingOffset = Int64.Parse(part["StartingOffset"].ToString());
                if (part["Type"] != null) returnPart.Type = part["Type"].ToString();    
                returnPart.Volumes = GetVolumesFromPartition(part);
                // Dictionary.Add throws if two partitions report the same ID, and the exception
                // ends the enclosing disk enumeration.
                returnPartitions.Add(returnPart.ID, returnPart);
            }

            return returnPartitions;
        }

        /// <summary>
        /// Helper method that queries the volumes from a given partition
        /// </summary>
        /// <param name="partition"></param>
        /// <returns></returns>
        private static Dictionary<string, VolumeInfo> GetVolumesFromPartition(ManagementObject partition)
        {
            // Keyed by volume DeviceID, such as "E:". That ID is later used by VolumeLabel to open
            // the drive.
            Dictionary<string, VolumeInfo> returnVolumes = new Dictionary<string, VolumeInfo>();
            
            // Returns the logical disks mapped onto this partition; a partition with no drive
            // letter yields an empty dictionary.
            using (ManagementObjectCollection volumes = partition.GetRelated(WMI_VOLUME))
            foreach (ManagementObject volume in volumes)
            {
                VolumeInfo returnVol = new VolumeInfo();
                if (volume["Caption"] != null) returnVol.Caption = volume["Caption"].ToString();
                if (volume["Compressed"] != null) returnVol.Compressed = Boolean.Parse(volume["Compressed"].ToString());
                if (volume["Description"] != null) returnVol.Description = volume["Description"].ToString();
                if (volume["DeviceID"] != null) returnVol.ID = volume["DeviceID"].ToString();
                // DriveType is stored as a 16-bit short, parsed from the WMI value's text.
                if (volume["DriveType"] != null) returnVol.DriveType = Int16.Parse(volume["DriveType"].ToString());
                if (volume["FileSystem"] != null) returnVol.FileSystem = volume["FileSystem"].ToString();
                if (volume["FreeSpace"] != null) returnVol.FreeSpace = Int64.Parse(volume["FreeSpace"].ToString());
                if (volume["Name"] != null) returnVol.Name = volume["Name"].ToString();
                if (volume["QuotasDisabled"] != null) returnVol.QuotasDisabled = Boolean.Parse(volume["QuotasDisabled"].ToString());
                if (volume["QuotasIncomplete"] != null) returnVol.QuotasIncomplete = Boolean.Parse(volume["QuotasIncomplete"].ToString());
                if (volume["QuotasRebuilding"] != null) returnVol.QuotasRebuilding = Boolean.Parse(volume["QuotasRebuilding"].ToString());
                if (volume["Size"] != null) returnVol.Size = Int64.Parse(volume["Size"].ToString());
                if (volume["Status"] != null) returnVol.Status = volume["Status"].ToString();
                if (volume["SupportsDiskQuotas"] != null) returnVol.SupportsDiskQuotas = Boolean.Parse(volume["SupportsDiskQuotas"].ToString());
                if (volume["SupportsFileBasedCompression"] != null) returnVol.SupportsFileBasedCompression = Boolean.Parse(volume["SupportsFileBasedCompression"].ToString());
                if (volume["VolumeDirty"] != null) returnVol.VolumeDirty = Boolean.Parse(volume["VolumeDirty"].ToString());
                if (volume["VolumeSerialNumber"] != null) returnVol.VolumeSerialNumber = volume["VolumeSerialNumber"].ToString();
                // As with partitions, a duplicate volume ID makes Add throw.
                returnVolumes.Add(returnVol.ID, returnVol);
            }

            return returnVolumes;
        }
        #endregion

        #region Private variables
        /// <summary>
        /// Single static lock shared by both public entry points; the private helpers rely on being
        /// called while it is held.
        /// </summary>
        private static object lockObject = new object();
        #endregion
    }

    /// <summary>
    /// Volume Information
    /// </summary>
    [Serializable]
    public class VolumeInfo : CommonInfo
    {
        #region Private variables
        private bool compressed;
        private short driveType;
        /// <summary>
        /// String fields start as String.Empty rather than null, so callers can compare or
        /// concatenate them before any WMI value is assigned.
        /// </summary>
        private string fileSystem = String.Empty;
        private long freeSpace;
        private string name = String.Empty;
        private bool quotasDisabled;
        private bool quotasIncomplete;
        private bool quotasRebuilding;
        private string status = String.Empty;
        private bool supportsDiskQuotas;
        private bool supportsFileBasedCompression;
        private bool volumeDirty;
        private string volumeSerialNumber = String.Empty;
        private string providerName = String.Empty;
        /// <summary>
        /// Holds a label only for NAS or POGOPLUG volumes; for every other volume the label is read
        /// live and this field is ignored.
        /// </summary>
        private string mVolumeLabel = String.Empty;
        #endregion

        #region Public properties
        public bool Compressed
        {
            get { return this.compressed; }
            set { this.compressed = value; }
        }
        public short DriveType
        {
            get { return this.driveType; }
            set { this.driveType = value; }
        }
        public string FileSystem
        {
            get { return this.fileSystem; }
            set { this.fileSystem = value; }
        }
        public long FreeSpace
        {
            get { return this.freeSpace; }
            set { this.freeSpace = value; }
        }
        public string Name
        {
            get { return this.name; }
            set { this.name = value; }
        }
        public bool QuotasDisabled
        {
            get { return this.quotasDisabled; }
            set { this.quotasDisabled = value; }
        }
        public bool QuotasIncomplete
        {
            get { return this.quotasIncomplete; }
            set { this.quotasIncomplete = value; }
        }
        public bool QuotasRebuilding
        {
            get { return this.quotasRebuilding; }
            set { this.quotasRebuilding = value; }
        }
        public string Status
        {
            get { return this.status; }
            set { this.status = value; }
        }
        public bool SupportsDiskQuotas
        {
            get { return this.supportsDiskQuotas; }
            set { this.supportsDiskQuotas = value; }
        }
        public bool SupportsFileBasedCompression
        {
            get { return this.supportsFileBasedCompression; }
            set { this.supportsFileBasedCompression = value; }
        }
        public bool VolumeDirty
        {
            get { return this.volumeDirty; }
            set { this.volumeDirty = value; }
        }
        public string VolumeSerialNumber
        {
            get { return this.volumeSerialNumber; }
            set { this.volumeSerialNumber = value; }
        }
        /// <summary>
        /// The getter returns either the stored label for NAS or POGOPLUG IDs, or the label Windows
        /// reports for the drive. "Local Disk" is used when that label is empty or reading it
        /// throws.
        /// </summary>
        public string VolumeLabel
        {
            get
            {
                // Fallback kept when DriveInfo throws or returns an empty label.
                string result = "Local Disk";
                try
                {
                    // if the disk is a pogoplug or nas we don't want to do anything, just leave it.
                    if (this.ID.Contains(NasUtilities.NAS_SIGNATURE) || this.ID.Contains("POGOPLUG"))
                    {
                        // NAS and POGOPLUG IDs are not opened through DriveInfo; whatever was last
                        // assigned through the setter is returned, empty by default.
                        return mVolumeLabel;
                    }

                    // DriveInfo is built from the volume ID, such as "E:". Any exception here, or
                    // from the ID checks above, is swallowed by the empty catch, and "Local Disk"
                    // is returned.
                    result = new System.IO.DriveInfo(this.ID).VolumeLabel;
                    if (String.IsNullOrEmpty(result))
                        result = "Local Disk";
                }
                catch { }

                return result;
            }
            // Assignments are stored only for NAS or POGOPLUG IDs; for other volumes the value is
            // discarded, since their label always comes from the drive. This check is outside any
            // try, so it runs the Contains calls on ID directly.
            set
            {
                // if the disk is a pogoplug or nas we don't want to do anything, just leave it.
                if (this.ID.Contains(NasUtilities.NAS_SIGNATURE) || this.ID.Contains("POGOPLUG"))
                {
                    mVolumeLabel = value;
                }
            }
        }
        
        public string ProviderName
        {
            get { return this.providerName; }
            set { this.providerName = value; }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Used space is total size minus free space, returned as a double. For example, a Size of
        /// 1000000 and a FreeSpace of 250000 give 750000. The result is only as current as the last
        /// WMI read that set FreeSpace.
        /// </summary>
        public double GetUsedSpace()
        {
            return this.Size - this.FreeSpace;
        }
        #endregion
    }
}
