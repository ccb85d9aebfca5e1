/*
 * Reads the machine's serial numbers (main board, then BIOS) through WMI.
 */
using System.Collections.Generic;
using System.Management;

namespace KNXnetIPLittleHelper.Util
{
    public static class SerialNumberHelper
    {
        public static List<string> GetSerialNumber()
        {
            List<string> serials = new List<string>();
            // Main-board serials are listed before BIOS serials, in query order.
            foreach (string wmiClass in new[] { "Win32_BaseBoard", "Win32_BIOS" })
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT SerialNumber FROM " + wmiClass))
                {
                    foreach (ManagementBaseObject item in searcher.Get())
                    {
                        // A value that is missing or not a string gives null; surrounding
                        // whitespace is trimmed.
                        string serial = (item["SerialNumber"] as string)?.Trim();
                        // Null or blank serials are skipped, so the list may be empty.
                        if (!string.IsNullOrEmpty(serial))
                        {
                            serials.Add(serial);
                        }
                    }
                }
            }
            return serials;
        }
    }
}
