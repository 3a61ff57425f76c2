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
            string log = Path.Combine(Path.GetDirectoryName(exe), "suite-programs.log");
            // Mono appends by seeking to the end, so programs started together take turns through a
            // lock file that only one of them can create.
            for (int tries = 0; tries < 200; tries++)
            {
                try
                {
                    using (new FileStream(log + ".lock", FileMode.CreateNew, FileAccess.Write, FileShare.None, 1, FileOptions.DeleteOnClose))
                    {
                        File.AppendAllText(log, string.Format("{0:s} {1} [{2}] in {3}{4}", DateTime.Now, Path.GetFileName(exe), string.Join(" ", args), Environment.CurrentDirectory, Environment.NewLine));
                        return;
                    }
                }
                catch (IOException)
                {
                    System.Threading.Thread.Sleep(10);
                }
            }
        }
    }
}
