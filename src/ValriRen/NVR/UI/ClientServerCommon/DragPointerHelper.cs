using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Rectangle = System.Drawing.Rectangle;


namespace ValriRen.NVR.UI.ClientServerCommon
{
    /// <summary>
    /// This class is used as part of the process to copy a motion grid configuration to
    /// multiple cameras.
    /// 
    /// This is a class to handle the drag pointer when the user has selected to copy motion 
    /// settings from one camera to another.  It uses a grid of camera buttons that are cameras to 
    /// which the user can copy the motion settings.  The drag pointer allows the user to point at a
    /// camera button and click and drag the mouse to another camera button.
    /// </summary>
    public class DragPointerHelper {

        //
        // Event handling to return the start and end buttons in the drag from one camera button
        // to the next
        //
        public class DragEndEventArgs : EventArgs {

            public Button StartButton { get; set; }
            public Button EndButton { get; set; }

            public DragEndEventArgs(Button start_button, Button end_button) {
                StartButton = start_button;
                EndButton = end_button;
            }
        }

        //
        // Event handle to return the start and end buttons.
        //
        public event EventHandler<DragEndEventArgs> DragEnd;

        //
        // Variables for handling the drag events.
        //
        private bool _leftbtn_down = false;
        private bool _mouse_move = false;
        private Line _line = new Line();
        private int _last_button_entered = -1;
        private Brush _button_original_colour = null;
        private List<Rectangle> _button_rectangles = new List<Rectangle>();


        StackPanel StackPanelCameraButtons;
        private Button[] _camera_buttons;
        private Button _start_button;
        private Button _end_button;
        private Point _init_position;
        


        /// <summary>
        /// Needs at least one camera button: the first supplies the restore colour and the last
        /// fixes the content bottom. The drag line becomes a child of the panel, so its coordinates
        /// are offset by that content bottom.
        /// </summary>
        public DragPointerHelper(StackPanel button_stackpanel, Button[] camera_buttons)
        {
            StackPanelCameraButtons = button_stackpanel;
            _camera_buttons = camera_buttons;
                      

            StackPanelCameraButtons.Children.Add(_line);
            _line.Stroke = new SolidColorBrush(Colors.Green);
            _line.StrokeStartLineCap = PenLineCap.Round;
            _line.StrokeEndLineCap = PenLineCap.Triangle;
            _line.StrokeThickness = 35;
            _line.Opacity = 0.6;
            _line.Visibility = System.Windows.Visibility.Hidden;

            // Only the first button's background is kept, and it is put back on whichever button
            // was highlighted.
            _button_original_colour = _camera_buttons[0].Background;

            for (int i = 0; i < _camera_buttons.Length; i++)
            {
                // Preview (tunnelling) events are used because Button handles the bubbling
                // left-button events itself.
                _camera_buttons[i].PreviewMouseLeftButtonDown += StackPanelCameraButtons_MouseLeftButtonDown;
                _camera_buttons[i].PreviewMouseMove += StackPanelCameraButtons_MouseMove;
                _camera_buttons[i].PreviewMouseLeftButtonUp += StackPanelCameraButtons_MouseLeftButtonUp;
            }

            StackPanelCameraButtons.MouseLeave += StackPanelCameraButtons_MouseLeave;
        }


        //************************************************************
        // Leaving the stackpanel, so make sure drag variables
        // are reset.
        //************************************************************
        void StackPanelCameraButtons_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e) {
            // Leaving the panel cancels the drag, so a later button-up finds no press and raises
            // nothing.
            _mouse_move = false;
            _leftbtn_down = false;
            _line.Visibility = System.Windows.Visibility.Hidden;

            if (_last_button_entered > -1) {
                _camera_buttons[_last_button_entered].Background = _button_original_colour;
            }
        }


