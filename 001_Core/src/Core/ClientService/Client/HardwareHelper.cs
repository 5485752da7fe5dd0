/*
 * Collects machine identity values through WMI queries: one network adapter's MAC address
 * (skipping adapters whose manufacturer is Microsoft), the processor id, and the machine name. All
 * three are returned together as one tuple.
 */
using System;
using System.Management;

namespace Core.ClientService.Client
{
    public static class HardwareHelper
    {
        public static (string cpu, string netCardMac, string computerName) GetHardwareInformation()
        {
            var netCardMac = GetNetCardMacAddress();
            var cpu = GetCpuSerialNumber() ?? "";
            var name = Environment.MachineName;

            return (cpu, netCardMac, name);
        }

        private static string GetNetCardMacAddress()
        {
            using var search = new ManagementObjectSearcher(
                "SELECT * FROM Win32_NetworkAdapter WHERE ((MACAddress Is Not NULL) AND (Manufacturer <> 'Microsoft'))"
            );
            var mac = string.Empty;
            using var adapters = search.Get();
            // Each matching adapter overwrites mac, so with several adapters the last one
            // enumerated wins, and with none the result stays an empty string.
            foreach (var o in adapters)
            {
                var mo = (ManagementObject)o;
                mac = mo["MACAddress"].ToString().Trim();
            }

            return mac;
        }

        private static string GetCpuSerialNumber()
        {
            using var search = new ManagementObjectSearcher("Select * From Win32_Processor");
            var cpu = string.Empty;
            using var processors = search.Get();
            // As with adapters, on a machine with several processors the id of the last one
            // enumerated is kept, and with none the result is an empty string.
            foreach (var o in processors)
            {
                var mo = (ManagementObject)o;
                cpu = mo["ProcessorId"].ToString().Trim();
            }

            return cpu;
        }
    }
}
