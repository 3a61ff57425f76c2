using System;
using System.Collections;
using System.Configuration;
using System.IO;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Serialization.Formatters;
using System.Threading;
using Galvilix.Utility;

namespace Gartelix.Dashboard.Remote.Example
{
    /// <summary>
    /// Publishes RemoteServerImpl over .NET Remoting on 127.0.0.1 and serves it until stopped.
    /// </summary>
    public static class DashboardHost
    {
        public const string OBJECT_URI = "RemoteServer";

        static void Main()
        {
            DBG.AddListener(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "GartelixDashboardHost.log"));
            Console.WriteLine("Serving " + Publish() + " until stopped (Ctrl+C).");
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Registers the loopback channel (full type filter, so observers get their callbacks)
        /// and publishes a RemoteServerImpl; returns its URL.
        /// </summary>
        public static string Publish()
        {
            IDictionary props = new Hashtable();
            props["port"] = int.Parse(ConfigurationManager.AppSettings["RemotingPort"]);
            props["bindTo"] = props["machineName"] = "127.0.0.1";
            BinaryServerFormatterSinkProvider provider = new BinaryServerFormatterSinkProvider();
            provider.TypeFilterLevel = TypeFilterLevel.Full;
            ChannelServices.RegisterChannel(new TcpChannel(props, new BinaryClientFormatterSinkProvider(), provider), false);
            RemotingServices.Marshal(new RemoteServerImpl(), OBJECT_URI);
            return string.Format("tcp://127.0.0.1:{0}/{1}", props["port"], OBJECT_URI);
        }
    }
}