        //************************************************************
        // Start of the drag operation
        // 1. Record the start button
        // 2. Record that the left button has been pressed
        //************************************************************
        void StackPanelCameraButtons_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            _leftbtn_down = true;
            _init_position = e.GetPosition(StackPanelCameraButtons);
            _start_button = (Button)sender;
            _end_button = null;
        }


        //************************************************************
        // End of the drag operation.  The end camera button will be
        // under the cursor.
        //************************************************************
        void StackPanelCameraButtons_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e) {

            if (_leftbtn_down) {

                _leftbtn_down = false;

                // A press and release with no movement never sets this, so a plain click raises no
                // DragEnd.
                if (_mouse_move) {
                    _mouse_move = false;

                    _button_rectangles = _GetButtonRectangles();

                    //
                    // Get the position of the point and convert into an actual point.
                    //
                    System.Drawing.Point point = new System.Drawing.Point(Convert.ToInt32(_line.X2), Convert.ToInt32(_line.Y2 + _GetContentBottom(e)));

                    //
                    // Find which camera button the cursor is over at the end of the drag point.
                    //
                    for (int i = 0; i < _button_rectangles.Count; i++) {

                        // Rectangle.Contains excludes the right and bottom edges, and the first
                        // matching button wins. If nothing matches, _end_button stays null and no
                        // event is raised.
                        if (_button_rectangles[i].Contains(point)) {
                            _end_button = _camera_buttons[i];
                            break;
                        }
                    }


                    //
                    // If there is an end button, call the event to tell the calling 
                    // process, so that the motion configuration can be copied between
                    // the two cameras buttons.
                    //
                    if (_end_button != null) {
                        // Copied to a local so that a handler removed between the check and the
                        // call cannot leave a null delegate.
                        EventHandler<DragEndEventArgs> drag_end = DragEnd;

                        if (drag_end != null) {
                            // Dropping back on the start button still raises the event, with the
                            // same button as start and end.
                            DragEndEventArgs args = new DragEndEventArgs(_start_button, _end_button);
                            drag_end(this, args);
                        }
                    }
                }
            }

            //
            // Hide the drag line at the end of the drag move.
            //
            _line.Visibility = System.Windows.Visibility.Hidden;
            _line.X1 = 0;
            _line.X2 = 0;
            _line.Y1 = 0;
            _line.Y2 = 0;
        }


        //************************************************************
        // Using this to get the rectangle of the button when the user
        // has started a drag move.
        //************************************************************
        private List<Rectangle> _GetButtonRectangles() {

            // Rebuilt on every call because scrolling can move the buttons between mouse events.
            List<Rectangle> rectangles = new List<Rectangle>();

            for (int i = 0; i < _camera_buttons.Length; i++) {

                var A = _camera_buttons[i].TransformToAncestor(StackPanelCameraButtons);
                var point = A.Transform(new Point(0, 0));

                // Uses Width and Height, so each button needs an explicit size. An unset size is
                // NaN, and Convert.ToInt32 throws OverflowException for it.
                System.Drawing.Size size = new System.Drawing.Size(Convert.ToInt32(_camera_buttons[i].Width), Convert.ToInt32(_camera_buttons[i].Height));
                Rectangle r = new Rectangle(new System.Drawing.Point(Convert.ToInt32(point.X), Convert.ToInt32(point.Y)), size);

                // Index i matches _camera_buttons, which is how a hit rectangle maps back to its
                // button.
                rectangles.Add(r);
            }

            return rectangles;
        }


        //************************************************************
        // This method handles the mouse move events when the left
        // mouse button is pressed.
        //
        // 1. Draw a line from the first click
        // 2. As the cursor moves show the current drag on the stackpanel
        //    and detect where it is over the camera buttons and show
        //    the current camera where the cursor is over.
        //************************************************************
        void StackPanelCameraButtons_MouseMove(object sender, System.Windows.Input.MouseEventArgs e) {

            if (_leftbtn_down) {
                double content_bottom = _GetContentBottom(e);

                //
                // This will only be called once for each drag operation.  It will draw a line upto the
                // start point of the drag.
                //
                if (!_mouse_move) {
                    // The first move after a press only anchors a zero-length line at the press
                    // point. The line end follows the cursor from the next move on.
                    _mouse_move = true;
                    _line.X1 = _init_position.X;
                    _line.Y1 = _init_position.Y - content_bottom;
                    _line.X2 = _line.X1;
                    _line.Y2 = _line.Y1;
                    _line.Visibility = System.Windows.Visibility.Visible;
                }

                //
                // there is a valid drag line operation going on.  Each mouse move on the 
                // stackpanel will go here.  Update the line drawing and check on which
                // camera button the cursor is over.
                //
                else {
                    var cursor_pos = e.GetPosition(StackPanelCameraButtons);

                    _line.X2 = cursor_pos.X;
                    // Panel Y is shifted by the content bottom into line coordinates, and the hit
                    // test adds it back. Example: the cursor at Y 120 with a content bottom of 300
                    // gives Y2 of -180 and a test point at 120.
                    _line.Y2 = cursor_pos.Y - content_bottom;

                    _button_rectangles = _GetButtonRectangles();

                    //
                    // Get the position of the point and convert into an actual point.
                    //
                    System.Drawing.Point point = new System.Drawing.Point(Convert.ToInt32(_line.X2), Convert.ToInt32(_line.Y2 + _GetContentBottom(e)));

                    //
                    // Find which camera button the cursor is over and then highlight that one.
                    // Also revert the previously highlighted one back to its original colour.
                    //
                    for (int i = 0; i < _button_rectangles.Count; i++) {

                        if (_button_rectangles[i].Contains(point)) {
                            // Repaints only when the hovered button changes. Moving off every
                            // button keeps the last highlight.
                            if (_last_button_entered != i) {

                                if (_last_button_entered > -1) {
                                    _camera_buttons[_last_button_entered].Background = _button_original_colour;
                                }

                                _camera_buttons[i].Background = Brushes.DarkGray;
                                _last_button_entered = i;
                            }

                            break;
                        }
                    }
                }

            }
        }


        //************************************************************
        // This method takes into account that the user could have
        // scrolled the content and cuases a registration point to be 
        // added to the thumbs.
        //************************************************************
        private double _GetContentBottom(MouseEventArgs e) {

            // Bottom edge of the last button in panel coordinates. Example: the last button at Y
            // 240 with Height 60 gives 300. The event args are not used.
            var A = _camera_buttons[_camera_buttons.Length - 1].TransformToAncestor(StackPanelCameraButtons);
            var point = A.Transform(new Point(0, 0));

            double content_bottom = point.Y + _camera_buttons[_camera_buttons.Length - 1].Height;
            return content_bottom;
        }

    }
}
