/*
 * Defines an event item that watches chosen cameras for motion. Its dialog first refreshes a
 * static camera-name map from the server settings accessor, then asks for the check schedule, then
 * opens the property grid on MotionDetectedEventItemSettings, whose camera editor reads the same
 * static map. Each step runs only if the previous one succeeded, and the property grid loads the
 * settings the schedule step just saved. The Title is rebuilt from the final settings.
 */
using ValriRen.NVR.ActionsEvents;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows;

namespace ValriRen.NVR.EventItems.Implementations
{
    [DataContract]
    [System.Serializable]
    public class MotionDetectedEventItem : EventItem
    {
        /// <summary>
        /// Shared by every instance and by the editor, which has no reference to an item. It keeps
        /// whatever the last dialog loaded and stays empty until then.
        /// </summary>
        public static Dictionary<int, string> CameraNamesData = new Dictionary<int, string>(); 


        [System.Serializable]
        [DataContract]
        public class MotionDetectedEventItemSettings : EventItemSettings
        {
            [System.ComponentModel.Editor(typeof(CheckedComboBoxCameraListEditor), typeof(CheckedComboBoxCameraListEditor))]
            [System.ComponentModel.Description("The camera(s) to monitor for motion")]
            [System.ComponentModel.DisplayName("Cameras")]
            [DataMember]
            public List<int> CameraID
            { get; set; }

            [System.ComponentModel.DisplayName("Interval")]
            [System.ComponentModel.Description("Seconds to wait from last detected motion before monitoring for motion again.")]
            [DataMember]
            public int Delay
            { get; set; }


            [System.ComponentModel.DisplayName("Report All")]
            [DataMember]
            [System.ComponentModel.Description("When motion is detected on the selected camera(s), report all cameras that are in motion at the time.")]
            public bool ReportAll
            { get; set; }

            /// <summary>
            /// Defaults: no cameras, a 10-second delay and ReportAll off.
            /// </summary>
            public MotionDetectedEventItemSettings()
            {
                CameraID = new List<int>();
                Delay = 10;
                ReportAll=false;

              
            }

            /// <summary>
            /// Property grid editor for CameraID that builds a checked combo box from the shared
            /// camera map.
            /// </summary>
            public class CheckedComboBoxCameraListEditor : Xceed.Wpf.Toolkit.PropertyGrid.Editors.ITypeEditor
            {
                public FrameworkElement ResolveEditor(Xceed.Wpf.Toolkit.PropertyGrid.PropertyItem propertyItem)
                {
                    var editor = new CheckedComboBoxCameraListEditorTemplate(GetCameraData);
                    FrameworkElement element = editor.ResolveEditor(propertyItem);

                    return element;
                }

                /// <summary>
                /// Returns the shared map whatever the flag, so the list shows what
                /// ShowConfigurationDialog last loaded.
                /// </summary>
                Dictionary<int, string> GetCameraData(bool all_camera_option)
                {
                    Dictionary<int, string> data = CameraNamesData;
                    return data;
                }
            }
        }



        public MotionDetectedEventItem() :
            base()
        {
            this.Name = "Motion Detected";
            this.HasConfigutationDialog = true;
            // Unlike the scheduled item, this item offers both the schedule menu and a settings
            // dialog.
            this.EventCheckScheduleModifiable = true;
        }

        public override System.Boolean ShowConfigurationDialog(Window owner)
        {
            if (ServerSettingAccessor != null)
            {
                // Passes false to GetDeviceInfo. Without an accessor, the previous map stays in
                // use.
                CameraNamesData = ServerSettingAccessor.GetDeviceInfo(false);
            }

            // GetSettings never returns null, so a first-time item gets the defaults here.
            MotionDetectedEventItemSettings settings = this.GetSettings<MotionDetectedEventItemSettings>(this);
            bool result = ModifyEventCheckSchedule
                (owner, settings);

            if (result)
            {
                // Reloads the settings from State, which ModifyEventCheckSchedule has just
                // written, so editing starts from the chosen schedule.
                result = this.ShowConfigurationDialog<MotionDetectedEventItemSettings>
                    (owner, this);

                if (result)
                {
                    settings = this.GetSettings<MotionDetectedEventItemSettings>(this);
                    if (settings != null)
                    {
                        string names = "Name Unknown";
                        // Choosing the name: a single camera uses its mapped name if present,
                        // otherwise "Name Unknown". Any other count, including zero, gives a label
                        // such as "3 Cameras".
                        if (CameraNamesData != null && settings.CameraID != null)
                        {
                            if (settings.CameraID.Count == 1)
                            {
                                if (CameraNamesData.ContainsKey(settings.CameraID[0]))
                                    names = CameraNamesData[settings.CameraID[0]];
                            }
                            else
                            {
                                names = settings.CameraID.Count.ToString() + " Cameras";
                            }
                        }
                        
                        // Example: CameraID [2] mapped to "Lobby" with Delay 10 gives "Monitor
                        // Camera: Lobby for motion. After motion detected wait 10 seconds before
                        // monitoring again."
                        this.Title = "Monitor Camera: " + names + " for motion. After motion detected wait " + settings.Delay.ToString() + " seconds before monitoring again.";
                    }
                }
            }

            return result;
        }
    }
}
