/*
 * Sends UDP broadcasts and listens for UDP datagrams on a single port. Static helpers work out
 * each local IPv4 interface's subnet broadcast address from its address and mask. SendBroadcast
 * sends one datagram to BroadcastIPAddress, or to the limited broadcast address when none is set.
 * BeginListenAsync starts an asynchronous receive loop on Port that raises UDPDataReceived for
 * each datagram and re-arms itself until StopListen. A fixed ASCII start signal can be built and
 * recognized.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Net.NetworkInformation;

namespace ValriRen.NVR.DeviceDiscovery
{
    public class UDPBroadcast
    {
        /// <summary>
        /// ReplyData starts as an empty array rather than null.
        /// </summary>
        public class UDPDataReceivedEventArgs : EventArgs
        {
            public byte[] ReceiveData { get; set; }
            public byte[] ReplyData { get; set; }

            public IPEndPoint EndPoint { get; set; }

            public UDPDataReceivedEventArgs()
            {
                ReplyData = new byte[] { };
            }
        }

        /// <summary>
        /// Passed as the async state of each BeginReceive, so the callback gets both the client and
        /// the endpoint to fill in.
        /// </summary>
        public class UDPState
        {
            public IPEndPoint EndPoint { get; set; }
            public UdpClient Client { get; set; }
        }

        public static IPAddress GetBroadcastIP(IPAddress host_ip, IPAddress mask_ip)
        {

            if (mask_ip == null || host_ip == null)
            {
                return null;
            }
            byte[] reversemask = new byte[4];
            byte[] brodcastip = new byte[4];

            for (int i = 0; i < 4; i++)
            {
                reversemask[i] = (byte)~mask_ip.GetAddressBytes().ElementAt(i);
                brodcastip[i] = (byte)(host_ip.GetAddressBytes().ElementAt(i) | reversemask[i]);
            }

            return new IPAddress(brodcastip);
        }
        /// <summary>
        /// Compares host_ip by its string form with every unicast address of every interface and
        /// returns that entry's IPv4 mask, or null when no interface holds the address.
        /// </summary>
        public static IPAddress GetHostSubnetMask(IPAddress host_ip)
        {

         

            NetworkInterface[] networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
            foreach (NetworkInterface networkInterface in networkInterfaces)
            {
             

                UnicastIPAddressInformationCollection addresses = networkInterface.GetIPProperties().UnicastAddresses;
                foreach (UnicastIPAddressInformation address in addresses)
                {
                  
                    if (address.Address.ToString() == host_ip.ToString())
                    {
                        return address.IPv4Mask;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Lists the IPv4 unicast addresses of all interfaces, skipping loopback and any address
        /// whose text starts with 169, which includes link-local 169.254.x.x. An exception while
        /// reading the interfaces ends the scan and returns what was gathered so far.
        /// </summary>
        public static List<IPAddress> GetHostIPAddresses()
        {

            List<IPAddress> retVal = new List<IPAddress>();
            try
            {
                NetworkInterface[] networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
                foreach (NetworkInterface networkInterface in networkInterfaces)
                {
                    IPInterfaceProperties adapterProperties = networkInterface.GetIPProperties();
           
                  foreach (var address in adapterProperties.UnicastAddresses)
                    {
                        if (address.Address.AddressFamily != AddressFamily.InterNetwork)
                        {
                            continue;
                        }
                        if (IPAddress.IsLoopback(address.Address))
                        {
                            continue;
                        }
                        if (address.Address.ToString().StartsWith("169"))
                        {
                            continue;
                        }

                        retVal.Add(address.Address);

                    }


                }
            }
            catch (Exception ex)
            {

            }

            return retVal;

        }

        public static List<IPAddress> GetHostBroadcastIPAddresses()
        {

       
            List<IPAddress> broadcast_ip_list = new List<IPAddress>();
            List<IPAddress> host_ip_list = GetHostIPAddresses();
            foreach (var host_ip in host_ip_list)
            {
                IPAddress mask_ip = GetHostSubnetMask(host_ip);
                IPAddress broadcast_ip = GetBroadcastIP(host_ip, mask_ip);
                if (broadcast_ip_list.FindAll(ip => ip.ToString() == broadcast_ip.ToString()).Count == 0)
                {
                    broadcast_ip_list.Add(broadcast_ip);
                }
            }


            return broadcast_ip_list;
        }

        
        public int Port { get; set; }
        public IPAddress BroadcastIPAddress { get; set; }
        public string ErrorMessage { get; set; }
        public event EventHandler<UDPDataReceivedEventArgs> UDPDataReceived;

        /// <summary>
        /// ASCII payload of the start signal; IsBeginBroadcastSignal needs it to match the whole
        /// buffer exactly.
        /// </summary>
        string SIGNAL_BEGINBROADCAST = "SGDEVICE_START";
     
        object _sync_receiveudp_access = new object();

        /// <summary>
        /// Current listening socket and endpoint; created lazily by _BeginReceiveMessages and
        /// cleared by StopListen or _CloseListen, always under _sync.
        /// </summary>
        UDPState _state = null;
        object _sync = new object();
        /// <summary>
        /// When true, _BeginReceiveMessages and _ReceiveCallback do nothing.
        /// </summary>
        bool _closed = false;
        /// <summary>
        /// Checked after each received datagram; when it is set, the callback closes the socket
        /// instead of arming the next receive.
        /// </summary>
        bool _stop_listen = false;
        
        public UDPBroadcast()
        {
            Port = 61555;
        }

        /// <summary>
        /// Clears both stop flags and starts the receive loop. Returns false, with ErrorMessage
        /// set, when binding or BeginReceive throws, for example when Port is already in use.
        /// </summary>
        public bool BeginListenAsync()
        {
            _closed = false;
            _stop_listen = false;
            bool ret = _BeginReceiveMessages(ref _state);
            return ret;

        }

        /// <summary>
        /// Closes the socket and marks the listener closed so later callbacks are ignored;
        /// exceptions are swallowed, and if Close throws, _closed stays false.
        /// </summary>
        void _CloseListen()
        {
            lock (_sync)
            {
                try
                {
                    _state.Client.Close();
                    _closed = true;
                    _state = null;
                    
                }
                catch (Exception ex)
                {

                }
            }
        }

        public bool SendBroadcast(byte[] data)
        {

            bool ret = _SendBroadcast(data);
            return ret;
        }

       

        bool _SendBroadcast(byte[] data)
        {

            bool ret = false;
            ErrorMessage = string.Empty;
            try
            {

                
                
                //Send Packet
                Socket _socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                _socket.EnableBroadcast = true;
                IPAddress sendto=BroadcastIPAddress == null?IPAddress.Broadcast:BroadcastIPAddress;
                IPEndPoint ipep = new IPEndPoint(sendto, Port);
                _socket.SendTo(data, ipep);
                ret = true;
            }
            catch (Exception ex)
            {
                ErrorMessage = ex.Message;



            }

            return ret;
        }

        /// <summary>
        /// Creates a UdpClient bound to all local addresses at Port only when state is null, then
        /// arms one asynchronous receive. Because state is passed by ref, a call from
        /// BeginListenAsync stores the new state in _state.
        /// </summary>
        bool _BeginReceiveMessages(ref UDPState state)
        {

            ErrorMessage = string.Empty;
            bool ret = false;
            lock (_sync)
            {
                if (_closed == false)
                {
                    try
                    {
                        if (state == null)
                        {
                            state = new UDPState();
                            IPEndPoint ep = new IPEndPoint(IPAddress.Any, Port);
                            UdpClient client = new UdpClient(ep);
                            state.EndPoint = ep;
                            state.Client = client;
                        }


                        state.Client.BeginReceive(_ReceiveCallback, state);
                        ret = true;
                    }
                    catch (Exception ex)
                    {
                        ErrorMessage = ex.Message;
                    }
                }
            }
            return ret;
        }
        public byte[] CreateBeginBroadcastSignal()
        {
            byte[] ret = Encoding.ASCII.GetBytes(SIGNAL_BEGINBROADCAST);
            return ret;
        }
        /// <summary>
        /// Decodes the whole buffer as ASCII and compares it with the signal, so any extra bytes
        /// make the match fail; an empty buffer returns false.
        /// </summary>
        public bool IsBeginBroadcastSignal(byte[] data)
        {
            bool ret = false;
            string str = string.Empty;
            if (data.Length > 0)
            {
                try
                {
                    str = Encoding.ASCII.GetString(data);
                }
                catch (Exception ex)
                {
                }

                if (string.IsNullOrWhiteSpace(str) == false)
                {
                    ret = str == SIGNAL_BEGINBROADCAST;
                }
            }
            return ret;
        }

        /// <summary>
        /// Runs once per received datagram while holding _sync, so UDPDataReceived handlers run
        /// under the lock and StopListen waits for them to return. It ends the receive, raises the
        /// event with the data and the sender, then arms the next receive unless a stop was
        /// requested.
        /// </summary>
        void _ReceiveCallback(IAsyncResult ar)
        {
            lock (_sync)
            {
                if (_closed == false)
                {
                    UdpClient client = ((UDPState)(ar.AsyncState)).Client;
                    IPEndPoint endPoint = ((UDPState)(ar.AsyncState)).EndPoint;
                    // Client is the UdpClient's underlying socket; when it is absent the datagram
                    // is not handled.
                    if (client.Client != null)
                    {

                        byte[] receiveBytes = client.EndReceive(ar, ref endPoint);
                        UDPState state = (UDPState)ar.AsyncState;
                        // EndReceive has already replaced endPoint with the sender's address, and
                        // that is what handlers see in EndPoint.
                        UDPDataReceivedEventArgs evnt = new UDPDataReceivedEventArgs();
                        var eh = UDPDataReceived;
                        if (eh != null)
                        {
                            evnt.ReceiveData = receiveBytes;
                            evnt.EndPoint = endPoint;
                            eh(this, evnt);
                        }


                        if (_GetStopListen() == false)
                        {
                            _BeginReceiveMessages(ref state);
                        }
                        else
                        {
                            // state is a local copy of the reference, so setting it to null does
                            // not clear _state.
                            state.Client.Close();
                            state = null;
                        }

                    }
                }
            }

        }

        /// <summary>
        /// Reads _stop_listen under _sync; it is called from the callback while that lock is
        /// already held, which works because lock is re-entrant on the same thread.
        /// </summary>
        bool _GetStopListen()
        {
            bool ret = false;
            lock (_sync)
            {
                ret = _stop_listen;
            }
            return ret;
        }

        /// <summary>
        /// True only when data begins with every byte of starts_with; an empty starts_with gives
        /// false because the loop never runs.
        /// </summary>
        bool ByteArrayStartsWith(byte[] data, byte[] starts_with)
        {
            bool ret = false;
            if (data.Length >= starts_with.Length)
            {
                for (int i = 0; i < starts_with.Length; i++)
                {
                    if (data[i] != starts_with[i])
                    {
                        ret = false;
                        break;
                    }

                    ret = true;
                }
            }
            return ret;
        }


        /// <summary>
        /// Sets the stop flag and closes the current socket under _sync, then clears _state; any
        /// exception from closing is ignored.
        /// </summary>
        public void StopListen()
        {
            lock (_sync)
            {
                _stop_listen = true;
                try
                {
                    if (_state != null)
                    {
                        if (_state.Client != null)
                        {
                            _state.Client.Close();
                        }
                    }
                    _state = null;
                }
                catch
                {
                }
            }
        }

    }
}
