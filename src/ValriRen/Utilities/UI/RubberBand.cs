/*
 * Lets the user drag out a rectangle over a control, showing it as an inverted frame drawn on the
 * screen, and reports the finished rectangle in the control's client coordinates. Mouse down
 * stores the start point and marks that no frame is on screen. Each move inside the control erases
 * the last frame by drawing it again, then draws the new one. Mouse up erases the last frame and
 * raises RubberBandDrawCompleted with the rectangle made positive.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ValriRen.Utilities.UI
{
    using Math = System.Math;

    /// <summary>
    /// BandRectangle is in the watched control's client coordinates, with non-negative width and
    /// height.
    /// </summary>
    public class RubberBandEventArgs : EventArgs
    {
        public Rectangle BandRectangle;
        public bool Cancel = false;

        public RubberBandEventArgs(Rectangle rect)
        {
            BandRectangle = rect;
        }
    }

    public class RubberBandReversableFrame
    {
        public delegate void RubberBandDrawCompletedDelegate(object sender, RubberBandEventArgs e);
        public event RubberBandDrawCompletedDelegate RubberBandDrawCompleted;

        /// <summary>
        /// _last_point.X of -1 means no frame has been drawn since the last mouse down.
        /// </summary>
        private Point _original_point = new Point();
        private Point _last_point = new Point();

        /// <summary>
        /// True between mouse down and mouse up; moves draw only while it is set.
        /// </summary>
        private bool _have_mouse;
        private Control _container;

        /// <summary>
        /// Hooks the control's mouse events at once; no other call is needed to start.
        /// </summary>
        public RubberBandReversableFrame(Control container)
        {
            _container = container;

            _container.MouseDown += new MouseEventHandler(container_MouseDown);
            _container.MouseUp += new MouseEventHandler(container_MouseUp);
            _container.MouseMove += new MouseEventHandler(container_MouseMove);
        }

        private void container_MouseMove(object sender, MouseEventArgs e)
        {
            Point pmove = new Point(e.X, e.Y);

            if (_have_mouse == true)
            {
                // Moves outside the client area are ignored, so the frame and the final rectangle
                // stop at the last point inside.
                if (_container.ClientRectangle.Contains(pmove) == true)
                {
                    // DrawReversibleFrame inverts the screen, so drawing the same rectangle twice
                    // restores it; this erases the old frame before the new one is drawn.
                    if (_last_point.X != -1)
                    {
                        MyDrawReversibleRectangle(_original_point, _last_point);
                    }

                    _last_point = pmove;

                    MyDrawReversibleRectangle(_original_point, pmove);
                }
            }
        }

        private void container_MouseUp(object sender, MouseEventArgs e)
        {
            _have_mouse = false;

            // A click without a move inside the control draws nothing and raises no event.
            if (_last_point.X != -1)
            {
                Point pmove = new Point(e.X, e.Y);
                // Built from the last drawn point, not the release point, so it matches the frame
                // the user saw.
                Size rsize = new Size(_last_point.X - _original_point.X, _last_point.Y - _original_point.Y);
                Rectangle rect = new Rectangle(_original_point, rsize);

                MyDrawReversibleRectangle(_original_point, _last_point);

                rect = ReverseBackwardDrawnRectangle(rect);

                if (RubberBandDrawCompleted != null)
                {
                    RubberBandEventArgs ea = new RubberBandEventArgs(rect);
                    ea.BandRectangle = rect;
                    RubberBandDrawCompleted(this, ea);
                }
            }
        }

        private void container_MouseDown(object sender, MouseEventArgs e)
        {
            _have_mouse = true;
            _original_point.X = e.X;
            _original_point.Y = e.Y;

            _last_point.X = -1;
            _last_point.Y = -1;
        }

        /// <summary>
        /// Converts both corners to screen coordinates, as DrawReversibleFrame needs, and orders
        /// them so the frame has positive size whichever way the drag went.
        /// </summary>
        private void MyDrawReversibleRectangle(Point p1, Point p2)
        {
            Rectangle rc = new Rectangle();

            p1 = _container.PointToScreen(p1);
            p2 = _container.PointToScreen(p2);

            if (p1.X < p2.X)
            {
                rc.X = p1.X;
                rc.Width = p2.X - p1.X;
            }
            else
            {
                rc.X = p2.X;
                rc.Width = p1.X - p2.X;
            }

            if (p1.Y < p2.Y)
            {
                rc.Y = p1.Y;
                rc.Height = p2.Y - p1.Y;
            }
            else
            {
                rc.Y = p2.Y;
                rc.Height = p1.Y - p2.Y;
            }

            ControlPaint.DrawReversibleFrame(rc, Color.Black, FrameStyle.Thick);
        }

        /// <summary>
        /// Moves the origin to the opposite corner for each negative side. Start (50, 40) and last
        /// point (20, 10) give size (-30, -30), which becomes X 20, Y 10, width 30, height 30.
        /// </summary>
        private Rectangle ReverseBackwardDrawnRectangle(Rectangle rect)
        {
            if (rect.Height < 0 || rect. Width < 0)
            {
                if (rect.Height < 0)
                {
                    rect.Y += rect.Height;
                    rect.Height = Math.Abs(rect.Height);
                }

                if(rect.Width < 0)
                {
                    rect.X += rect.Width;
                    rect.Width = Math.Abs(rect.Width);
                }
            }

            return rect;
        }
    }
}
