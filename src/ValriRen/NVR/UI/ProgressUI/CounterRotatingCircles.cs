/*
 * Draws a busy indicator made of two concentric dashed rings on a panel and spins them in opposite
 * directions forever. A parameters object carries the panel, centre point, scale, rotation period,
 * ring brushes and opacity. The constructor adds both ellipses to the panel, gives each a render
 * transform group of a rotation followed by a scale, and starts the rotation animations. The
 * instance keeps both ellipses so later calls can change their colour or opacity or stop the spin.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;


namespace ValriRen.NVR.UI.ProgressUI
{
    public class CounterRotatingCircles
    {
        public class CounterRotatingCirclesParams
        {
            /// <summary>
            /// Placement uses Canvas.Left and Canvas.Top, so the rings land at CenterLocation only
            /// when this panel is a Canvas.
            /// </summary>
            public Panel DrawingSurface { get; set; }
            public Point CenterLocation { get; set; }
            /// <summary>
            /// Applied as a render transform about each ring's centre, so it changes the drawn size
            /// without moving the centre or affecting layout.
            /// </summary>
            public double Scale { get; set; }
            /// <summary>
            /// Period of one outer-ring turn; the inner ring takes twice as long.
            /// </summary>
            public double SecondsPerRotation { get; set; }
            public Brush OuterRingColour { get; set; }            
            public Brush InnerRingColour { get; set; }
            public double Opacity { get; set; }

            public CounterRotatingCirclesParams()
            {
                _Init_Defaults();
            }

            public CounterRotatingCirclesParams(Panel drawing_surface,Point center_location,double scale,double rotation_seconds,Brush outer_ring, Brush inner_ring)
            {
                DrawingSurface = drawing_surface;
                CenterLocation = center_location;
                Scale = scale;
                SecondsPerRotation = rotation_seconds;
                OuterRingColour = outer_ring;
                InnerRingColour = inner_ring;
            }
            public CounterRotatingCirclesParams(Panel drawing_surface, Point center_location)
            {
                _Init_Defaults();
                this.DrawingSurface = drawing_surface;
                this.CenterLocation = center_location;
            }


            /// <summary>
            /// The defaults give a 0.6 scale and 0.8 second turns, so the 255-unit outer ring draws
            /// about 153 units wide.
            /// </summary>
            private void _Init_Defaults()
            {
                this.Scale = 0.6;
                this.SecondsPerRotation = 0.8;
                OuterRingColour = Brushes.SteelBlue;
                InnerRingColour = Brushes.Gray;
                Opacity = 1.0;
            }

        }

        private Ellipse _ellipse_outer;
        private Ellipse _ellipse_inner;
        public CounterRotatingCircles(CounterRotatingCirclesParams circle_params)
        {
            _CreateCounterRotatingCircles(circle_params);
        }

        private void _CreateCounterRotatingCircles(CounterRotatingCirclesParams circle_params)
        {
            // Base sizes before scaling: the outer ring is 255 wide with 35-thick strokes, and the
            // inner ring sits 7 units inside it.
            double ellipse_width = 255.0;
            double stroke_thickness = 35;
            double gap_between_circles = 7;
            Point center_location = circle_params.CenterLocation;

            //Outer Circle
            Ellipse ellipse = new Ellipse();
            ellipse.Stroke = circle_params.OuterRingColour;;
            ellipse.Opacity = circle_params.Opacity;
            ellipse.HorizontalAlignment = HorizontalAlignment.Left;
            ellipse.VerticalAlignment = VerticalAlignment.Center;
            ellipse.Width = ellipse_width;
            ellipse.Height = ellipse_width;
            ellipse.StrokeThickness = stroke_thickness;
            // Dash and gap lengths are multiples of the stroke thickness, so 4 and 1 give dashes
            // 140 long separated by 35-unit gaps.
            ellipse.StrokeDashArray = new DoubleCollection()
            {
                4,
                1,            
            };
            

            // The rotation must stay at index 0 and the scale at index 1, because the animation
            // code, _ApplyAnimation and Stop address the transforms by these positions.
            ellipse.RenderTransform = new TransformGroup();
            (ellipse.RenderTransform as TransformGroup).Children.Add(new RotateTransform());
            (ellipse.RenderTransform as TransformGroup).Children.Add(new ScaleTransform());
            // Origin 0.5, 0.5 makes rotation and scaling happen about the ring's centre.
            ellipse.RenderTransformOrigin = new Point(0.5, 0.5);

            circle_params.DrawingSurface.Children.Add(ellipse);
            // Subtracting half the unscaled width centres the ring on CenterLocation; with X = 200
            // the outer ring's left edge is at 72.5.
            Canvas.SetLeft(ellipse, center_location.X - ellipse.Width * 0.5);
            Canvas.SetTop(ellipse, center_location.Y - ellipse.Height * 0.5);

            DoubleAnimation da = new DoubleAnimation();
            da.From = 0.0;
            da.To = 360.0;
            da.Duration = new Duration(TimeSpan.FromSeconds(circle_params.SecondsPerRotation));
            da.RepeatBehavior = RepeatBehavior.Forever;

            (ellipse.RenderTransform as TransformGroup).Children[0].BeginAnimation(RotateTransform.AngleProperty, da);

            ((ellipse.RenderTransform as TransformGroup).Children[1] as ScaleTransform).ScaleX = circle_params.Scale;
            ((ellipse.RenderTransform as TransformGroup).Children[1] as ScaleTransform).ScaleY = circle_params.Scale;


            //Inner Circle
            Ellipse ellipse_inner = new Ellipse();
            ellipse_inner.Stroke = circle_params.InnerRingColour;
            ellipse_inner.Opacity = circle_params.Opacity;
            ellipse_inner.HorizontalAlignment = HorizontalAlignment.Left;
            ellipse_inner.VerticalAlignment = VerticalAlignment.Center;
            // 255 minus two stroke widths and the gap, 255 - (70 + 7) = 178, places the inner ring
            // just inside the outer one.
            ellipse_inner.Width = (ellipse_width - ((stroke_thickness * 2) + gap_between_circles));
            ellipse_inner.Height = ellipse_inner.Width;
            ellipse_inner.StrokeThickness = stroke_thickness;
            // At 35-unit strokes this gives dashes 70 long with 3.5-unit gaps, so the inner ring
            // looks nearly solid.
            ellipse_inner.StrokeDashArray = new DoubleCollection()
            {
                2,
                0.1,
            };
            ellipse_inner.RenderTransform = new TransformGroup();
            (ellipse_inner.RenderTransform as TransformGroup).Children.Add(new RotateTransform());
            (ellipse_inner.RenderTransform as TransformGroup).Children.Add(new ScaleTransform());
            ellipse_inner.RenderTransformOrigin = new Point(0.5, 0.5);

            circle_params.DrawingSurface.Children.Add(ellipse_inner);
            Canvas.SetLeft(ellipse_inner, center_location.X - ellipse_inner.Width * 0.5);
            Canvas.SetTop(ellipse_inner, center_location.Y - ellipse_inner.Height * 0.5);

            da = new DoubleAnimation();
            // Counting down from 360 to 0 spins the inner ring the opposite way from the outer
            // one, at half the speed.
            da.From = 360.0;
            da.To = 0.0;
            da.Duration = new Duration(TimeSpan.FromSeconds(circle_params.SecondsPerRotation * 2));
            da.RepeatBehavior = RepeatBehavior.Forever;

            (ellipse_inner.RenderTransform as TransformGroup).Children[0].BeginAnimation(RotateTransform.AngleProperty, da);

            ((ellipse_inner.RenderTransform as TransformGroup).Children[1] as ScaleTransform).ScaleX = circle_params.Scale;
            ((ellipse_inner.RenderTransform as TransformGroup).Children[1] as ScaleTransform).ScaleY = circle_params.Scale;

            // Kept so ChangeColour, ChangeOpacity and Stop can reach both rings.
            _ellipse_outer = ellipse;
            _ellipse_inner = ellipse_inner;
        }

        /// <summary>
        /// Starts a rotation animation at index 0 and sets a uniform scale at index 1 of a ring's
        /// transform group.
        /// </summary>
        private void _ApplyAnimation(Ellipse ellipse,DoubleAnimation da,double scale)
        {
            (ellipse.RenderTransform as TransformGroup).Children[0].BeginAnimation(RotateTransform.AngleProperty, da);

            ((ellipse.RenderTransform as TransformGroup).Children[1] as ScaleTransform).ScaleX = scale;
            ((ellipse.RenderTransform as TransformGroup).Children[1] as ScaleTransform).ScaleY = scale;
        }

        /// <summary>
        /// Sets the size, stroke, opacity and centring shared by both rings, with the stroke taken
        /// from OuterRingColour, and builds the rotation-then-scale group; it does not add the
        /// ellipse to the panel.
        /// </summary>
        private void _ApplyCommonParams(Ellipse ellipse, double overall_width,double stroke_thickness,CounterRotatingCirclesParams circle_params)
        {
            ellipse.Stroke = circle_params.OuterRingColour; ;
            ellipse.Opacity = circle_params.Opacity;
            ellipse.HorizontalAlignment = HorizontalAlignment.Left;
            ellipse.VerticalAlignment = VerticalAlignment.Center;
            ellipse.Width = overall_width;
            ellipse.Height = overall_width;
            ellipse.StrokeThickness = stroke_thickness;

            ellipse.RenderTransform = new TransformGroup();
            (ellipse.RenderTransform as TransformGroup).Children.Add(new RotateTransform());
            (ellipse.RenderTransform as TransformGroup).Children.Add(new ScaleTransform());
            ellipse.RenderTransformOrigin = new Point(0.5, 0.5);

            Canvas.SetLeft(ellipse, circle_params.CenterLocation.X - ellipse.Width * 0.5);
            Canvas.SetTop(ellipse, circle_params.CenterLocation.Y - ellipse.Height * 0.5);
        }

        /// <summary>
        /// Both rings take the same brush, replacing their separate outer and inner colours.
        /// </summary>
        public void ChangeColour(Brush colour)
        {
            if (_ellipse_inner != null && _ellipse_outer != null)
            {
                _ellipse_outer.Stroke = colour;
                _ellipse_inner.Stroke = colour;
            }
        }

        public void ChangeOpacity(double opacity)
        {
            if (_ellipse_inner != null && _ellipse_outer != null)
            {
                _ellipse_inner.Opacity = opacity;
                _ellipse_outer.Opacity = opacity;
            }
        }

        /// <summary>
        /// Passing null removes the rotation animation, so each ring returns to the transform's
        /// unanimated angle and stays drawn.
        /// </summary>
        public void Stop()
        {
            if (_ellipse_inner != null && _ellipse_outer != null)
            {
                (_ellipse_inner.RenderTransform as TransformGroup).Children[0].BeginAnimation(RotateTransform.AngleProperty, null);
                (_ellipse_outer.RenderTransform as TransformGroup).Children[0].BeginAnimation(RotateTransform.AngleProperty, null);
            }
        }

    }


}
