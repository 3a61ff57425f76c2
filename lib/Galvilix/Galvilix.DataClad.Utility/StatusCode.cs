using System;
using System.Text;

namespace Galvilix.DataClad.Utility
{
    /// <summary>
    /// Engine and sink status. The low bits hold one state (one bit each, in rising order of
    /// activity, so the largest of two states is the busier one); the higher bits are flags. The
    /// tray (Status*), the main window (engine: Ready, Paused, ...) and the plan panels
    /// (STATUS_*) name the same values.
    /// </summary>
    [Flags]
    public enum StatusCode
    {
        StatusNotRunning = 0x0001,
        StatusIdle = 0x0002,
        StatusPaused = 0x0004,
        StatusPending = 0x0008,
        StatusVerifying = 0x0010,
        StatusProgress = 0x0020,
        StatusShutdown = 0x0040,
        SystemSuspended = 0x0080,
        SystemStarting = 0x0100,
        StatusGlobalCode = 0x01FF,
        // detail bits of a busy sink; this engine sets none, so busy states compare exactly
        StatusWorking = 0x0600,
        STATUS_WARNING = 0x1000,
        // 0x2000: HUD.USERINTERVENTION
        STATUS_WARNING_MASK = 0x3000,
        StatusError = 0x4000,

        NotReady = StatusNotRunning,
        Ready = StatusIdle,
        Paused = StatusPaused,
        NotStable = StatusProgress,
        Stable_Mask = StatusGlobalCode,

        STATUS_STOPPED = StatusNotRunning,
        STATUS_WAITING = StatusIdle,
        STATUS_PAUSED = StatusPaused,
        STATUS_PENDING = StatusPending,
        STATUS_SYNCHRONIZING = StatusProgress,
        STATUS_MASK = StatusGlobalCode
    }

    public static class StatusCodeFormatter
    {
        /// <summary>
        /// The state as the user reads it; with withWarnings a set warning flag adds its line.
        /// </summary>
        public static string ToFriendlyString(StatusCode status, bool withWarnings)
        {
            string text;
            switch (status & StatusCode.StatusGlobalCode)
            {
                case StatusCode.StatusNotRunning: text = "Stopped"; break;
                case StatusCode.StatusIdle: text = "Up to date, waiting for changes"; break;
                case StatusCode.StatusPaused: text = "Paused"; break;
                case StatusCode.StatusPending: text = "Files waiting to be synchronized"; break;
                case StatusCode.StatusVerifying: text = "Scanning"; break;
                case StatusCode.StatusProgress: text = "Synchronizing"; break;
                case StatusCode.StatusShutdown: text = "Shutting down"; break;
                case StatusCode.SystemSuspended: text = "Suspended"; break;
                case StatusCode.SystemStarting: text = "Starting"; break;
                default: text = ""; break;
            }
            if (withWarnings && (status & StatusCode.STATUS_WARNING) != 0)
            {
                text += "\nA folder of this plan is not available";
            }
            return text;
        }
    }

    /// <summary>
    /// The attachment of a full sync's begin and finish events; the finish carries SyncPairStats.
    /// </summary>
    [Serializable]
    public class FileCopySyncInfo
    {
        public enum FCS_SyncTypes
        {
            SYNC_FULL = 0,
            FST_SyncJobFinhished = SYNC_FULL
        }

        private FCS_SyncTypes mSyncType;
        private object mAttachObject;

        public FileCopySyncInfo(FCS_SyncTypes syncType, object attachObject)
        {
            mSyncType = syncType;
            mAttachObject = attachObject;
        }

        public FCS_SyncTypes SyncType
        {
            get { return mSyncType; }
        }

        public object GetAttachObject()
        {
            return mAttachObject;
        }
    }

    /// <summary>
    /// Totals of one pass over a sync pair.
    /// </summary>
    [Serializable]
    public class SyncPairStats
    {
        public int CopiedLeftToRight;
        public int CopiedRightToLeft;
        public int Failed;

        public StringBuilder ToStringBuilder()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("{0} file(s) copied to the right folder, {1} to the left folder", CopiedLeftToRight, CopiedRightToLeft);
            if (Failed > 0)
            {
                sb.AppendFormat(", {0} failed", Failed);
            }
            return sb;
        }
    }
}
