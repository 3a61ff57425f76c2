using System;
using System.Net.NetworkInformation;

namespace Galvilix.Utility
{
    /// <summary>
    /// Values for the query strings of the maker's web requests, already escaped.
    /// </summary>
    public static class WebParameterHelper
    {
        public static string GetOS()
        {
            return Uri.EscapeDataString(Environment.OSVersion.VersionString);
        }

        /// <summary>
        /// The hardware address of the first working network card other than loopback, as hex
        /// digits; "" when there is none.
        /// </summary>
        public static string GetMacAddress()
        {
            try
            {
                foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (nic.NetworkInterfaceType != NetworkInterfaceType.Loopback && nic.OperationalStatus == OperationalStatus.Up)
                    {
                        string mac = nic.GetPhysicalAddress().ToString();
                        if (mac.Length > 0)
                        {
                            return mac;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                DBG.ERROR("WebParameterHelper::GetMacAddress() - " + e.Message);
            }
            return string.Empty;
        }
    }
}
