using ValriRen.NVR.VideoCapture;
using System;
using System.Xml.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.ServiceModel;
using System.Collections.Concurrent;
using System.Management;
using static ValriRen.NVR.DeviceDiscovery.AnalogEncoder;
using System.Runtime.CompilerServices;



namespace ValriRen.NVR.UI.ClientServerCommon
{
    /// <summary>
    /// Interaction logic for WindowAreaSelector.xaml
    /// </summary>
    public partial class WindowAreaSelector : Window
    {
        /// <summary>
        /// True from a grid press until release; move events resize the shape only while it is set.
        /// </summary>
        private bool mouseDown;
        /// <summary>
        /// Press point in theGrid coordinates, the fixed corner of the rectangle being dragged.
        /// </summary>
        private Point mouseDownPos;
        /// <summary>
        /// Shape the mouse handlers resize; in multi mode it is replaced by a new one on each
        /// press.
        /// </summary>
        private Rectangle _rectangle;
        private Rectangle _selected_rectangle;
        /// <summary>
        /// Fill of the selected shape before it was painted gray, put back by _Deselect.
        /// </summary>
        private Brush _last_selected_rectangle_brush;
        /// <summary>
        /// Set once _Loaded has run, so later layout passes do not draw the stored rectangles
        /// again.
        /// </summary>
        private bool _loaded;

        public Uri Command
        {
            get;
            set;
        }

        public String MultiRectangleCommand
        {
            get;
            set;
        }

        public int ID
        {
            get;
            set;
        }

        public Boolean ShowText
        {
            get;
            set;
        }

        /// <summary>
        /// After _Loaded this is the last drawn rectangle in display coordinates; after OK it is
        /// the last canvas shape with non-zero size.
        /// </summary>
        public Rect CropRectangle
        {
            get;
            private set;
        }

        /// <summary>
        /// Size that rectangle coordinates are relative to: the parsed source size briefly during
        /// _Loaded, then the image's render size.
        /// </summary>
        public Size SourceSize
        {
            get;
            private set;
        }

        public System.Windows.Media.Brush RectangleFillColour
        {
            get;
            set;
        }

        public System.Windows.Media.Brush RectangleBorderColour
        {
            get;
            set;
        }

        public double RectangleOpacity
        {
            get;
            set;
        }

        /// <summary>
        /// After OK, every drawn shape with positive width and height, in display coordinates.
        /// </summary>
        public List<Rect> Rectangles
        {
            get;
            private set;
        }

        /// <summary>
        /// Raised from Loaded with imageDisplay as sender and its Tag already set to ID, so a
        /// handler can tell which image to supply.
        /// </summary>
        public event EventHandler<EventArgs> ImageSourceLoaded;

        public Boolean AllowMultipleRectangles
        {
            get;
            set;
        }

        /// <summary>
        /// Write only; the image is shown as given.
        /// </summary>
        public ImageSource DisplaySource
        {
            set { imageDisplay.Source = value; }
        }


        public WindowAreaSelector()
        {

            mouseDown = false;
            // Starts non-null so the mouse handlers always have a shape to work on.
            _rectangle = new Rectangle();
            _selected_rectangle = null;
            _last_selected_rectangle_brush = null;
            _loaded = false;
            InitializeComponent();

            ShowText = true;
            Rectangles = new List<Rect>();

            RectangleFillColour = Brushes.Blue;
            RectangleBorderColour = Brushes.Black;
            AllowMultipleRectangles = false;

            // Fill and opacity are read when each shape is created, so later changes affect only
            // shapes made afterwards.
            RectangleOpacity = 0.5;

            SizeChanged += WindowAreaSelector_SizeChanged;
            Loaded += WindowAreaSelector_Loaded;
            ContentRendered += WindowAreaSelector2_ContentRendered;
        }

