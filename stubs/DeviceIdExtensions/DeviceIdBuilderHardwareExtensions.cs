// Stand-in for the DeviceIdBuilder members that the served DeviceId 6.11.0 no longer has and
// AnalyticsMgr calls. Each adds a component from what the OS offers: WMI on Windows, /proc and
// /sys elsewhere. A value that can't be read is left out of the id, so it stays the same for one
// user on one machine.
using System;
using System.IO;
using System.Linq;
using System.Management;
using DeviceId.Components;

namespace DeviceId
{
    public static class DeviceIdBuilderHardwareExtensions
    {
        private static bool OnWindows => Environment.OSVersion.Platform == PlatformID.Win32NT;

        public static DeviceIdBuilder AddOSVersion(this DeviceIdBuilder builder)
        {
            return builder.AddOsVersion();
        }

        public static DeviceIdBuilder AddProcessorId(this DeviceIdBuilder builder)
        {
            return builder.AddComponent("ProcessorId", Component(
                () => Wmi("Win32_Processor", "ProcessorId"),
                () => string.Join(",", File.ReadAllLines("/proc/cpuinfo")
                    .Where(l => l.StartsWith("vendor_id") || l.StartsWith("model name") || l.StartsWith("cpu family") || l.StartsWith("model\t"))
                    .Distinct())));
        }

        public static DeviceIdBuilder AddMotherboardSerialNumber(this DeviceIdBuilder builder)
        {
            return builder.AddComponent("MotherboardSerialNumber", Component(
                () => Wmi("Win32_BaseBoard", "SerialNumber"),
                () => File.ReadAllText("/sys/class/dmi/id/board_serial").Trim()));
        }

        public static DeviceIdBuilder AddSystemDriveSerialNumber(this DeviceIdBuilder builder)
        {
            return builder.AddComponent("SystemDriveSerialNumber", Component(
                () => Wmi("Win32_LogicalDisk WHERE DeviceID='" + Path.GetPathRoot(Environment.SystemDirectory).TrimEnd('\\') + "'", "VolumeSerialNumber"),
                () => Directory.GetFiles("/dev/disk/by-uuid").Select(f => Path.GetFileName(f)).OrderBy(f => f).FirstOrDefault()));
        }

        public static DeviceIdBuilder AddSystemUUID(this DeviceIdBuilder builder)
        {
            return builder.AddComponent("SystemUUID", Component(
                () => Wmi("Win32_ComputerSystemProduct", "UUID"),
                () => File.Exists("/sys/class/dmi/id/product_uuid")
                    ? File.ReadAllText("/sys/class/dmi/id/product_uuid").Trim()
                    : File.ReadAllText("/etc/machine-id").Trim()));
        }

        private static IDeviceIdComponent Component(Func<string> windows, Func<string> other)
        {
            return new DeviceIdComponent(() =>
            {
                try
                {
                    var value = OnWindows ? windows() : other();
                    return string.IsNullOrWhiteSpace(value) ? null : value;
                }
                catch (Exception)
                {
                    return null;
                }
            });
        }

        private static string Wmi(string from, string property)
        {
            using (var searcher = new ManagementObjectSearcher("SELECT " + property + " FROM " + from))
            {
                return string.Join(",", searcher.Get().Cast<ManagementBaseObject>()
                    .Select(o => o[property]?.ToString()).Where(v => !string.IsNullOrWhiteSpace(v)));
            }
        }
    }
}
