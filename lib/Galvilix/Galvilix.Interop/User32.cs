/*
 * Declares P/Invoke entry points into user32.dll for registering a window message, finding a
 * window by class or title, sending it a message, and restoring a window and bringing it to the
 * front.
 */
using System;
using System.Runtime.InteropServices;

namespace Galvilix.Interop
{
    /// <summary>
    /// Window calls of user32 (under Mono answered by the stubs/user32 stand-in, see Galvilix.dll.config).
    /// </summary>
    public static partial class User32
    {
        /// <summary>
        /// CharSet.Auto selects the Unicode entry points on Windows NT. SetLastError lets a caller
        /// read the failure code through Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern uint RegisterWindowMessage(string lpString);

        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int SendMessage(int hWnd, uint msg, int wParam, int lParam);

        /// <summary>
        /// The ShowWindowAsync nCmdShow value that restores a minimized window.
        /// </summary>
        public const int SW_RESTORE = 9;

        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern bool ShowWindowAsync(IntPtr hWnd, int nCmdShow);
    }
}
