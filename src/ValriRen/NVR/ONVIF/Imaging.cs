/*
 * Reads and writes the brightness, colour saturation, contrast and sharpness of each video source
 * on a capture device over ONVIF, in typed ImagingSettings20 form or as simple dictionaries keyed
 * by display names. The dictionary overloads convert through the nested ONVIFImageSettings helper
 * and then call the typed overloads. Each device-level call first gets the media service from
 * ONVIFTools.GetDeviceChannel, then the media-level overloads list the video sources and call one
 * imaging client per source token, matching list position i to video source i. Setting is
 * read-modify-write: current settings are fetched, only the specified fields are overwritten, and
 * the whole list is written back.
 */
using ValriRen.NVR.DeviceDiscovery;
using System;
using System.Collections.Generic;
using System.Linq;
using WebServices;

namespace ValriRen.NVR.ONVIF
{
    public class Imaging
    {
        /// <summary>
        /// One shared helper per Imaging instance, used to open the device, media and imaging
        /// channels for every call below.
        /// </summary>
        private ONVIFTools _onvif = new ONVIFTools();

        /// <summary>
        /// Sets image settings for a device using simplified dictionary format.
        /// </summary>
        /// <param name="device"></param>
        /// <param name="image_settings"></param>
        /// <returns></returns>
        public bool SetImagingSettings(CaptureDevice device, List<Dictionary<String, Int32>> image_settings)
        {
            // Stays false for an empty input list, because the device is never contacted in that
            // case.
            Boolean needs_to_set = false;
            List<ImagingSettings20> imaging_settings_list = new List<ImagingSettings20>();
            var helper = new ONVIFImageSettings();
            foreach (var settings in image_settings)
            {
                // Each dictionary becomes a new ImagingSettings20 whose Specified flags are set
                // only for keys present, e.g. {"Brightness": 60} marks only brightness, so only
                // that field changes on the matching channel.
                imaging_settings_list.Add(helper.ConvertSettingsFrom(settings));                
            }
            if (imaging_settings_list.Count > 0)
                needs_to_set = SetImagingSettings(device, imaging_settings_list);
            return needs_to_set;
        }

        /// <summary>
        /// Sets image settings for device.
        /// </summary>
        /// <param name="device"></param>
        /// <param name="image_settings"></param>
        /// <returns></returns>
        public Boolean SetImagingSettings(CaptureDevice device, List<ImagingSettings20> image_settings)
        {
            Boolean ok = false;
            #region Som information
            // If You want to change image settings, the Token value represents video channel, and you have to get the media token
            // then using the media you obtain the video channel and then you can set imaging settings.
            // you need to request the Device services for the media media token using the GetCapabilites method.
            #endregion
            Device device_service_temp_var;
            Media media_service_temp_var;
            Profile[] profiles_service_temp_var;
            // Only the media service from this call is used below; the device service and profiles
            // are copied out but not read.
            ok = _onvif.GetDeviceChannel(device, out device_service_temp_var, out media_service_temp_var, out profiles_service_temp_var);
            Device device_service = device_service_temp_var;
            Media media_service = media_service_temp_var;
            Profile[] profiles = profiles_service_temp_var;
            if (ok)
            {
                List<ImagingOptions20> image_options = new List<ImagingOptions20>();
                List<ImagingSettings20> image_settings_out = new List<ImagingSettings20>();
                // Fetches the current settings of every video source; if any single source cannot
                // be read the whole set is abandoned and false is returned.
                ok = GetImagingSettings(device, media_service, out image_options, out image_settings_out);
                if (ok)
                {
                    // Entries with no matching current setting (index past the number of sources
                    // read) are ignored. Fields whose Specified flag is false keep the device's
                    // current value, and only these four fields are ever copied across.
                    for (var index = 0; index <= image_settings.Count - 1; index++)
                    {
                        if (image_settings_out.Count > index)
                        {
                            if (image_settings[index].BrightnessSpecified)
                                image_settings_out[index].Brightness = image_settings[index].Brightness;
                            if (image_settings[index].ColorSaturationSpecified)
                                image_settings_out[index].ColorSaturation = image_settings[index].ColorSaturation;
                            if (image_settings[index].ContrastSpecified)
                                image_settings_out[index].Contrast = image_settings[index].Contrast;
                            if (image_settings[index].SharpnessSpecified)
                                image_settings_out[index].Sharpness = image_settings[index].Sharpness;
                        }
                    }
                    // Writes back the full current list, one entry per source read, not just the
                    // entries the caller supplied.
                    ok = SetImagingSettings(device, media_service, image_settings_out);
                }
            }
            return ok;
        }

