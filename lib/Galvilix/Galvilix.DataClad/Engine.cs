/*
 * Defines what the engine service and its client share: the result and drive enums, the event
 * argument classes and delegates that sinks raise, the controller interfaces, and small value
 * holders. IEngineController gives access to the per-plan IMessageSinkController objects and the
 * client wraps each one in a JobInfo. The event argument classes marked Serializable can be copied
 * by value when passed across a serialization boundary. Every argument class only carries values
 * fixed in its constructor.
 */
using System;
using System.Collections;
using Galvilix.DataClad.Providers;
using Galvilix.DataClad.Utility;

namespace Galvilix.DataClad
{
    /// <summary>
    /// A per-file result; the values are distinct, one per outcome.
    /// </summary>
    public enum ResultCode
    {
        ResultOk = 0,
        ResultCantProcess = 1,
        SYNC_INCOMPLETE_LOW_SPACE = 2
    }

    public enum MDriveType
    {
        FIXED_DISK = 0,
        FDA_DRIVE = 1,
        DEDICATED_DRIVE = 2,
        FTP_FOLDER = 3
    }

    /// <summary>
    /// Describes one file at begin or finish: ActionType tells whether it was sent or synchronized,
    /// and Result tells how it ended.
    /// </summary>
    [Serializable]
    public class ProcessingEventArgs : EventArgs
    {
        public enum ActionTypes
        {
            AtSent,
            AtSynchronized
        }

        private string mFile;
        private ResultCode mResult;
        private ActionTypes mActionType;
        /// <summary>
        /// Has no property; it is read through GetAttachObject and typed as object, so callers cast
        /// it.
        /// </summary>
        private object mAttachObject;

        public ProcessingEventArgs(string file, ResultCode result, ActionTypes actionType, object attachObject)
        {
            mFile = file;
            mResult = result;
            mActionType = actionType;
            mAttachObject = attachObject;
        }

        public string File { get { return mFile; } }
        public ResultCode Result { get { return mResult; } }
        public ActionTypes ActionType { get { return mActionType; } }

        /// <summary>A FileCopySyncInfo for a full sync's begin and finish, else null.</summary>
        public object GetAttachObject()
        {
            return mAttachObject;
        }
    }

    [Serializable]
    public class ProcessingProgressEventArgs : EventArgs
    {
        private string mFile;
        private int mProgress;

        public ProcessingProgressEventArgs(string file, int progress)
        {
            mFile = file;
            mProgress = progress;
        }

        public string File { get { return mFile; } }

        /// <summary>0..100</summary>
        public int Progress { get { return mProgress; } }
    }

    [Serializable]
    public class EngineControllerStatusChangedEventArgs : EventArgs
    {
        private StatusCode mStatus;

        public EngineControllerStatusChangedEventArgs(StatusCode status)
        {
            mStatus = status;
        }

        public StatusCode Status { get { return mStatus; } }
    }

    [Serializable]
    public class NotifyDestinationStatusEventArgs : EventArgs
    {
        public enum State
        {
            CONNECTED,
            DISCONNECTED
        }

        private State mStatus;

        public NotifyDestinationStatusEventArgs(State status)
        {
            mStatus = status;
        }

        public State Status { get { return mStatus; } }
    }

    [Serializable]
    public class NotifyUserEventArgs : EventArgs
    {
        public enum NotifyUserFlag
        {
            NotifyInfo,
            NotifyWarning,
            NotifyError,
            NotifyErrorAutoClear
        }

        private NotifyUserFlag mFlag;
        private string mCaption;
        private string mMessage;
        private string mUrl;

        public NotifyUserEventArgs(NotifyUserFlag flag, string caption, string message, string url)
        {
            mFlag = flag;
            mCaption = caption;
            mMessage = message;
            // Null is replaced here once, so the Url getter needs no check.
            mUrl = (url != null) ? url : string.Empty;
        }

        public NotifyUserFlag Flag { get { return mFlag; } }
        public string Caption { get { return mCaption; } }
        public string Message { get { return mMessage; } }

        /// <summary>Never null; empty when there is no page to open.</summary>
        public string Url { get { return mUrl; } }
    }

    [Serializable]
    public class MessageSinksChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Carries only the id of the sink that was added or removed, not the controller itself.
        /// </summary>
        private Guid mMessageSinkId;

        public MessageSinksChangedEventArgs(Guid messageSinkId)
        {
            mMessageSinkId = messageSinkId;
        }

