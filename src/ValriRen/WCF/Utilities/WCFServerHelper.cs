/*
 * Hosts a WCF service on localhost over a TCP, named pipe or HTTP web binding, chosen by
 * ServiceType. A caller sets the properties and then calls Start. Start builds a ServiceHost,
 * either for type T or for a given object, and asks _GetConnectionMethod for the binding and
 * address. It then hands both to _OpenHost, which adds the endpoints and behaviours and opens the
 * host. The host stays in _host until Stop closes and clears it. Failures while building bindings,
 * adding extra endpoints or opening are caught rather than thrown: Start returns false,
 * ErrorMessage holds the text, and ErrorMessageReporting, if set, also receives it.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Web;

namespace ValriRen.WCF.Utilities
{
    /// <summary>
    /// T is the service implementation type and is used only by the Start overload that takes no
    /// instance.
    /// </summary>
    public class WCFServerHelper<T>
    {
        /// <summary>
        /// Signature of the ErrorMessageReporting callback, which gets one line of text per caught
        /// error or host fault.
        /// </summary>
        public delegate void ErrorMessageReportingDeletage(string message);
        private int _port;
        private string _name;
        /// <summary>
        /// Applied both to MaxReceivedMessageSize and to the reader quota MaxArrayLength of
        /// whichever binding is built.
        /// </summary>
        private int _maximum_message_size;
        /// <summary>
        /// Failures from additional endpoints are appended to this text, while connection and Open
        /// failures replace it.
        /// </summary>
        private string _error_message;
        private WCFServiceType _type;
        private List<IEndpointBehavior> _endpoint_behaviors;
        private List<IServiceBehavior> _behaviors;
        private List<AdditionalServiceEndpoint> _additional_endpoints;
        private bool _allow_streaming;        
        /// <summary>
        /// Set by each Start, used by _OpenHost and cleared by Stop; it is null before the first
        /// Start.
        /// </summary>
        ServiceHost _host = null;

        /// <summary>
        /// A public field rather than an event; every call site checks it for null first.
        /// </summary>
        public ErrorMessageReportingDeletage ErrorMessageReporting;        

        public int Port { get { return _port; } set { _port = value; } }
        public string ServiceName { get { return _name; } set { _name = value; } }
        public int MaximumMessageSize {get { return _maximum_message_size; } set { _maximum_message_size = value; } }
        public string ErrorMessage {get { return _error_message; } set { _error_message = value; } }                
        public WCFServiceType ServiceType {get { return _type; } set { _type = value; } }
        public List<IEndpointBehavior> CustomServiceEndpointBehaviors { get { return _endpoint_behaviors; } set { _endpoint_behaviors = value; } }
        public List<IServiceBehavior> CustomHostBehaviors { get { return _behaviors; } set { _behaviors = value; } }
        public List<AdditionalServiceEndpoint> AdditionalServiceEndpoints { get { return _additional_endpoints; } set { _additional_endpoints = value; } }
        public bool AllowStreaming { get { return _allow_streaming; } set { _allow_streaming = value; } }

        // ********************************************************************************
        //
        // ********************************************************************************
        public WCFServerHelper()
        {
            // With the default port of 0, Start switches ServiceType to InterProcess, so the REST
            // default set below takes effect only once a port is given.
            Port = 0;
            // With streaming off, a message larger than 1,000,000 bytes is rejected by the
            // binding.
            MaximumMessageSize = 1000000;
            ErrorMessage = string.Empty;
            CustomServiceEndpointBehaviors = new List<IEndpointBehavior>();
            ServiceType = WCFServiceType.REST;
            AdditionalServiceEndpoints = new List<AdditionalServiceEndpoint>();
            CustomHostBehaviors = new List<IServiceBehavior>();
            AllowStreaming = false;

        }
        // ********************************************************************************
        //
        // ********************************************************************************
        public bool Start(Type endpoint_contract)
        {
            bool rc = false;

            if (Port == 0)
            {
                ServiceType = WCFServiceType.InterProcess;
            }

            rc = _StartTypeOnly(endpoint_contract);            

            return rc;
        }
        // ********************************************************************************
        //
        // ********************************************************************************
        public bool Start(object instance_contract, Type endpoint_contract)
        {
            bool rc = false;

            // Applies the same port rule as the type-only overload.
            if (Port == 0)
            {
                ServiceType = WCFServiceType.InterProcess;
            }

            rc = _StartInstanceOnly(instance_contract, endpoint_contract);

            return rc;
        }
        // ********************************************************************************
        //
        // ********************************************************************************
        private bool _StartInstanceOnly(object instance_contract, Type endpoint_contract)
        {
            bool rc = false;
            // The given object becomes the single service instance for every call, so its state is
            // shared by all clients.
            _host = new ServiceHost(instance_contract);
            rc = _OpenHost(_GetConnectionMethod(), endpoint_contract);
            return rc;
        }
        // ********************************************************************************
        //
        // ********************************************************************************
        private bool _StartTypeOnly(Type endpoint_contract)
        {
            bool rc = false;
            // WCF creates the instances of T itself, as the service's instancing settings direct.
            _host = new ServiceHost(typeof(T));
            rc = _OpenHost(_GetConnectionMethod(), endpoint_contract);
            return rc;
        }
        // ********************************************************************************
        //
        // ********************************************************************************
        private bool _OpenHost(List<ConnectionMethod> connection_list, Type endpoint_contract)
        {
            bool rc = false;                        

            // _GetConnectionMethod returns at most one entry, so this loop runs once or not at
            // all.
            foreach (ConnectionMethod connection in connection_list)
            {
                if (connection.Success)
                {
                    var endpoint = _host.AddServiceEndpoint(endpoint_contract, connection.Binding, connection.Address.Uri);

					// A WebHttpBinding endpoint needs WebHttpBehavior to dispatch plain HTTP
					// requests. Automatic format selection answers in XML or JSON depending on the
					// request, and the generated help page is turned off.
					if (ServiceType == WCFServiceType.REST)
					{
						var behaviour = new WebHttpBehavior();
						behaviour.AutomaticFormatSelectionEnabled = true;
						behaviour.HelpEnabled = false;
						endpoint.Behaviors.Add(behaviour);
					}

					// Custom endpoint behaviours are added only to the main endpoint, after the
					// web behaviour.
					foreach (var behaviour in CustomServiceEndpointBehaviors)
                    {
                        endpoint.Behaviors.Add(behaviour);
                    }

                    // Additional endpoints expose the same contract with their own binding and
                    // URI. Each one is wrapped in its own try, so one failure does not stop the
                    // rest from being added.
                    foreach (AdditionalServiceEndpoint ep in AdditionalServiceEndpoints)
                    {
                        try
                        {
                            // From here on, endpoint refers to the additional endpoint, so the
                            // behaviours below attach to it and not to the main one.
                            endpoint = _host.AddServiceEndpoint(endpoint_contract, ep.Binding, ep.URI);

                            foreach (var behaviour in ep.Behavior)
                            {
                            
                                endpoint.Behaviors.Add(behaviour);
                                if (!endpoint.EndpointBehaviors.Contains(behaviour))
                                    endpoint.EndpointBehaviors.Add(behaviour);
                            }                        
                        }
                        catch (Exception ex)
                        {
                            // Starting from the empty default, two failures give ", first,
                            // second".
                            ErrorMessage = ErrorMessage + ", " + ex.Message;
                        }
                    }

                    // Host behaviours apply to the whole service description rather than to a
                    // single endpoint.
                    foreach (var behaviour in CustomHostBehaviors)
                    {
                        _host.Description.Behaviors.Add(behaviour);
                    }

                }
                else
                {
                    // The host is still opened below even when no endpoint was added, so the final
                    // rc comes from the Open attempt alone.
                    rc = false;
                    ErrorMessage = connection.ErrorMessage;
                }
            }

            try
            {
                _host.Open();
                rc = true;
                // Removing the handler before adding it keeps exactly one subscription to this
                // host's Faulted event.
                _host.Faulted -= _host_Faulted;
                _host.Faulted += _host_Faulted;
            }
            catch (Exception ex)
            {
                rc = false;
                // This replaces any text that earlier failures from additional endpoints appended.
                ErrorMessage = ex.Message;
                if (ErrorMessageReporting != null)
                {
                    ErrorMessageReporting("WCF Error (_OpenHost): " + ex.Message);
                }
            }

            return rc;
        }
        // ********************************************************************************
        //
        // ********************************************************************************
        private void _host_Faulted(object sender, EventArgs e)
        {
            // Only reports the fault; _host is neither restarted nor cleared, so a caller must
            // call Stop and then Start to recover.
            if (ErrorMessageReporting != null)
            {
                ErrorMessageReporting("WCF Error (_host_Faulted): Host Faulted");
            }             
        }
        // ********************************************************************************
        //
        // ********************************************************************************
        public void Stop()
        {
            try
            {                
                // Close lets pending work finish, and Abort then releases whatever is left. Any
                // exception is swallowed, including a null _host when Stop runs before Start or
                // twice. If Close throws, the host is aborted and _host is cleared.
                try
                {
                    _host.Close();
                }
                catch (Exception)
                {
                    _host.Abort();
                }
                _host.Abort();
                _host = null;
            }
            catch (Exception)
            {                
            }
        }
        // ********************************************************************************
        //
        // ********************************************************************************
        private List<ConnectionMethod> _GetConnectionMethod()
        {
            List<ConnectionMethod> connection_list = new List<ConnectionMethod>();
            
            try
            {
                ConnectionMethod connection = null;

                // Any ServiceType value without a case here adds nothing and leaves the list
                // empty.
                switch (ServiceType)
                {
                    case WCFServiceType.NetTcp:

                        NetTcpBinding tcp = new NetTcpBinding();
                        tcp.MaxReceivedMessageSize = MaximumMessageSize;
                        tcp.ReaderQuotas.MaxArrayLength = MaximumMessageSize;                        
                        // No transport security or client authentication is set on the TCP
                        // channel.
                        tcp.Security.Mode = SecurityMode.None;
                        // Streamed transfer lifts the buffering limit on large payloads, and the
                        // 24 hour send timeout keeps long transfers from being cut off at the
                        // default timeout.
                        if (AllowStreaming == true)
                        {
                            tcp.TransferMode = TransferMode.Streamed;
                            tcp.SendTimeout = new TimeSpan(24, 00, 00);                            
                        }
                        
                        connection = new ConnectionMethod();
                        connection.Binding = tcp;
                        connection.Address = new EndpointAddress("net.tcp://localhost:" + Port.ToString() + "/" + ServiceName);
                        connection.Success = true;

                        connection_list.Add(connection);

                        break;                        

                    case WCFServiceType.InterProcess:

                        // Security settings are left at the NetNamedPipeBinding defaults.
                        var interprocess = new NetNamedPipeBinding();
                        interprocess.MaxReceivedMessageSize = MaximumMessageSize;
                        interprocess.ReaderQuotas.MaxArrayLength = MaximumMessageSize;
                        
                        if (AllowStreaming == true)
                        {
                            interprocess.TransferMode = TransferMode.Streamed;
                            interprocess.SendTimeout = new TimeSpan(24, 00, 00);                            
                        }
                        
                        connection = new ConnectionMethod();
                        connection.Binding = interprocess;
                        // A pipe address carries no port; only ServiceName tells services on the
                        // same machine apart.
                        connection.Address = new EndpointAddress("net.pipe://localhost/" + ServiceName);
                        connection.Success = true;

                        connection_list.Add(connection);

                        break;

                    case WCFServiceType.REST:

                        // *********************************************

                        var rest = new WebHttpBinding();
                        rest.MaxReceivedMessageSize = MaximumMessageSize;
                        rest.ReaderQuotas.MaxArrayLength = MaximumMessageSize;
                        // Plain HTTP without transport security.
                        rest.Security.Mode = WebHttpSecurityMode.None;
                        if (AllowStreaming == true)
                        {
                            rest.TransferMode = TransferMode.Streamed;
                            rest.SendTimeout = new TimeSpan(24, 00, 00);
                        }

                        // ************************************************

                        connection = new ConnectionMethod();
                        connection.Binding = rest;
                        connection.Address = new EndpointAddress("http://localhost:" + Port.ToString() + "/" + ServiceName);
                        connection.Success = true;

                        connection_list.Add(connection);

                        break;
                }
            }
            catch (Exception ex)
            {
                // A failure entry carries no binding or address; _OpenHost only copies its
                // message.
                ConnectionMethod connection = new ConnectionMethod();
                connection.ErrorMessage = ex.Message;
                connection.Success = false;
                connection_list.Add(connection);

                if (ErrorMessageReporting != null)
                {
                    ErrorMessageReporting("WCF Error (_GetConnectionMethod): " + ex.Message);
                }
            }

            return connection_list;
        }
        // ********************************************************************************
        //
        // ********************************************************************************
        public void _TestFault()
        {
            // Closes the running host directly and leaves _host set, so Stop can still be called
            // on the same instance afterwards.
            _host.Close();
        }
        // ********************************************************************************
        
    }
}
