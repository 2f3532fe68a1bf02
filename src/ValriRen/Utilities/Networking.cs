/*
 * Finds a local-network host's MAC address and a volume's space figures, using Windows API calls
 * on Windows NT and the /proc ARP table or DriveInfo elsewhere. A miss yields
 * PhysicalAddress.None, or false from GetUNCFreeSpace.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;

namespace ValriRen.Utilities
{
    public class Networking
    {
        [DllImport("iphlpapi.dll")]
        static extern int SendARP(int dest_ip, int src_ip, byte[] mac_address, ref int length);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern bool GetDiskFreeSpaceEx(string directory, out ulong free_to_caller, out ulong total, out ulong total_free);

        static bool _IsWindows
        {
            get { return Environment.OSVersion.Platform == PlatformID.Win32NT; }
        }

        /// <summary>
        /// The MAC address of an IPv4 host on the local network (ARP on Windows, the kernel's ARP
        /// table elsewhere); PhysicalAddress.None when unknown.
        /// </summary>
        public static PhysicalAddress GetMacAddress(IPAddress address)
        {
            if (_IsWindows)
            {
                byte[] mac = new byte[6];
                int length = mac.Length;
                // GetAddressBytes is in network order and ToInt32 keeps those bytes in the same
                // memory order, the layout SendARP expects; source 0 lets Windows choose the
                // interface, and a 0 result means success with length set to the bytes written.
                if (SendARP(BitConverter.ToInt32(address.GetAddressBytes(), 0), 0, mac, ref length) == 0)
                {
                    return new PhysicalAddress(mac.Take(length).ToArray());
                }
            }
            else if (System.IO.File.Exists("/proc/net/arp"))
            {
                // Skip(1) drops the header row; column 0 is the IP address and column 3 the
                // hardware address, e.g. "aa:bb:cc:00:11:22".
                foreach (string line in System.IO.File.ReadAllLines("/proc/net/arp").Skip(1))
                {
                    string[] columns = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    if (columns.Length > 3 && columns[0] == address.ToString())
                    {
                        // That example becomes "AA-BB-CC-00-11-22", the hyphenated upper-case form
                        // PhysicalAddress.Parse accepts.
                        return PhysicalAddress.Parse(columns[3].Replace(':', '-').ToUpperInvariant());
                    }
                }
            }
            return PhysicalAddress.None;
        }

        /// <summary>
        /// Space of the volume holding path (a local or UNC folder), in the order of
        /// GetDiskFreeSpaceEx: free to the caller, total size, total free.
        /// </summary>
        public bool GetUNCFreeSpace(string path, out long free_to_caller, out long total, out long total_free)
        {
            if (_IsWindows)
            {
                ulong free_to_caller_bytes, total_bytes, total_free_bytes;
                bool ok = GetDiskFreeSpaceEx(path, out free_to_caller_bytes, out total_bytes, out total_free_bytes);
                free_to_caller = (long)free_to_caller_bytes;
                total = (long)total_bytes;
                total_free = (long)total_free_bytes;
                return ok;
            }
            string full = Path.GetFullPath(path);
            // Picks the ready drive whose root is the longest ordinal prefix of the full path, so
            // /mnt/data/x matches the /mnt/data mount rather than /.
            DriveInfo drive = DriveInfo.GetDrives().Where(d => d.IsReady && full.StartsWith(d.RootDirectory.FullName, StringComparison.Ordinal))
                                                   .OrderByDescending(d => d.RootDirectory.FullName.Length).FirstOrDefault();
            free_to_caller = drive == null ? 0 : drive.AvailableFreeSpace;
            total = drive == null ? 0 : drive.TotalSize;
            total_free = drive == null ? 0 : drive.TotalFreeSpace;
            // False, with all three figures 0, when no ready drive root prefixes the path.
            return drive != null;
        }
    }
}
