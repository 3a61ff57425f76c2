using System;

namespace Galvilix.Utility
{
    public static class OSVersion
    {
        /// <summary>
        /// Windows XP (NT 5.1) or later; a Unix host is the Mono platform the suite also runs on.
        /// </summary>
        public static bool IsSupportedOS()
        {
            OperatingSystem os = Environment.OSVersion;
            if (os.Platform == PlatformID.Unix)
            {
                return true;
            }
            return os.Platform == PlatformID.Win32NT && os.Version >= new Version(5, 1);
        }
    }
}
