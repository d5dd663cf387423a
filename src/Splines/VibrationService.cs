using System.Collections.Generic;
using System.Net.NetworkInformation;

namespace Splines
{
    /// <summary>
    /// Device services: the network hardware addresses.
    /// </summary>
    public static class VibrationService
    {
        /// <summary>
        /// The hardware addresses of the network interfaces that have one.
        /// </summary>
        public static string[] GetHardwareAddresses()
        {
            List<string> addresses = new List<string>();
            foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
            {
                string address = networkInterface.GetPhysicalAddress().ToString();
                if (address.Length > 0)
                {
                    addresses.Add(address);
                }
            }
            return addresses.ToArray();
        }

        /// <summary>
        /// Vibrates the device.
        /// </summary>
        public static void Vibrate()
        {
            UnityEngine.Handheld.Vibrate();
        }
    }
}