        private void WindowAreaSelector2_ContentRendered(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Shapes start hidden and are shown once positioned; every shape gets the selection
        /// handler, which acts only in multi mode.
        /// </summary>
        private Rectangle _InitRectangle()
        {
            Rectangle r = new Rectangle
            {
                Visibility = Visibility.Hidden,
                Stroke = Brushes.Black,
                StrokeThickness = 1,
                Fill = RectangleFillColour,
                Opacity = RectangleOpacity
            };
            r.MouseDown += r_MouseDown;
            return r;
        }

        /// <summary>
        /// Clicking a shape in multi mode makes it the selection for Remove: the previous one gets
        /// its fill back, and this one is painted gray after its fill is saved.
        /// </summary>
        void r_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (AllowMultipleRectangles)
            {
                _Deselect(_selected_rectangle);
                _selected_rectangle = (Rectangle)sender;
                _last_selected_rectangle_brush = _selected_rectangle.Fill;
                _selected_rectangle.Fill = Brushes.Gray;
            }
        }

        /// <summary>
        /// Only one saved brush exists, so this must run before another shape's fill is saved.
        /// </summary>
        void _Deselect(Rectangle rectangle)
        {

            if (rectangle != null)
            {
                rectangle.Fill = _last_selected_rectangle_brush;
            }
            _selected_rectangle = null;
        }

        /// <summary>
        /// Layout has not run yet, so drawing the stored rectangles is deferred to LayoutUpdated,
        /// after the handler has had a chance to set the image.
        /// </summary>
        void WindowAreaSelector_Loaded(object sender, RoutedEventArgs e)
        {
            imageDisplay.Tag = ID;

            EventHandler<EventArgs> handler = ImageSourceLoaded;
            if (handler != null)
            {
                handler(imageDisplay, new EventArgs());
            }

            if (Rectangles == null)
            {
                Rectangles = new List<Rect>();
            }

            LayoutUpdated += WindowAreaSelector_LayoutUpdated;
        }

        /// <summary>
        /// LayoutUpdated fires after every layout pass; drawing waits until the image has a
        /// non-zero size to scale into, and then happens once.
        /// </summary>
        void WindowAreaSelector_LayoutUpdated(object sender, EventArgs e)
        {
            if (!_loaded && imageDisplay.RenderSize.Height != 0 && imageDisplay.RenderSize.Width != 0)
            {
                _Loaded();
                _loaded = true;
            }
        }

        void _Loaded()
        {
            if (AllowMultipleRectangles)
            {
                // Parsing yields a flag, a size and a list; when the flag is false, SourceSize and
                // Rectangles keep their current values.
                var result = ImageTransformFilter.ParseMaskCommand(MultiRectangleCommand);
                if (result.Item1)
                {
                    SourceSize = result.Item2;
                    Rectangles = result.Item3;
                }
            }
            else
            {
                if (Command != null)
                {
                    // Same kind of result for a single crop rectangle; a null Command draws
                    // nothing.
                    var result = ImageTransformFilter.ParseCropCommand(Command);
                    if (result.Item1)
                    {
                        SourceSize = result.Item2;
                        CropRectangle = result.Item3;
                    }
                    Rectangles.Add(CropRectangle);
                }
            }

            // Each stored rectangle gets its own shape, sized by ScaleRect from the render size
            // and the stored source size.
            foreach (Rect r in Rectangles)
            {
                _rectangle = _InitRectangle();
                canvasOverlay.Children.Add(_rectangle);

                var scaled = ImageTransformFilter.ScaleRect(imageDisplay.RenderSize, SourceSize, r);
                Canvas.SetTop(_rectangle, scaled.Y);
                Canvas.SetLeft(_rectangle, scaled.X);
                _rectangle.Width = scaled.Width;
                _rectangle.Height = scaled.Height;

                _rectangle.Visibility = Visibility.Visible;

                CropRectangle = scaled;
            }

            // The shapes are now in display coordinates, so later rescaling and OK work from the
            // render size.
            SourceSize = imageDisplay.RenderSize;

            // In single mode the list is emptied here and rebuilt from the canvas by OK.
            if (!AllowMultipleRectangles)
            {
                Rectangles = new List<Rect>();
            }
        }

