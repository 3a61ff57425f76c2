/*
 * Passes the client's engine and plan commands straight through to a single ProxyEngineController,
 * and turns that controller's sink-added and sink-removed notifications into OnJobAdded and
 * OnJobDeleted. Both events run their handlers on thread-pool threads, so a subscriber that
 * updates controls has to marshal back to its own thread. RegisteredProviders stays null until
 * LoadRegisteredProviders has been called.
 */
using System;
using System.Collections;
using System.Threading;
using Galvilix.DataClad;
using Galvilix.DataClad.Providers;
using Galvilix.DataClad.Utility;
using Galvilix.Utility;
using Gartelix.Client.Classes;
using XMLSettings;

namespace Gartelix.Client
{
    /// <summary>
    /// The client's calls on the engine service (through ProxyEngineController) and the list of
    /// registered providers. Plans added or removed anywhere are raised as OnJobAdded/OnJobDeleted
    /// from the thread pool, so a window that waits on its own thread for the engine's AddJob or
    /// RemoveJob can still take the event.
    /// </summary>
    public class GartelixClientConfigFacade
    {
        /// <summary>
        /// This one controller carries every call below as well as both subscriptions made in the
        /// constructor.
        /// </summary>
        private ProxyEngineController mEngine = new ProxyEngineController();
        private Settings mRegisteredProviders;

        public event JobsChangedHandler OnJobAdded;
        public event JobsChangedHandler OnJobDeleted;

        public GartelixClientConfigFacade()
        {
            // Subscribing in the constructor means notifications reach the facade from the moment
            // it exists.
            mEngine.OnMessageSinkAdded += new MessageSinksChangedHandler(Engine_OnMessageSinkAdded);
            mEngine.OnMessageSinkRemoved += new MessageSinksChangedHandler(Engine_OnMessageSinkRemoved);
        }

        public ProxyEngineController GetEngineController()
        {
            return mEngine;
        }

        public StatusCode GetEngineStatus()
        {
            return mEngine.GetStatus();
        }

        public JobInfo[] EnumJobs(ProviderType type)
        {
            return mEngine.EnumJobs(type);
        }

        public void AddJob(Hashtable criteria, ProcessingRules rules)
        {
            // If criteria has no "task" key, Hashtable returns null and the log line simply ends
            // after the dash.
            DBG.INFO("GartelixClientConfigFacade::AddJob() - " + criteria["task"]);
            mEngine.AddJob(criteria, rules);
        }

        public void RemoveJob(Guid id) { mEngine.RemoveJob(id); }
        public void EnableWatcher(Guid id, bool enable) { mEngine.EnableWatcher(id, enable); }
        public void VerifyJob(Guid id, bool full) { mEngine.VerifyJob(id, full); }
        public void Verify() { mEngine.Verify(); }
        public void Pause() { mEngine.Pause(); }
        public void Resume() { mEngine.Resume(); }

        /// <summary>A drive that arrives may hold a plan's folder: the engine verifies its plans.</summary>
        public void HandleDeviceEvent(DeviceEventArgs args)
        {
            // Only an arrival starts a verification; a removal is ignored here.
            if (args.Event == DeviceEventArgs.EventType.DbtDeviceArrival)
            {
                mEngine.Verify();
            }
        }

        /// <summary>providers\RegisteredProviders.xml of the install folder.</summary>
        public Settings RegisteredProviders
        {
            get { return mRegisteredProviders; }
        }

        public void LoadRegisteredProviders()
        {
            // Each call builds a new Settings object that replaces the previous one.
            mRegisteredProviders = new Settings("", ConfigManager.Instance.PathToConfig(@"providers\RegisteredProviders.xml"));
        }

        private void Engine_OnMessageSinkAdded(object sender, MessageSinksChangedEventArgs args)
        {
            // The lookup by id also runs on the pool thread, not inside the engine's callback. If
            // the sink no longer resolves by then, controller is null and no event is raised.
            ThreadPool.QueueUserWorkItem(delegate
            {
                IMessageSinkController controller = mEngine.GetMessageSinkControllerById(args.MessageSinkId);
                if (controller != null && OnJobAdded != null)
                {
                    OnJobAdded(this, new JobsChangedEventArgs(new JobInfo(controller)));
                }
            });
        }

        private void Engine_OnMessageSinkRemoved(object sender, MessageSinksChangedEventArgs args)
        {
            // The removed sink is taken from sender rather than looked up by id. A sender that is
            // not an IMessageSinkController raises nothing.
            IMessageSinkController controller = sender as IMessageSinkController;
            if (controller != null)
            {
                // The delegate captures the controller found above, so the pool thread reports
                // that same object.
                ThreadPool.QueueUserWorkItem(delegate
                {
                    if (OnJobDeleted != null)
                    {
                        OnJobDeleted(this, new JobsChangedEventArgs(new JobInfo(controller)));
                    }
                });
            }
        }
    }
}
