// Stand-in for the AutoSync engine service: one sync plan's message sink. Its thread copies new and
// changed files between the left and right folder (the newer copy wins), on a full sync (start,
// verify, resume) and on changes the folder watcher sees.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Galvilix.DataClad;
using Galvilix.DataClad.Providers;
using Galvilix.DataClad.Utility;
using Galvilix.Utility;

namespace Gartelix.Server
{
    /// <summary>
    /// A background thread per sync plan waits on an auto-reset event and wakes on Wake,
    /// RequestFullSync, Resume or either folder watcher. Without a wake it times out after 60 s,
    /// after 5 s while a folder is missing, or when the back-off time read from the BackedOff file
    /// has passed. Each pass lists the files missing on the other side or newer there by more than
    /// 2 s, then copies them in 64 KB blocks while raising begin, progress and finish events; a
    /// subscriber whose call throws is dropped. A missing folder marks the sink disconnected until
    /// both exist again. Free space under the deny limit sets a low-space pause that only Resume
    /// clears.
    /// </summary>
    public class MessageSink : MarshalByRefObject, IMessageSinkController
    {
        private EngineController mEngine;
        private Guid mId;
        private string mName;
        private string mLeft;
        private string mRight;
        private long mDenyLimit;
        private SQLiteFileError mErrors;
        private Thread mThread;
        private AutoResetEvent mTrigger = new AutoResetEvent(false);
        private volatile bool mStop;
        private volatile bool mFullRequested = true;
        private volatile bool mChanged;
        private volatile bool mLowSpace;
        private volatile bool mDisconnected;
        private bool mWatcherOn = true;
        private bool mUpdateCounts;
        private FileSystemWatcher[] mWatchers;
        private StatusCode mStatus = StatusCode.STATUS_STOPPED;
        private long mQueue;
        private int mBackedUp;
        private long mUsed;
        private int mWarnings;

        public event ProcessingEventHandler OnProcessingBegin;
        public event ProcessingProgressEventHandler OnProcessingProgress;
        public event ProcessingEventHandler OnProcessingFinish;
        public event EngineControllerStatusChangedHandler OnStatusChanged;
        public event MessageSinkControllerNotifyDestinationStatusHandler OnNotifyDestinationStatus;
        public event MessageSinkControllerNotifyUserHandler OnNotifyUser;
        public event QueueChangedEventHandler OnPendingQueueChanged;

        public MessageSink(EngineController engine, Guid id, string name, string left, string right, long denyLimit)
        {
            mEngine = engine;
            mId = id;
            mName = name;
            mLeft = left;
            mRight = right;
            mDenyLimit = denyLimit;
            mErrors = new SQLiteFileError(Path.Combine(EngineController.InstanceDir(id), id + "-errors.db3"));
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }

        public void Start()
        {
            mThread = new Thread(Run);
            mThread.IsBackground = true;
            mThread.Name = "sink " + mName;
            mThread.Start();
        }

        public void Stop()
        {
            mStop = true;
            mTrigger.Set();
            mThread.Join(10000);
            EnableWatcher(false);
        }

        public void Wake() { mTrigger.Set(); }

        public void RequestFullSync()
        {
            mFullRequested = true;
            mTrigger.Set();
        }

        public void SetFolders(string left, string right)
        {
            mLeft = left;
            mRight = right;
            EnableWatcher(mWatcherOn);
        }

        public void EnableWatcher(bool on)
        {
            lock (this)
            {
                mWatcherOn = on && !mStop;
                if (mWatchers != null)
                {
                    foreach (FileSystemWatcher w in mWatchers)
                    {
                        w.Dispose();
                    }
                    mWatchers = null;
                }
                if (mWatcherOn && Directory.Exists(mLeft) && Directory.Exists(mRight))
                {
                    mWatchers = new FileSystemWatcher[] { Watch(mLeft), Watch(mRight) };
                }
            }
        }

        private FileSystemWatcher Watch(string folder)
        {
            FileSystemWatcher w = new FileSystemWatcher(folder);
            w.IncludeSubdirectories = true;
            FileSystemEventHandler changed = delegate { mChanged = true; mTrigger.Set(); };
            w.Created += changed;
            w.Changed += changed;
            w.Renamed += delegate { mChanged = true; mTrigger.Set(); };
            w.EnableRaisingEvents = true;
            return w;
        }

