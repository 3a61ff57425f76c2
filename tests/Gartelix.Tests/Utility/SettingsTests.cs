using System.IO;
using Xunit;

namespace Gartelix.Tests.Utility
{
    public class SettingsTests
    {
        private static string NewPath()
        {
            return Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "instance.xml");
        }

        [Fact]
        public void MissingFileGivesDefaultsAndFirstSaveCreatesIt()
        {
            string path = NewPath();
            XMLSettings.Settings settings = new XMLSettings.Settings("", path);
            Assert.Equal(7, settings.GetSettingInt("Instance", "LeftDriveType", 7));
            Assert.Null(settings.GetSettingStr("Instance", "LastUpdateTime", null));
            Assert.Equal(0, settings.GetSettingAll("Sync").GetLength(0));
            settings.SaveSettingStr("Instance", "LeftDriveType", "3");
            Assert.True(File.Exists(path));
        }

        [Fact]
        public void SavedValuesReadBackThroughANewInstance()
        {
            string path = NewPath();
            XMLSettings.Settings settings = new XMLSettings.Settings("", path);
            settings.SaveSettingStr("Sync", "FileSync", "8c5b1d4e-7f6a-4e53-9d7b-1e2f3a4b5c6d");
            settings.SaveSettingStr("Sync", "Other's", "x");
            settings.SaveSettingStr("Sync", "FileSync", "changed");
            settings.SaveSettingStr("Instance", "LeftDriveType", "2");
            settings.SaveSettingStr("Instance", "Bad", "two");

            XMLSettings.Settings again = new XMLSettings.Settings("", path);
            Assert.Equal(2, again.GetSettingInt("Instance", "LeftDriveType", 0));
            Assert.Equal(5, again.GetSettingInt("Instance", "Bad", 5));
            string[,] all = again.GetSettingAll("Sync");
            Assert.Equal(new[,] { { "FileSync", "changed" }, { "Other's", "x" } }, all);
        }
    }
}
