/*
 * Sends trace output to a log file per day in the folder of the given path. Write and WriteLine
 * take the listener's lock and ask Writer for the day's stream. Writer opens a new file for
 * appending when the day's path differs from the open one, closing the old one first. Close clears
 * the stored path so that the next write reopens a file, and Dispose goes through Close.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Galvilix.Utility
{
    /// <summary>
    /// Writes to one file per day, named by CurrentLogFileName from the given path; a new day
    /// opens a new file. The file stays readable (and copyable) while it is written.
    /// </summary>
    public class RollingTextWriterTraceListener : TraceListener
    {
        private readonly string mDir;
        private readonly string mBaseName;
        private string mPath;
        private StreamWriter mWriter;

        public RollingTextWriterTraceListener(string path)
        {
            // The folder is resolved once here, so a later change of the current directory does
            // not move the log.
            mDir = Path.GetDirectoryName(Path.GetFullPath(path));
            mBaseName = Path.GetFileName(path);
        }

        /// <summary>
        /// The day's file name: "WelvoLia.exe.log" on 5 March 2026 gives "WelvoLia.exe-2026-03-05.log".
        /// </summary>
        public static string CurrentLogFileName(string baseName, DateTime date)
        {
            return Path.GetFileNameWithoutExtension(baseName) + date.ToString("-yyyy-MM-dd") + Path.GetExtension(baseName);
        }

        public override void Write(string message)
        {
            lock (this)
            {
                Writer().Write(message);
            }
        }

        public override void WriteLine(string message)
        {
            lock (this)
            {
                Writer().WriteLine(message);
            }
        }

        private StreamWriter Writer()
        {
            string path = Path.Combine(mDir, CurrentLogFileName(mBaseName, DateTime.Now));
            if (path != mPath)
            {
                // Close takes the same lock again, which the thread already holds, so it does not
                // block.
                Close();
                Directory.CreateDirectory(mDir);
                // Append continues the same day's file after a restart.
                mWriter = new StreamWriter(new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.ReadWrite));
                // Each message reaches the file at once, so a reader sees it without waiting for
                // Close.
                mWriter.AutoFlush = true;
                mPath = path;
            }
            return mWriter;
        }

        public override void Close()
        {
            lock (this)
            {
                if (mWriter != null)
                {
                    mWriter.Close();
                    mWriter = null;
                    // Clearing the path makes the next write reopen the file, even on the same
                    // day.
                    mPath = null;
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Close();
            }
            base.Dispose(disposing);
        }
    }
}
