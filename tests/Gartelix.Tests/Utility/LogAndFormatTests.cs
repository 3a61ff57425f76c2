/*
 * Checks that the rolling listener names each log file after its day and that DBG writes land in
 * today's file, and that byte counts are shown in the largest unit up to GB.
 */
using System;
using System.IO;
using Galvilix.Utility;
using Xunit;

namespace Gartelix.Tests.Utility
{
    public class LogAndFormatTests
    {
        [Fact]
        public void LogGoesToTheFileOfTheDay()
        {
            Assert.Equal("WelvoLia.exe-2026-03-05.log",
                RollingTextWriterTraceListener.CurrentLogFileName("WelvoLia.exe.log", new DateTime(2026, 3, 5, 23, 59, 0)));
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            DBG.AddListener(Path.Combine(dir, "t.exe.log"));
            DBG.INFO("rolling-check");
            string file = Path.Combine(dir, RollingTextWriterTraceListener.CurrentLogFileName("t.exe.log", DateTime.Now));
            string copy = Path.GetTempFileName();
            File.Copy(file, copy, true);
            Assert.Contains("rolling-check", File.ReadAllText(copy));
        }

        [Theory]
        [InlineData(1023UL, "1023 bytes")]
        [InlineData(1536UL, "1.5 KB")]
        [InlineData(5UL * 1024 * 1024, "5 MB")]
        [InlineData(3UL << 40, "3072 GB")]
        public void BytesAreShownInTheLargestUnitUpToGB(ulong bytes, string text)
        {
            Assert.Equal(text, Formatter.Instance.BytesToKBMBGB(bytes));
        }
    }
}