        private void Run()
        {
            while (!mStop)
            {
                TimeSpan backOff = TimeSpan.Zero;
                try
                {
                    if (mEngine.Paused || mLowSpace)
                    {
                        SetStatus(StatusCode.STATUS_PAUSED);
                    }
                    else if (mFullRequested || mChanged || mDisconnected)
                    {
                        backOff = BackedOffUntil() - DateTime.Now;
                        if (backOff > TimeSpan.Zero)
                        {
                            // the user is busy at the computer: the work waits until the back-off time
                            SetStatus(StatusCode.STATUS_PENDING);
                        }
                        else
                        {
                            bool full = mFullRequested || mDisconnected;
                            mFullRequested = false;
                            mChanged = false;
                            Sync(full);
                        }
                    }
                }
                catch (Exception e)
                {
                    DBG.ERROR("Sync of " + mName + " failed: " + e);
                }
                mTrigger.WaitOne(backOff > TimeSpan.Zero ? (int)Math.Min(backOff.TotalMilliseconds, 60000) : (mDisconnected ? 5000 : 60000));
                // lets a burst of changes settle into one pass
                Thread.Sleep(300);
            }
        }

        private void Sync(bool full)
        {
            if (!Directory.Exists(mLeft) || !Directory.Exists(mRight))
            {
                if (!mDisconnected)
                {
                    mDisconnected = true;
                    Fire(ref OnNotifyDestinationStatus, new NotifyDestinationStatusEventArgs(NotifyDestinationStatusEventArgs.State.DISCONNECTED));
                    Fire(ref OnNotifyUser, new NotifyUserEventArgs(NotifyUserEventArgs.NotifyUserFlag.NotifyErrorAutoClear, mName,
                        (Directory.Exists(mLeft) ? mRight : mLeft) + " is not available. Syncing goes on when it is back.", null));
                }
                SetStatus(StatusCode.STATUS_PENDING | StatusCode.STATUS_WARNING);
                return;
            }
            if (mDisconnected)
            {
                mDisconnected = false;
                EnableWatcher(mWatcherOn);
                Fire(ref OnNotifyDestinationStatus, new NotifyDestinationStatusEventArgs(NotifyDestinationStatusEventArgs.State.CONNECTED));
            }
            else if (mWatchers == null && mWatcherOn)
            {
                EnableWatcher(true);
            }

            SetStatus(StatusCode.StatusVerifying);
            List<string[]> work = new List<string[]>();
            Scan(mLeft, mRight, work);
            Scan(mRight, mLeft, work);
            mQueue = work.Count;
            SyncPairStats stats = new SyncPairStats();
            if (full)
            {
                Fire(ref OnProcessingBegin, new ProcessingEventArgs(mLeft, ResultCode.ResultOk, ProcessingEventArgs.ActionTypes.AtSynchronized, new FileCopySyncInfo(FileCopySyncInfo.FCS_SyncTypes.SYNC_FULL, null)));
            }
            if (work.Count > 0)
            {
                SetStatus(StatusCode.STATUS_PENDING);
                SetStatus(StatusCode.STATUS_SYNCHRONIZING);
            }
            mWarnings = 0;
            foreach (string[] pair in work)
            {
                if (mStop || mEngine.Paused)
                {
                    mFullRequested = true;
                    break;
                }
                if (!Copy(pair[0], pair[1], stats))
                {
                    break;
                }
                mQueue--;
            }
            mQueue = 0;
            Count();
            if (full)
            {
                Fire(ref OnProcessingFinish, new ProcessingEventArgs(mLeft, ResultCode.ResultOk, ProcessingEventArgs.ActionTypes.AtSynchronized, new FileCopySyncInfo(FileCopySyncInfo.FCS_SyncTypes.SYNC_FULL, stats)));
            }
            SetStatus(mLowSpace ? StatusCode.STATUS_PAUSED : StatusCode.STATUS_WAITING);
        }

        /// <summary>Until when the client backs syncing off after the user's input (its file "BackedOff").</summary>
        private static DateTime BackedOffUntil()
        {
            long ticks;
            string file = ConfigManager.Instance.AppDataPath("BackedOff");
            return File.Exists(file) && long.TryParse(File.ReadAllText(file), out ticks) ? new DateTime(ticks) : DateTime.MinValue;
        }

        /// <summary>Adds each file of from that to lacks or holds older (2 s slack).</summary>
        private static void Scan(string from, string to, List<string[]> work)
        {
            foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(to, file.Substring(from.Length).TrimStart('\\', '/'));
                if (!File.Exists(target) || File.GetLastWriteTimeUtc(file) > File.GetLastWriteTimeUtc(target).AddSeconds(2))
                {
                    work.Add(new string[] { file, target });
                }
            }
        }

