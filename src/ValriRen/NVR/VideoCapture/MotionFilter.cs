/*
 * Runs per-camera motion detection as a pipeline stage. Execute queues each incoming frame into
 * the input queue of that camera's MotionSensingCompartment and stamps the frame with the current
 * list of cameras showing motion. A timer callback drains every compartment's output queue and
 * records the keys of frames flagged with motion in a timed table. It passes each drained frame on
 * through the base Execute, then rebuilds the comma-separated camera list under the shared lock.
 * The configuration methods create compartments on demand and set per-camera options on them.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Windows;
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading;
using ValriRen.Utilities.CustomCollections;
using Point = System.Windows.Point;
using Size = System.Drawing.Size;

namespace ValriRen.NVR.VideoCapture
{
    public class MotionFilter : ImageOperationBase
    {
        public enum ImageSaveType
        {
            SaveOnMotion,SaveContinously,SaveNever
        }

        /// <summary>
        /// Fires after 1 ms and then every 1 ms; the _is_busy flag makes ticks that arrive while a
        /// previous callback is still running return at once.
        /// </summary>
        Timer _t;

        public Size MotionGridDimension { get; set; }

        /// <summary>
        /// Keyed by the frame's ImageKey or capture key. Entries are created lazily by
        /// _InitializeCompartment and are never removed here.
        /// </summary>
        Dictionary<int, MotionSensingCompartment> _motion_compartment = new Dictionary<int, MotionSensingCompartment>();

        /// <summary>
        /// Holds 0 when idle and 1 while a timer callback is draining queues.
        /// </summary>
        int _is_busy = 0;
        object _sync = new object();

        public MotionFilter():base()
        {
            FilterName = "MotionFilter";
            MotionGridDimension = new Size(32, 32);

            // These two settings govern how long a camera key stays in _motion_cameras after it is
            // added.
            _motion_cameras.CheckInterval = 1000;
            _motion_cameras.ExpirationTime = new TimeSpan(0, 0, 5);           


            _t = new Timer(_t_cb);
            _t.Change(1, 1);
        }

        /// <summary>
        /// Holds camera keys joined by commas, for example "3,7", or an empty string when no key is
        /// held.
        /// </summary>
        string _motion_cameras_list = string.Empty;
        TimedHashTable _motion_cameras = new TimedHashTable();


        public void UpdatePostRecordSeconds(int id,int seconds)
        {
            _InitializeCompartment(id);

            _motion_compartment[id].PostRecordSeconds = seconds;
        }

        public void UpdatePreRecordMilliseconds(int id,int milliseconds)
        {
            _InitializeCompartment(id);

            _motion_compartment[id].PreRecordMilliseconds= milliseconds;
        }

        /// <summary>
        /// Unlike the other setters, this one does not create a compartment, so an unknown id is
        /// ignored.
        /// </summary>
        public void CheckEveryFrameForMotion(int id,bool check)
        {
            bool key_exists = _motion_compartment.ContainsKey(id);

            if (key_exists)
            {
                _motion_compartment[id].CheckEveryFrameForMotion = check;
            }
        }

        public void CheckEveryFrameForMotion(bool check)
        {
            foreach (int id in _motion_compartment.Keys)
            {
                CheckEveryFrameForMotion(id,check);
            }
        }


        /// <summary>
        /// Holding the lock makes the existence check and the insert one step, so two threads
        /// cannot each create a compartment for the same id.
        /// </summary>
        void _InitializeCompartment(int id)
        {
            lock(_sync)
            {
                bool key_exists = _motion_compartment.ContainsKey(id);

                if (!key_exists)
                {
                    _motion_compartment[id] = new MotionSensingCompartment(MotionGridDimension);
                }
            }
        }

        public void UpdateImageSaveSetting(int capture_key,ImageSaveType save_type)
        {
            _InitializeCompartment(capture_key);

            _motion_compartment[capture_key].ImageSaveSetting = save_type;
        }

        public void HighLightMotion(int capture_key,bool enable)
        {
            _InitializeCompartment(capture_key);

            _motion_compartment[capture_key].HighLightMotion = enable;
        }

        public void UpdateMotionTriggers(int capture_key, List<Point> points, float motion_amount)
        {
            _InitializeCompartment(capture_key);

            _motion_compartment[capture_key].UpdateMotionTriggers(points, motion_amount);
        }

        /// <summary>
        /// Returns an empty array when no compartment exists for the id.
        /// </summary>
        public byte[] GetHighlightedMotionImage(int id)
        {
            byte[] result = new byte[] { };

            lock(_sync)
            {
                bool key_exists = _motion_compartment.ContainsKey(id);

                if(key_exists)
                {
                    result = _motion_compartment[id].GetHighlightedImage();
                }
            }

            return result;
        }

        /// <summary>
        /// The frame is not forwarded here. It moves downstream only after the compartment places
        /// it on its output queue and the timer callback hands it to base.Execute. The camera list
        /// stamped on it comes from the last timer pass.
        /// </summary>
        protected override void Execute(ImageData image_data)
        {
            _InitializeCompartment(image_data.ImageKey);

            lock(_sync)
            {
                _motion_compartment[image_data.ImageKey].InputQueue.Enqueue(image_data);
            }

            lock(_sync)
            {
                image_data.Properties.Set(_constants.VIDEOCAPTURE.IMAGEFRAME.PROPERTIES.MOTION_CAMERASLIST, _motion_cameras_list);
            }
        }

        void _t_cb(object state)
        {
            // Sets the flag to 1 only if it was 0, so just one callback at a time drains the
            // queues.
            if(Interlocked.CompareExchange(ref _is_busy,1,0) == 0)
            {
                ImageData image_data = null;

                List<MotionSensingCompartment> compartments = new List<MotionSensingCompartment>();

                lock(_sync)
                {
                    // Copies the compartments so that draining happens outside the lock while
                    // Execute may still add new ones.
                    compartments = new List<MotionSensingCompartment>(_motion_compartment.Values);
                }

                foreach(MotionSensingCompartment compartment in compartments)
                {
                    while(compartment.OutputQueue.TryDequeue(out image_data))
                    {
                        // A frame without the motion property counts as having no motion.
                        bool has_motion = image_data.Properties.Get<bool>(_constants.VIDEOCAPTURE.IMAGEFRAME.PROPERTIES.MOTION_DETECTED, false);

                        if(has_motion)
                        {
                            // A key is added only when it is absent.
                            if(!_motion_cameras.ContainsKey(image_data.ImageKey))
                            {
                                _motion_cameras.Add(image_data.ImageKey, image_data.ImageKey);
                            }
                        }

                        base.Execute(image_data);
                    }
                }

                compartments.Clear();

                List<object> keys = _motion_cameras.GetKeys();

                string keys_as_str = string.Empty;

                if(keys.Count > 0)
                {
                    // Keys are cast back to int before joining; keys 3 and 7 give "3,7".
                    List<string> list = keys.Select(k => ((int)k).ToString()).ToList();
                    keys_as_str = string.Join(",", list);
                }

                lock(_sync)
                {
                    _motion_cameras_list = keys_as_str;
                }



                // Clearing the flag lets the next tick do work.
                _is_busy = 0;
            }
        }
    }   
}