        void WindowAreaSelector_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // This algo adjust the rectangle positions when the window size is changed.
            TextBlockMeasurements.Visibility = Visibility.Hidden;
            // Shapes are read in the coordinates of the previous render size held in SourceSize
            // and scaled to the current one; SourceSize is then updated so the next resize scales
            // from this size.
            foreach (var child in canvasOverlay.Children)
            {
                if (child is Rectangle)
                {
                    Rectangle r = null;
                    r = (Rectangle)child;

                    var rect = new Rect(Canvas.GetLeft(r), Canvas.GetTop(r), r.Width, r.Height);
                    var scaled = ImageTransformFilter.ScaleRect(imageDisplay.RenderSize, SourceSize, rect);

                    Canvas.SetTop(r, scaled.Y);
                    Canvas.SetLeft(r, scaled.X);
                    r.Width = scaled.Width;
                    r.Height = scaled.Height;
                }
            }

            SourceSize = imageDisplay.RenderSize;
        }

        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // In single mode a new shape is made only while the overlay has at most one child;
            // otherwise the existing shape is redrawn from the new press point. Multi mode makes
            // one shape per press.
            if (canvasOverlay.Children.Count <= 1 || AllowMultipleRectangles)
            {
                _rectangle = _InitRectangle();
                _rectangle.Name = "RECT" + canvasOverlay.Children.Count.ToString();

                canvasOverlay.Children.Add(_rectangle);
                // Keeps the measurement text above the newest shape.
                System.Windows.Controls.Panel.SetZIndex(TextBlockMeasurements, System.Windows.Controls.Panel.GetZIndex(_rectangle) + 1);
            }

            mouseDown = true;
            mouseDownPos = e.GetPosition(theGrid);
            // Capturing lets move and release events reach the grid even when the pointer leaves
            // it.
            theGrid.CaptureMouse();

            Canvas.SetLeft(_rectangle, mouseDownPos.X);
            Canvas.SetTop(_rectangle, mouseDownPos.Y);
            _rectangle.Width = 0;
            _rectangle.Height = 0;

