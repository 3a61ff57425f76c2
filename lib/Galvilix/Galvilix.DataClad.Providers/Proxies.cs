/*
 * Connects this process to the engine service over .NET remoting and wraps the remote objects in
 * local proxies. EngineConnection registers the client channel once and hands out the remote
 * IEngineController. ProxyEngineController connects lazily, caches one ProxyMessageSinkController
 * per sink id, and drops both the connection and the cache when GetStatus fails, so the next use
 * reconnects. Nested MarshalByRefObject relays receive the remote events and re-raise them through
 * EngineConnection.Fire with the local proxy as sender.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Runtime.Remoting.Channels;
using Galvilix.DataClad.Utility;
using Galvilix.Utility;
using Microsoft.Samples.Runtime.Remoting.Channels.Pipe;

namespace Galvilix.DataClad.Providers
{
    /// <summary>
    /// Where the engine service serves: 127.0.0.1, port from the setting
    /// "Gartelix.Server.RemotingPort" (default 47615), object "EngineController".
    /// </summary>
    public static class EngineConnection
    {
        public const string EngineUri = "EngineController";
        /// <summary>
        /// Guarded by the lock in RegisterChannel, so concurrent first calls register only one
        /// channel.
        /// </summary>
        private static bool mRegistered;

        public static int Port
        {
            get
            {
                string port = ConfigurationManager.AppSettings["Gartelix.Server.RemotingPort"];
                // A missing or empty setting gives the default. Any other text must be an integer,
                // or int.Parse throws on every access.
                return String.IsNullOrEmpty(port) ? 47615 : int.Parse(port);
            }
        }

        /// <summary>Registers the client channel (it also takes the engine's callbacks) once.</summary>
        public static void RegisterChannel()
        {
            lock (typeof(EngineConnection))
            {
                if (!mRegistered)
                {
                    ChannelServices.RegisterChannel(new PipeChannel(0), false);
                    mRegistered = true;
                }
            }
        }

        public static IEngineController GetEngine()
        {
            // The channel is registered before the proxy is made, so the remote side can later
            // call back into this process's relays.
            RegisterChannel();
            // Activator.GetObject only builds a proxy and contacts nothing. An unreachable service
            // shows up at the first call on it, as in GetStatus.
            return (IEngineController)Activator.GetObject(typeof(IEngineController), "tcp://127.0.0.1:" + Port + "/" + EngineUri);
        }

        /// <summary>Calls each handler on its own, so one failing handler stops no other.</summary>
        internal static void Fire(Delegate handlers, params object[] args)
        {
            if (handlers == null)
            {
                return;
            }
            foreach (Delegate d in handlers.GetInvocationList())
            {
                try
                {
                    d.DynamicInvoke(args);
                }
                catch (Exception e)
                {
                    // DynamicInvoke wraps a handler's exception in a TargetInvocationException, so
                    // the logged text shows that wrapper with the handler's exception inside it.
                    DBG.ERROR("Engine event handler failed: " + e);
                }
            }
        }
    }

    /// <summary>
    /// The client's view of the engine service: connects on first use, wraps each served sink in
    /// one ProxyMessageSinkController and raises the engine's events here.
    /// </summary>
    public class ProxyEngineController
    {
        /// <summary>
        /// Null until first use and again after a failed GetStatus; it is read and written only
        /// under the mSinks lock.
        /// </summary>
        private IEngineController mEngine;
        private Relay mRelay;
        /// <summary>
        /// One proxy per sink id, so every enumeration returns the same object with its HUD tasks
        /// and event subscriptions. Its lock also guards mEngine.
        /// </summary>
        private Dictionary<Guid, ProxyMessageSinkController> mSinks = new Dictionary<Guid, ProxyMessageSinkController>();

        // Mono's remoting can fail to unmarshal one sink that two threads receive at once
        private static object mUnmarshal = new object();

        public event MessageSinksChangedHandler OnMessageSinkAdded;

        /// <summary>Raised with the removed sink's proxy as sender.</summary>
        public event MessageSinksChangedHandler OnMessageSinkRemoved;

        public ProxyEngineController()
        {
            // The relay is made once and reused on every reconnect, so its handlers subscribe
            // again to each new engine.
            mRelay = new Relay(this);
        }

        private IEngineController Engine
        {
            get
            {
                lock (mSinks)
                {
                    if (mEngine == null)
                    {
                        // Only a fully subscribed engine is stored. If GetEngine or a subscription
                        // throws, mEngine stays null and the next access tries again.
                        IEngineController engine = EngineConnection.GetEngine();
                        engine.OnMessageSinkAdded += new MessageSinksChangedHandler(mRelay.Added);
                        engine.OnMessageSinkRemoved += new MessageSinksChangedHandler(mRelay.Removed);
                        mEngine = engine;
                    }
                    return mEngine;
                }
            }
        }

        /// <summary>StatusNotRunning while the service cannot be reached.</summary>
        public StatusCode GetStatus()
        {
            try
            {
                return Engine.GetStatus();
            }
            catch (Exception e)
            {
                DBG.VERBOSE("Engine not reachable: " + e.Message);
                // Forgets the connection and every cached proxy, so the next call reconnects and
                // wraps the sinks anew instead of reusing proxies bound to the lost service.
                lock (mSinks)
                {
                    mEngine = null;
                    mSinks.Clear();
                }
                return StatusCode.StatusNotRunning;
            }
        }

        private ProxyMessageSinkController Wrap(IMessageSinkController sink)
        {
            if (sink == null)
            {
                // Null passes through, so an unknown id gives null from
                // GetMessageSinkControllerById.
                return null;
            }
            // The id is fetched from the sink before taking the lock, so this remote call never
            // runs while mSinks is held.
            Guid id = sink.GetMessageSinkId();
            lock (mSinks)
            {
                ProxyMessageSinkController proxy;
                // A sink seen before gets its existing proxy, and the new remote reference is
                // dropped; the proxy keeps the reference it was built with.
                if (!mSinks.TryGetValue(id, out proxy))
                {
                    proxy = new ProxyMessageSinkController(sink);
                    mSinks[id] = proxy;
                }
                return proxy;
            }
        }

        public IMessageSinkController[] EnumMessageSinkControllers()
        {
            IMessageSinkController[] sinks;
            // Only the remote call that returns the sinks is serialized. Wrapping happens after
            // the lock is released.
            lock (mUnmarshal)
            {
                sinks = Engine.EnumMessageSinkControllers();
            }
            IMessageSinkController[] proxies = new IMessageSinkController[sinks.Length];
            for (int i = 0; i < sinks.Length; i++)
            {
                proxies[i] = Wrap(sinks[i]);
            }
            return proxies;
        }

        public IMessageSinkController GetMessageSinkControllerById(Guid id)
        {
            lock (mUnmarshal)
            {
                // Here Wrap runs inside mUnmarshal, and Engine and Wrap take mSinks while it is
                // held, so the lock order is mUnmarshal, then mSinks.
                return Wrap(Engine.GetMessageSinkControllerById(id));
            }
        }

        /// <summary>The plans of a kind (a sync plan is also a LocalFileSystem plan).</summary>
        public JobInfo[] EnumJobs(ProviderType type)
        {
            ArrayList jobs = new ArrayList();
            foreach (IMessageSinkController c in EnumMessageSinkControllers())
            {
                // The provider type arrives as an enum name. Enum.Parse also accepts a comma list
                // of flag names and throws on an unknown name.
                ProviderType t = (ProviderType)Enum.Parse(typeof(ProviderType), c.GetProviderType());
                // Every bit of the requested type must be set in the plan's type. A single-bit
                // request also matches plans of a combined type, a combined request matches only
                // plans that carry all its bits, and a zero type matches every plan.
                if ((t & type) == type)
                {
                    jobs.Add(new JobInfo(c));
                }
            }
            return (JobInfo[])jobs.ToArray(typeof(JobInfo));
        }

        /// <summary>Adds a plan from the wizard's criteria and rules; gives its id.</summary>
        public Guid AddJob(Hashtable criteria, ProcessingRules rules)
        {
            // The rules travel to the service in their XML form, and the criteria table as it is.
            return Engine.AddJob(criteria, rules.GetXml());
        }

        /// <summary>
        /// These pass straight through to the service; a lost connection surfaces as the remoting
        /// call's exception, without the reset that GetStatus does.
        /// </summary>
        public void RemoveJob(Guid id) { Engine.RemoveJob(id); }
        public void ConfigMessageSink(Guid id) { Engine.ConfigMessageSink(id); }
        public void EnableWatcher(Guid id, bool enable) { Engine.EnableWatcher(id, enable); }
        public void VerifyJob(Guid id, bool full) { Engine.VerifyJob(id, full); }
        public void Verify() { Engine.Verify(); }
        public void Pause() { Engine.Pause(); }
        public void Resume() { Engine.Resume(); }

        /// <summary>Takes the engine's calls back into this process.</summary>
        public class Relay : MarshalByRefObject
        {
            private ProxyEngineController mOwner;

            public Relay(ProxyEngineController owner)
            {
                mOwner = owner;
            }

            public override object InitializeLifetimeService()
            {
                // A null lease never expires, so the service can keep calling this relay for the
                // life of the process.
                return null;
            }

            public void Added(object sender, MessageSinksChangedEventArgs args)
            {
                // The owner replaces the remote sender, so handlers get the local
                // ProxyEngineController.
                EngineConnection.Fire(mOwner.OnMessageSinkAdded, mOwner, args);
            }

            public void Removed(object sender, MessageSinksChangedEventArgs args)
            {
                ProxyMessageSinkController proxy;
                lock (mOwner.mSinks)
                {
                    // Dropping the entry means a later sink with the same id gets a fresh proxy.
                    // For an id that was never wrapped, proxy stays null and handlers get a null
                    // sender.
                    if (mOwner.mSinks.TryGetValue(args.MessageSinkId, out proxy))
                    {
                        mOwner.mSinks.Remove(args.MessageSinkId);
                    }
                }
                // Raised after the lock is released, so handlers run without mSinks held.
                EngineConnection.Fire(mOwner.OnMessageSinkRemoved, proxy, args);
            }
        }
    }

    /// <summary>
    /// The client's side of one plan's sink: forwards the calls, re-raises the sink's events with
    /// itself as sender, and keeps the plan's user-intervention tasks (HUD). A low-space finish
    /// adds an out-of-space task, which adds HUD.USERINTERVENTION to the status.
    /// </summary>
    public class ProxyMessageSinkController : IMessageSinkController
    {
        private IMessageSinkController mSink;
        private Guid mId;
        private string mName;
        /// <summary>
        /// Local to this proxy. Because the engine proxy reuses one proxy per sink id, the tasks
        /// persist across enumerations until the engine connection is reset.
        /// </summary>
        private HUD mHUD = new HUD();
        private Relay mRelay;

        public event ProcessingEventHandler OnProcessingBegin;
        public event ProcessingProgressEventHandler OnProcessingProgress;
        public event ProcessingEventHandler OnProcessingFinish;
        public event EngineControllerStatusChangedHandler OnStatusChanged;
        public event MessageSinkControllerNotifyDestinationStatusHandler OnNotifyDestinationStatus;
        public event MessageSinkControllerNotifyUserHandler OnNotifyUser;
        public event QueueChangedEventHandler OnPendingQueueChanged;

        public ProxyMessageSinkController(IMessageSinkController sink)
        {
            mSink = sink;
            // The id and name are read once here, so GetMessageSinkId and GetName answer without a
            // remote call.
            mId = sink.GetMessageSinkId();
            mName = sink.GetName();
            // Each event is wired to the relay, not to this object, because only a
            // MarshalByRefObject can be called back across the channel.
            mRelay = new Relay(this);
            sink.OnProcessingBegin += new ProcessingEventHandler(mRelay.Begin);
            sink.OnProcessingProgress += new ProcessingProgressEventHandler(mRelay.Progress);
            sink.OnProcessingFinish += new ProcessingEventHandler(mRelay.Finish);
            sink.OnStatusChanged += new EngineControllerStatusChangedHandler(mRelay.StatusChanged);
            sink.OnNotifyDestinationStatus += new MessageSinkControllerNotifyDestinationStatusHandler(mRelay.DestinationStatus);
            sink.OnNotifyUser += new MessageSinkControllerNotifyUserHandler(mRelay.NotifyUser);
        }

        public HUD HUD
        {
            get { return mHUD; }
        }

        public Guid GetMessageSinkId() { return mId; }
        public string GetName() { return mName; }
        public string GetProviderType() { return mSink.GetProviderType(); }
        public IProvider GetProvider() { return mSink.GetProvider(); }
        public void SetUpdateCounts(bool on) { mSink.SetUpdateCounts(on); }
        public int GetBackedUpCount() { return mSink.GetBackedUpCount(); }
        public ulong GetUsedSpace() { return mSink.GetUsedSpace(); }
        public ulong GetFreeSpace() { return mSink.GetFreeSpace(); }
        public bool CheckFTPDirExists() { return mSink.CheckFTPDirExists(); }
        public QueueStats GetPendingQueueStats() { return mSink.GetPendingQueueStats(); }
        public int GetFileErrorCount() { return mSink.GetFileErrorCount(); }
        public int GetFileWarningCount() { return mSink.GetFileWarningCount(); }
        public string GetCurrentProgress() { return mSink.GetCurrentProgress(); }
        public void Resume() { mSink.Resume(); }

        public StatusCode GetStatus()
        {
            StatusCode status = mSink.GetStatus();
            // Example: a sink reporting a plain running status with one pending task gives that
            // status with the USERINTERVENTION bit added. With no tasks, the sink's status passes
            // through unchanged.
            return mHUD.GetUserInterventionTasks().Length > 0 ? status | HUD.USERINTERVENTION : status;
        }

        /// <summary>The plan's instance settings file, the same as ConfigManager.PathToInstanceSettings.</summary>
        public string PathToSettings()
        {
            return ConfigManager.Instance.PathToInstanceSettings(mId.ToString());
        }

        /// <summary>Takes the sink's calls back into this process.</summary>
        public class Relay : MarshalByRefObject
        {
            private ProxyMessageSinkController mOwner;

            public Relay(ProxyMessageSinkController owner)
            {
                mOwner = owner;
            }

            public override object InitializeLifetimeService()
            {
                return null;
            }

            public void Begin(object sender, ProcessingEventArgs args)
            {
                EngineConnection.Fire(mOwner.OnProcessingBegin, mOwner, args);
            }

            public void Progress(object sender, ProcessingProgressEventArgs args)
            {
                EngineConnection.Fire(mOwner.OnProcessingProgress, mOwner, args);
            }

            public void Finish(object sender, ProcessingEventArgs args)
            {
                // Adds the task only while none is pending, so repeated low-space finishes leave a
                // single task. The task is in place before the handlers run, so they already see
                // the raised status.
                if (args.Result == ResultCode.SYNC_INCOMPLETE_LOW_SPACE && mOwner.mHUD.GetUserInterventionTasks().Length == 0)
                {
                    mOwner.mHUD.AddUserInterventionTask(new OutOfSpaceUserInterventionTask());
                }
                EngineConnection.Fire(mOwner.OnProcessingFinish, mOwner, args);
            }

            public void StatusChanged(object sender, EngineControllerStatusChangedEventArgs args)
            {
                EngineConnection.Fire(mOwner.OnStatusChanged, mOwner, args);
            }

            public void DestinationStatus(object sender, NotifyDestinationStatusEventArgs args)
            {
                EngineConnection.Fire(mOwner.OnNotifyDestinationStatus, mOwner, args);
            }

            public void NotifyUser(object sender, NotifyUserEventArgs args)
            {
                EngineConnection.Fire(mOwner.OnNotifyUser, mOwner, args);
            }
        }
    }
}
