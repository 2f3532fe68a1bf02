/*
 * Keeps a registry of capture devices keyed by device ID, with one capture engine per device, and
 * starts, stops and queries those engines. Add stores the device. Only when the device's selected
 * media stream names a capture type does Add stop any engine already held under that ID and
 * replace it with a new one from that capture type. Start and Stop act on one ID or on every
 * engine. Removal stops the engine before dropping both dictionary entries, so a removed device is
 * not left capturing.
 */
using System.Collections.Generic;
using System.Linq;


using ValriRen.NVR.VideoCapture;
using ValriRen.NVR.DeviceDiscovery;


namespace ValriRen.NVR
{
    public class DeviceHandler : LoggingBase
    {
        /// <summary>
        /// Every device passed to Add is stored here, even when no engine is created for it, so
        /// this can hold IDs that are missing from _capture_engines.
        /// </summary>
        Dictionary<int, CaptureDevice> _devices = new Dictionary<int, CaptureDevice>();
        /// <summary>
        /// Engines keyed by device ID; Add also sets each engine's CaptureEngineKey to that same
        /// ID.
        /// </summary>
        Dictionary<int, ImageCaptureBase> _capture_engines = new Dictionary<int, ImageCaptureBase>();

        public DeviceHandler()
        {

        }

        public void Add(List<CaptureDevice> devices)
        {
            foreach (CaptureDevice device in devices)
            {
                Add(device);
            }
        }

        /// <summary>
        /// Re-adding an existing ID overwrites the device. The old engine is replaced only if the
        /// new stream yields a capture type; otherwise it stays in place.
        /// </summary>
        public void Add(CaptureDevice device)
        {
            _devices[device.ID] = device;

            ImageCaptureBase capture_engine = new ImageCaptureBase();
            DeviceMediaStream stream = device.GetSelectedMediaStream();

            if (stream != null && stream.CaptureType != null)
            {
                capture_engine = stream.CaptureType.GetCaptureEngine();
                capture_engine.Device = device;
                capture_engine.CaptureEngineKey = device.ID;

                // Stops the engine currently stored under this ID, if any, before it is
                // overwritten, so the replaced engine does not keep running.
                Stop(device.ID);
                _capture_engines[device.ID] = capture_engine;
            }
        }

        public void RemoveDevices()
        {
            Stop();
            _devices.Clear();
            _capture_engines.Clear();
        }

        public void RemoveDevice(int id)
        {
            _WriteToLog(LogActivityType.DebugData, "Removing device, id : " + id);

            Stop(id);
            _devices.Remove(id);
            _capture_engines.Remove(id);
        }

        public bool Get(int id, out CaptureDevice device)
        {
            device = null;
            bool exists = _devices.ContainsKey(id);

            if (exists)
            {
                device = _devices[id];
            }

            return exists;
        }

        public List<CaptureDevice> GetDevices()
        {
            List<CaptureDevice> devices = new List<CaptureDevice>();
            foreach(int key in _devices.Keys)
            {
                devices.Add(_devices[key]);
            }
            return devices;
        }

        public CaptureDevice GetDevice(int id)
        {
            CaptureDevice device = null;

            bool exists = _devices.ContainsKey(id);
            if (exists)
            {
                device = _devices[id];
            }

            return device;
        }

        public List<int> GetDeviceID()
        {
            List<int> device_ids = new List<int>();
            device_ids.AddRange(_devices.Keys);
            return (device_ids);
        }

        /// <summary>
        /// Returns true when the engine is already running or its Start succeeds. An unknown ID
        /// returns false but is still logged as starting.
        /// </summary>
        public bool Start(int id)
        {
            bool success = false;

            if (_capture_engines.ContainsKey(id))
            {
                success = _capture_engines[id].IsRunning();
                if (!success)
                {
                    // Zero timeouts get defaults: 20 seconds for the initial reconnect and 5
                    // seconds between reconnects. Values already set are left alone.
                    if (_capture_engines[id].InitialReconnectTimeoutSeconds == 0)
                    {
                        _capture_engines[id].InitialReconnectTimeoutSeconds = 20;
                    }
                    if (_capture_engines[id].ReconnectTimeoutSeconds == 0)
                    {
                        _capture_engines[id].ReconnectTimeoutSeconds = 5;
                    }


                    success = _capture_engines[id].Start();
                }
            }
            _WriteToLog(LogActivityType.Information, "Starting device , id : " + id.ToString());

            return success;
        }

        public void Stop(int id)
        {
            if (_capture_engines.ContainsKey(id))
            {
                _WriteToLog(LogActivityType.Information, "Stopping Device : " + id);
                _capture_engines[id].Stop();
            }
        }

        /// <summary>
        /// Returns true as soon as any engine reports running, and false when there are no engines.
        /// </summary>
        public bool IsRunning()
        {
            bool running = false;
            foreach (int key in _capture_engines.Keys)
            {
                running = _capture_engines[key].IsRunning();

                if (running)
                    break;
            }

            return running;
        }

        public bool IsRunning(int id)
        {
            bool running = false;

            if (_capture_engines.ContainsKey(id))
            {
                running = _capture_engines[id].IsRunning();
            }

            return (running);
        }

        public bool Start()
        {
            _WriteToLog(LogActivityType.Information, "Attempting to start : " + _capture_engines.Keys.Count + " devices");


            // With no engines the result is false. Otherwise it turns false if any single start
            // fails, while the loop still tries the rest.
            bool success = _capture_engines.Keys.Count > 0;

            // The keys are copied to a list first, so the dictionary itself is not enumerated
            // while each Start call runs.
            List<int> keys = _capture_engines.Keys.ToList();
            foreach (int key in keys)
            {
                bool result = Start(key);
                if (!result)
                {
                    success = false;
                }
            }
            return success;
        }

        public void Stop()
        {
            List<int> keys = _capture_engines.Keys.ToList();
            foreach (int key in keys)
            {
                Stop(key);
            }
        }

        public List<ImageCaptureBase> GetCaptureEngine()
        {
            List<ImageCaptureBase> devices = new List<ImageCaptureBase>();
            devices.AddRange(_capture_engines.Values);
            return (devices);
        }

        /// <summary>
        /// Searches by each engine's CaptureEngineKey rather than by dictionary key. Add sets both
        /// to the device ID, so they match for engines added there. Returns null when nothing
        /// matches.
        /// </summary>
        public ImageCaptureBase GetCaptureEngine(int id)
        {
            ImageCaptureBase capture_base = null;

            foreach (ImageCaptureBase capture in _capture_engines.Values)
            {
                if (capture.CaptureEngineKey == id)
                {
                    capture_base = capture;
                    break;
                }
            }

            return (capture_base);
        }

    }
}
