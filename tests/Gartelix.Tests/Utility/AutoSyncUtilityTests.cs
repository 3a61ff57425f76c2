/*
 * Checks that a value written under the shell extension key reads back once, and that after it is
 * deleted a second read gives the null default and a second delete does not throw.
 */
using Galvilix.Utility;
using Xunit;

namespace Gartelix.Tests.Utility
{
    public class AutoSyncUtilityTests
    {
        private static RegistryConfigInfo Reg { get { return RegistryConfigInfo.Instance; } }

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
    }
}
