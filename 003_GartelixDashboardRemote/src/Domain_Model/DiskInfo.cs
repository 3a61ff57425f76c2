using System;
using System.Collections.Generic;
using System.Text;
using Gartelix.Common;

namespace Gartelix.Dashboard.Remote.Domain_Model
{
    /// <summary>
    /// Encapsulates the information of the hard drive
    /// </summary>
	[Serializable()]
	public class DiskInfo : CommonInfo
	{
		/// <summary>
		/// Serializable on this class requires every field type, including DEVICE_INFO,
		/// PartitionInfo and DiskPowerState, to be serializable as well, or binary serialization
		/// fails.
		/// </summary>
		private int bytesPerSector;
        /// <summary>
        /// Created per instance. GetFreeSpace and ToString walk every partition and its volumes, so
        /// assigning null through Partitions makes both throw.
        /// </summary>
        private Dictionary<string, PartitionInfo> partitions = new Dictionary<string, PartitionInfo>();
		private string interfaceType = string.Empty;
		private string manufacturer = string.Empty;
		private string mediaType = string.Empty;
		private string model = string.Empty;
		private int partitionsNumber;
		private string pnpDeviceID = string.Empty;
		private int sectorsPerTrack;
		private long signature;
		private string status = string.Empty;
		private int totalCylinders;
		private int totalHeads;
		private long totalSectors;
		private long totalTracks;
		private int tracksPerCylinder;
		private int index = 0;
		/// <summary>
		/// Name, NasIP and DistributionName start as null, unlike the empty-string fields above.
		/// </summary>
		private string name;
		private int capacityLedsOnCount = 0;
		private DEVICE_INFO deviceInfo;
        /// <summary>
        /// Both power fields read UNAVAILABLE until a power query fills them. DriveSettingsManager
        /// returns the same value when its native call fails, so "never queried" and "query failed"
        /// look alike.
        /// </summary>
        private DiskPowerState powerState = DiskPowerState.UNAVAILABLE;
        private DiskPowerState powerStateDefault = DiskPowerState.UNAVAILABLE;
        private string nasIP = null;
        private string distributionName = null;
        private bool nasUpgraded = false;


        /// <summary>
        /// Exposes the partitions of the disk
        /// </summary>
        public Dictionary<string, PartitionInfo> Partitions
        {
            get { return this.partitions; }
            set { this.partitions = value; }
        }

        /// <summary>
        /// Exposes the bytes per sector of the disk.
        /// </summary>
		public int BytesPerSector
		{
			get{return this.bytesPerSector;}
			set{this.bytesPerSector = value;}
		}

        /// <summary>
        /// Exposes the interface type of the drive.
        /// </summary>
		public string InterfaceType
		{
			get{return this.interfaceType;}
			set{this.interfaceType = value;}
		}

        /// <summary>
        /// Exposes the manufacturer of the disk.
        /// </summary>
		public string Manufacturer
		{
			get{return this.manufacturer;}
			set{this.manufacturer = value;}
		}

        /// <summary>
        /// Exposes the media type of the disk
        /// </summary>
		public string MediaType
		{
			get{return this.mediaType;}
			set{this.mediaType = value;}
		}

        /// <summary>
        /// Exposes the model of the disk
        /// </summary>
		public string Model
		{
			get{return this.model;}
			set{this.model = value;}
		}

        /// <summary>
        /// Exposes the partitions number of the drive
        /// </summary>
		public int PartitionsNumber
		{
			get{return this.partitionsNumber;}
			set{this.partitionsNumber = value;}
		}

        /// <summary>
        /// Exposes the PnP Device ID of the physical drive.
        /// </summary>
		public string PNPDeviceID
		{
			get{return this.pnpDeviceID;}
			set{this.pnpDeviceID = value;}
		}

        /// <summary>
        /// Exposes the sectors per track on the disk
        /// </summary>
		public int SectorsPerTrack
		{
			get{return this.sectorsPerTrack;}
			set{this.sectorsPerTrack = value;}
		}

        /// <summary>
        /// Exposes the signature of the hard drive.
        /// </summary>
		public long Signature
		{
			get{return this.signature;}
			set{this.signature = value;}
		}

        /// <summary>
        /// Exposes the status of the disk.
        /// </summary>
		public string Status
		{
			get{return this.status;}
			set{this.status = value;}
		}

