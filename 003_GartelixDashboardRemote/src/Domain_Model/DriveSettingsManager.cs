/*
 * Wraps a native adapter library for drive LEDs, power timeouts, diagnostics and device data
 * behind a lazily created singleton. Each public method makes one native call and treats a return
 * of 0 as success. Almost every wrapper catches exceptions, logs them through DBG.ERROR and
 * returns false or DiskPowerState.UNAVAILABLE instead of throwing; SetSelectedDevice is the
 * exception. The only shared state is the singleton and the TestProgress event, which TestDrive
 * raises while it blocks the calling thread. ExternalDriveNotifier relies on GetDeviceExtendedInfo
 * to accept inserted drives whose interface is neither USB nor 1394.
 */
using System;
using System.Threading;
using System.Runtime.InteropServices;
using Gartelix.Common;
using Galvilix.Utility;

namespace Gartelix.Dashboard.Remote.Domain_Model
{
    internal class DriveSettingsManager
    {
        /// <summary>
        /// Pause between diagnostic status polls in TestDrive, so the first status read comes at
        /// least five seconds after SendDiagnostic.
        /// </summary>
        private const int MINIMUM_REQUIERED_WAIT_TIME = 5000;   // Miliseconds.


        #region SeagateAdapter External Method declarations
        
        /// <summary>
        /// Every native function here returns an int where 0 means success. CharSet.Auto marshals
        /// string arguments as Unicode on NT-based Windows. SetLed, GetLed, SetPower and the
        /// capacity set and get calls take no device argument, so the native library decides which
        /// device they act on.
        /// </summary>
        [DllImport ("SeagateAdapter.dll", CharSet = CharSet.Auto)]
        static extern int SetLed (bool bLedOn);

        [DllImport("SeagateAdapter.dll", CharSet = CharSet.Auto)]
        static extern int GetLed(ref bool bLedOn);

        /// <summary>
        /// Bound to the native GetPowerByDeviceName entry point. bGetDefaultValue chooses between
        /// the current timeout (false) and the default one (true).
        /// </summary>
        [DllImport("SeagateAdapter.dll", EntryPoint = "GetPowerByDeviceName", CharSet = CharSet.Auto)]
        static extern int GetPower(string cDevice, ref int seconds, bool bGetDefaultValue);

        [DllImport("SeagateAdapter.dll", CharSet = CharSet.Auto)]
        static extern int SetPower(int seconds);

        [DllImport("SeagateAdapter.dll", CharSet = CharSet.Auto)]
        static extern int GetDeviceData(string cDevice, ref byte bIsValid, IntPtr deviceInfo);

        /// <summary>
        /// The byte flags come straight from the disk's DEVICE_INFO; TestDrive passes bMini here
        /// but not to PullDiagnosticStatus.
        /// </summary>
        [DllImport("SeagateAdapter.dll", CharSet = CharSet.Auto)]
        public static extern int SendDiagnostic(byte isSAT, byte isMini, byte isRaid0Supported, byte isRaid01Supported);

        [DllImport("SeagateAdapter.dll", CharSet = CharSet.Auto)]
        public static extern int PullDiagnosticStatus(ref int nPercent, ref int nStatus, byte isSAT,
                                                                byte isRaid0Supported, byte isRaid01Supported);
        [DllImport("SeagateAdapter.dll", CharSet = CharSet.Auto)]
        public static extern int SetSelDevice(string cDevice);

        [DllImport("SeagateAdapter.dll", CharSet = CharSet.Auto)]
        public static extern int GetCapacityLed(ref bool bLedOn);

        [DllImport("SeagateAdapter.dll", CharSet = CharSet.Auto)]
        public static extern int SetCapacityLed(bool bLedOn, int nPercentFilled);

        [DllImport("SeagateAdapter.dll", CharSet = CharSet.Auto)]
        public static extern int RefreshCapacityLed(string cDevice, int nPercentFilled);

        #endregion

        /// <summary>
        /// Where we store our singleton reference.
        /// </summary>
        static DriveSettingsManager instance;

        /// <summary>
        /// Event that will be notified when updates on the diagnostic are taking place.
        /// </summary>
        public event DriveTestProgresEventHandler TestProgress;

        /// <summary>
        /// Default constructor
        /// </summary>
        private DriveSettingsManager()
        {
        }

        /// <summary>
        /// Singleton property
        /// </summary>
        public static DriveSettingsManager Instance
        {
            get
            {
                // Created on first read and reused by every later call.
                if ( instance == null )
                {
                    instance = new DriveSettingsManager();
                }
                return instance;
            }
        }

        #region Capacity LEDS

