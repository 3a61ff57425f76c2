/*
 * Runs the example dashboard host in an AppDomain of its own and gives tests a client proxy to it
 * over loopback TCP, plus an observer that records the host's callbacks. The first read of Server
 * writes the default inventory and a config file, creates the domain with that config, publishes
 * the host there, registers a client channel and caches the proxy. Every later call reuses that
 * one host. Tests change the disks by rewriting the inventory file with Inventory. The host picks
 * changes up on its own timer, so tests poll with Wait or Observer.Got rather than checking at
 * once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Serialization.Formatters;
using System.Threading;
using Gartelix.Dashboard.Remote;
using Gartelix.Dashboard.Remote.Domain_Model;
using Gartelix.Dashboard.Remote.Example;

namespace Gartelix.Tests.Dashboard
{
    /// <summary>
    /// The example host's Publish in an AppDomain of its own (its config: test inventory, 1 s disk
    /// timer, no LED timer tick), reached as a client over loopback TCP.
    /// </summary>
    internal static class Host
    {
        internal static readonly string Dir = Path.GetDirectoryName(typeof(Host).Assembly.Location);
        internal static AppDomain Domain;
        private static IRemoteServer mServer;

        internal static string Drive(int n) { return @"\\.\PHYSICALDRIVE" + n; }

        /// <summary>A USB disk of 1000 bytes with one volume.</summary>
        internal static string Disk(int n, char letter, int free)
        {
            // Every disk has Size 1000, so free space reads directly as a fill level: free 900
            // means 10 % used, and free 100 means 90 % used.
            return string.Format("<Win32_DiskDrive Name='{0}' DeviceID='{0}' PNPDeviceID='USB\\{1}' InterfaceType='USB' Size='1000' ProductID='GX{1}' CapacityLed='1' SpinDown='900'>" +
                "<Win32_DiskPartition DeviceID='P{1}'><Win32_LogicalDisk DeviceID='{2}:' Name='{2}:' Size='1000' FreeSpace='{3}'/></Win32_DiskPartition></Win32_DiskDrive>", Drive(n), n, letter, free);
        }

        /// <summary>Disks 1-4 filled 10, 40, 60, 90 %, disk 6 with the given free space, plus extras.</summary>
        internal static void Inventory(int free6 = 900, params string[] extra)
        {
            File.WriteAllText(Path.Combine(Dir, "dashboard-tests.xml"), "<Inventory>" + Disk(1, 'E', 900) + Disk(2, 'F', 600) +
                Disk(3, 'G', 400) + Disk(4, 'H', 100) + Disk(6, 'J', free6) + string.Concat(extra) + "</Inventory>");
        }

        internal static IRemoteServer Server
        {
            get
            {
                // Dir is a static readonly string, so it serves as one shared lock object;
                // concurrent first reads therefore build only one domain and one channel.
                lock (Dir)
                {
                    if (mServer != null) return mServer;
                    // The inventory must exist before the host starts, because the config names it
                    // as the DeviceInventory the host reads.
                    Inventory();
                    string config = Path.Combine(Dir, "GartelixDashboardTests.config");
                    int port = Suite.FreePort();
                    File.WriteAllText(config, "<configuration><appSettings><add key='RemotingPort' value='" + port + "'/><add key='DiskUpdateTime' value='1'/>" +
                        "<add key='LedUpdateTime' value='3600'/><add key='DeviceInventory' value='dashboard-tests.xml'/></appSettings></configuration>");
                    Domain = AppDomain.CreateDomain("DashboardHost", null, new AppDomainSetup { ApplicationBase = Dir, ConfigurationFile = config });
                    Domain.DoCallBack(Publish);
                    IDictionary props = new Hashtable();
                    props["port"] = 0;
                    props["bindTo"] = props["machineName"] = "127.0.0.1";
                    // The server formatter with TypeFilterLevel.Full lets this side take the
                    // host's calls back into Observer instances. Passing false skips channel
                    // security.
                    ChannelServices.RegisterChannel(new TcpChannel(props, new BinaryClientFormatterSinkProvider(),
                        new BinaryServerFormatterSinkProvider { TypeFilterLevel = TypeFilterLevel.Full }), false);
                    // GetObject only builds a proxy without contacting the host, so a failed
                    // Publish shows up on the first remote call, not here.
                    return mServer = (IRemoteServer)Activator.GetObject(typeof(IRemoteServer), "tcp://127.0.0.1:" + port + "/" + DashboardHost.OBJECT_URI);
                }
            }
        }

        /// <summary>
        /// DoCallBack runs this static method inside the new domain, so the host's objects live
        /// there rather than in the test domain.
        /// </summary>
        private static void Publish() { DashboardHost.Publish(); }

        /// <summary>
        /// Returns null when no drive has that ID, because List.Find gives the default value.
        /// </summary>
        internal static DiskInfo Find(string id) { return Server.GetAllExternalDrives().Find(d => d.ID == id); }

        internal static bool Wait(Func<bool> condition)
        {
            // Polls at most 100 times, 200 ms apart, so it gives up after about 20 s. The final
            // call reports the condition's state at that point.
            for (int i = 0; i < 100 && !condition(); i++) Thread.Sleep(200);
            return condition();
        }
    }

    /// <summary>A client's observer: records what it is told; answers its mapped drives or throws without.</summary>
    internal class Observer : MarshalByRefObject, IEventsSubscriber, IDisposable
    {
        private readonly string mID;
        private readonly Dictionary<string, StringDictionary> mMapped;
        internal readonly List<string> Events = new List<string>();

        /// <summary>
        /// The fields are set before registering because the host may ask for SubscriberID or
        /// mapped drives as soon as it holds the observer.
        /// </summary>
        internal Observer(string id, Dictionary<string, StringDictionary> mapped = null)
        {
            mID = id;
            mMapped = mapped;
            Host.Server.AddEventsObserver(this);
        }

        public string SubscriberID { get { return mID; } }
        public void DeviceInserted(ExternalDriveEventArgs e) { Add("inserted " + e.DeviceName); }
        public void DeviceRemoved(ExternalDriveEventArgs e) { Add("removed " + e.DeviceName); }
        public void ReportDriveTestProgress(int percent, int status) { Add("progress " + percent + " " + status); }
        public void PeriodicUpdate() { Add("periodic"); }
        public void LogicalDiskInserted(LogicalDriveEventArgs e) { Add("logical " + e.DeviceLetter + e.DriveLetter); }

        public Dictionary<string, StringDictionary> GetAllMappedDrives()
        {
            // Throwing here stands for a client with no session, and the tests rely on the server
            // moving on to another observer.
            if (mMapped == null) throw new InvalidOperationException("no user session");
            return mMapped;
        }

        /// <summary>Set when the client has gone away: its calls then fail, as a dead proxy's do.</summary>
        internal bool Gone;
        /// <summary>
        /// A gone observer throws before recording anything, the way a dead remote proxy would.
        /// Events is locked because the host's calls arrive on remoting threads.
        /// </summary>
        private void Add(string e) { if (Gone) throw new RemotingException("client gone"); lock (Events) Events.Add(e); }
        /// <summary>
        /// Polls until the event has been seen at least the given number of times, taking the lock
        /// on every look.
        /// </summary>
        internal bool Got(string e, int times = 1) { return Host.Wait(() => { lock (Events) return Events.Count(x => x == e) >= times; }); }
        /// <summary>
        /// Returning null gives the observer an unlimited lease, so the host's proxy to it does not
        /// expire between notifications.
        /// </summary>
        public override object InitializeLifetimeService() { return null; }
        public void Dispose() { Host.Server.RemoveEventsObserver(this); }
    }
}
