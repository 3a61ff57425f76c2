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
    /// that holds the instance as well.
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
                            File.Delete(mLockFile); // left by a copy that has ended
                        }
                        using (StreamWriter w = new StreamWriter(new FileStream(mLockFile, FileMode.CreateNew)))
                        {
                            w.Write(Process.GetCurrentProcess().Id);
                        }
                        mOwnsLock = true;
                    }
                    catch (IOException)
                    {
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
                Process other = Process.GetProcessById(int.Parse(File.ReadAllText(mLockFile).Trim()));
                Process me = Process.GetCurrentProcess();
                return other.Id != me.Id && !other.HasExited && other.ProcessName == me.ProcessName ? other : null;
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
