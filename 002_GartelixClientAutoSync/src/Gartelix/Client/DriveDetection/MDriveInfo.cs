/*
 * Maps the platform's drive kind for one root path onto the smaller DeviceType set and reports the
 * space free to the current user.
 */
using System;
using System.IO;

namespace Gartelix.Client.DriveDetection
{
    /// <summary>The kind and free space of the drive at a root path.</summary>
    public class MDriveInfo
    {
        public enum DeviceType
        {
            UNKNOWN,
            LOCALDRIVE,
            REMOVABLEDRIVE,
            NETWORKDRIVE,
            CDROM
        }

        private DriveInfo mDrive;

        public MDriveInfo(string root)
        {
            // The DriveInfo constructor throws for a null or unusable root, so a bad path fails
            // here and not on the first property read.
            mDrive = new DriveInfo(root);
        }

        public DeviceType DriveType
        {
            get
            {
                // Ram, NoRootDirectory and Unknown drive kinds all fall through to UNKNOWN.
                switch (mDrive.DriveType)
                {
                    case System.IO.DriveType.Fixed: return DeviceType.LOCALDRIVE;
                    case System.IO.DriveType.Removable: return DeviceType.REMOVABLEDRIVE;
                    case System.IO.DriveType.Network: return DeviceType.NETWORKDRIVE;
                    case System.IO.DriveType.CDRom: return DeviceType.CDROM;
                    default: return DeviceType.UNKNOWN;
                }
            }
        }

        public UInt64 FreeSpace
        {
            // AvailableFreeSpace is a long that is never negative, so the cast keeps its value; it
            // can be below the total free space when disk quotas apply.
            get { return (UInt64)mDrive.AvailableFreeSpace; }
        }
    }
}
