/*
 * Collects facts about the local machine once and keeps them in one shared instance. The first
 * call to Instance runs the private constructor, and every later call returns that object with the
 * values read at that time. Network values come from a single chosen interface, CPU and memory
 * from Linux /proc files, and the disk from the drive that holds the current directory.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Common
{
    /// <summary>
    /// 本机计算机信息(单例)
    /// </summary>
    public class LocalPCInformation
    {
        private static LocalPCInformation _instance = null;

        public string CpuID { get; private set; }
        public string MacAddress { get; private set; }
        public string DiskID { get; private set; }
        public string IpAddress { get; private set; }
        public string LoginUserName { get; private set; }
        public string ComputerName { get; private set; }
        public string SystemType { get; private set; }
        public string TotalPhysicalMemory { get; private set; }

        /// <summary>
        /// 取本机信息的唯一实例
        /// </summary>
        public static LocalPCInformation Instance()
        {
            if (_instance == null)
            {
                _instance = new LocalPCInformation();
            }
            return _instance;
        }

        private LocalPCInformation()
        {
            // Loopback interfaces are dropped, and ordering by the Up test puts running interfaces
            // first. The sort is stable, so among equal interfaces the system's own order decides.
            // With no interface left, both MAC and IP are empty strings.
            NetworkInterface nic = NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .OrderByDescending(n => n.OperationalStatus == OperationalStatus.Up)
                .FirstOrDefault();
            MacAddress = nic == null ? "" : nic.GetPhysicalAddress().ToString();
            IpAddress = nic == null ? "" : nic.GetIPProperties().UnicastAddresses
                .Where(a => a.Address.AddressFamily == AddressFamily.InterNetwork)
                .Select(a => a.Address.ToString()).FirstOrDefault() ?? "";
            CpuID = ProcValue("/proc/cpuinfo", "model name");
            TotalPhysicalMemory = ProcValue("/proc/meminfo", "MemTotal");
            DriveInfo disk = new DriveInfo(Path.GetPathRoot(Environment.CurrentDirectory));
            DiskID = disk.Name + " " + disk.TotalSize;
            LoginUserName = Environment.UserName;
            ComputerName = Environment.MachineName;
            SystemType = Environment.OSVersion.VersionString + (Environment.Is64BitOperatingSystem ? " 64-bit" : " 32-bit");
        }

        /// <summary>
        /// 取 /proc 文件中 "名称: 值" 行的值,没有时为空
        /// </summary>
        private static string ProcValue(string file, string name)
        {
            // Returns the text after the first colon of the first line that starts with name,
            // trimmed; "MemTotal:   16318480 kB" gives "16318480 kB". A line with no colon gives
            // IndexOf -1 + 1 = 0, so the whole trimmed line is returned.
            if (!File.Exists(file))
            {
                return "";
            }
            string line = File.ReadLines(file).FirstOrDefault(l => l.StartsWith(name));
            return line == null ? "" : line.Substring(line.IndexOf(':') + 1).Trim();
        }
    }
}