        /// <summary>
        /// Outputs start as empty lists and are only filled when every source was read, so on
        /// failure the caller gets empty lists and false.
        /// </summary>
        public Boolean GetImagingSettings(CaptureDevice device, out List<Dictionary<String, List<Int32>>> image_options, out List<Dictionary<String, Int32>> image_settings)
        {
            image_options = new List<Dictionary<String, List<Int32>>>();
            image_settings = new List<Dictionary<String, Int32>>();
            #region Som information
            // If You want to change image settings, the Token value represents video channel, and you have to get the media token
            // then using the media you obtain the video channel and then you can set imaging settings.
            // you need to request the Device services for the media media token using the GetCapabilites method.
            #endregion
            Device device_service_temp_var;
            Media media_service_temp_var;
            Profile[] profiles_service_temp_var;
            var ok = _onvif.GetDeviceChannel(device, out device_service_temp_var, out media_service_temp_var, out profiles_service_temp_var);
            Device device_service = device_service_temp_var;
            Media media_service = media_service_temp_var;
            Profile[] profiles = profiles_service_temp_var;
            if (ok)
            {
                List<ImagingOptions20> image_options_out = new List<ImagingOptions20>();
                List<ImagingSettings20> image_settings_out = new List<ImagingSettings20>();
                ok = GetImagingSettings(device, media_service, out image_options_out, out image_settings_out);
                if (ok)
                {
                    var helper = new ONVIFImageSettings();
                    // When ok is true the inner call added settings and options in matching pairs,
                    // so index i refers to the same video source in both lists.
                    for (var index = 0; index <= image_settings_out.Count - 1; index++)
                    {
                        // Each option range becomes the full list of whole values it allows, while
                        // each setting becomes a single value per key.
                        image_options.Add(helper.ConvertOptionsTo(image_options_out[index]));
                        image_settings.Add(helper.ConvertSettingsTo(image_settings_out[index]));
                    }
                }
            }
            return ok;
        }

        /// <summary>
        /// Gets the image settings for all channels of the device.
        /// </summary>
        /// <param name="device"></param>
        /// <param name="media_channel"></param>
        /// <param name="image_options"></param>
        /// <param name="image_settings"></param>
        /// <returns></returns>
        public Boolean GetImagingSettings(CaptureDevice device, Media media_channel, out List<ImagingOptions20> image_options, out List<ImagingSettings20> image_settings)
        {
            Boolean ok = false;
            image_options = new List<ImagingOptions20>();
            image_settings = new List<ImagingSettings20>();
            ImagingPort imaging_client = _onvif._CreateImagingChannel(device, true);
            // Need to get the video source tokens in order to get the image settings
            GetVideoSourcesRequest1 video_sources_request = new GetVideoSourcesRequest1();
            // This call sits outside the try block, so an exception from the media service
            // propagates to the caller instead of producing false.
            GetVideoSourcesResponse1 video_sources_response = media_channel.GetVideoSources(video_sources_request);
            if (video_sources_response != null)
            {
                int count = 0;
                for (int index = 0; index < video_sources_response.VideoSources.Length; index++)
                {
                    string video_token = video_sources_response.VideoSources[index].token;
                    try
                    {
                        // Settings are added before options, so if GetOptions throws, the settings
                        // list keeps an extra entry for that source while count is not
                        // incremented.
                        image_settings.Add(imaging_client.GetImagingSettings(video_token));
                        image_options.Add(imaging_client.GetOptions(video_token));
                        count += 1;
                    }
                    catch (Exception)
                    {
                    }
                }
                // True only when every source was read; a device reporting zero video sources
                // gives true with empty lists since 0 equals 0.
                ok = count == video_sources_response.VideoSources.Length;
            }
            return ok;
        }

