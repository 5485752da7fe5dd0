// Stand-in for WMI (System.Management), which is Windows' own: the served package only throws off
// Windows. It answers the two queries HardwareHelper makes from this machine: network adapters'
// MAC addresses from /sys/class/net, and a processor identity from /proc/cpuinfo.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace System.Management
{
    public class ManagementObject
    {
        private readonly Dictionary<string, object> _properties;

        internal ManagementObject(Dictionary<string, object> properties) => _properties = properties;

        public object this[string propertyName] => _properties[propertyName];
    }

    // A query's results. This stand-in holds no WMI handles, so disposing it or its searcher
    // releases nothing.
    public class ManagementObjectCollection : List<ManagementObject>, IDisposable
    {
        public void Dispose()
        {
        }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        private readonly string _query;

        public ManagementObjectSearcher(string queryString) => _query = queryString;

        public void Dispose()
        {
        }

        public ManagementObjectCollection Get()
        {
            if (_query.Contains("Win32_NetworkAdapter", StringComparison.OrdinalIgnoreCase))
            {
                return NetworkAdapters();
            }

            if (_query.Contains("Win32_Processor", StringComparison.OrdinalIgnoreCase))
            {
                return Processors();
            }

            throw new NotSupportedException("WMI query not answered by this stand-in: " + _query);
        }

        private static ManagementObjectCollection NetworkAdapters()
        {
            var result = new ManagementObjectCollection();
            if (!Directory.Exists("/sys/class/net"))
            {
                return result;
            }

            foreach (var dir in Directory.GetDirectories("/sys/class/net").OrderBy(d => d))
            {
                var addressFile = Path.Combine(dir, "address");
                var mac = File.Exists(addressFile) ? File.ReadAllText(addressFile).Trim().ToUpperInvariant() : "";
                if (mac.Length == 0 || mac == "00:00:00:00:00:00")
                {
                    continue;
                }

                result.Add(new ManagementObject(new Dictionary<string, object> { ["MACAddress"] = mac }));
            }

            return result;
        }

        // One object per processor entry; ProcessorId is the CPU signature (stepping, model and
        // family as the processor reports them) in hex, prefixed by its vendor.
        private static ManagementObjectCollection Processors()
        {
            var result = new ManagementObjectCollection();
            if (!File.Exists("/proc/cpuinfo"))
            {
                return result;
            }

            var blocks = File.ReadAllText("/proc/cpuinfo").Split("\n\n", StringSplitOptions.RemoveEmptyEntries);
            foreach (var block in blocks)
            {
                var fields = block.Split('\n')
                    .Select(l => l.Split(':', 2))
                    .Where(kv => kv.Length == 2)
                    .GroupBy(kv => kv[0].Trim())
                    .ToDictionary(g => g.Key, g => g.First()[1].Trim());
                if (!fields.ContainsKey("processor"))
                {
                    continue;
                }

                int Field(string name) => fields.TryGetValue(name, out var v) && int.TryParse(v, out var n) ? n : 0;
                var family = Field("cpu family");
                var model = Field("model");
                var signature = (Field("stepping") & 0xF) | ((model & 0xF) << 4) | (Math.Min(family, 0xF) << 8) |
                                ((model >> 4) << 16) | (Math.Max(family - 0xF, 0) << 20);
                fields.TryGetValue("vendor_id", out var vendor);
                result.Add(new ManagementObject(new Dictionary<string, object>
                {
                    ["ProcessorId"] = $"{vendor}{signature:X8}"
                }));
            }

            return result;
        }
    }
}
