using System;
using System.Net;

namespace ValriRen.Utilities.Net.IPAddress
{
    public static class IpHelpers
    {
        /// <summary>
        /// Converts a unit to IP Address value
        /// </summary>
        /// <param name="value">Unit value</param>
        /// <returns>IP address value</returns>
        public static string ToIpString(uint value)
        {
            uint mask = 0xff000000;
            string[] parts = new string[4];
            for(int i = 0; i < 4; i++)
            {
                uint masked_value = (value & mask) >> (3 - i) * 8;
                mask = mask >> 8;

                parts[i] = masked_value.ToString();
            }

            string ip_address = String.Join(".", parts);
            return ip_address;
        }

        /// <summary>
        /// Converts an IP Address to a unit value
        /// </summary>
        /// <param name="ipAddress">IP address to convert</param>
        /// <returns>uint containing the IP address</returns>
        public static uint ParseIp(string ipAddress)
        {
            // Fewer than four parts throws, and extra parts are ignored. A part above 255 is not
            // rejected and spills into the next octet.
            string[] ipParts = ipAddress.Split('.');

            uint address = 0;

            for(int i = 0; i < 4; i++)
            {
                address = ((address << 8) + uint.Parse(ipParts[i]));
            }
            return address;
        }

        public static int IPToInt(string IP)
        {
            return
                   System.Net.IPAddress.NetworkToHostOrder(BitConverter.ToInt32(System.Net.IPAddress.Parse(IP).GetAddressBytes(), 0));
        }
    }

}
