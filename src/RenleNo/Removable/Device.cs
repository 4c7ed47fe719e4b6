/*
 * Looks up a Plug and Play device through a WMI query on its id, and takes a device id's serial,
 * the text after its last backslash.
 */
using System.Linq;
using System.Management;

namespace RenleNo.Removable
{
    public static class Device
    {
        /// <summary>
        /// The present device with that PnP id, or null when there is none.
        /// </summary>
        public static ManagementObject Get(string pnpDeviceId)
        {
            // WQL string literals treat a backslash as an escape, so backslashes are doubled and
            // quotes escaped, e.g. USB\VID becomes USB\\VID.
            var query = string.Format("SELECT * FROM Win32_PnPEntity WHERE DeviceID = '{0}'", pnpDeviceId.Replace("\\", "\\\\").Replace("'", "\\'"));
            using (var searcher = new ManagementObjectSearcher(query))
            using (var devices = searcher.Get())
            {
                return devices.OfType<ManagementObject>().FirstOrDefault();
            }
        }

        public static string GetDeviceSerialFromId(string deviceId)
        {
            if (string.IsNullOrWhiteSpace(deviceId))
            {
                return null;
            }

            // For USB\VID_0781&PID_5567\4C53 this gives 4C53; an id without a backslash comes back
            // whole.
            int endIndex = deviceId.LastIndexOf('\\');

            if (endIndex == -1)
            {
                return deviceId;
            }

            return deviceId.Substring(endIndex + 1);
        }
    }
}
