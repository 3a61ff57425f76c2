using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Gartelix.Client.Classes
{
    public delegate void DeviceEventHandler(object sender, DeviceEventArgs args);

    /// <summary>A volume that arrived or went away.</summary>
    public class DeviceEventArgs : EventArgs
    {
        public enum EventType
        {
            DbtDeviceArrival = 0x8000,
            DbtDeviceRemoveComplete = 0x8004
        }

        private string mDriveLetter;
        private EventType mEvent;

        public DeviceEventArgs(string driveLetter, EventType type)
        {
            mDriveLetter = driveLetter;
            mEvent = type;
        }

        public string DriveLetter { get { return mDriveLetter; } }
        public EventType Event { get { return mEvent; } }
    }

    /// <summary>
    /// Listens to a window's messages: raises Notify for each volume in a WM_DEVICECHANGE arrival
    /// or removal, and hands every message on to the window.
    /// </summary>
    public class DeviceEventWatcher : NativeWindow
    {
        private const int WM_DEVICECHANGE = 0x0219;
        private const int DBT_DEVTYP_VOLUME = 2;

        public event DeviceEventHandler Notify;

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_DEVICECHANGE && m.LParam != IntPtr.Zero
                && (m.WParam.ToInt32() == (int)DeviceEventArgs.EventType.DbtDeviceArrival || m.WParam.ToInt32() == (int)DeviceEventArgs.EventType.DbtDeviceRemoveComplete)
                && Marshal.ReadInt32(m.LParam, 4) == DBT_DEVTYP_VOLUME)
            {
                // DEV_BROADCAST_VOLUME: size, device type, reserved, then the mask of drive letters
                int mask = Marshal.ReadInt32(m.LParam, 12);
                for (int i = 0; i < 26; i++)
                {
                    if ((mask & (1 << i)) != 0 && Notify != null)
                    {
                        Notify(this, new DeviceEventArgs(((char)('A' + i)) + ":", (DeviceEventArgs.EventType)m.WParam.ToInt32()));
                    }
                }
            }
            base.WndProc(ref m);
        }
    }
}