        /// <summary>
        /// Sets the capacity LED state on or off
        /// </summary>
        /// <param name="ledOn"></param>
        /// <returns></returns>
        public bool SetCapacityLedState(bool ledOn, int nPercentFilled)
        {
            try
            {
                // nPercentFilled goes to the native side unchanged; no range check happens here.
                int callResult = SetCapacityLed(ledOn, nPercentFilled);
                if (callResult == 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                DBG.ERROR("DriveSettingsManager::SetCapacityLedState() - " + ex.Message + ex.StackTrace);
                return false;
            }

        }

        /// <summary>
        /// Refreshes the capacity led on the specified devide for the percentage filled.
        /// </summary>
        /// <param name="diskID"></param>
        /// <param name="nPercentFilled"></param>
        /// <returns></returns>
        public bool RefreshCapacityLedState(string diskID, int nPercentFilled)
        {
            try
            {
                // Unlike SetCapacityLed, this call names the device explicitly through diskID.
                int callResult = RefreshCapacityLed(diskID, nPercentFilled);
                if ( callResult == 0 ) 
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                DBG.ERROR("DriveSettingsManager::RefreshCapacityLedState() - " + ex.Message + ex.StackTrace);
                return false;
            }

        }

        #endregion

        /// <summary>
        /// Sets the LED state on or off
        /// </summary>
        /// <param name="ledOn"></param>
        /// <returns></returns>
        public bool SetLedState(bool ledOn)
        {
            try
            {
                int callResult = SetLed(ledOn);
                if (callResult == 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                DBG.ERROR("DriveSettingsManager::SetLedState() - " + ex.Message + ex.StackTrace);
                return false;
            }

        }

        /// <summary>
        /// Gets the LED state, on or off
        /// </summary>
        /// <param name="ledOn"></param>
        /// <returns></returns>
        public bool GetLedState(ref bool ledOn)
        {
            try
            {
                // ledOn holds a meaningful value only when this method returns true.
                int callResult = GetLed(ref ledOn);
                if (callResult == 0)
                {
                    return true;
                }
                else
                {
                    DBG.ERROR("DriveSettingsManager::GetLedState() - GetLed failed.");
                    return false;
                }
            }
            catch (Exception ex)
            {
                DBG.ERROR("DriveSettingsManager::GetLedState() - " + ex.Message + ex.StackTrace);
                return false;
            }

        }

        /// <summary>
        /// Gets the Capacity LED state, on or off
        /// </summary>
        /// <param name="ledOn"></param>
        /// <returns></returns>
        public bool GetCapacityLedState( ref bool ledOn)
        {
            try
            {
                int callResult = GetCapacityLed( ref ledOn );
                if (callResult == 0)
                {
                    return true;
                }
                else
                {
                    DBG.ERROR("DriveSettingsManager::GetCapacityLedState() - GetCapacityLed failed.");
                    return false;
                }
            }
            catch (Exception ex)
            {
                DBG.ERROR("DriveSettingsManager::GetCapacityLedState() - " + ex.Message + ex.StackTrace);
                return false;
            }

        }


        #region Power Management

        /// <summary>
        /// Sets the power state to the device timeout specified by the
        /// seconds parameter.
        /// </summary>
        /// <param name="state"></param>
        /// <returns></returns>
        public bool SetPowerState(DiskPowerState state)
        {
            try
            {
                // The enum's numeric value is passed as the timeout in seconds, matching how
                // GetPowerState casts the seconds back.
                int callResult = SetPower((int)state);
                if (callResult == 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                DBG.ERROR("DriveSettingsManager::SetPowerState() - " + ex.Message + ex.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Gets the current set power state on the device, returns PowerState.UNAVAILABLE if
        /// something bad happens while calling native methods.
        /// </summary>
        /// <param name="diskID"></param>
        /// <returns></returns>
        public DiskPowerState GetPowerState(string diskID)
        {
            try
            {
                int seconds = 0;
                // false asks for the currently set timeout rather than the default.
                int result = GetPower(diskID, ref seconds, false);
                if (result == 0)
                {
                    // The seconds value is cast directly, so a reported 600 becomes
                    // (DiskPowerState)600, which need not be a named member of the enum.
                    return (DiskPowerState)seconds;
                }
                else
                {
                    return DiskPowerState.UNAVAILABLE;
                }
            }
            catch (Exception ex)
            {
                DBG.ERROR("DriveSettingsManager::GetPowerState() - " + ex.Message + ex.StackTrace);
                return DiskPowerState.UNAVAILABLE;
            }
        }

        /// <summary>
        /// Gets the default power state in time units.
        /// </summary>
        /// <param name="diskID"></param>
        /// <returns></returns>
        public DiskPowerState GetPowerStateDefault(string diskID)
        {
            try
            {
                int seconds = 0;
                // true asks the native side for the default timeout instead of the current one.
                int result = GetPower(diskID, ref seconds, true);
                if (result == 0)
                {
                    return (DiskPowerState)seconds;
                }
                else
                {
                    return DiskPowerState.UNAVAILABLE;
                }
            }
            catch (Exception ex)
            {
                DBG.ERROR("DriveSettingsManager::GetPowerStateDefault() - " + ex.Message + ex.StackTrace);
                return DiskPowerState.UNAVAILABLE;
            }
        }

        #endregion

        #region Disk Testing

        /// <summary>
        /// Initiates the test on the specified disk, DiskInfo must be a physical disk.
        /// </summary>
        /// <param name="di"></param>
        /// <returns></returns>
        public bool TestDrive( DiskInfo di )
        {
            try
            {
                int percentComplete = 0;
                int status = 0;
                int lastcall = 0;

                DBG.INFO("DriveSettingsManager::TestDrive() - Starting test for: " + di.ID + " " + di.DeviceInfo.cProductID);

                // Starts the diagnostic using the capability flags read into DeviceInfo. di must
                // therefore already carry valid DEVICE_INFO data, for example from
                // GetDeviceExtendedInfo.
                lastcall = SendDiagnostic(di.DeviceInfo.bSAT, di.DeviceInfo.bMini, di.DeviceInfo.bRaid0Supported, di.DeviceInfo.bRaid01Supported);
                if ( lastcall != 0 )
                {
                    DBG.ERROR("DriveSettingsManager::TestDrive() - Call failed to SendDiagnostic. Test aborted.");
                    return false;
                }

                // Sleeps before each poll, so a test that reports 100 after about 12 seconds is
                // seen on the third poll, about 15 seconds in. The loop ends only when
                // percentComplete is exactly 100, or when a poll fails.
                do
                {
                    // Let the diagnostic initialize itself and set the
                    // corresponding event to reset if any.
                    Thread.Sleep(MINIMUM_REQUIERED_WAIT_TIME);

                    lastcall = PullDiagnosticStatus(ref percentComplete, ref status, di.DeviceInfo.bSAT, di.DeviceInfo.bRaid0Supported, di.DeviceInfo.bRaid01Supported);
                    if (lastcall != 0)
                    {
                        DBG.ERROR("DriveSettingsManager::TestDrive() - Call failed to PullDiagnosticStatus. Aborting Test.");
                        return false;
                    }

                    // TestProgress has no default handler, so it is checked for null. Handlers run
                    // synchronously on the thread that called TestDrive.
                    if (TestProgress != null)
                    {
                        TestProgress(percentComplete, status);
                    }

                } while (percentComplete != 100);

                DBG.INFO("DriveSettingsManager::TestDrive() - Test completed.");

                // Nothing was bad, everything is wonderful.
                return true;
            }
            catch (Exception ex)
            {
                DBG.ERROR("DriveSettingsManager::TestDrive() - " + ex.Message + ex.StackTrace);
                return false;
            }

        }

        #endregion

        /// <summary>
        /// Gets the extended device properties from the
        /// specified device.
        /// </summary>
        /// <param name="diskID"></param>
        /// <param name="resultSuccess"></param>
        /// <returns></returns>
        public DEVICE_INFO GetDeviceExtendedInfo(string diskID, out bool resultSuccess)
        {
            DEVICE_INFO di;
            // A default struct is built first so its size can drive the allocation and its
            // contents can initialise the buffer.
            di = new DEVICE_INFO();

            // Unmanaged buffer for the native call to fill. It is released in the finally block on
            // every path.
            IntPtr unmanagedMemory = Marshal.AllocHGlobal(Marshal.SizeOf(di));
            try
            {

                byte isValid = 0;
                // fDeleteOld is false because the freshly allocated buffer holds no earlier
                // structure to release.
                Marshal.StructureToPtr(di, unmanagedMemory, false);
                int callSucceded = GetDeviceData(diskID, ref isValid, unmanagedMemory);
                if (callSucceded == 0)
                {
                    // Success needs both a 0 return and isValid exactly 1; any other isValid
                    // value, such as 2, counts as failure.
                    resultSuccess = (isValid == 1) ? true : false;
                }
                else
                {
                    resultSuccess = false;
                }

                // The buffer is read back even when resultSuccess is false, so callers must check
                // resultSuccess rather than the returned struct.
                di = (DEVICE_INFO)Marshal.PtrToStructure(unmanagedMemory, typeof(DEVICE_INFO));
                DBG.VERBOSE(string.Format("DriveSettingsManager::GetDeviceExtendedInfo() - resultSuccess for: {0}({1}) PID:{2} = {3}", diskID,di.cProductID,di.PID, resultSuccess.ToString()));
            }
            catch (Exception ex)
            {
                DBG.ERROR("DriveSettingsManager::GetDeviceExtendedInfo() - " + ex.Message + ex.StackTrace);
                // resultSuccess is assigned on every path, as an out parameter must be, so callers
                // may read it after an exception too.
                resultSuccess = false;
            }
            finally
            {
                Marshal.FreeHGlobal(unmanagedMemory);
            }

            // If an exception is thrown before the read-back, this returns the default-initialised
            // struct.
            return di;
        }

        /// <summary>
        /// Sets the selected device 
        /// </summary>
        /// <param name="diskID"></param>
        /// <returns></returns>
        public bool SetSelectedDevice(string diskID)
        {
            // No try/catch here, so an exception from the native call reaches the caller instead
            // of being logged.
            return (SetSelDevice(diskID) == 0);
        }

    }
}
