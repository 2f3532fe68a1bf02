using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using ValriRen.Utilities.UI;
using Xunit;

namespace ValriRen.Tests
{
    // WinForms controls under Mono + Xvfb (L25).
    public class UITests
    {
        // Raises a control's protected On<Event> method, as a user's mouse would.
        static void Raise(Control c, string method, EventArgs e)
        {
            typeof(Control).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { e.GetType() }, null).Invoke(c, new object[] { e });
        }

        static MouseEventArgs Mouse(int x, int y) { return new MouseEventArgs(MouseButtons.Left, 1, x, y, 0); }

        [Fact]
        public void BlockBar_ClickSelectsAndReportsPreviousBlock()
        {
            using (var form = new Form())
            {
                var bar = new BlockBar();
                bar.Count = 6;
                bar.Draw(form);
                bar.SetAllBlocksVisible();
                form.Show();
                var events = new List<BlockBar.BlockBarEventArgs>();
                bar.Click += (s, e) => events.Add(e);

                Raise(bar.GetBlock(2), "OnClick", EventArgs.Empty);
                Raise(bar.GetBlock(4), "OnClick", EventArgs.Empty);

                Assert.Equal(4, bar.GetSelectedBlock());
                Assert.Equal(2, events.Count);
                Assert.Equal(-1, events[0].PreviousSelectedBlockIndex);
                Assert.Equal(2, events[1].PreviousSelectedBlockIndex);
                Assert.Equal(4, events[1].SelectedBlockIndex);
                Assert.Equal(bar.SelectedColour, bar.GetBlock(4).BackColor);
                Assert.Equal(bar.BlockColour, bar.GetBlock(2).BackColor);
            }
        }

        [Fact]
        public void BlockBar_HidingSelectedBlockMovesSelectionToNextVisible()
        {
            using (var form = new Form())
            {
                var bar = new BlockBar();
                bar.Count = 6;
                bar.Draw(form);
                bar.SetAllBlocksVisible();
                form.Show();
                bar.SelectBlock(1, false);
                int raised = -1;
                bar.Click += (s, e) => raised = e.SelectedBlockIndex;

                bar.UpdateBlocks(new[] { true, false, false, true, true, true });

                Assert.Equal(3, bar.GetSelectedBlock());
                Assert.Equal(3, raised);
                Assert.False(bar.SelectNearestBlockGreaterThan(9, false));
            }
        }

        [Fact]
        public void MonthCalendarExtender_PlacesHighlightedDatesOfDisplayedMonth()
        {
            var today = DateTime.Today;
            var inside = new DateTime(today.Year, today.Month, 15);
            var dates = new List<HighlightedDates> { new HighlightedDates(inside), new HighlightedDates(inside.AddYears(-2)) };
            using (var cal = new MonthCalendarExtender(dates))
            {
                var start = cal.GetDisplayRange(false).Start;
                int days = (inside - start).Days;

                Assert.True(dates[0].IsVisible);
                Assert.Equal(new Point(days / 7 + 1, days % 7), dates[0].Position);
                Assert.False(dates[1].IsVisible);
            }
        }

        [Fact]
        public void RubberBand_ReportsNormalisedRectangleOnRelease()
        {
            using (var form = new Form { ClientSize = new Size(200, 200) })
            {
                var band = new RubberBandReversableFrame(form);
                Rectangle? got = null;
                band.RubberBandDrawCompleted += (s, e) => got = e.BandRectangle;

                Raise(form, "OnMouseDown", Mouse(10, 10));
                Raise(form, "OnMouseUp", Mouse(10, 10));
                Assert.Null(got);

                Raise(form, "OnMouseDown", Mouse(100, 80));
                Raise(form, "OnMouseMove", Mouse(40, 30));
                Raise(form, "OnMouseMove", Mouse(500, 500));
                Raise(form, "OnMouseUp", Mouse(500, 500));
                Assert.Equal(new Rectangle(40, 30, 60, 50), got);
            }
        }

        [Fact]
        public void DataGridViewDragDropRows_DropMovesRowToDropIndex()
        {
            using (var form = new Form { ClientSize = new Size(300, 300) })
            {
                var grid = new DataGridView { Dock = DockStyle.Fill, AllowUserToAddRows = false };
                form.Controls.Add(grid);
                grid.Columns.Add("c", "c");
                foreach (var s in new[] { "A", "B", "C", "D", "E" }) grid.Rows.Add(s);
                new DataGridViewDragDropRows(grid);
                form.Show();

                Rectangle from = grid.GetRowDisplayRectangle(1, false), to = grid.GetRowDisplayRectangle(3, false);
                Raise(grid, "OnMouseDown", Mouse(from.X + 5, from.Y + 5));
                var row = grid.Rows[1];
                Point screen = grid.PointToScreen(new Point(to.X + 5, to.Y + 5));
                Raise(grid, "OnDragDrop", new DragEventArgs(new DataObject(row), 0, screen.X, screen.Y, DragDropEffects.Move, DragDropEffects.Move));

                var order = "";
                foreach (DataGridViewRow r in grid.Rows) order += r.Cells[0].Value;
                Assert.Equal("ACDBE", order);
            }
        }

        [Fact]
        public void NotifyIconBasicHelper_HideFormOnLoadPutsFormInTray()
        {
            using (var form = new Form { Text = "nvr" })
            {
                var helper = new NotifyIconBasicHelper(form) { HideFormOnLoad = true };
                var icon = (NotifyIcon)typeof(NotifyIconBasicHelper).GetField("_notify_icon_control", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(helper);

                form.Show();
                Application.DoEvents();

                Assert.False(form.Visible);
                Assert.True(icon.Visible);
                Assert.Equal("nvr", icon.Text);
                form.Close();
                Assert.False(icon.Visible);
            }
        }
    }
}
