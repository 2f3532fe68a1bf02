/*
 * Shows an image that the user can zoom by dragging out a selection rectangle with the right mouse
 * button. The element nests a ScrollViewer, an inner grid carrying a scale layout transform, and a
 * Viewbox holding the Image, with a translucent rectangle layered over the image. Right press
 * starts a selection, mouse moves resize the rectangle, and right release zooms so the selection
 * fills the viewport while keeping its aspect ratio. While zoomed, the next right press restores
 * the unzoomed view instead of starting a selection; the fields start, _in_zoom_state and
 * _zoom_cancelled carry this state between the handlers.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media;

namespace ValriRen.NVR.UI.LiveView
{
    public class ImageDisplayElement:Grid
    {
        public Image ImageDisplaySurface { get; set; }
        /// <summary>
        /// Selection rectangle; it sits in the inner grid next to the Viewbox, so it scrolls and
        /// scales with the image.
        /// </summary>
        System.Windows.Shapes.Rectangle _r = new System.Windows.Shapes.Rectangle();
        Grid _grid_within_scrollviewer=new Grid();
        ScrollViewer _scrollviewer = new ScrollViewer();
        bool _in_zoom_state = false;
        bool _zoom_cancelled = false;
        public ImageDisplayElement()
        {

            ImageDisplaySurface = new Image();

            Viewbox vbox = new Viewbox();
            vbox.Child = ImageDisplaySurface;

            


             // The ScrollViewer is a direct child of this Grid, so the _scrollviewer.Parent that
             // the mouse handlers use is this element.
             Children.Add(_scrollviewer);

            _grid_within_scrollviewer.Children.Add(vbox);
            _scrollviewer.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            _scrollviewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            _scrollviewer.Content=_grid_within_scrollviewer;

            VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
            HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;

           TransformGroup tg = new TransformGroup();

            tg.Children.Add(new ScaleTransform());
            // Added after the Viewbox so it draws on top of the image.
            _grid_within_scrollviewer.Children.Add(_r);
            _r.Fill = System.Windows.SystemColors.HighlightBrush;
            _r.Stroke = System.Windows.Media.Brushes.Black;
            _r.StrokeThickness = 2;
            _r.Opacity = 0.4;
            // Lets mouse events pass through the rectangle to the Image, whose Preview handlers
            // drive the selection; otherwise moves over the rectangle would not reach them.
            _r.IsHitTestVisible = false;
            _r.Width = 0;
            _r.Height = 0;
            // Left and Top alignment make the Margin act as an offset from the inner grid's
            // top-left corner.
            _r.HorizontalAlignment =  System.Windows.HorizontalAlignment.Left;
            _r.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            // RectangleZoomEx looks for the first ScaleTransform in this group; replacing the
            // LayoutTransform with anything else turns zooming off.
            _grid_within_scrollviewer.LayoutTransform = tg;

            ImageDisplaySurface.PreviewMouseRightButtonUp += new System.Windows.Input.MouseButtonEventHandler(ImageSnapshot_PreviewMouseRightButtonUp);
            ImageDisplaySurface.PreviewMouseMove += new System.Windows.Input.MouseEventHandler(ImageSnapshot_PreviewMouseMove);
            ImageDisplaySurface.PreviewMouseRightButtonDown += new System.Windows.Input.MouseButtonEventHandler(ImageSnapshot_PreviewMouseRightButtonDown);

        }

        /// <summary>
        /// True while a right-button drag selection is in progress.
        /// </summary>
        bool start = false;

        private void ImageSnapshot_PreviewMouseRightButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (start)
            {
                _EndZoom();
            }
        }

        private void _EndZoom()
        {
            start = false;
           
            // The rectangle is hidden and zeroed before zooming; RectangleZoomEx reads ActualWidth
            // and ActualHeight, which keep the dragged size until the next layout pass.
            _r.Visibility = System.Windows.Visibility.Hidden;
            _r.Width = 0;
            _r.Height = 0;
            _r.Margin = new System.Windows.Thickness(0);
            RectangleZoomEx(true);
            // A selection too small to zoom sets _zoom_cancelled, so the view stays unzoomed and
            // the next right press starts a new selection; the flag is cleared for the next drag.
            if (!_zoom_cancelled)
            {
                _in_zoom_state = true;
            }
            _zoom_cancelled = false;
        }

        System.Windows.Point _mouseLeftDownPoint;
        System.Windows.Point _selectionOrigin;
        private void ImageSnapshot_PreviewMouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            System.Diagnostics.Debug.WriteLine("ImageSnapshot_PreviewMouseRightButtonDown");
            if (!start)
            {

                // While zoomed, a right press only resets the zoom; starting a new selection takes
                // another press.
                if (!_in_zoom_state)
                {
                    start = true;
                    _mouseLeftDownPoint = e.GetPosition(_scrollviewer.Parent as Grid);
                    _selectionOrigin = _mouseLeftDownPoint;
                    // Until the first mouse move, the rectangle sits at the press point with zero
                    // size.
                    _r.Margin = new System.Windows.Thickness(_mouseLeftDownPoint.X, _mouseLeftDownPoint.Y, 0, 0);

                    _r.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    RectangleZoomEx(false);
                    _in_zoom_state = false;

                }



            }

        }

        private void ImageSnapshot_PreviewMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (start)
            {
                System.Diagnostics.Debug.WriteLine("image width before : " + _scrollviewer.ViewportWidth.ToString());
                var p = e.GetPosition(_scrollviewer.Parent as Grid);
                // The rectangle spans the press point and the pointer, placed at their top-left
                // corner and sized by the absolute distance.
                var w = Math.Abs(_mouseLeftDownPoint.X - p.X);
                var h = Math.Abs(_mouseLeftDownPoint.Y - p.Y);
                _selectionOrigin = new System.Windows.Point(Math.Min(_mouseLeftDownPoint.X, p.X), Math.Min(_mouseLeftDownPoint.Y, p.Y));
                _r.Margin = new System.Windows.Thickness(_selectionOrigin.X, _selectionOrigin.Y, 0, 0);
                _r.Width = w;
                _r.Height = h;

            }
        }

        void RectangleZoomEx(bool zoom)
        {
            System.Windows.Media.ScaleTransform tr = null;
            if (_grid_within_scrollviewer.LayoutTransform is System.Windows.Media.TransformGroup)
            {
                System.Windows.Media.TransformGroup tg = _grid_within_scrollviewer.LayoutTransform as System.Windows.Media.TransformGroup;
                for (int x = 0; x < tg.Children.Count; x++)
                {
                    tr = tg.Children[x] as System.Windows.Media.ScaleTransform;
                    if (tr != null)
                    {
                        break;
                    }
                }
            }
            if (tr != null)
            {
                if (zoom)
                {
                    // Selections of 10 units or less in either direction are ignored, which also
                    // covers a plain click without dragging.
                    if (_r.ActualWidth > 10 && _r.ActualHeight > 10)
                    {
                        RectangleZoomMaintainAspect(_selectionOrigin.X, _selectionOrigin.Y, _r.ActualWidth, _r.ActualHeight, _scrollviewer, tr);
                    }
                    else
                    {
                        _zoom_cancelled = true;
                    }
                }
                else
                {
                    // Passing the full viewport size gives a zoom factor of 1, so the scale
                    // returns to the Viewbox factor alone and the scroll target becomes minus half
                    // the gap.
                    RectangleZoomMaintainAspect(0, 0, _scrollviewer.ViewportWidth, _scrollviewer.ViewportHeight, _scrollviewer, tr);
                }
            }
        }

        void RectangleZoomMaintainAspect(double x, double y, double width, double height, System.Windows.Controls.ScrollViewer scrollviewer, System.Windows.Media.ScaleTransform _scale_transform)
        {
            // The smaller of the two ratios makes the whole selection fit: an 800 by 600 viewport
            // and a 200 by 100 selection give ratios 4 and 6, so zoom is 4.
            var xZoom = scrollviewer.ViewportWidth  / width;
            var yZoom = scrollviewer.ViewportHeight / height;

            double zoom = 1;

            if (xZoom < yZoom)
            {
                zoom = xZoom;
            }
            else
            {
                zoom = yZoom;
            }

            // The gaps are the empty space the Viewbox leaves inside the viewport; the values
            // below are the Viewbox's stretch of the Image's own size.
            var x_gap = scrollviewer.ViewportWidth - ((System.Windows.Controls.Viewbox)ImageDisplaySurface.Parent).ActualWidth;
            var y_gap = scrollviewer.ViewportHeight - ((System.Windows.Controls.Viewbox)ImageDisplaySurface.Parent).ActualHeight;

            var x_value = ((System.Windows.Controls.Viewbox)ImageDisplaySurface.Parent).ActualWidth / ImageDisplaySurface.ActualWidth;
            var y_value = ((System.Windows.Controls.Viewbox)ImageDisplaySurface.Parent).ActualHeight / ImageDisplaySurface.ActualHeight;

            // The layout scale combines the selection zoom with the Viewbox's own stretch factor.
            _scale_transform.ScaleX = zoom * x_value;
            _scale_transform.ScaleY = zoom * y_value;

            // p.X equals x times zoom times x_value, so the horizontal offset works out to (x
            // minus half the gap) times zoom; x = 100, gap 40 and zoom 4 scroll to 320.
            var p = _scale_transform.Transform(new System.Windows.Point(x, y));
            // An Image with zero size makes the ratios NaN or infinite; a NaN point skips
            // scrolling.
            if (! (double.IsNaN(p.X)) && ! (double.IsNaN(p.Y)))
            {
                scrollviewer.ScrollToHorizontalOffset((p.X / (x_value) - (x_gap / 2) * zoom));
                scrollviewer.ScrollToVerticalOffset((p.Y / (y_value ) - (y_gap / 2) * zoom));
            }


            System.Diagnostics.Debug.WriteLine("image width after : " + scrollviewer.ViewportWidth.ToString());
        }


        /// <summary>
        /// Scales each axis by its own ratio, so the selection fills the viewport in both
        /// directions without keeping its aspect ratio; both scroll offsets use the horizontal
        /// ratio.
        /// </summary>
        void RectangleZoom(double x, double y, double width, double height, System.Windows.Controls.ScrollViewer _scrollviewer, System.Windows.Media.ScaleTransform _scale_transform)
        {
             var xZoom = _scrollviewer.ViewportWidth / width;
             var yZoom = _scrollviewer.ViewportHeight / height;

             double zoom = 1;

             if (xZoom < yZoom)
             {
                 zoom = xZoom;
             }
             else
             {
                 zoom = yZoom;
             }
            System.Diagnostics.Debug.WriteLine("zoom : " + xZoom.ToString());
            var x_gap = _scrollviewer.ViewportWidth-((System.Windows.Controls.Viewbox)ImageDisplaySurface.Parent).ActualWidth;
            var y_gap = _scrollviewer.ViewportHeight-((System.Windows.Controls.Viewbox)ImageDisplaySurface.Parent).ActualHeight;

            var x_value = ((System.Windows.Controls.Viewbox)ImageDisplaySurface.Parent).ActualWidth/ImageDisplaySurface.ActualWidth;
            var y_value = ((System.Windows.Controls.Viewbox)ImageDisplaySurface.Parent).ActualHeight/ImageDisplaySurface.ActualHeight;

            _scale_transform.ScaleX = xZoom *x_value ;
            _scale_transform.ScaleY = yZoom * y_value;

            var oldX = x;
            var oldY = y;

            var p = _scale_transform.Transform(new System.Windows.Point(oldX, oldY));
            if (!(double.IsNaN(p.X)) && !(double.IsNaN(p.Y)))
            {
                _scrollviewer.ScrollToHorizontalOffset((p.X/ (x_value) - (x_gap / 2)*xZoom));
                _scrollviewer.ScrollToVerticalOffset((p.Y / (y_value) - (y_gap / 2) *xZoom));
            }


            System.Diagnostics.Debug.WriteLine("image width after : " + _scrollviewer.ViewportWidth.ToString());
        }
    }
}
