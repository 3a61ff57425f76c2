using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace Galvilix.Utility
{
    /// <summary>
    /// Static logger of the suite. Every call is safe before AddListener and never throws:
    /// a message that cannot be written is dropped.
    /// </summary>
    public static class DBG
    {
        private static readonly object mLock = new object();
        private static TraceListener mListener;

        /// <summary>
        /// Writes a header line (program, version, time) when set to true after AddListener.
        /// </summary>
        public static bool PrintHeader
        {
            set
            {
                if (value)
                {
                    Assembly a = Assembly.GetEntryAssembly();
                    if (a == null)
                    {
                        a = Assembly.GetExecutingAssembly();
                    }
                    Write("HEADER", string.Format("==== {0} {1} started {2} (pid {3}) ====",
                        a.GetName().Name, a.GetName().Version, DateTime.Now, Process.GetCurrentProcess().Id));
                }
            }
        }

        /// <summary>
        /// Adds a listener writing to the given file, one file a day as named by
        /// RollingTextWriterTraceListener.CurrentLogFileName; a bare file name is placed in the log folder.
        /// </summary>
        public static void AddListener(string logFileName)
        {
            try
            {
                string path = logFileName;
                if (!Path.IsPathRooted(path))
                {
                    string dir = ConfigManager.Instance.LogDir;
                    Directory.CreateDirectory(dir);
                    path = Path.Combine(dir, logFileName);
                }
                lock (mLock)
                {
                    if (mListener != null)
                    {
                        mListener.Close();
                    }
                    mListener = new RollingTextWriterTraceListener(path);
                }
            }
            catch
            {
            }
        }

        public static void INFO(string msg) { Write("INFO", msg); }
        public static void ERROR(string msg) { Write("ERROR", msg); }
        public static void WARNING(string msg) { Write("WARNING", msg); }
        public static void VERBOSE(string msg) { Write("VERBOSE", msg); }

        private static void Write(string level, string msg)
        {
            try
            {
                lock (mLock)
                {
                    if (mListener != null)
                    {
                        mListener.WriteLine(string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2,-7} {3}",
                            DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId, level, msg));
                    }
                }
            }
            catch
            {
            }
        }
    }
}
