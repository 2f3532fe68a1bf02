/*
 * Wraps a WCF client channel for contract T, building a NetTcp, named-pipe or WebHttp binding from
 * its settings and opening either a plain or a duplex channel. Connect builds the factory and
 * channel, then pings the service. CallProcedure runs caller code against the channel after
 * IsConnected has checked it; for non-REST types IsConnected pings, rebuilds a missing or faulted
 * factory and retries. SetCallbackObject must run before Connect, because the stored
 * InstanceContext decides whether a duplex factory is built. Channel Faulted and Closed events set
 * a shared flag that IsConnected reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Security;

namespace ValriRen.WCF.Utilities
{
    public class WCFClientHelper<T> where T : IServiceContractBase
    {
        /// <summary>
        /// Channel proxy from whichever factory was built last. It stays default(T) until a
        /// connection is created, and Close does not reset it.
        /// </summary>
        private T mysvc = default(T);
        /// <summary>
        /// Used instead of factory when a callback InstanceContext is set; each connection attempt
        /// builds only one of the two.
        /// </summary>
        private DuplexChannelFactory<T> factory_cb;
        private ChannelFactory<T> factory;
        private InstanceContext _context_for_callback;
		/// <summary>
		/// Set to true by channel Faulted or Closed events, or by IsConnected when the factory it
		/// expects is null. Nothing in this class sets it back to false.
		/// </summary>
		private bool _is_faulted = false;
		/// <summary>
		/// Invoked by CallProcedure after a MessageSecurityException. Its Result replaces the
		/// call's result, and the call is then run once more whatever it returns.
		/// </summary>
		public delegate ServiceResult OnServiceMessageSecurityExceptionCallBackDelegate(WCFClientHelper<T> client);

		#region Properties

		public string IPAddress { get; set; }
		public int Port { get; set; }
		public string ServiceName { get; set; }
		public string ErrorMessage { get; set; }
		/// <summary>
		/// Applied to both MaxReceivedMessageSize and ReaderQuotas.MaxArrayLength of the generated
		/// binding, but not to an AlternateBinding.
		/// </summary>
		public int MaximumMessageSize { get; set; }
		/// <summary>
		/// Extra pings IsConnected makes after a failure for non-REST types; the default of 2
		/// allows up to four pings in all.
		/// </summary>
		public int ConnectionRetries { get; set; }
		/// <summary>
		/// Set as the channel's OperationTimeout, so it bounds each operation call, Ping included.
		/// </summary>
		public TimeSpan ConnectionTimeout { get; set; }
		public List<IEndpointBehavior> CustomBehaviors { get; set; }
		public WCFServiceType ServiceType { get; set; }
		public OnServiceMessageSecurityExceptionCallBackDelegate ServiceMessageSecurityExceptionCallBack { get; set; }
		public Object ServiceMessageSecurityExceptionData { get; set; }

		/// <summary>
		/// Returns the current channel without checking it. Going through CallProcedure makes
		/// IsConnected run first.
		/// </summary>
		public T TheService
		{
			get { return this.mysvc; }
		}
		#endregion

		/// <summary>
		/// Defaults to REST with Port 0, but CreateConnection turns a zero port into InterProcess,
		/// so a REST or NetTcp client has to set Port before connecting.
		/// </summary>
		public WCFClientHelper()
		{
			this.CustomBehaviors = new List<IEndpointBehavior>();
			this.IPAddress = String.Empty;
			this.Port =  0;
			this.ServiceName = String.Empty;
			this.ErrorMessage = String.Empty;
			this.MaximumMessageSize = 1000000;
			this.ConnectionRetries = 2;
			this.ConnectionTimeout = new TimeSpan(0, 0, 15);
			this.ServiceType = WCFServiceType.REST;
			this._context_for_callback = null;
			this.WasDisconnected = true;
			this.AllowStreaming = false;
		}

        #region Call Procedure
     
        /// <summary>
        /// Runs codeBlock at most twice. A second pass happens only after an AccessDenied result
        /// when ServiceMessageSecurityExceptionCallBack is set; otherwise the first outcome is
        /// returned. Each pass calls IsConnected first, so for non-REST types every call pings, and
        /// may reconnect, before the real operation. No exception escapes: failures come back as
        /// RequestFailure or AccessDenied, with the exception text in ExtendedMessage.
        /// </summary>
        public ServiceResult<TResult> CallProcedure<TResult>(Func<T, TResult> codeBlock)
        {
            int passes = 0;
            ServiceResult<TResult> sr = new ServiceResult<TResult>();

            while (passes < 2)
            {
                try
                {
                    //Check that channel is not null and the state is oped
                    if (this.IsConnected())
                    {
                        //Call the procedure from the function delegate
                       sr.ResultData = codeBlock(this.mysvc);
                       sr.Result = ServiceResultType.RequestSuccess;
                    }
                    else
                    {
                        sr.Message = "Failed To Connect";
                        sr.ExtendedMessage = this.ErrorMessage;
                        sr.Result = ServiceResultType.RequestFailure;
                    }
                }
                catch (MessageSecurityException ex)
                {
                    sr.Message = "Access Denied";
                    sr.ExtendedMessage = ex.Message;
                    sr.Result = ServiceResultType.AccessDenied;
                }
                catch (Exception ex)
                {
                    sr.Message = "Request Failure";
                    sr.ExtendedMessage = ex.Message;
                    sr.Result = ServiceResultType.RequestFailure;
                }
                passes++;
                // Example: the first pass throws MessageSecurityException and passes becomes 1, so
                // the else branch runs. With a callback the loop repeats once; without one, passes
                // is pushed to 2 and AccessDenied is returned.
                if (sr.Result != ServiceResultType.AccessDenied || passes >= 2)
                    break;
                else
                {
                    if (ServiceMessageSecurityExceptionCallBack != null)
                    {
                        ServiceResult rr = ServiceMessageSecurityExceptionCallBack(this);
                        // Every later branch reassigns Result, but Message and ExtendedMessage are
                        // written only on failure paths, so a second-pass success keeps the first
                        // pass's texts.
                        sr.Result = rr.Result;
                        if (!sr.IsSuccess)
                        {
                            sr.Message = rr.Message;
                            sr.ExtendedMessage = rr.ExtendedMessage;
                        }
                    }
                    else
                    {
                        // Pushes passes to 2 so the loop exits without a retry.
                        passes++;
                    }
                }
            }
            return sr;
        }

        /// <summary>
        /// Same flow as the generic overload, for operations without a return value; only Result
        /// and the message fields are filled.
        /// </summary>
        public ServiceResult CallProcedure(Action<T> codeBlock)
        {
            int passes = 0;
            ServiceResult sr = new ServiceResult();

            while (passes < 2)
            {
                try
                {
                    //Check that channel is not null and the state is oped
                    if (this.IsConnected())
                    {
                        //Call the procedure from the function delegate
                        codeBlock(this.mysvc);
                        sr.Result = ServiceResultType.RequestSuccess;
                    }
                    else
                    {
                        sr.Message = "Failed To Connect";
                        sr.ExtendedMessage = this.ErrorMessage;
                        sr.Result = ServiceResultType.RequestFailure;
                    }
                }
                catch (MessageSecurityException ex)
                {
                    sr.Message = "Access Denied";
                    sr.ExtendedMessage = ex.Message;
                    sr.Result = ServiceResultType.AccessDenied;
                }
                catch (Exception ex)
                {
                    sr.Message = "Request Failure";
                    sr.ExtendedMessage = ex.Message;
                    sr.Result = ServiceResultType.RequestFailure;
                }
                passes++;
                if (sr.Result != ServiceResultType.AccessDenied || passes >= 2)
                    break;
                else
                {
                    if (ServiceMessageSecurityExceptionCallBack != null)
                    {
                        ServiceResult rr = ServiceMessageSecurityExceptionCallBack(this);
                        sr.Result = rr.Result;
                        if (!sr.IsSuccess)
                        {
                            sr.Message = rr.Message;
                            sr.ExtendedMessage = rr.ExtendedMessage;
                        }
                    }
                    else
                    {
                        passes++;
                    }
                }
            }
            return sr;
        }

        #endregion

        /// <summary>
        /// Returns false when the binding or address could not be built, with ErrorMessage from
        /// that step. It also returns false when the first Ping throws, with the exception text; in
        /// that case the factory and channel are left in place.
        /// </summary>
        public bool Connect()
        {
            //Create the connection and then ping it
            bool success = this.CreateConnection();

            if (success)
            {
                //Ping to make sure the connection really exists
                success = this.Ping();
            }
            return success;
        }

        /// <summary>
        /// Aborts, closes and nulls whichever factories exist; TheService still returns the old
        /// channel. The next non-REST IsConnected finds the null factory, marks it faulted and
        /// rebuilds.
        /// </summary>
        public void Close()
        {
            CloseFactoryConnection();
        }

        /// <summary>
        /// A non-null context makes _CreateConnection build a DuplexChannelFactory that dispatches
        /// callbacks to implementation. Calling this again only affects the next connection that is
        /// built.
        /// </summary>
        public InstanceContext SetCallbackObject(Object implementation)
        {
            //Create the callback instance context so connection can be made
            this._context_for_callback = new InstanceContext(implementation);

            //Return the instance context
            return this._context_for_callback;
        }

        /// <summary>
        /// A zero port overwrites ServiceType, which stays InterProcess even if Port changes later,
        /// until the caller sets ServiceType again.
        /// </summary>
        private bool CreateConnection()
        {
            bool success = false;

            //If the port is set to zero then we will assume it's an inter-process connection
            if (this.Port == 0)
                this.ServiceType = WCFServiceType.InterProcess;

            //Make sure we actually create the channel
            success = this._CreateConnection(this._context_for_callback);

            //Return to the caller
            return success;
        }

        /// <summary>
        /// Stores the factory in factory or factory_cb, and the channel in mysvc, using
        /// GetConnectionMethod's binding and address. On failure only ErrorMessage changes and the
        /// existing fields are left alone.
        /// </summary>
        private bool _CreateConnection(InstanceContext context)
        {
            //Create the connection channel
            ConnectionMethod cm = this.GetConnectionMethod();
            if (context == null)
            {
                if (cm.Success)
                {

                    //Now create the WCF service channel reference
                    this.factory = new ChannelFactory<T>(cm.Binding, cm.Address);

                    //Check the service type to see if we need to add the web behavior
                    switch (this.ServiceType)
                    {
                        case WCFServiceType.NetTcp:
                        case WCFServiceType.InterProcess:
                            break;
                        case WCFServiceType.REST:
                            // An AlternateBinding replaces the WebHttpBinding, so the web behavior
                            // is added only to the binding generated here.
                            if (this.AlternateBinding == null)
                                this.factory.Endpoint.Behaviors.Add(new WebHttpBehavior());
                            break;
                    }

                    //Add and custom behaviors
                    foreach (IEndpointBehavior behavior in this.CustomBehaviors)
                    {
                        if (this.factory != null)
                            this.factory.Endpoint.EndpointBehaviors.Add(behavior);
                    }

                    // Both Faulted and Closed go to the same handler, so a normal close also
                    // counts as a fault for IsConnected.
                    this.mysvc = this.factory.CreateChannel();
                    ((IContextChannel)this.mysvc).OperationTimeout = this.ConnectionTimeout;
                    ((ICommunicationObject)this.mysvc).Faulted += new EventHandler(factory_Faulted);
                    ((ICommunicationObject)this.mysvc).Closed += new EventHandler(factory_Faulted);
                }
                else
                {
                    this.ErrorMessage = cm.ErrorMessage;
                }
            }
            else
            {
                if (cm.Success)
                {
                    // The duplex path never adds WebHttpBehavior, whatever ServiceType is.
                    this.factory_cb = new DuplexChannelFactory<T>(context, cm.Binding, cm.Address);

                    //Add and custom behaviors
                    foreach (IEndpointBehavior behavior in this.CustomBehaviors)
                    {
                        this.factory_cb.Endpoint.EndpointBehaviors.Add(behavior);
                    }

                    this.mysvc = this.factory_cb.CreateChannel();
                    ((IContextChannel)this.mysvc).OperationTimeout = this.ConnectionTimeout;
                    ((ICommunicationObject)this.mysvc).Faulted += new EventHandler(factory_Faulted);
                    ((ICommunicationObject)this.mysvc).Closed += new EventHandler(factory_Faulted);
                }
                else
                {
                    this.ErrorMessage = cm.ErrorMessage;
                }
            }

            return cm.Success;
        }

        /// <summary>
        /// Chooses the binding and address from ServiceType. AlternateEndpointAddress replaces the
        /// composed address, and AlternateBinding replaces the binding after size, security and
        /// streaming were set on the discarded one. Any exception comes back as Success false with
        /// its message, which _CreateConnection copies into ErrorMessage.
        /// </summary>
        private ConnectionMethod GetConnectionMethod()
        {
            ConnectionMethod cm = new ConnectionMethod();
            try
            {
                switch (this.ServiceType)
                {
                    case WCFServiceType.NetTcp:
                        {
                            NetTcpBinding ntc = new NetTcpBinding();
                            ntc.MaxReceivedMessageSize = this.MaximumMessageSize;
                            ntc.ReaderQuotas.MaxArrayLength = this.MaximumMessageSize;
                            // Security is off, so the service must use a matching security mode
                            // for calls to go through.
                            ntc.Security.Mode = System.ServiceModel.SecurityMode.None;
                            if (this.AllowStreaming)
                                ntc.TransferMode = TransferMode.Streamed;
                            cm.Binding = ntc;
                            cm.Address = this.AlternateEndpointAddress == null ? new EndpointAddress("net.tcp://" + this.IPAddress + ":" + this.Port.ToString() + "/" + this.ServiceName) : this.AlternateEndpointAddress;
                            cm.Success = true;
                        }
                        break;
                    case WCFServiceType.InterProcess:
                        {
                            NetNamedPipeBinding nnp = new NetNamedPipeBinding();
                            nnp.MaxReceivedMessageSize = this.MaximumMessageSize;
                            nnp.ReaderQuotas.MaxArrayLength = this.MaximumMessageSize;
                            if (this.AllowStreaming)
                                nnp.TransferMode = TransferMode.Streamed;
                            cm.Binding = nnp;
                            // Named pipes ignore IPAddress and Port and always target the local
                            // machine.
                            cm.Address = this.AlternateEndpointAddress == null ? new EndpointAddress("net.pipe://localhost/" + this.ServiceName) : this.AlternateEndpointAddress;
                            cm.Success = true;
                        }
                        break;
                    case WCFServiceType.REST:
                        {
                            WebHttpBinding wb = new WebHttpBinding();
                            wb.MaxReceivedMessageSize = this.MaximumMessageSize;
                            wb.ReaderQuotas.MaxArrayLength = this.MaximumMessageSize;
                            wb.Security.Mode = WebHttpSecurityMode.None;
                            if (this.AllowStreaming)
                                wb.TransferMode = TransferMode.Streamed;
                            cm.Binding = wb;
                            cm.Address = this.AlternateEndpointAddress == null ? new EndpointAddress("http://" + this.IPAddress + ":" + this.Port.ToString() + "/" + this.ServiceName) : this.AlternateEndpointAddress;
                            cm.Success = true;
                        }
                        break;
                }

                if (this.AlternateBinding != null)
                    cm.Binding = this.AlternateBinding;
            }
            catch (Exception ex)
            {
                cm.ErrorMessage = ex.Message;
                cm.Success = false;
            }

            return cm;
        }

        /// <summary>
        /// The flag matters only to IsConnected, which rebuilds the connection when it is set and a
        /// ping fails.
        /// </summary>
        private void factory_Faulted(object sender, EventArgs e)
        {
            this._is_faulted = true;
        }

		#region Communicate

		/// <summary>
		/// Calls the contract's Ping operation. Returns false without touching ErrorMessage when no
		/// channel exists yet.
		/// </summary>
		private bool Ping()
        {
            bool success = false;

            try
            {
                if (this.mysvc != null)
                {
                    this.mysvc.Ping();
                    success = true;
                }
            }
            catch (Exception ex)
            {
                this.ErrorMessage = ex.Message;
                success = false;
            }

            return success;
        }

        #endregion

        /// <summary>
        /// Abort ends the factory at once instead of waiting for pending work. Any exception makes
        /// this return false, which stops IsConnected from rebuilding. mysvc is not cleared here.
        /// </summary>
        private bool CloseFactoryConnection()
        {
            bool success = false;

            try
            {
                if (this.factory != null)
                {
                    this.factory.Abort();
                    this.factory.Close();
                    this.factory = null;
                }
                if (this.factory_cb != null)
                {
                    this.factory_cb.Abort();
                    this.factory_cb.Close();
                    this.factory_cb = null;
                }

                success = true;
            }
            catch (Exception)
            {
                success = false;
            }

            return success;
        }

		#region Public Methods

		/// <summary>
		/// For non-REST types this pings up to ConnectionRetries + 2 times and records the final
		/// outcome in WasDisconnected. When a ping fails and the fault flag is set, it rebuilds the
		/// connection; the rebuilt channel is tested only by the next pass. REST types are assumed
		/// reachable, and a connection is built only when the factory or channel is missing.
		/// </summary>
		public bool IsConnected()
        {
            bool success = false;

            if (this.ServiceType != WCFServiceType.REST)
            {
                //Get out retries
                int attempts = this.ConnectionRetries + 1;

                //Status check in a do loop
                bool loop_run = true;
                int passes = 0;
                while (loop_run)
                {
                    loop_run = false;
                    success = this.Ping();

                    if (this._context_for_callback == null)
                    {
                        // Checks only the factory that matches the current context; a missing one
                        // counts as a fault and forces a rebuild after a failed ping.
                        if (this.factory == null)
                        {
                            this._is_faulted = true;
                        }
                    }
                    else
                    {
                        if (this.factory_cb == null)
                        {
                            this._is_faulted = true;
                        }
                    }

                    if (!success && this._is_faulted)
                    {
                        //The channel is faulted, so close it and create a new one
                        bool rr = this.CloseFactoryConnection();
                        if (rr)
                        {
                            // The result of CreateConnection is ignored; the next pass's Ping
                            // decides.
                            this.CreateConnection();
                        }
                    }

                    if (!success)
                    {
                        // Trace with ConnectionRetries 2: attempts is 3, and failed pings move
                        // passes from 0 through 1 and 2 to 3 before the loop stops, four pings in
                        // all.
                        if (passes < attempts)
                        {
                            passes++;
                            loop_run = true;
                        }
                        this.WasDisconnected = true;
                    }
                    else
                    {
                        this.WasDisconnected = false;
                    }
                }
            }
            else
            {
                //Assume it is a web service and always available
                success = true;

                // No ping is made: the REST check succeeds whenever a channel exists, and it fails
                // only if CreateConnection does.
                if (this.factory == null || this.mysvc == null)
                {
                    success = this.CreateConnection();
                }
            }

            return success;
        }

        /// <summary>
        /// When set, used as-is for every service type in place of the address composed from
        /// IPAddress, Port and ServiceName.
        /// </summary>
        public EndpointAddress AlternateEndpointAddress { get; set; }

        /// <summary>
        /// Replaces the generated binding for every type. Size and streaming settings are not
        /// applied to it, and for REST it also keeps WebHttpBehavior from being added.
        /// </summary>
        public Binding AlternateBinding { get; set; }

        /// <summary>
        /// Starts true and is updated only by the non-REST path of IsConnected.
        /// </summary>
        public bool WasDisconnected { get; set; }

        /// <summary>
        /// Sets the generated binding's TransferMode to Streamed; it has no effect when
        /// AlternateBinding is set.
        /// </summary>
        public bool AllowStreaming { get; set; }

		#endregion
    }
}
