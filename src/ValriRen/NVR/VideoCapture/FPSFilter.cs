/*
 * Measures each camera's frame rate and decides per frame whether it should be displayed, capping
 * display at MaximumDisplayFramerate (30 by default). While the queue is within BufferLimit, it
 * stores the per-camera rate, the total rate and a display flag for later stages; otherwise it
 * counts the frame as dropped. In both cases the frame is passed on.
 */
using ValriRen.NVR.Utilities;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;


namespace ValriRen.NVR.VideoCapture
{
    public class FPSFilter : ImageOperationBase
    {
        Dictionary<int, DateTime> _last_frame = new Dictionary<int, DateTime>();
        private FrequencyCalculator _fps_calc = new FrequencyCalculator();

        private Dictionary<int, long> _last_activity = new Dictionary<int, long>();

        public FPSFilter()
        {
            this.FilterName = "FrequencyFilter";
            this.MaximumDisplayFramerate = 30; 
        }

        public int MaximumDisplayFramerate { get; set; }


        protected override void Execute(ImageData image_data)
        {

            if (_GetQueueCount() <= this.BufferLimit)
            {



                var fps = this._fps_calc.LogActivity(image_data.ImageKey);
                image_data.Properties.Set(_constants.VIDEOCAPTURE.IMAGEFRAME.PROPERTIES.FPS, fps);
                image_data.Properties.Set(_constants.VIDEOCAPTURE.IMAGEFRAME.PROPERTIES.FPS_ALL , this._fps_calc.GetTotalFPS());


                image_data.Properties.Set("display", this._DisplayImage(image_data, this.MaximumDisplayFramerate));
            }
            else
            {
                this.AddFrameDropped(image_data);
            }

            base.Execute(image_data);
        }

        private bool _DisplayImage(ImageData image_data, float display_fps)
        {
            bool display = true;
            float fps = image_data.Properties.Get<float>("fps", 0);

            // Only cameras faster than the cap are throttled. With a cap of 30, a frame needs 33
            // ms since the last shown one (ticks are 100 ns, so dividing by 10000 gives ms). If 40
            // ms passed, the stored time becomes now minus 7 ms, carrying the overshoot over so
            // the average stays near 30. A camera's first fast frame is always shown.
            if (fps > display_fps)
            {



                if (!this._last_activity.ContainsKey(image_data.ImageKey))
                {
                    this._last_activity[image_data.ImageKey] = DateTime.Now.Ticks;


                }
                else
                {
                    var frame_time_required = (long)(1000f / display_fps);


                    var int_time = (DateTime.Now.Ticks - this._last_activity[image_data.ImageKey]) / 10000;
                    display = int_time >= frame_time_required;


                    if (display)
                    {
                        _last_activity[image_data.ImageKey] = DateTime.Now.Ticks - ((int_time - (long)frame_time_required) * 10000);
                    }
                }
            }
            return display;
        }
    }
}
