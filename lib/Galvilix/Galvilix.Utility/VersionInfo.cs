using System.Configuration;

namespace Galvilix.Utility
{
    public static partial class VersionInfo
    {
        /// <summary>
        /// The lower-case flavour code of this build ("sgm", "wd", "wdm", ...) from the "BuildType"
        /// setting; empty for the plain build.
        /// </summary>
        public static string GetBuildType()
        {
            string type = ConfigurationManager.AppSettings["BuildType"];
            return (type != null) ? type.Trim().ToLowerInvariant() : string.Empty;
        }

        /// <summary>
        /// The version of the suite's build.
        /// </summary>
        public static string GetBuildVersion()
        {
            return typeof(VersionInfo).Assembly.GetName().Version.ToString();
        }
    }
}
