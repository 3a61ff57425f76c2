/*
 * Controls one Windows service by name through a ServiceController. DoOnStart and DoOnStop each
 * refresh the cached status, send a command only when the state calls for it, then poll in Wait
 * until the pending state ends or 30 seconds pass. Both report success from the last status seen
 * and turn any exception into false. Dispose releases the controller, and the object can't be used
 * after that.
 */
using System;
using System.ServiceProcess;
using System.Threading;
using Galvilix.Utility;

namespace Galvilix.BMU
{
    /// <summary>
    /// Starts and stops the engine service by its service name and waits until it has.
    /// </summary>
    public class BMUService : IDisposable
    {
        /// <summary>
        /// Upper bound for one wait; a service still pending after it makes the call return false
        /// rather than throw.
        /// </summary>
        private const int WaitMilliseconds = 30000;
        private ServiceController mController;

        public BMUService(string serviceName)
        {
            mController = new ServiceController();
            mController.ServiceName = serviceName;
        }

        /// <summary>Starts the service unless it runs; true once it runs.</summary>
        public bool DoOnStart()
        {
            try
            {
                // ServiceController caches Status, so it is re-read before deciding.
                mController.Refresh();
                if (mController.Status != ServiceControllerStatus.Running)
                {
                    DBG.INFO("BMUService: starting " + mController.ServiceName);
                    // Start is sent only from Stopped; a service already in StartPending is just
                    // waited on. From Paused no command is sent, Wait ends after one poll, and the
                    // call returns false.
                    if (mController.Status == ServiceControllerStatus.Stopped)
                    {
                        mController.Start();
                    }
                    Wait(ServiceControllerStatus.StartPending);
                }
                return mController.Status == ServiceControllerStatus.Running;
            }
            catch (Exception e)
            {
                DBG.ERROR("BMUService: cannot start " + mController.ServiceName + ": " + e.Message);
                return false;
            }
        }

        /// <summary>Stops the service if it runs; true once it has stopped.</summary>
        public bool DoOnStop()
        {
            try
            {
                mController.Refresh();
                if (mController.Status == ServiceControllerStatus.Running)
                {
                    DBG.INFO("BMUService: stopping " + mController.ServiceName);
                    // Stop is sent only from Running; a service already in StopPending is not
                    // waited on, and the call returns false.
                    mController.Stop();
                    Wait(ServiceControllerStatus.StopPending);
                }
                return mController.Status == ServiceControllerStatus.Stopped;
            }
            catch (Exception e)
            {
                DBG.ERROR("BMUService: cannot stop " + mController.ServiceName + ": " + e.Message);
                return false;
            }
        }

        private void Wait(ServiceControllerStatus pending)
        {
            // The loop sleeps before its first refresh, so even a finished change costs 200 ms;
            // 30000 / 200 gives at most about 150 polls.
            DateTime end = DateTime.Now.AddMilliseconds(WaitMilliseconds);
            do
            {
                Thread.Sleep(200);
                mController.Refresh();
            }
            while (mController.Status == pending && DateTime.Now < end);
        }

        public void Dispose()
        {
            mController.Dispose();
        }
    }
}
