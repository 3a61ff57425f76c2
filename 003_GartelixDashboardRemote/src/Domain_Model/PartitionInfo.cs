using System;
using System.Collections.Generic;

namespace Gartelix.Dashboard.Remote.Domain_Model
{
    /// <summary>
    /// Encapsulates partition information
    /// </summary>
    [Serializable()]
	public class PartitionInfo : CommonInfo
	{
		/// <summary>
		/// Numeric and boolean fields default to 0 and false until a setter runs, so a zero here
		/// can also mean the value was never filled in.
		/// </summary>
		private int blockSize;
		private bool bootable;
		private bool bootPartition;
        /// <summary>
        /// Each partition owns its own map. It is never null unless a caller assigns null through
        /// the setter, and DiskInfo enumerates it when summing free space and building its string.
        /// </summary>
        private Dictionary<string, VolumeInfo> volumes = new Dictionary<string, VolumeInfo>();
		private int diskIndex;
		private int hiddenSectors;
		private int index;
		private long numberOfBlocks;
        private bool primaryPartition;
        private bool rewritePartition;
		private long startingOffset;
		/// <summary>
		/// Empty rather than null until set.
		/// </summary>
		private string type = string.Empty;

        /// <summary>
        /// Exposes the volumes on the partition
        /// </summary>
        public Dictionary<string, VolumeInfo> Volumes
        {
            get { return this.volumes; }
            // Replaces the whole map. References to the previous dictionary held elsewhere keep
            // seeing the old contents.
            set { this.volumes = value; }
        }

        /// <summary>
        /// Exposes the block size of the partition
        /// </summary>
		public int BlockSize
		{
			get{return this.blockSize;}
			set{this.blockSize = value;}
		}

        /// <summary>
        /// Exposes the bootable status of the partition
        /// </summary>
		public bool Bootable
		{
			get{return this.bootable;}
			set{this.bootable = value;}
		}

        /// <summary>
        /// Exposes the boot partition status of the partition
        /// </summary>
		public bool BootPartition
		{
			get{return this.bootPartition;}
			set{this.bootPartition = value;}
		}

        /// <summary>
        /// Exposes the device where the partition lives.
        /// </summary>
		public int DiskIndex
		{
			get{return this.diskIndex;}
			set{this.diskIndex = value;}
		}

        /// <summary>
        /// Exposes the hidden sectors of the partition
        /// </summary>
		public int HiddenSectors
		{
			get{return this.hiddenSectors;}
			set{this.hiddenSectors = value;}
		}

        /// <summary>
        /// Exposes the index of the partition
        /// </summary>
		public int Index
		{
			get{return this.index;}
			set{this.index = value;}
		}

        /// <summary>
        /// Exposes the number of blocks on the partition
        /// </summary>
		public long NumberOfBlocks
		{
			get{return this.numberOfBlocks;}
			set{this.numberOfBlocks = value;}
		}

        /// <summary>
        /// Exposes the primary partition status of the partition
        /// </summary>
		public bool PrimaryPartition
		{
			get{return this.primaryPartition;}
			set{this.primaryPartition = value;}
		}

        /// <summary>
        /// Exposes the rewrite partition status of the partition
        /// </summary>
		public bool RewritePartition
		{
			get{return this.rewritePartition;}
			set{this.rewritePartition = value;}
		}

        /// <summary>
        /// Exposes the starting offset of the partition
        /// </summary>
		public long StartingOffset
		{
			get{return this.startingOffset;}
			set{this.startingOffset = value;}
		}

        /// <summary>
        /// Exposes the type of the partition
        /// </summary>
		public string Type
		{
			get{return this.type;}
			set{this.type = value;}
		}
    }
}
