// Stand-in for the Windows service manager's ServiceController (System.ServiceProcess): a "service"
// is the program <ServiceName>.exe in this install folder. The program writes <ServiceName>.pid
// beside itself once it serves and deletes it when it ends; Stop asks it to end with
// <ServiceName>.stop.
using System.ComponentModel;
using System.Diagnostics;
using System.IO;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        StartPending = 2,
        StopPending = 3,
        Running = 4
    }

    public class ServiceController : Component
    {
        private string mServiceName;
        private Process mStarted;
        private ServiceControllerStatus mStatus = ServiceControllerStatus.Stopped;

        public ServiceController()
        {
        }

        public string ServiceName
        {
            get { return mServiceName; }
            set { mServiceName = value; }
        }

        private string BasePath
        {
            get { return Path.Combine(Path.GetDirectoryName(typeof(ServiceController).Assembly.Location), mServiceName); }
        }

        /// <summary>The status read at the last Refresh.</summary>
        public ServiceControllerStatus Status
        {
            // Reads Stopped until the first Refresh even while the program runs, unlike the real
            // class, whose Status queries the service manager on its first read.
            get { return mStatus; }
        }

        public void Refresh()
        {
            Process running = RunningProcess();
            if (running != null)
            {
                mStatus = File.Exists(BasePath + ".stop") ? ServiceControllerStatus.StopPending : ServiceControllerStatus.Running;
            }
            else if (mStarted != null && !mStarted.HasExited)
            {
                mStatus = ServiceControllerStatus.StartPending;
            }
            else
            {
                mStatus = ServiceControllerStatus.Stopped;
            }
        }

        private Process RunningProcess()
        {
            try
            {
                Process p = Process.GetProcessById(int.Parse(File.ReadAllText(BasePath + ".pid").Trim()));
                return p.HasExited ? null : p;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Launches another process even when one already serves, whereas the real Start throws
        /// InvalidOperationException for a running service.
        /// </summary>
        public void Start()
        {
            string exe = BasePath + ".exe";
            if (!File.Exists(exe))
            {
                throw new InvalidOperationException("Service " + mServiceName + " was not found on computer '.'.", new Win32Exception(1060));
            }
            File.Delete(BasePath + ".stop");
            ProcessStartInfo psi = Type.GetType("Mono.Runtime") != null ? new ProcessStartInfo("mono", "\"" + exe + "\"") : new ProcessStartInfo(exe);
            psi.UseShellExecute = false;
            psi.WorkingDirectory = Path.GetDirectoryName(exe);
            mStarted = Process.Start(psi);
            mStatus = ServiceControllerStatus.StartPending;
        }

        /// <summary>
        /// Dependent services are ignored here, while the real Stop stops them first.
        /// </summary>
        public void Stop()
        {
            if (RunningProcess() == null)
            {
                throw new InvalidOperationException("Cannot stop " + mServiceName + " service on computer '.'.");
            }
            File.WriteAllText(BasePath + ".stop", "");
            mStarted = null;
            mStatus = ServiceControllerStatus.StopPending;
        }
    }
}
