using System;
using System.Collections.Generic;

namespace ValriRen.Utilities.Net.IPAddress
{
    /// <summary>
    /// An IPv4 address and subnet mask; Hosts() gives the subnet's host addresses (without the
    /// network and broadcast addresses) as uint values for IpHelpers.ToIpString.
    /// </summary>
    public class IPSegment
    {
        private uint _ip;
        private uint _mask;

        public IPSegment(string ip, string mask)
        {
            _ip = IpHelpers.ParseIp(ip);
            _mask = IpHelpers.ParseIp(mask);
        }

        public IEnumerable<uint> Hosts()
        {
            uint network = _ip & _mask;
            uint broadcast = network | ~_mask;
            for (uint host = network + 1; host < broadcast; host++)
            {
                yield return host;
            }
        }
    }
}
