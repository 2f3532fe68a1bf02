/*
 * Draws per-date highlighting on top of a WinForms month calendar. Dates come in as
 * HighlightedDates entries, either given directly or built from a date array and a template whose
 * colours and bold flag are copied to each date. Before each draw the control rereads its
 * displayed range and measures the day-cell grid by hit testing down one pixel column. It then
 * turns each date into a row and column in that grid and marks dates outside the range invisible.
 * After the native paint, WndProc calls OnPaint, which fills the background, redraws the day
 * number and outlines the cell for each visible date.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace ValriRen.Utilities.UI
{
    public class MonthCalendarExtender : MonthCalendar
    {
        /// <summary>
        /// Windows paint message; WndProc checks for it so the highlights are drawn after the
        /// native calendar has painted.
        /// </summary>
        protected static int WM_PAINT = 0x000F;
        private Rectangle _dayBox;
        private SelectionRange _range;
        /// <summary>
        /// Y offset of the first day row; SetDayBoxSize increases it until a hit test lands in the
        /// date area.
        /// </summary>
        private int _dayTop = 0;
        private List<HighlightedDates> _highlightedDates = new List<HighlightedDates>();


        public MonthCalendarExtender(List<HighlightedDates> highlighteddates)
        {
            _MonthCalendarExtender(highlighteddates);
        }

        public MonthCalendarExtender(DateTime[] dates, HighlightedDates template)
        {
            SetDates(dates, template);
        }

        public void SetDates(List<HighlightedDates> highlighteddates)
        {
            _MonthCalendarExtender(highlighteddates);
        }

        public void SetDates(DateTime[] dates, HighlightedDates template)
        {
            List<HighlightedDates> highlightedDates = new List<HighlightedDates>();

            for (int ctr = 0; ctr < dates.Length; ctr++)
            {
                HighlightedDates hlDate = new HighlightedDates(dates[ctr], template.DateColor, template.BoxColor, template.BackgroundColor, template.Bold);
                highlightedDates.Add(hlDate);
            }
            _MonthCalendarExtender(highlightedDates);
        }

        /// <summary>
        /// Shared by both constructors and both SetDates overloads: it turns off the today circle,
        /// stores the list and computes positions for the range currently displayed.
        /// </summary>
        private void _MonthCalendarExtender(List<HighlightedDates> highlighteddates)
        {
            base.ShowTodayCircle = false;
            _highlightedDates = highlighteddates;
            _range = base.GetDisplayRange(false);
            SetDayBoxSize();
            SetPosition(_highlightedDates);
        }

        private void SetPosition(List<HighlightedDates> hlDates)
        {
            int row = 0;
            int col = 0;
            hlDates.ForEach(delegate(HighlightedDates date) {
                if (date.Date >= _range.Start && date.Date <= _range.End)
                {
                    // Row is the number of days from the range start divided by 7, plus 1 to clear
                    // the day-name header; for example, 10 days gives row 2 and column 3. Position
                    // holds the row in X and the column in Y.
                    TimeSpan diff = date.Date.Subtract(_range.Start);
                    row = (int)((diff.Days / 7f) + 1);
                    col = diff.Days % 7;
                    date.Position = new Point(row, col);
                    date.IsVisible = true;
                }
                else date.IsVisible = false;
            });
        }

        protected override void WndProc(ref Message m)
        {
            // The base paints first, so the highlights drawn by OnPaint land on top of the native
            // calendar.
            base.WndProc(ref m);
            if (m.Msg == WM_PAINT)
            {
                System.Drawing.Graphics g = System.Drawing.Graphics.FromHwnd(base.Handle);
                PaintEventArgs e = new PaintEventArgs(g, new Rectangle(0, 0, base.Width, base.Height));
                OnPaint(e);
            }
        }


        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
        {
            base.OnPaint(e);
            System.Drawing.Graphics g = e.Graphics;

            // Recomputed on every paint because the user may have moved to another month since the
            // dates were set.
            _range = base.GetDisplayRange(false);
            SetDayBoxSize();
            SetPosition(_highlightedDates);

            _highlightedDates.ForEach(delegate(HighlightedDates date) {
                if (date.IsVisible)
                {
                    // Column times cell width gives x, and row times cell height plus the top
                    // offset gives y. With 25x20 cells, row 2 column 3 starts at (76, 40 + top
                    // offset).
                    Rectangle backgroundRect = new Rectangle((date.Position.Y * _dayBox.Width) + 1, (date.Position.X * _dayBox.Height) + _dayTop, _dayBox.Width, _dayBox.Height);

                    // Selected dates keep the native selection fill.
                    if (date.BackgroundColor != Color.Empty && !IsSelected(date.Date))
                    {
                        using (Brush brsh = new SolidBrush(date.BackgroundColor))
                        {
                            g.FillRectangle(brsh, backgroundRect);
                        }
                    }
                    if (date.Bold || date.DateColor != Color.Empty)
                    {
                        Color dateColor = date.DateColor;
                        // Selected dates are drawn in white over the selection colour.
                        if (IsSelected(date.Date)) dateColor = Color.White;
                        using (Font fnt = new Font(this.Font, date.Bold ? FontStyle.Bold : FontStyle.Regular))
                        {
                            TextRenderer.DrawText(g, date.Date.Day.ToString(), fnt, backgroundRect, dateColor, TextFormatFlags.HorizontalCenter);
                        }
                    }
                    // The outline is likewise skipped on selected dates.
                    if (date.BoxColor != Color.Empty && !IsSelected(date.Date))
                    {
                        using (Pen pen = new Pen(date.BoxColor))
                        {
                            Rectangle boxRect = new Rectangle((date.Position.Y * _dayBox.Width) + 1, (date.Position.X * _dayBox.Height) + _dayTop, _dayBox.Width, _dayBox.Height);
                            g.DrawRectangle(pen, boxRect);
                        }
                    }
                }
            });
        }

        private bool IsSelected(DateTime date)
        {
            bool selected = false;
            // Compares the date part against the selection, inclusive at both ends.
            if (date.Date >= this.SelectionStart && date.Date <= this.SelectionEnd) selected = true;
            return selected;
        }

        private void SetDayBoxSize()
        {
            // Scans up from the bottom edge at x=1 until it reaches a day cell, the week-number
            // column or an area outside any calendar part.
            int bottomPoint = this.Height;

            // Walks down from the current top offset at x=1, past the title and day-name rows, to
            // the first date, previous-month date, week-number or empty hit area.
            while (this.HitTest(1, _dayTop).HitArea != HitArea.Date && this.HitTest(1, _dayTop).HitArea != HitArea.PrevMonthDate && this.HitTest(1, _dayTop).HitArea != HitArea.WeekNumbers && this.HitTest(1, _dayTop).HitArea != HitArea.Nowhere)
            {
                _dayTop++;
            }

            while (this.HitTest(1, bottomPoint).HitArea != HitArea.Date && this.HitTest(1, bottomPoint).HitArea != HitArea.NextMonthDate && this.HitTest(1, bottomPoint).HitArea != HitArea.WeekNumbers && this.HitTest(1, bottomPoint).HitArea != HitArea.Nowhere)
            {
                bottomPoint--;
            }

            // The width is split into 7 day columns and the measured height into 6 week rows; for
            // example, a width of 175 and a span of 120 give cells of 25 by 20.
            _dayBox.Size = new Size(this.Width / 7, (bottomPoint - _dayTop) / 6);
            System.Diagnostics.Debug.WriteLine(_dayBox.Size.ToString());
        }

    }

    /// <summary>
    /// Holds one date's highlight settings plus the grid position and visibility that
    /// MonthCalendarExtender fills in. Color.Empty turns off the background or box layer, and Bold
    /// or a non-empty date colour makes OnPaint redraw the number.
    /// </summary>
    public class HighlightedDates
    {
        public DateTime Date;
        public Color DateColor, BoxColor, BackgroundColor;
        public bool Bold;
        public Point Position = new Point(0, 0);
        public bool IsVisible = true;
        public HighlightedDates() { }
        /// <summary>
        /// Highlights only by bolding the number, with all colour layers off.
        /// </summary>
        public HighlightedDates(DateTime date)
        {
            Date = date;
            DateColor = BoxColor = BackgroundColor = Color.Empty;
            Bold = true;
        }
        public HighlightedDates(DateTime date, Color dateColor, bool bold)
        {
            Date = date;
            DateColor = dateColor;
            BoxColor = BackgroundColor = Color.Empty;
            Bold = bold;
        }
        public HighlightedDates(DateTime date, Color dateColor, Color boxColor, Color backgroundColor, bool bold)
        {
            Date = date;
            DateColor = dateColor;
            BoxColor = boxColor;
            BackgroundColor = backgroundColor;
            Bold = bold;
        }
    }

}
