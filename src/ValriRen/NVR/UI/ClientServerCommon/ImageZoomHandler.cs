/*
 * Adds pan and zoom to content inside a scroll viewer. The wheel moves the slider, the slider
 * value becomes the scale of the transform, and each change in the scroll viewer's extent shifts
 * the offsets so the anchor point stays put. The anchor is the grid point under the mouse for
 * wheel zooms, and otherwise the grid point at the viewport centre. The three nullable points hold
 * the state between handlers. The wheel handler must record the mouse position before it changes
 * the slider, because the scroll handler reads that position after the rescale.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ValriRen.NVR.UI.ClientServerCommon
{
    /// <summary>
    /// This class is used to support zooming on an image.
    /// </summary>
    public class ImageZoomHandler
    {
        /// <summary>
        /// When false, every handler returns without acting. The constructor sets it to true.
        /// </summary>
        public bool HandleZoom { get; set; }

        private ScrollViewer _scroll_viewer;
        private Slider _slider;
        private ScaleTransform _scale_transform;
        private Grid _viewbox_parent_grid;
        /// <summary>
        /// Set by each slider change. Used as the anchor only when no wheel position is pending.
        /// </summary>
        private Point? lastCenterPositionOnTarget;
        /// <summary>
        /// Set by the wheel handler and cleared after one extent change.
        /// </summary>
        private Point? lastMousePositionOnTarget;
        /// <summary>
        /// Non-null only while a left-button pan is in progress.
        /// </summary>
        private Point? lastDragPoint;


        public ImageZoomHandler(Slider slider, ScrollViewer scroll_viewer, 
          ScaleTransform scale_transform, Grid viewbox_parent_grid)
        {
            _slider = slider;
            _scroll_viewer = scroll_viewer;
            _scale_transform = scale_transform;
            _viewbox_parent_grid = viewbox_parent_grid;


            _scroll_viewer.ScrollChanged += new ScrollChangedEventHandler(OnScrollViewerScrollChanged);
            _scroll_viewer.MouseLeftButtonUp += new MouseButtonEventHandler(OnMouseLeftButtonUp);
            // The same handler is wired to both the preview and bubbling release. Running it twice
            // only resets the cursor, the capture and the drag point again.
            _scroll_viewer.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(OnMouseLeftButtonUp);
            _scroll_viewer.PreviewMouseWheel += new MouseWheelEventHandler(OnPreviewMouseWheel);

            _scroll_viewer.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(OnMouseLeftButtonDown);
            _scroll_viewer.MouseMove += new MouseEventHandler(OnMouseMove);

            _slider.ValueChanged += new RoutedPropertyChangedEventHandler<double>(OnSliderValueChanged);

            HandleZoom = true;
        }


        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (HandleZoom) {
                if (lastDragPoint.HasValue) {

                    Point posNow = e.GetPosition(_scroll_viewer);

                    // Example: the last point is (100,50) and the mouse is now at (90,50), so dX
                    // is -10. The horizontal offset grows by 10 and the content follows the mouse.
                    double dX = posNow.X - lastDragPoint.Value.X;
                    double dY = posNow.Y - lastDragPoint.Value.Y;

                    lastDragPoint = posNow;

                    _scroll_viewer.ScrollToHorizontalOffset(_scroll_viewer.HorizontalOffset - dX);
                    _scroll_viewer.ScrollToVerticalOffset(_scroll_viewer.VerticalOffset - dY);
                }
            }
        }
        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (HandleZoom) {
                var p = e.GetPosition(_scroll_viewer);

                // Make sure that the point clicked is on the scrollviewer's visible area
                if (p.X <= _scroll_viewer.ViewportWidth && p.Y < _scroll_viewer.ViewportHeight) {

                    _scroll_viewer.Cursor = Cursors.SizeAll;
                    lastDragPoint = p;

                    // Capture keeps move and release events coming while the mouse is outside the
                    // viewer.
                    Mouse.Capture(_scroll_viewer);
                }
            }
        }
        
       

        private void OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (HandleZoom) {

                lastMousePositionOnTarget = Mouse.GetPosition(_viewbox_parent_grid);

                if (e.Delta > 0) {
                    // Each wheel event changes the slider by 0.25, whatever the size of the delta.
                    // The slider's own limits bound the scale.
                    _slider.Value += .25;
                }

                if (e.Delta < 0) {
                    _slider.Value -= .25;
                }

                // Marking the event handled stops the scroll viewer from also scrolling on the
                // wheel.
                e.Handled = true;
            }
        }

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (HandleZoom) {
                _scroll_viewer.Cursor = Cursors.Arrow;
                _scroll_viewer.ReleaseMouseCapture();

                lastDragPoint = null;
            }
        }

        private void OnSliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (HandleZoom) {

                _scale_transform.ScaleX = e.NewValue;
                _scale_transform.ScaleY = e.NewValue;

                var centerOfViewport = new Point(_scroll_viewer.ViewportWidth / 2, _scroll_viewer.ViewportHeight / 2);

                // This grid point is the fallback anchor for the next extent change.
                lastCenterPositionOnTarget = _scroll_viewer.TranslatePoint(centerOfViewport, _viewbox_parent_grid);
            }
        }

        private void OnScrollViewerScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (HandleZoom) {

                // Only a change in content size, which is what a zoom causes, moves the offsets.
                // Plain scrolling is ignored.
                if (e.ExtentHeightChange != 0 || e.ExtentWidthChange != 0) {

                    Point? targetBefore = null;
                    Point? targetNow = null;

                    // A pending wheel position takes priority over the viewport centre.
                    if (!lastMousePositionOnTarget.HasValue) {

                        if (lastCenterPositionOnTarget.HasValue) {

                            var centerOfViewport = new Point(_scroll_viewer.ViewportWidth / 2, _scroll_viewer.ViewportHeight / 2);
                            Point centerOfTargetNow = _scroll_viewer.TranslatePoint(centerOfViewport, _viewbox_parent_grid);

                            targetBefore = lastCenterPositionOnTarget;
                            targetNow = centerOfTargetNow;
                        }
                    }
                    else {

                        targetBefore = lastMousePositionOnTarget;
                        targetNow = Mouse.GetPosition(_viewbox_parent_grid);

                        // Cleared so that later extent changes, such as slider drags, anchor on
                        // the centre.
                        lastMousePositionOnTarget = null;
                    }

                    if (targetBefore.HasValue) {

                        double dXInTargetPixels = targetNow.Value.X - targetBefore.Value.X;
                        double dYInTargetPixels = targetNow.Value.Y - targetBefore.Value.Y;

                        // Converts grid pixels to extent pixels. Example: an extent of 2000 and a
                        // grid width of 1000 give 2, so an anchor drift of 5 lowers the offset by
                        // 10.
                        double multiplicatorX = e.ExtentWidth / _viewbox_parent_grid.ActualWidth;
                        double multiplicatorY = e.ExtentHeight / _viewbox_parent_grid.ActualHeight;

                        double newOffsetX = _scroll_viewer.HorizontalOffset - dXInTargetPixels * multiplicatorX;
                        double newOffsetY = _scroll_viewer.VerticalOffset - dYInTargetPixels * multiplicatorY;

                        // NaN can appear when the extent and the grid size are both zero. The
                        // offsets are then left alone.
                        if (double.IsNaN(newOffsetX) || double.IsNaN(newOffsetY)) {
                            return;
                        }

                        _scroll_viewer.ScrollToHorizontalOffset(newOffsetX);
                        _scroll_viewer.ScrollToVerticalOffset(newOffsetY);
                    }
                }
            }
        }
    }
}
