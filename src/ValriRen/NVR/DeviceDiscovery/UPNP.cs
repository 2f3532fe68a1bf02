/*
 * Runs a UPnP search through ManagedUPnP's Discovery and reports each newly seen root device as a
 * CaptureDevice through OnDeviceDiscovered. Start creates the search and a one-shot timer that
 * fires after TimeOut. The search ends either through Stop or through that timer. Whichever of the
 * two first calls _ReleaseDiscovery does its shutdown work: Stop calls base.Stop, and the timer
 * raises OnDeviceDiscoveryCompleted. One lock object guards both the busy flag and the discovery
 * field.
 */
using System;
using System.Net.Security;


using ManagedUPnP;



using System.Threading;




namespace ValriRen.NVR.DeviceDiscovery
{
    public class UPNP : DeviceDiscoveryBase
    {
        


#region UPNP
        /// <summary>
        /// Set to null once released; _ReleaseDiscovery uses that null to tell whether the search
        /// is still live.
        /// </summary>
        private Discovery discovery;
        private object _sync2 = new object();
        /// <summary>
        /// Reset to false on each successful Start; reads and writes go through _sync2.
        /// </summary>
        private bool _isbusy = false;
        /// <summary>
        /// One-shot timer: its period is Infinite, so it fires once after the due time set in
        /// Start.
        /// </summary>
        private Timer _t_timeout;



        private void _SetIsBusy(bool enable)
        {
            lock (_sync2)
            {
                _isbusy = enable;
            }
        }


        private bool _IsBusy()
        {
            bool b = false;


            lock (_sync2)
            {
                b = _isbusy;
            }

            return b;
        }


        public override bool Start()
        {
            bool ok = base.Start();

            // Nothing is created when base.Start fails, so discovery stays null and a later Stop
            // or release does no work.
            if (ok)
            {
                _SetIsBusy(false);

                discovery = new Discovery(null, AddressFamilyFlags.IPvBoth, false);
                
                // The handlers are attached before discovery.Start, so devices found right away
                // are not missed.
                discovery.DeviceAdded += new DeviceAddedEventHandler(discovery_DeviceAdded);
                discovery.SearchComplete += new SearchCompleteEventHandler(discovery_SearchComplete);

                discovery.Start();

                // The due time is TimeOut in milliseconds; for example, a TimeOut of 30 seconds
                // gives 30000.
                _t_timeout = new System.Threading.Timer(_t_timeout_cb, null, (int)TimeOut.TotalMilliseconds, System.Threading.Timeout.Infinite);
            }

            return ok;
        }


        void discovery_SearchComplete(object sender, SearchCompleteEventArgs e)
        {
        }


        void discovery_DeviceAdded(object sender, DeviceAddedEventArgs e)
        {
                Uri uri = new UriBuilder("http", e.Device.RootHostAddresses[0].ToString()).Uri;
                _WriteToLog(LoggingBase.LogActivityType.Information, "Device discovered : Friendly Name : " + e.Device.FriendlyName + ", Device URI : " + uri.ToString());

                // A device is reported only if its URI has not been found before in this run.
                if (IsDeviceAlreadyFound(uri) == false)
                {
                    _WriteToLog(LoggingBase.LogActivityType.Information, "Device is a UPNP server.");


                    var device = new CaptureDevice();
                    device.DeviceURI = uri;


                    device.Standard = DeviceStandard.UPNP;


                    device.HasHTTPServer = String.IsNullOrWhiteSpace(e.Device.PresentationURL) == false;
                    if (device.HasHTTPServer)
                    {
                        device.Properties.Set("presentationurl", e.Device.PresentationURL);
                    }
                    else
                    {
                        device.HasHTTPServer = HasHTTPServer(device.DeviceURI.Host, 0);
                        if (device.HasHTTPServer)
                        {
                            device.Properties.Set("presentationurl", "http://" + device.DeviceURI.Host);
                        }
                    }

                     _WriteToLog(LoggingBase.LogActivityType.Information, device.DeviceURI.Host + ", Has webserver : " + device.HasHTTPServer.ToString());
                    

                    // The remaining properties are copied straight from the UPnP device
                    // description.
                    device.Properties.Set("name", e.Device.FriendlyName);
                    device.Properties.Set("hardware", e.Device.ModelName + " " + e.Device.ModelNumber);
                    device.Properties.Set("manufacturer", e.Device.ManufacturerName);
                    device.Properties.Set("manufacturerurl", e.Device.ManufacturerURL);
                    device.Properties.Set("serialnumber", e.Device.SerialNumber);
                    device.Properties.Set("uniquename", e.Device.UniqueDeviceName);


                    var e2 = new DeviceDiscoveredEventArgs();
                    e2.Device = device;
                    this.OnDeviceDiscovered(e2);
                }
            
        }


        public override void Stop()
        {
            if (_ReleaseDiscovery() == false)
            {
                this._WriteToLog(LoggingBase.LogActivityType.Information, "User Cancelled Device Discovery");

                // The timer is stopped before disposal so its callback cannot run after the user
                // has stopped the search.
                _t_timeout.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
                _t_timeout.Dispose();

                base.Stop();
            }
        }

        void _t_timeout_cb(object state)
        {
            // On timeout base.Stop is not called here; only the completion event is raised.
            if (_ReleaseDiscovery() == false)
            {
                this._WriteToLog(LoggingBase.LogActivityType.Information, "Device Discovery Timed Out, " + TimeOut.ToString());

                OnDeviceDiscoveryCompleted(new EventArgs());
            }
        }



        /// <summary>
        /// Tears the search down: under the lock it stops, unhooks and disposes the discovery object
        /// and clears it. It returns true when that was already done, so only the first caller sees
        /// false, and Stop and the timeout never both run their shutdown work.
        /// </summary>
        bool _ReleaseDiscovery()
        {
            bool already_released = false;

            lock (_sync2)
            {
                already_released = (discovery == null);

                if (!already_released)
                {
                    discovery.Stop();
                    discovery.DeviceAdded -= discovery_DeviceAdded;
                    discovery.SearchComplete -= discovery_SearchComplete;
                    discovery.Dispose();
                    discovery = null;
                }
            }

            return already_released;
        }



#endregion

    }
}