        /// <summary>Copies one file with its events; false when the destination is low on space.</summary>
        private bool Copy(string source, string target, SyncPairStats stats)
        {
            string dir = Path.GetDirectoryName(target);
            Directory.CreateDirectory(dir);
            if ((long)FreeSpace(dir) < mDenyLimit)
            {
                mLowSpace = true;
                mWarnings++;
                mErrors.Add((int)ErrorDefinitions.FileErrorResultCode.LowDiskSpace, source);
                Fire(ref OnProcessingFinish, new ProcessingEventArgs(source, ResultCode.SYNC_INCOMPLETE_LOW_SPACE, ProcessingEventArgs.ActionTypes.AtSynchronized, null));
                Fire(ref OnNotifyUser, new NotifyUserEventArgs(NotifyUserEventArgs.NotifyUserFlag.NotifyWarning, mName,
                    "Sync paused: " + dir + " has less than " + mDenyLimit + " bytes free.", null));
                return false;
            }
            Fire(ref OnProcessingBegin, new ProcessingEventArgs(source, ResultCode.ResultOk, ProcessingEventArgs.ActionTypes.AtSynchronized, null));
            try
            {
                using (FileStream from = new FileStream(source, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (FileStream to = new FileStream(target, FileMode.Create, FileAccess.Write))
                {
                    byte[] buffer = new byte[65536];
                    long done = 0;
                    int n, reported = -1;
                    while ((n = from.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        to.Write(buffer, 0, n);
                        done += n;
                        int percent = (int)(100 * done / Math.Max(1, from.Length));
                        if (percent / 10 != reported / 10)
                        {
                            reported = percent;
                            Fire(ref OnProcessingProgress, new ProcessingProgressEventArgs(source, percent));
                        }
                    }
                }
                File.SetLastWriteTimeUtc(target, File.GetLastWriteTimeUtc(source));
                mErrors.Remove(source);
                if (source.StartsWith(mLeft))
                {
                    stats.CopiedLeftToRight++;
                }
                else
                {
                    stats.CopiedRightToLeft++;
                }
                Fire(ref OnProcessingFinish, new ProcessingEventArgs(source, ResultCode.ResultOk, ProcessingEventArgs.ActionTypes.AtSynchronized, null));
            }
            catch (Exception e)
            {
                DBG.ERROR("Cannot copy " + source + ": " + e.Message);
                stats.Failed++;
                mErrors.Add((int)(e is UnauthorizedAccessException ? ErrorDefinitions.FileErrorResultCode.AccessDenied : ErrorDefinitions.FileErrorResultCode.CopyFailed), source);
                Fire(ref OnProcessingFinish, new ProcessingEventArgs(source, ResultCode.ResultCantProcess, ProcessingEventArgs.ActionTypes.AtSynchronized, null));
            }
            return true;
        }

        /// <summary>Free bytes of the drive (on Unix: the mount) holding a folder.</summary>
        private static ulong FreeSpace(string folder)
        {
            string full = Path.GetFullPath(folder);
            DriveInfo best = null;
            foreach (DriveInfo d in DriveInfo.GetDrives())
            {
                string root = d.RootDirectory.FullName;
                if (full.StartsWith(root, StringComparison.OrdinalIgnoreCase) && (best == null || root.Length > best.RootDirectory.FullName.Length))
                {
                    best = d;
                }
            }
            return best == null ? ulong.MaxValue : (ulong)best.AvailableFreeSpace;
        }

        private void Count()
        {
            if (mUpdateCounts && Directory.Exists(mRight))
            {
                string[] files = Directory.GetFiles(mRight, "*", SearchOption.AllDirectories);
                long used = 0;
                foreach (string f in files)
                {
                    used += new FileInfo(f).Length;
                }
                mBackedUp = files.Length;
                mUsed = used;
            }
        }

        private void SetStatus(StatusCode status)
        {
            if (status != mStatus)
            {
                mStatus = status;
                Fire(ref OnStatusChanged, new EngineControllerStatusChangedEventArgs(status));
            }
        }

        private void Fire<T>(ref T handlers, EventArgs args) where T : class
        {
            handlers = Program.Fire(handlers as Delegate, this, args) as T;
        }

        public Guid GetMessageSinkId() { return mId; }
        public string GetName() { return mName; }
        public string GetProviderType() { return ProviderType.Synchronize.ToString(); }
        public StatusCode GetStatus() { return mStatus; }
        public int GetBackedUpCount() { return mBackedUp; }
        public ulong GetUsedSpace() { return (ulong)mUsed; }
        public ulong GetFreeSpace() { return FreeSpace(mRight); }
        public bool CheckFTPDirExists() { return Directory.Exists(mRight); }
        public int GetFileErrorCount() { return mErrors.GetAll().Count; }
        public int GetFileWarningCount() { return mWarnings; }
        public string GetCurrentProgress() { return string.Empty; }
        public string PathToSettings() { return ConfigManager.Instance.PathToInstanceSettings(mId.ToString()); }

        public QueueStats GetPendingQueueStats()
        {
            QueueStats stats = new QueueStats();
            stats.count = mQueue;
            return stats;
        }

        public IProvider GetProvider()
        {
            Hashtable config = new Hashtable();
            config["InstanceID"] = mId.ToString();
            config["dest"] = mRight;
            return new ProviderInstance(config);
        }

        public void SetUpdateCounts(bool on)
        {
            mUpdateCounts = on;
            Count();
        }

        /// <summary>Goes on after the user settled the low space.</summary>
        public void Resume()
        {
            mLowSpace = false;
            RequestFullSync();
        }
    }
}
