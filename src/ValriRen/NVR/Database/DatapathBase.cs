namespace ValriRen.NVR.Database
{
    /// <summary>
    /// Base class that handles parts common to all datapath classes
    /// </summary>
    public class DataPathBase : LoggingBase
    {
        /// <summary>
        /// Handles all io requests
        /// </summary>
        protected LowLevel.IndexIORequestHandler _index_io_request = null;
        /// <summary>
        /// Handles the raw io and uses the DatafileIO class
        /// </summary>
        protected LowLevel.FileSystemIO _filesystem_io = null;
        /// <summary>
        /// Constants used when retrieving and setting attached properties
        /// <seealso cref="IOResult"/>
        /// <seealso cref="IOProperties"/>
        /// </summary>
        protected Constants _constants = new Constants();

        /// <summary>
        /// Get/set the timeout value when waiting for a request to complete, in milliseconds
        /// </summary>
        public int RequestTimeout { get; set; }

        /// <summary>
        /// Constructor that needs the IndexIORequestHandler instance to make requests
        /// </summary>
        /// <param name="index_io_request">A <see cref="LowLevel.IndexIORequestHandler"/> instance that has been started</param>
        public DataPathBase(LowLevel.IndexIORequestHandler index_io_request)
        {
            // Each reader gets its own FileSystemIO, while the request handler is passed in and
            // may be shared with other datapath objects.
            _filesystem_io = new LowLevel.FileSystemIO();
            _index_io_request = index_io_request;
            // Default wait of 5000 ms (5 seconds); callers can change RequestTimeout after
            // construction.
            RequestTimeout = 5000;
        }
    }
}
