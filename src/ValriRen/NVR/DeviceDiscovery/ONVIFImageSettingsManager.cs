/*
 * Gives a UI helper access to a camera's ONVIF imaging options and current values. Options are a
 * list of dictionaries that map a setting name to its allowed values; settings are a list that
 * maps the same names to their current values. Both either come in through the constructor or are
 * fetched lazily from the device by _InitDevice, which every query calls first. SetSetting changes
 * values only in memory, and they reach the camera only through ApplySettings. The static
 * ConvertTo and ConvertFrom methods turn these structures into byte arrays and back with the
 * binary Serialize helper.
 */
using System;
using System.Collections.Generic;
using ValriRen.NVR.Logging;
using System.Linq;
using ValriRen.Utilities.XML.Binary;

namespace ValriRen.NVR.DeviceDiscovery
{
    public class ONVIFImageSettingsManager : ValriRen.NVR.UI.ImageSourceSettings.IImageSourceSettingsUIHelper
    {
        private CaptureDevice _device;
        private List<Dictionary<string, List<int>>> _image_options;
        private List<Dictionary<string, int>> _image_settings;
        private string _classname = "ONVIFImageSettingsManager";

        /// <summary>
        /// Uses the given lists directly; this constructor sets no device, so ApplySettings()
        /// without an argument returns false.
        /// </summary>
        public ONVIFImageSettingsManager(List<Dictionary<string, List<int>>> image_options, List<Dictionary<string, int>> image_settings)
        {
            _image_options = image_options;
            _image_settings = image_settings;
        }

        /// <summary>
        /// Nothing is fetched here; the first call that needs data contacts the device.
        /// </summary>
        public ONVIFImageSettingsManager(CaptureDevice device)
        {
            _device = device;

        }
        public bool LoadSettings()
        {

            bool ret = _InitDevice();
            return ret;
        }

        /// <summary>
        /// Returns true at once when both lists are loaded. Otherwise, given a device, it first
        /// calls GetDeviceChannel and then reads options and settings through
        /// Imaging.GetImagingSettings. Each failing step is logged and gives false. After a
        /// GetDeviceChannel failure the lists stay null, so the next call tries again.
        /// </summary>
        bool _InitDevice()
        {
            bool ret = false;
            if (_image_options == null || _image_settings == null)
            {
                if (_device != null)
                {


                    ValriRen.NVR.ONVIF.ONVIFTools tools = new ValriRen.NVR.ONVIF.ONVIFTools();
                    WebServices.Device dev;
                    WebServices.Media media;
                    WebServices.Profile[] profiles;
                    // dev, media and profiles are not used further; only the call's success
                    // decides whether imaging is queried.
                    ret = tools.GetDeviceChannel(_device, out dev, out media, out profiles);
                    if (ret)
                    {
                        ValriRen.NVR.ONVIF.Imaging img = new ValriRen.NVR.ONVIF.Imaging();
                        ret = img.GetImagingSettings(_device, out   _image_options, out _image_settings);
                        if (!ret)
                            Log.WriteToDebugErrorLog(_classname, "ONVIF", "ONVIF GetImagingSettings Failed");
                    }
                    else
                    {
                        Log.WriteToDebugErrorLog(_classname, "ONVIF", "ONVIF GetDeviceChannel Failed");
                    }

                }
                else
                {
                    Log.WriteToDebugErrorLog(_classname, "ONVIF", "_InitDevice, Device null:" + (_device == null).ToString());
                }
            }
            else
            {
                ret = true;
            }

    
            return ret;
        }

        /// <summary>
        /// Collects the keys of every options dictionary in list order; a name held by more than
        /// one dictionary appears once per dictionary.
        /// </summary>
        public List<string> GetOptions()
        {

            List<string> options = new List<string>();
            bool ret = _InitDevice();
            if (ret)
            {
                foreach (var d in _image_options)
                {
                    options.AddRange(d.Keys.Distinct().ToList());
                }
            }
            return options;
        }
        /// <summary>
        /// Returns a copy of the allowed values from the first dictionary that holds option, or an
        /// empty list when none does or loading fails.
        /// </summary>
        public List<int> GetRange(string option)
        {

            List<int> options = new List<int>();
            bool ret = _InitDevice();
            if (ret)
            {
                foreach (var d in _image_options)
                {
                    if (d.ContainsKey(option))
                    {
                        options = new List<int>(d[option]);
                        break;
                    }
                }
            }
            return options;
        }

        public int GetSetting(string option)
        {

            // The default is the first allowed value: a range of [0, 50, 100] gives 0 when no
            // current setting is found. With neither a range nor a setting the result is 0.
            int option_val = GetRange(option).Count > 0 ? GetRange(option)[0] : 0;
            bool ret = _InitDevice();
            if (ret)
            {
                foreach (var d in _image_settings)
                {
                    if (d.ContainsKey(option))
                    {
                        option_val = d[option];
                        break;
                    }
                }
            }
            return option_val;
        }

