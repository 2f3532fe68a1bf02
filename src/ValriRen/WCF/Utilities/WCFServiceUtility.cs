using System.Windows;
using System.Xml.Serialization;
using System.ServiceModel;
using System.ServiceModel.Discovery;
using System.ServiceModel.Channels;

namespace ValriRen.WCF.Utilities
{
    /// <summary>
    /// An object that holds the results of a connection method.
    /// Used to track if the connection was successful.
    /// </summary>
    class ConnectionMethod
    {
        /// <summary>
        /// The address of the service.
        /// </summary>
        public EndpointAddress Address
        {
            get { return address; }
            set { address = value; }
        }
        EndpointAddress address;

        /// <summary>
        /// The connection binding of the service.
        /// </summary>
        public Binding Binding
        {
            get { return binding; }
            set { binding = value; }
        }
        Binding binding;

        /// <summary>
        /// A boolean value that will flag if the connection to a service is successful.
        /// False by default.
        /// </summary>
        public bool Success
        {
            get { return success; }
            set { success = value; }
        }
        bool success;

        /// <summary>
        /// A string that will hold the error message if the connection fails.
        /// Empty by default.
        /// </summary>
        public string ErrorMessage
        {
            get { return errorMessage; }
            set { errorMessage = value; }
        }
        string errorMessage;

        /// <summary>
        /// Create a new instance of the connection method object.
        /// </summary>
        public ConnectionMethod()
        {
            Success = false;
            // Empty rather than null, so the message can be read or compared without a null check.
            // Address and Binding stay null until assigned.
            ErrorMessage = string.Empty;
        }
    }

    /// <summary>
    /// Holds a service call's outcome and its messages. Message and ExtendedMessage stay null until
    /// set, unlike ConnectionMethod's ErrorMessage.
    /// </summary>
    public class ServiceResult
    {
        public ServiceResultType Result
        {
            get { return result; }
            set { result = value; }
        }
        ServiceResultType result;

        public string Message
        {
            get { return message; }
            set { message = value; }
        }
        string message;

        public string ExtendedMessage
        {
            get { return extendedMessage; }
            set { extendedMessage = value; }
        }
        string extendedMessage;

        public bool IsSuccess
        {
            // Only RequestSuccess counts as success; every other ServiceResultType value reads as
            // failure.
            get { return (Result == ServiceResultType.RequestSuccess); }
        }

        public ServiceResult()
        {
            // Start as a failure so that a result whose outcome is never set reports IsSuccess as
            // false.
            Result = ServiceResultType.RequestFailure;
        }
    }
}
