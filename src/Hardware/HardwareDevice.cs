using System;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;

namespace Hardware
{
    /// <summary>
    /// This machine's hardware ID: a digest of the machine facts that the flags select, named as in
    /// the licence payload.
    /// </summary>
    public static class HardwareDevice
    {
        public static string Get(bool cpu, bool hdd, bool mac, bool name, bool domain, bool platform)
        {
            StringBuilder facts = new StringBuilder();
            if (cpu)
                facts.Append("CPU=").Append(Environment.ProcessorCount).Append('|');
            if (hdd)
                facts.Append("HDD=").Append(new DriveInfo(Path.GetPathRoot(AppDomain.CurrentDomain.BaseDirectory)).TotalSize).Append('|');
            if (mac)
                facts.Append("MAC=").Append(MacAddress()).Append('|');
            if (name)
                facts.Append("Name=").Append(Environment.MachineName).Append('|');
            if (domain)
                facts.Append("Domain=").Append(Environment.UserDomainName).Append('|');
            if (platform)
                facts.Append("Platform=").Append(Environment.OSVersion.Platform).Append(Environment.Is64BitOperatingSystem ? 64 : 32).Append('|');
            using (SHA256 sha = SHA256.Create())
                return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(facts.ToString())), 0, 10);
        }

        // The lowest physical address of the network adapters other than loopback, so that the
        // order in which they are listed doesn't change the ID.
        static string MacAddress()
        {
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .Select(n => n.GetPhysicalAddress().ToString())
                .Where(a => a.Length > 0)
                .OrderBy(a => a, StringComparer.Ordinal)
                .FirstOrDefault() ?? "";
        }
    }
}