        /// <summary>
        /// True when any settings dictionary holds option; a name found only in the options doesn't
        /// count.
        /// </summary>
        public bool SettingExists(string option)
        {
           
            bool ret = false;
            bool is_init = _InitDevice();
            if (is_init)
            {
                foreach (var d in _image_settings)
                {
                    ret = d.ContainsKey(option);
                    if (ret)
                    {
                       break;
                    }
                }
            }
            return ret;
        }
        /// <summary>
        /// Changes only the first settings dictionary that holds option, and only when setting is
        /// one of the allowed values from GetRange; other values are ignored. With a range of [0,
        /// 50, 100], for example, 50 is stored and 60 is not. Nothing is sent to the device until
        /// ApplySettings.
        /// </summary>
        public void SetSetting(string option, int setting)
        {

            bool ret = _InitDevice();
            if (ret)
            {
                if(SettingExists(option))
                {
                    foreach (var d in _image_settings)
                    {
                        if (d.ContainsKey(option))
                        {
                            List<int> range = GetRange(option);
                            if (range.Contains(setting))
                            {
                                d[option] = setting;
                            }
                            break;
                        }
                    }
                }
            }
        }

     
    
        /// <summary>
        /// Returns the held list itself, so a caller's edits change this manager's data; returns an
        /// empty list when nothing is loaded.
        /// </summary>
        public List<Dictionary<string, List<int>>> GetONVIFOptions()
        {

            List<Dictionary<string, List<int>>> ret = new List<Dictionary<string, List<int>>>();
            if (_image_options != null)
            {
                ret = _image_options;
            }
            return ret;
           
        }

        public List<Dictionary<string, int>> GetONVIFSettings()
        {

            List<Dictionary<string, int>> ret = new List<Dictionary<string, int>>();
            if (_image_settings != null)
            {
                ret = _image_settings;
            }
            return ret;

        }

        /// <summary>
        /// Writes the in-memory settings to the device given at construction; returns false when
        /// there is no device.
        /// </summary>
        public bool ApplySettings()
        {

            bool ret = false;
            if (_device != null)
            {
                ret = ApplySettings(_device);
                
            }
            return ret;
        
        }

        /// <summary>
        /// Sends all current settings through Imaging.SetImagingSettings. Returns false when
        /// settings were never loaded, so LoadSettings or a query has to run first.
        /// </summary>
        public bool ApplySettings(CaptureDevice device)
        {

            bool ret = false;
            ValriRen.NVR.ONVIF.Imaging img = new ValriRen.NVR.ONVIF.Imaging();
            if (_image_settings != null)
            {
                ret = img.SetImagingSettings(device, _image_settings);
            }
            return ret;

        }

        /// <summary>
        /// Serializes each list separately and stores them in a dictionary under the keys options
        /// and settings; the two-output ConvertFrom reverses this.
        /// </summary>
        public static byte[] ConvertTo(List<Dictionary<string, List<int>>> image_options, List<Dictionary<string, int>> image_settings)
        {

            byte[] ret = new byte[] { };
            Dictionary<string, byte[]> dict = new Dictionary<string, byte[]>();
            Serialize s = new Serialize();
            dict["options"] = s.ToArray(image_options);
            dict["settings"] = s.ToArray(image_settings);
            ret = s.ToArray(dict);
            return ret;
        }

        public static byte[] ConvertTo(Dictionary<string, int> image_settings)
        {

            byte[] ret = new byte[] { };
            Serialize s = new Serialize();
            ret = s.ToArray(image_settings);
            return ret;
        }

        /// <summary>
        /// Expects the layout made by the two-argument ConvertTo. When the outer object
        /// deserializes to null, both outputs stay empty lists and the result is false.
        /// </summary>
        public static bool ConvertFrom(byte[] data, out List<Dictionary<string, List<int>>> image_options, out List<Dictionary<string, int>> image_settings)
        {
            Serialize s = new Serialize();
            Dictionary<string, byte[]> dict = (Dictionary<string, byte[]>)s.FromArray(data);
            bool ret = false;
            image_options = new List<Dictionary<string, List<int>>>();
            image_settings = new List<Dictionary<string, int>>();
            if (dict != null)
            {
                image_options = (List<Dictionary<string, List<int>>>)s.FromArray(dict["options"]);
                image_settings = (List<Dictionary<string, int>>)s.FromArray(dict["settings"]);
                ret = image_options != null && image_settings != null;
             
            }
            return ret;
        }

        /// <summary>
        /// Reverses the single-dictionary ConvertTo; when deserialization yields null,
        /// image_settings is null and the result is false.
        /// </summary>
        public static bool ConvertFrom(byte[] data, out Dictionary<string, int> image_settings)
        {
            Serialize s = new Serialize();
            bool ret = false;
            image_settings = new Dictionary<string, int>();
            image_settings = (Dictionary<string, int>)s.FromArray(data);
            ret = image_settings != null;
            return ret;
        }
    }


 
}
