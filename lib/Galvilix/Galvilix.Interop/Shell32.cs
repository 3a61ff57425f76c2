using System;
using System.Runtime.InteropServices;
using Galvilix.Utility;

namespace Galvilix.Interop
{
    /// <summary>
    /// Shell calls (under Mono answered by the stubs/user32 stand-ins, see Galvilix.dll.config).
    /// </summary>
    public static class Shell32
    {
        public const int SW_SHOWNORMAL = 1;

        [DllImport("shell32.dll", CharSet = CharSet.Ansi)]
        public static extern int ShellExecuteA(int hwnd, string lpOperation, string lpFile, string lpParameters, string lpDirectory, int nShowCmd);

        [DllImport("user32.dll")]
        public static extern IntPtr GetForegroundWindow();

        /// <summary>
        /// Gives unused memory back. Windows trims the working set; under Mono a full collection is the managed equivalent.
        /// </summary>
        public static void FlushMemory()
        {
            try
            {
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
            catch (Exception ex)
            {
                DBG.WARNING("FlushMemory: " + ex.Message);
            }
        }
    }
}
