using System.Runtime.InteropServices;

namespace Galvilix.Interop
{
    /// <summary>
    /// LASTINPUTINFO: cbSize must be set to SizeOf before the call; dwTime is the tick count of the last input.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct Win32LastInputInfo
    {
        public uint cbSize;
        public int dwTime;

        public static readonly int SizeOf = Marshal.SizeOf(typeof(Win32LastInputInfo));
    }

    public static partial class User32
    {
        [DllImport("user32.dll")]
        public static extern bool GetLastInputInfo(out Win32LastInputInfo plii);
    }
}
