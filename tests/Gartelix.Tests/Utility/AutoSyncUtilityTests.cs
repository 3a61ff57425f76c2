using System;
using Galvilix.Utility;
using Xunit;

namespace Gartelix.Tests.Utility
{
    public class AutoSyncUtilityTests
    {
        private static RegistryConfigInfo Reg { get { return RegistryConfigInfo.Instance; } }

        [Fact]
        public void RegistryBooleansReadBackAsTrueFalseStrings()
        {
            Reg.SetValue("TestAutoStart", true);
            Assert.True(Convert.ToBoolean((string)Reg.GetValue("TestAutoStart", bool.FalseString)));
            Reg.SetValue("TestAutoStart", false);
            Assert.Equal("False", (string)Reg.GetValue("TestAutoStart", bool.TrueString));
            Reg.DeleteValue(Reg.RegistryBase, "TestAutoStart");
        }

        [Fact]
        public void SelectedPathIsReadOnceAndASecondDeleteFindsNothing()
        {
            Reg.SetValue(Reg.ShellExtKey, "UserSelectedPath", "/tmp/picked");
            for (int pass = 0; pass < 2; pass++)
            {
                string path = (string)Reg.GetValue(Reg.ShellExtKey, "UserSelectedPath", null);
                Reg.DeleteValue(Reg.ShellExtKey, "UserSelectedPath");
                Assert.Equal(pass == 0 ? "/tmp/picked" : null, path);
            }
        }

        [Fact]
        public void LauncherCommandLineReadsByKey()
        {
            // As the launcher passes it on: "--key value " and a bare switch for a boolean.
            ArgumentsParser args = new ArgumentsParser("--silent --Update --URL http://127.0.0.1:8731/setup.exe --Ver 4.1".Split(' '));
            Assert.Equal("true", args["silent"]);
            Assert.True(Convert.ToBoolean(args["update"]));
            Assert.Equal("http://127.0.0.1:8731/setup.exe", args["URL"]);
            Assert.Equal("4.1", args["Ver"]);
            Assert.Null(args["no_ui"]);
            Assert.False(Convert.ToBoolean(args["no_ui"]));
        }

        [Fact]
        public void SettingsComeFromTheShippedFileUntilTheUserSavesOne()
        {
            ConfigManager cm = ConfigManager.Instance;
            Suite.NewHome();
            Assert.Equal(10, cm.GetSettingInt(ConfigManager.ConfigFile.AutoSync, "BackOff", "WaitIntervalSeconds", 0));
            Assert.Null(cm.GetSettingStr(ConfigManager.ConfigFile.AutoSync, "ProductInfo", "OEM", null));
            Assert.Equal("True", cm.GetSettingStr(ConfigManager.ConfigFile.Shared, "Behavior", "RemindCloseMainWindow", null));

            cm.SaveSettingStr(ConfigManager.ConfigFile.Shared, "Behavior", "RemindCloseMainWindow", bool.FalseString);
            Assert.Equal("False", cm.GetSettingStr(ConfigManager.ConfigFile.Shared, "Behavior", "RemindCloseMainWindow", null));

            Suite.NewHome();
            Assert.Equal("True", cm.GetSettingStr(ConfigManager.ConfigFile.Shared, "Behavior", "RemindCloseMainWindow", null));
        }
    }
}
