using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Galvilix.Interop;

namespace Galvilix.Utility
{
    /// <summary>
    /// Tells the first copy of a program from later ones. The named mutex serves Windows; since a
    /// named mutex is process-local under Mono, a lock file in the temp folder names the process
    /// that holds the instance as well, by its id and start time (under Mono another process's
    /// name is "mono", and a dead copy's id may be reused).
    /// </summary>
    public class SingleInstance : IDisposable
    {
        private Mutex mMutex;
        private bool mOwnsMutex;
        private bool mOwnsLock;
        private string mLockFile;

        public SingleInstance(string appIdentifier)
        {
            try
            {
                mMutex = new Mutex(true, appIdentifier, out mOwnsMutex);
                mLockFile = Path.Combine(Path.GetTempPath(), appIdentifier + ".instance");
                for (int i = 0; i < 2 && !mOwnsLock && OtherProcess() == null; i++)
                {
                    try
                    {
                        if (i > 0)
                        {
                            if (!File.Exists(mLockFile))
                            {
                                break; // the copy that held it has just finished starting
                            }
                            File.Delete(mLockFile); // left by a copy that has ended
                        }
                        using (StreamWriter w = new StreamWriter(new FileStream(mLockFile, FileMode.CreateNew)))
                        {
                            w.Write(Process.GetCurrentProcess().Id + " " + Process.GetCurrentProcess().StartTime.Ticks);
                        }
                        mOwnsLock = true;
                    }
                    catch (IOException)
                    {
                        Thread.Sleep(200); // a copy that has just made the file may still be writing it
                    }
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                throw new ApplicationException("The instance is held in another user session.", ex);
            }
        }

        public bool IsSingleInstance
        {
            get { return mOwnsMutex && mOwnsLock; }
        }

        /// <summary>
        /// The running copy that holds the instance, or null.
        /// </summary>
        private Process OtherProcess()
        {
            try
            {
                string[] holder = File.ReadAllText(mLockFile).Split(' ');
                Process other = Process.GetProcessById(int.Parse(holder[0]));
                // Start times read from another process differ by milliseconds under Mono.
                return other.Id != Process.GetCurrentProcess().Id && !other.HasExited
                    && Math.Abs(other.StartTime.Ticks - long.Parse(holder[1])) < TimeSpan.TicksPerSecond ? other : null;
            }
            catch (UnauthorizedAccessException)
            {
                throw;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Brings the main window of the copy that holds the instance to the front.
        /// </summary>
        public void RaiseOtherProcess()
        {
            Process other = OtherProcess();
            if (other != null && other.MainWindowHandle != IntPtr.Zero)
            {
                User32.ShowWindowAsync(other.MainWindowHandle, User32.SW_RESTORE);
                User32.SetForegroundWindow(other.MainWindowHandle);
            }
            DBG.INFO("SingleInstance::RaiseOtherProcess() - " + (other == null ? "no other copy" : "raised process " + other.Id));
        }

        public void Dispose()
        {
            if (mOwnsLock)
            {
                File.Delete(mLockFile);
                mOwnsLock = false;
            }
            if (mMutex != null)
            {
                if (mOwnsMutex)
                {
                    mMutex.ReleaseMutex();
                }
                mMutex.Close();
                mMutex = null;
            }
        }
    }
}