        /// <summary>
        /// Sets the image settings for all channels of the device.
        /// </summary>
        /// <param name="device"></param>
        /// <param name="media_channel"></param>
        /// <param name="image_settings"></param>
        /// <returns></returns>
        public Boolean SetImagingSettings(CaptureDevice device, Media media_channel, List<ImagingSettings20> image_settings)
        {
            Boolean ok = false;
            ImagingPort imaging_client = _onvif._CreateImagingChannel(device, true);
            // Need to get the video source tokens in order to set the image settings
            GetVideoSourcesRequest1 video_sources_request = new GetVideoSourcesRequest1();
            // The source order must match the order used when the settings were read, because
            // settings are paired with sources purely by index.
            GetVideoSourcesResponse1 video_sources_response = media_channel.GetVideoSources(video_sources_request);
            if (video_sources_response != null)
            {
                int count = 0;
                // Settings beyond the number of video sources are skipped but still counted in
                // image_settings.Count, so they make the result false.
                for (int index = 0; index < image_settings.Count; index++)
                {
                    if (video_sources_response.VideoSources.Length > index)
                    {
                        string video_token = video_sources_response.VideoSources[index].token;
                        try
                        {
                            // The true argument is passed in the ONVIF ForcePersistence position
                            // of SetImagingSettings. A failing source is swallowed here and only
                            // shows up as a lower count.
                            imaging_client.SetImagingSettings(video_token, image_settings[index], true);
                            count += 1;
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                // An empty settings list gives true without any write.
                ok = count == image_settings.Count;
            }
            return ok;
        }

        /// <summary>
        /// Maps between ONVIF imaging types and dictionaries keyed by the four display names below;
        /// lookups use the default case-sensitive string comparison, so callers must match these
        /// keys exactly.
        /// </summary>
        public class ONVIFImageSettings
        {
            /// <summary>
            /// Keys are shared by all conversions; note the spelling "Colour Saturation" with a
            /// space, which differs from the ONVIF field name.
            /// </summary>
            private String _brightness = "Brightness";
            private String _coloursaturation = "Colour Saturation";
            private String _contrast = "Contrast";
            private String _sharpness = "Sharpness";

            public Dictionary<String, List<Int32>> ConvertOptionsTo(ImagingOptions20 image_options)
            {
                // A field whose range is null on the device is left out of the dictionary rather
                // than given an empty list.
                Dictionary<String, List<Int32>> _to_p = new Dictionary<String, List<Int32>>();
                if (image_options.Brightness != null)
                    _to_p[_brightness] = Enumerable.Range((Int32)image_options.Brightness.Min, Math.Max(0, (Int32)image_options.Brightness.Max - (Int32)image_options.Brightness.Min + 1)).ToList();
                if (image_options.ColorSaturation != null)
                    _to_p[_coloursaturation] = Enumerable.Range((Int32)image_options.ColorSaturation.Min, Math.Max(0, (Int32)image_options.ColorSaturation.Max - (Int32)image_options.ColorSaturation.Min + 1)).ToList();
                if (image_options.Contrast != null)
                    _to_p[_contrast] = Enumerable.Range((Int32)image_options.Contrast.Min, Math.Max(0, (Int32)image_options.Contrast.Max - (Int32)image_options.Contrast.Min + 1)).ToList();
                if (image_options.Sharpness != null)
                    _to_p[_sharpness] = Enumerable.Range((Int32)image_options.Sharpness.Min, Math.Max(0, (Int32)image_options.Sharpness.Max - (Int32)image_options.Sharpness.Min + 1)).ToList();
                return _to_p;
            }

            public Dictionary<String, Int32> ConvertSettingsTo(ImagingSettings20 image_settings)
            {
                // All four keys are always written, whatever the Specified flags say, so a field
                // the device did not report comes through as whatever value the object holds.
                Dictionary<String, Int32> _to_p = new Dictionary<String, Int32>();
                // The float values are cast to Int32, which truncates any fraction, e.g. 49.7
                // becomes 49.
                _to_p[_brightness] = (Int32)image_settings.Brightness;
                _to_p[_coloursaturation] = (Int32)image_settings.ColorSaturation;
                _to_p[_contrast] = (Int32)image_settings.Contrast;
                _to_p[_sharpness] = (Int32)image_settings.Sharpness;
                return _to_p;
            }

            /// <summary>
            /// Updates an existing object in place for the keys present but leaves its Specified
            /// flags untouched, unlike the overload below.
            /// </summary>
            public void ConvertSettingsFrom(Dictionary<String, Int32> from_p, ImagingSettings20 to_current_image_settings)
            {
                if (from_p.ContainsKey(this._brightness))
                    to_current_image_settings.Brightness = from_p[this._brightness];
                if (from_p.ContainsKey(this._coloursaturation))
                    to_current_image_settings.ColorSaturation = from_p[this._coloursaturation];
                if (from_p.ContainsKey(this._contrast))
                    to_current_image_settings.Contrast = from_p[this._contrast];
                if (from_p.ContainsKey(this._sharpness))
                    to_current_image_settings.Sharpness = from_p[this._sharpness];
            }

            /// <summary>
            /// Builds a fresh object whose Specified flags mark exactly the keys present, which is
            /// what the typed SetImagingSettings relies on to decide which fields to overwrite;
            /// unknown keys are ignored.
            /// </summary>
            public ImagingSettings20 ConvertSettingsFrom(Dictionary<String, Int32> from_p)
            {
                ImagingSettings20 _to_p = new ImagingSettings20();
                if (from_p.ContainsKey(this._brightness))
                {
                    _to_p.Brightness = from_p[this._brightness];
                    _to_p.BrightnessSpecified = true;
                }
                    
                if (from_p.ContainsKey(this._coloursaturation))
                {
                    _to_p.ColorSaturation = from_p[this._coloursaturation];
                    _to_p.ColorSaturationSpecified = true;
                }
                    
                if (from_p.ContainsKey(this._contrast))
                {
                    _to_p.Contrast = from_p[this._contrast];
                    _to_p.ContrastSpecified = true;
                }
                    
                if (from_p.ContainsKey(this._sharpness))
                {
                    _to_p.Sharpness = from_p[this._sharpness];
                    _to_p.SharpnessSpecified = true;
                }
                    
                return _to_p;
            }
        }
    }
}
