// Stand-in for the suite's other programs that the launcher and AutoSync start (backup, restore,
// updater, launcher): it only records its name, arguments and working folder in
// "suite-programs.log" beside it.
using System;
using System.IO;

namespace Gartelix.SuitePrograms
{
    static class Program
    {
        static void Main(string[] args)
        {
            string exe = System.Reflection.Assembly.GetEntryAssembly().Location;
            File.AppendAllText(Path.Combine(Path.GetDirectoryName(exe), "suite-programs.log"),
                string.Format("{0:s} {1} [{2}] in {3}{4}", DateTime.Now, Path.GetFileName(exe), string.Join(" ", args), Environment.CurrentDirectory, Environment.NewLine));
        }
    }
}
