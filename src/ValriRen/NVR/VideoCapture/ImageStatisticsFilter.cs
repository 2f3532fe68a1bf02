/*
 * Gathers per-frame diagnostics into a per-camera table log: every property on the frame, totals
 * of buffer counts and dropped frames across stages, an estimated bitrate, and sums of these
 * across all cameras. Per-camera totals persist in dictionaries keyed by ImageKey, so each
 * camera's log also shows figures for every camera seen so far. Optionally it samples system CPU
 * and process memory counters about every five seconds and attaches them to the frame. The
 * statistics are skipped when more than 100 frames are queued, but the frame is passed on either
 * way.
 */
using ValriRen.NVR.Utilities;
using ValriRen.Utilities.StringManipulation;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security.Permissions;

namespace ValriRen.NVR.VideoCapture
{
    public class ImageStatisticsFilter : ImageOperationBase
    {
        private string KEY_CPUUSAGE_SYSTEM = "CPUUsage_system";
        private string KEY_MEMORYUSAGE = "MemoryUsage";
        /// <summary>
        /// Created on the first performance check; null means the counters have not been set up
        /// yet.
        /// </summary>
        private Dictionary<string, PerformanceCounter> _performance = null;
        /// <summary>
        /// Previous sample per counter; each reading is computed between it and the next sample.
        /// </summary>
        private Dictionary<string, CounterSample> _performance_sample = null;
        /// <summary>
        /// Starts 100 seconds in the past so the first monitored frame triggers a check.
        /// </summary>
        private DateTime _last_performance_check = DateTime.Now.AddSeconds(-100);
        /// <summary>
        /// One bag reused for every frame; between checks, frames receive the last values again.
        /// </summary>
        BasicPropertyBag _performance_bag = new BasicPropertyBag();
        /// <summary>
        /// Latest per-camera figures, summed across cameras for the _all entries.
        /// </summary>
        Dictionary<int, double> _bitrate_total = new Dictionary<int, double>();
        Dictionary<int, int> _buffercount_total = new Dictionary<int, int>();
        Dictionary<int, int> _framesdropped_total = new Dictionary<int, int>();
        /// <summary>
        /// Last MOTION_DETECTED value per camera, updated only when a frame carries that property.
        /// </summary>
        Dictionary<int, bool> _camerasinmotion_total = new Dictionary<int, bool>();

        public ImageStatisticsFilter()
        {
            this.FilterName = "StatisticsFilter";
            this.MonitorPerformance = false;
        }

        public bool MonitorPerformance { get; set; }



        protected override void Execute(ImageData image_data)
        {
            int queue_count = _GetQueueCount();
            // Records this stage's own queue length, which the buffercount sum below then
            // includes.
            image_data.Properties.Set("buffercount_" + FilterName, queue_count);
            // Uses a fixed limit of 100 instead of BufferLimit.
            if (queue_count <= 100)
            {
                if (this.MonitorPerformance)
                {
                    this._GetSystemPerformance(this._performance_bag);
                    image_data.Properties.Add(this._performance_bag);
                }


                try
                {
                    // The camera's log is rebuilt from scratch on each frame.
                    this._ClearTableLog(image_data.ImageKey.ToString());
                    var names = image_data.Properties.GetNames();


                    var buffer_total = 0;
                    var framedrop_total = 0;
                    double bitrate_total = 0;

                    foreach (var name in names)
                    {
                        this._WriteToTableLog(image_data.ImageKey.ToString(), name, image_data.Properties.Get(name));

                        // Names are matched by prefix, ignoring case: every buffercount value is
                        // summed, as is every framesdropped value except those naming ffmpeg.
                        if (name.ToLower().StartsWith("buffercount"))
                        {
                            buffer_total += image_data.Properties.Get<int>(name, 0);
                        }
                        else if (name.ToLower().StartsWith("framesdropped") && !name.ToLower().Contains("ffmpeg"))
                        {
                            framedrop_total += image_data.Properties.Get<int>(name, 0);
                        }
                        else if (name.ToLower() == _constants.VIDEOCAPTURE.IMAGEFRAME.PROPERTIES.BITRATE_FROMFFMPEG)
                        {
                            var bitrate = image_data.Properties.Get<string>(name, "0");

                            // Keeps only digits and dots, so 2048kb/s becomes 2048, then 2.05
                            // after dividing by 1000 and rounding; zero or unparsable values add
                            // nothing.
                            var text_to_parse = new String(bitrate.Where(c => Char.IsDigit(c) || c == '.').ToArray());
                            double val = 0;

                            if (double.TryParse(text_to_parse, out val))
                            {

                                if (val > 0)
                                {
                                    bitrate_total = bitrate_total + Math.Round(val / 1000, 2);
                                }


                            }
                        }
                        else if (name.ToLower() == _constants.VIDEOCAPTURE.IMAGEFRAME.PROPERTIES.MOTION_DETECTED)
                        {
                            this._camerasinmotion_total[image_data.ImageKey] = image_data.Properties.Get<bool>(name, false);
                        }
                    }

                    //Unreliable manner of estimating bitrate. Source does not provide it
                    if (names.Contains(_constants.VIDEOCAPTURE.IMAGEFRAME.PROPERTIES.FRAMESIZE) && !names.Contains(_constants.VIDEOCAPTURE.IMAGEFRAME.PROPERTIES.BITRATE_FROMFFMPEG) &&
                        names.Contains(_constants.VIDEOCAPTURE.IMAGEFRAME.PROPERTIES.FPS))
                    {
                        // Estimate from frame size and rate: 25 fps with a frame size of 20000
                        // gives 25*20000*8/1000 = 4000 kbits/s, which is logged and then added to
                        // the total as 4.
                        var bitrate = (double)image_data.Properties.Get<float>(_constants.VIDEOCAPTURE.IMAGEFRAME.PROPERTIES.FPS, 0) * (double)image_data.Properties.Get<int>(_constants.VIDEOCAPTURE.IMAGEFRAME.PROPERTIES.FRAMESIZE, 0) * 8 / 1000;

                        if (bitrate > 0)
                        {
                            this._WriteToTableLog(image_data.ImageKey.ToString(), "bitrate_fullframes", Math.Round(bitrate, 1) + "kbits/s");

                            bitrate_total = bitrate_total + Math.Round(bitrate / 1000, 2);
                        }
                    }

                    this._WriteToTableLog(image_data.ImageKey.ToString(), "buffercount_total", buffer_total);
                    this._WriteToTableLog(image_data.ImageKey.ToString(), "framesdropped_total", framedrop_total);
                    // Only this camera's entries are replaced; other cameras keep their last
                    // figures.
                    this._bitrate_total[image_data.ImageKey] = bitrate_total;
                    this._buffercount_total[image_data.ImageKey] = buffer_total;
                    this._framesdropped_total[image_data.ImageKey] = framedrop_total;




                    // Sums over every camera seen so far are written into this camera's log.
                    this._WriteToTableLog(image_data.ImageKey.ToString(), "bitrate_allmbps", Math.Round(this._bitrate_total.Values.Sum(), 1) + "mbits/s");
                    this._WriteToTableLog(image_data.ImageKey.ToString(), "framesdropped_all", this._framesdropped_total.Values.Sum());
                    this._WriteToTableLog(image_data.ImageKey.ToString(), "buffercount_all", this._buffercount_total.Values.Sum());
                    this._WriteToTableLog(image_data.ImageKey.ToString(), "motion_cameracount", this._camerasinmotion_total.Count(m => m.Value));
                }
                catch (Exception) { }
            }
            // Any exception while logging abandons the rest of the statistics for this frame, but
            // the frame is still passed on.
            base.Execute(image_data);
        }