        public Guid MessageSinkId { get { return mMessageSinkId; } }
    }

    /// <summary>
    /// Unlike the classes above it has no Serializable attribute. It holds a JobInfo together with
    /// that job's live controller reference.
    /// </summary>
    public class JobsChangedEventArgs : EventArgs
    {
        private JobInfo mJob;

        public JobsChangedEventArgs(JobInfo job)
        {
            mJob = job;
        }

        public JobInfo Job { get { return mJob; } }
    }

    /// <summary>
    /// Each event kind gets its own delegate taking the sender and that kind's argument class.
    /// </summary>
    public delegate void ProcessingEventHandler(object sender, ProcessingEventArgs args);
    public delegate void ProcessingProgressEventHandler(object sender, ProcessingProgressEventArgs args);
    public delegate void EngineControllerStatusChangedHandler(object sender, EngineControllerStatusChangedEventArgs args);
    public delegate void MessageSinkControllerNotifyDestinationStatusHandler(object sender, NotifyDestinationStatusEventArgs e);
    public delegate void MessageSinkControllerNotifyUserHandler(object sender, NotifyUserEventArgs args);
    public delegate void MessageSinksChangedHandler(object sender, MessageSinksChangedEventArgs args);
    public delegate void JobsChangedHandler(object sender, JobsChangedEventArgs args);
    /// <summary>
    /// Takes plain EventArgs, so a subscriber learns only that the queue changed and has to call
    /// GetPendingQueueStats for the numbers.
    /// </summary>
    public delegate void QueueChangedEventHandler(object sender, EventArgs args);

    [Serializable]
    public struct QueueStats
    {
        public long count;
    }

    /// <summary>File and byte totals of a folder tree.</summary>
    public class FSTally2Info
    {
        private long mTotalFiles;
        private long mTotalBytes;

        /// <summary>
        /// Sets the starting totals; both properties can also be overwritten directly.
        /// </summary>
        public FSTally2Info(long files, long bytes)
        {
            mTotalFiles = files;
            mTotalBytes = bytes;
        }

        public long TotalFiles
        {
            get { return mTotalFiles; }
            set { mTotalFiles = value; }
        }

        public long TotalBytes
        {
            get { return mTotalBytes; }
            set { mTotalBytes = value; }
        }

        /// <summary>
        /// Adds to both totals at once. Starting from 10 files and 4096 bytes, Add(2, 100) gives 12
        /// files and 4196 bytes.
        /// </summary>
        public void Add(long files, long bytes)
        {
            mTotalFiles += files;
            mTotalBytes += bytes;
        }
    }

    /// <summary>
    /// One sync plan's controller (message sink). The engine service serves one per plan; the
    /// client wraps each in a ProxyMessageSinkController. Events come on a sink thread.
    /// </summary>
    public interface IMessageSinkController
    {
        /// <summary>
        /// Because handlers run on the sink's thread, a Windows Forms handler has to marshal to the
        /// UI thread before touching controls.
        /// </summary>
        event ProcessingEventHandler OnProcessingBegin;
        event ProcessingProgressEventHandler OnProcessingProgress;
        event ProcessingEventHandler OnProcessingFinish;
        event EngineControllerStatusChangedHandler OnStatusChanged;
        event MessageSinkControllerNotifyDestinationStatusHandler OnNotifyDestinationStatus;
        event MessageSinkControllerNotifyUserHandler OnNotifyUser;
        event QueueChangedEventHandler OnPendingQueueChanged;

        Guid GetMessageSinkId();
        string GetName();
        string GetProviderType();
        IProvider GetProvider();
        StatusCode GetStatus();
        void SetUpdateCounts(bool on);
        int GetBackedUpCount();
        ulong GetUsedSpace();
        ulong GetFreeSpace();
        bool CheckFTPDirExists();
        QueueStats GetPendingQueueStats();
        int GetFileErrorCount();
        int GetFileWarningCount();
        string GetCurrentProgress();
        void Resume();
        string PathToSettings();
    }

    /// <summary>
    /// The engine as the service serves it. Rules travel as ProcessingRules XML.
    /// </summary>
    public interface IEngineController
    {
        event MessageSinksChangedHandler OnMessageSinkAdded;
        event MessageSinksChangedHandler OnMessageSinkRemoved;

        StatusCode GetStatus();
        IMessageSinkController[] EnumMessageSinkControllers();
        IMessageSinkController GetMessageSinkControllerById(Guid id);
        Guid AddJob(Hashtable criteria, string rulesXml);
        void RemoveJob(Guid id);
        void ConfigMessageSink(Guid id);
        void EnableWatcher(Guid id, bool enable);
        void VerifyJob(Guid id, bool full);
        void Verify();
        void Pause();
        void Resume();
    }

    /// <summary>
    /// A sync plan as the client lists it; Id is its sink's id.
    /// </summary>
    public class JobInfo
    {
        private IMessageSinkController mController;
        private Guid mId;
        private string mName;

        /// <summary>
        /// The id and name are read from the controller once, here. Name keeps that value even if
        /// GetName later answers differently, while Controller stays the live object. A null
        /// controller throws NullReferenceException.
        /// </summary>
        public JobInfo(IMessageSinkController controller)
        {
            mController = controller;
            mId = controller.GetMessageSinkId();
            mName = controller.GetName();
        }

        public Guid Id { get { return mId; } }
        public string Name { get { return mName; } }
        public IMessageSinkController Controller { get { return mController; } }
    }
}
