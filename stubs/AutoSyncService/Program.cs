// Stand-in for the AutoSync engine service: serves the engine controller and one message sink per
// sync plan over .NET Remoting on 127.0.0.1 and syncs each plan's folders. It runs until the file
// <name>.stop appears beside it (the service-manager stand-in's Stop) and tells it runs by <name>.pid.
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Threading;
using Galvilix.DataClad;
using Galvilix.DataClad.Providers;
using Galvilix.Utility;
using Microsoft.Samples.Runtime.Remoting.Channels.Pipe;

namespace Gartelix.Server
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string basePath = Path.Combine(ConfigManager.Instance.InstallDir, Assembly.GetEntryAssembly().GetName().Name);
            DBG.AddListener("AutoSyncService.log");
            DBG.PrintHeader = true;
            EngineController engine = new EngineController();
            try
            {
                ChannelServices.RegisterChannel(new PipeChannel(EngineConnection.Port), false);
                engine.Start();
                RemotingServices.Marshal(engine, EngineConnection.EngineUri, typeof(IEngineController));
            }
            catch (Exception e)
            {
                DBG.ERROR("AutoSyncService cannot start: " + e);
                Console.Error.WriteLine(e.Message);
                return 1;
            }
            File.WriteAllText(basePath + ".pid", Process.GetCurrentProcess().Id.ToString());
            DBG.INFO("AutoSyncService serving on 127.0.0.1:" + EngineConnection.Port);
            while (!File.Exists(basePath + ".stop"))
            {
                Thread.Sleep(250);
            }
            engine.Shutdown();
            DBG.INFO("AutoSyncService stopped");
            File.Delete(basePath + ".pid");
            File.Delete(basePath + ".stop");
            return 0;
        }

        /// <summary>
        /// Calls each subscriber; gives the handlers without those that failed (gone clients).
        /// </summary>
        public static Delegate Fire(Delegate handlers, object sender, EventArgs args)
        {
            if (handlers == null)
            {
                return null;
            }
            foreach (Delegate d in handlers.GetInvocationList())
            {
                try
                {
                    d.DynamicInvoke(sender, args);
                }
                catch (Exception e)
                {
                    DBG.WARNING("Dropping a subscriber: " + e.GetBaseException().Message);
                    handlers = Delegate.Remove(handlers, d);
                }
            }
            return handlers;
        }
    }
}
