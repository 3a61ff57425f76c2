namespace Gartelix.Common
{
    public static class NasUtilities
    {
        /// <summary>
        /// Part of the ID of every NAS disk, which marks it apart from physical drives.
        /// </summary>
        public const string NAS_SIGNATURE = "NAS:";
    }
}