        private void _GetSystemPerformance(BasicPropertyBag propertybag)
        {
            // Runs only when more than 5 seconds have passed since _last_performance_check.
            if (DateTime.Now.Subtract(this._last_performance_check).TotalSeconds > 5)
            {

                string failed = string.Empty;

                // The first check only creates the counters and takes baseline samples, setting no
                // values; because the check time is left unchanged, the next monitored frame reads
                // them.
                if (this._performance == null)
                {
                    try
                    {
                        this._performance = new Dictionary<string, PerformanceCounter>();
                        this._performance[KEY_CPUUSAGE_SYSTEM] = new PerformanceCounter("Processor Information", "% Processor Time", "_Total");
                        this._performance[this.KEY_MEMORYUSAGE] = new PerformanceCounter("Process", "Working Set - Private", System.Diagnostics.Process.GetCurrentProcess().ProcessName);
                        this._performance_sample = new Dictionary<string, CounterSample>();

                        foreach (var key in this._performance.Keys)
                        {
                            this._performance_sample[key] = this._performance[key].NextSample();
                        }
                    }
                    catch (Exception ex)
                    {
                        failed = "ERROR : " + ex.Message;
                        // On setup failure the check time moves 10 minutes ahead, so the next
                        // attempt waits about 10 minutes and 5 seconds.
                        this._last_performance_check = DateTime.Now.AddMinutes(10);
                    }
                }
                else
                {
                    try
                    {
                        foreach (var key in this._performance.Keys)
                        {
                            var sample = this._performance[key].NextSample();
                            // CounterSample.Calculate gives the counter's value over the interval
                            // between the stored sample and this one.
                            propertybag.Set(key, CounterSample.Calculate(_performance_sample[key], sample));

                            if (key == KEY_MEMORYUSAGE)
                            {
                                // Memory is replaced by a readable size string in place of the raw
                                // number.
                                propertybag.Set(KEY_MEMORYUSAGE, SizeMeasurementToStringConversions.FileSizeToString(propertybag.Get<float>(KEY_MEMORYUSAGE, 0)));
                            }
                            this._performance_sample[key] = sample;
                        }
                    }
                    catch (Exception ex)
                    {
                        failed = "ERROR : " + ex.Message;
                    }

                    this._last_performance_check = DateTime.Now;

                }

                // A failure message replaces both values, so the frame shows the error.
                if (!string.IsNullOrEmpty(failed))
                {
                    propertybag.Set(KEY_CPUUSAGE_SYSTEM, failed);
                    propertybag.Set(KEY_MEMORYUSAGE, failed);
                }

            }
        }



    }
}