        /// <summary>
        /// Exposes the total amount of cylinders in the drive
        /// </summary>
		public int TotalCylinders
		{
			get{return this.totalCylinders;}
			set{this.totalCylinders = value;}
		}

        /// <summary>
        /// Exposes the total amount of heads in the disk
        /// </summary>
		public int TotalHeads
		{
			get{return this.totalHeads;}
			set{this.totalHeads = value;}
		}

        /// <summary>
        /// Exposes the total number of sectors in the drive
        /// </summary>
		public long TotalSectors
		{
			get{return this.totalSectors;}
			set{this.totalSectors = value;}
		}

        /// <summary>
        /// Exposes the total number of tracks in the disk
        /// </summary>
		public long TotalTracks
		{
			get{return this.totalTracks;}
			set{this.totalTracks = value;}
		}

        /// <summary>
        /// Exposes the number of tracks per cylinder in the disk.
        /// </summary>
		public int TracksPerCylinder
		{
			get{return this.tracksPerCylinder;}
			set{this.tracksPerCylinder = value;}
		}

        /// <summary>
        /// Exposes the index of the disk
        /// </summary>
        public int Index
        {
            get { return this.index; }
            set { this.index = value; }
        }

        /// <summary>
        /// Exposes the name of the disk
        /// </summary>
        public string Name
        {
            get { return this.name; }
            set { this.name = value; }
        }

        /// <summary>
        /// The nas IP
        /// </summary>
        public string NasIP
        {
            get { return this.nasIP; }
            set { this.nasIP = value; }
        }

        /// <summary>
        /// The distribution name
        /// </summary>
        public string DistributionName
        {
            get { return this.distributionName; }
            set { this.distributionName = value; }
        }

        /// <summary>
        /// Are we the nas device
        /// </summary>
        public bool NasUpgraded
        {
            get { return this.nasUpgraded; }
            set { this.nasUpgraded = value; }
        }

        /// <summary>
        /// The current disk's power state.
        /// </summary>
        public DiskPowerState PowerState
        {
            get { return this.powerState; }
            set { this.powerState = value; }
        }

        /// <summary>
        /// The current disk's power state default.
        /// </summary>
        public DiskPowerState PowerStateDefault
        {
            get { return powerStateDefault; }
            set { powerStateDefault = value; }
        }
        
        /// <summary>
        /// Exposes the capacity led ons count
        /// </summary>
        public int CapacityLedsOnCount
        {
            get { return this.capacityLedsOnCount; }
            set { this.capacityLedsOnCount = value; }
        }

        /// <summary>
        /// Exposes the internal Device Info structure
        /// </summary>
        public DEVICE_INFO DeviceInfo
        {
            get { return deviceInfo; }
            set { deviceInfo = value; }
        }

        /// <summary>
        /// Gets the disks used space
        /// </summary>
        /// <returns></returns>
        public double GetUsedSpace()
        {
            // Anything not covered by a volume's free space counts as used, including
            // unpartitioned space. For example, Size 500 GB with volumes showing 120 GB and 80 GB
            // free gives 300 GB used.
            return this.Size - this.GetFreeSpace();
        }

        /// <summary>
        /// Gets the disks free space
        /// </summary>
        /// <returns></returns>
        public double GetFreeSpace()
        {
            // Sum all free space on volumes for free space.
            double freeSpace = 0;
            // Sums free space over every volume of every partition. A disk with no partitions or
            // volumes returns 0, which makes used space equal to Size.
            foreach (PartitionInfo partition in this.Partitions.Values)
            {
                
                foreach ( VolumeInfo volume in partition.Volumes.Values )
                {
                    freeSpace += volume.FreeSpace;
                }
            }
            return freeSpace;
        }

        /// <summary>
        /// Exposes the disk info as some sort of string.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            StringBuilder idBuilder = new StringBuilder("");
            // The result is the product ID, a space, then each volume ID in parentheses, for
            // example "ABC (E:)(F:)". Volume order follows dictionary enumeration, which is not
            // guaranteed.
            idBuilder.Append( deviceInfo.cProductID );
            idBuilder.Append( " " );
            foreach (PartitionInfo p in this.Partitions.Values)
            {
                foreach (VolumeInfo v in p.Volumes.Values)
                {
                    idBuilder.AppendFormat("({0})", v.ID );

                }
            }
            return idBuilder.ToString();
        }
	}
}