            _rectangle.Visibility = Visibility.Visible;
            TextBlockMeasurements.Visibility = Visibility.Hidden;
        }

        private void Grid_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Releasing capture lets other controls receive mouse input again.
            mouseDown = false;
            theGrid.ReleaseMouseCapture();
            Point mouseMovePos = e.GetPosition(theGrid);
        }

        private void Grid_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (mouseDown)
            {
                Point mouseMovePos = e.GetPosition(theGrid);

                // Width changes only while the pointer X is positive and the shape's left plus the
                // drag distance stays within the image width; otherwise the last width stays.
                if (Canvas.GetLeft(_rectangle) + mouseMovePos.X - mouseDownPos.X <= imageDisplay.ActualWidth &&
                    mouseMovePos.X > 0)
                {
                    // The shape spans from the lesser X to the greater; pressing at X 100 and
                    // moving to 60 gives left 60 and width 40, and moving to 150 gives left 100
                    // and width 50.
                    if (mouseDownPos.X < mouseMovePos.X)
                    {
                        Canvas.SetLeft(_rectangle, mouseDownPos.X);
                        _rectangle.Width = mouseMovePos.X - mouseDownPos.X;
                    }
                    else
                    {
                        Canvas.SetLeft(_rectangle, mouseMovePos.X);
                        _rectangle.Width = mouseDownPos.X - mouseMovePos.X;
                    }
                }

                // Same rule applies vertically, against the image height.
                if (Canvas.GetTop(_rectangle) + mouseMovePos.Y - mouseDownPos.Y <= imageDisplay.ActualHeight & mouseMovePos.Y > 0)
                {
                    if (mouseDownPos.Y < mouseMovePos.Y)
                    {
                        Canvas.SetTop(_rectangle, mouseDownPos.Y);
                        _rectangle.Height = mouseMovePos.Y - mouseDownPos.Y;
                    }
                    else
                    {
                        Canvas.SetTop(_rectangle, mouseMovePos.Y);
                        _rectangle.Height = mouseDownPos.Y - mouseMovePos.Y;
                    }
                }

                // Text is hidden for shapes under 5 units on a side; for larger shapes, ShowText
                // false collapses it instead of showing it.
                if (_rectangle.Height < 5 || _rectangle.Width < 5)
                {
                    TextBlockMeasurements.Visibility = Visibility.Hidden;
                }
                else
                {
                    TextBlockMeasurements.Visibility = (ShowText) ? Visibility.Visible : Visibility.Collapsed;
                    TextBlockMeasurements.Text = "Image Size : " + imageDisplay.RenderSize.ToString() + "\r\n" + (new Rect(Canvas.GetLeft(_rectangle), Canvas.GetTop(_rectangle), _rectangle.Width, _rectangle.Height)).ToString();

                    // Centres the text on the shape using the text's current measured width.
                    Canvas.SetTop(TextBlockMeasurements, Canvas.GetTop(_rectangle) + _rectangle.Height / 2);
                    Canvas.SetLeft(TextBlockMeasurements, Canvas.GetLeft(_rectangle) + _rectangle.Width / 2 - TextBlockMeasurements.ActualWidth / 2);

                    SourceSize = imageDisplay.RenderSize;
                }
            }
        }

        void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            // Rebuilt entirely from the canvas, so entries parsed on load survive only if their
            // shapes still exist.
            Rectangles.Clear();
            SourceSize = imageDisplay.RenderSize;

            foreach (var child in canvasOverlay.Children)
            {
                if (child is Rectangle)
                {
                    Rectangle r = (Rectangle)child;
                    // Zero-size shapes, such as a click without a drag, are left out.
                    if (r.Width > 0 && r.Height > 0)
                    {
                        CropRectangle = new Rect(Canvas.GetLeft(r), Canvas.GetTop(r), r.Width, r.Height);
                        Rectangles.Add(CropRectangle);
                    }
                }
            }

            if (!AllowMultipleRectangles)
            {
                // In single mode the crop rectangle must exceed 20 units on both sides; otherwise
                // a message is shown and the dialog stays open. With no qualifying shape, the
                // previous CropRectangle is the one checked.
                if (CropRectangle.Width > 20 && CropRectangle.Height > 20)
                {
                    Command = BuildVirtualUrl(ID, SourceSize, CropRectangle);

                    DialogResult = true;
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show("Crop Area Too Small");
                }
            }
            else
            {
                // Multi mode always closes with true, using an empty string when no rectangles
                // remain.
                if (Rectangles.Count >= 1)
                {
                    MultiRectangleCommand = ImageTransformFilter.BuildMaskCommand(SourceSize, Rectangles);
                }
                else
                {
                    MultiRectangleCommand = String.Empty;
                }
                DialogResult = true;
            }
        }

        void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private Uri BuildVirtualUrl(int id, Size source_image_size, Rect crop_rectangle)
        {
            Uri uri = new Uri("virtual://" + id.ToString() + "?action=crop" + "&source_size=" + source_image_size.ToString() + "&crop=" + crop_rectangle.ToString());
            return uri;
        }

        private void buttonRemove_Click(object sender, RoutedEventArgs e)
        {
            if (_selected_rectangle != null)
            {
                var rect = new Rect(Canvas.GetLeft(_selected_rectangle), Canvas.GetTop(_selected_rectangle), _selected_rectangle.Width, _selected_rectangle.Height);
                if(Rectangles.Count>0)
                {
                    // The list entry is matched on the selected shape's exact coordinates; when
                    // nothing matches, only the shape is removed.
                    int index = Rectangles.FindIndex(r => r.Top == rect.Top && r.Left == rect.Left && r.Width == rect.Width && r.Height == rect.Height);
                    if(index>-1)
                    {
                        Rectangles.RemoveAt(index);
                    }
                }
                canvasOverlay.Children.Remove(_selected_rectangle);
                _selected_rectangle = null;
            }
        }

    }
}
