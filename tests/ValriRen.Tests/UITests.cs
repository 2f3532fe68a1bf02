/*
 * Drives the library's WinForms helpers the way user input would, then checks their visible state
 * and the events they raise. File browser tests work in fresh temp folders and delete them at the
 * end. Control tests build a Form, attach the helper under test, and call protected On<Event>
 * methods through reflection, so no real mouse or message loop is needed. Private fields such as a
 * dialog's form or a tray icon are read by reflection to reach controls the helpers don't expose.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ValriRen.NVR.UI.FileFolderBrowser;
using ValriRen.Utilities.StringManipulation.Parsing;
using ValriRen.Utilities.UI;
using Xunit;

namespace ValriRen.Tests
{
    // L24: the file browser's local helper; L25: WinForms controls under Mono + Xvfb.
    public class UITests
    {
        /// <summary>
        /// Each call makes a new folder named by a GUID under the system temp path, so tests
        /// running side by side never share files.
        /// </summary>
        static string TempDir()
        {
            var dir = Path.Combine(Path.GetTempPath(), "uitests_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void LocalFileBrowser_ListsCreatesRenamesDeletes()
        {
            var dir = TempDir();
            // a.avi holds five bytes so the file size check below has a known value; b.txt exists
            // only to be filtered out by the *.avi pattern.
            File.WriteAllText(Path.Combine(dir, "a.avi"), "12345");
            File.WriteAllText(Path.Combine(dir, "b.txt"), "");
            var helper = new LocalFileBrowserUIHelper();
            string msg;

            Assert.True(helper.CreateFolder(dir, "sub", out msg));
            // Creating the same name a second time must fail and report the duplicate through the
            // out message.
            Assert.False(helper.CreateFolder(dir, "sub", out msg));
            Assert.Equal("Folder Name Already Exists.", msg);

            // The type flags are combined and cast to int, and the path carries a wildcard, so
            // only matching files are listed while folders still appear. The three entries are the
            // parent-folder item, the folder sub and the file a.avi, with ItemType values 0, 2 and
            // 8.
            var items = helper.GetItems((int)(FileBrowserDisplayItemType.Folders | FileBrowserDisplayItemType.Files), Path.Combine(dir, "*.avi"));
            Assert.Equal(new[] { 0, 2, 8 }, items.Select(i => i.ItemType));
            Assert.Equal(Path.GetDirectoryName(dir), items[0].Path);
            // DisplayName is trimmed before comparing, so padding in the display text does not
            // matter.
            Assert.Equal(new[] { "sub", "a.avi" }, items.Skip(1).Select(i => i.DisplayName.Trim()));
            Assert.Equal(5, items[2].FileSize);
            // Every item, the parent entry included, records the listed folder as its
            // CurrentDirectory.
            Assert.All(items, i => Assert.Equal(dir, i.CurrentDirectory));

            Assert.True(helper.Rename(items[1].Path, "sub2", out msg));
            Assert.True(helper.Rename(items[2].Path, "c.avi", out msg));
            Assert.True(Directory.Exists(Path.Combine(dir, "sub2")));
            File.WriteAllText(Path.Combine(dir, "sub2", "x"), "");
            // Deleting a folder that is not empty fails and leaves a message; the file x was
            // written into sub2 for this case.
            Assert.False(helper.Delete(Path.Combine(dir, "sub2"), out msg));
            Assert.NotEqual("", msg);
            Assert.True(helper.Delete(Path.Combine(dir, "c.avi"), out msg));
            // Sorted by name: b.txt was never touched, sub2 survived the failed delete, and c.avi
            // is gone.
            Assert.Equal(new[] { "b.txt", "sub2" }, Directory.GetFileSystemEntries(dir).Select(Path.GetFileName).OrderBy(n => n));
            Directory.Delete(dir, true);
        }

        [Fact]
        public void LocalFileBrowser_HideNavigateBackDropsBackItem()
        {
            var dir = TempDir();
            // An empty folder lists nothing but the back item, so the count shows whether that
            // item was dropped.
            var helper = new LocalFileBrowserUIHelper { HideNavigateBack = true };

            Assert.Empty(helper.GetItems((int)FileBrowserDisplayItemType.Folders, dir));
            helper.HideNavigateBack = false;
            Assert.Single(helper.GetItems((int)FileBrowserDisplayItemType.Folders, dir));
            // Setting HideNavigateBack in the type mask drops the back item even while the
            // property is false.
            Assert.Empty(helper.GetItems((int)(FileBrowserDisplayItemType.Folders | FileBrowserDisplayItemType.HideNavigateBack), dir));
            Directory.Delete(dir);
        }

        // Raises a control's protected On<Event> method, as a user's mouse would.
        static void Raise(Control c, string method, EventArgs e)
        {
            // The overload is picked by the exact runtime type of the event args, so
            // MouseEventArgs finds OnMouseDown(MouseEventArgs). Invoke dispatches virtually, so
            // any override in the control runs.
            typeof(Control).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { e.GetType() }, null).Invoke(c, new object[] { e });
        }

        /// <summary>
        /// Left button, one click at (x, y), no wheel delta.
        /// </summary>
        static MouseEventArgs Mouse(int x, int y) { return new MouseEventArgs(MouseButtons.Left, 1, x, y, 0); }

        [Fact]
        public void BlockBar_ClickSelectsAndReportsPreviousBlock()
        {
            using (var form = new Form())
            {
                var bar = new BlockBar();
                // Count is set before Draw, which places the blocks on the form; all blocks are
                // then made visible so any index can be selected.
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
                // The first click reports -1 as the previous index because nothing was selected
                // yet.
                Assert.Equal(-1, events[0].PreviousSelectedBlockIndex);
                Assert.Equal(2, events[1].PreviousSelectedBlockIndex);
                Assert.Equal(4, events[1].SelectedBlockIndex);
                Assert.Equal(bar.SelectedColour, bar.GetBlock(4).BackColor);
                // The block that lost the selection goes back to BlockColour.
                Assert.Equal(bar.BlockColour, bar.GetBlock(2).BackColor);

                // Passing true makes SelectBlock raise Click as a user click would, giving the
                // third event.
                bar.SelectBlock(5, true);
                Assert.Equal(4, events[2].PreviousSelectedBlockIndex);
                Assert.Equal(5, events[2].SelectedBlockIndex);
                Assert.Equal(bar.BlockColour, bar.GetBlock(4).BackColor);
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
                // Selected with false and before the handler is attached, so raised stays -1 until
                // UpdateBlocks acts.
                bar.SelectBlock(1, false);
                int raised = -1;
                bar.Click += (s, e) => raised = e.SelectedBlockIndex;

                // Hiding blocks 1 and 2 removes the selected block 1; selection moves to the next
                // visible index, 3, and Click reports it.
                bar.UpdateBlocks(new[] { true, false, false, true, true, true });

                Assert.Equal(3, bar.GetSelectedBlock());
                Assert.Equal(3, raised);
                // A six-block bar has no block above index 9, so the search returns false.
                Assert.False(bar.SelectNearestBlockGreaterThan(9, false));
            }
        }

        // L25: the rules DataParsingUI is shown come back, in grid order, when Apply is pressed
        [Fact]
        public void DataParsingUI_AppliesTheRulesItShows()
        {
            var ui = new DataParsingUI();
            // Reading the dialog's private form lets the test press Apply from its Shown event, so
            // Show returns OK without a person.
            var form = (Form)typeof(DataParsingUI).GetField("_form", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(ui);
            form.Shown += (s, e) => ((Button)form.Controls["_button_apply"]).PerformClick();
            var rules = new[]
            {
                new DataParsingCriteria { Enabled = true, ParseAction = DataParseActions.SplitAt, Value1 = "[:44]", Value2 = "" },
                new DataParsingCriteria { Enabled = false, ParseAction = DataParseActions.ReplaceWith, Value1 = "b", Value2 = "B" },
            };

            Assert.Equal(DialogResult.OK, ui.Show(rules));
            // Rules are compared by value through a text of all four fields, so the disabled rule
            // must come back still disabled and in second place.
            Func<DataParsingCriteria, string> text = r => r.Enabled + " " + r.ParseAction + " " + r.Value1 + " " + r.Value2;
            Assert.Equal(rules.Select(text), ui.Criteria.Select(text));
        }

        [Fact]
        public void MonthCalendarExtender_PlacesHighlightedDatesOfDisplayedMonth()
        {
            var today = DateTime.Today;
            // Day 15 of the current month is shown by the calendar; the second date, two years
            // earlier, is not.
            var inside = new DateTime(today.Year, today.Month, 15);
            var dates = new List<HighlightedDates> { new HighlightedDates(inside), new HighlightedDates(inside.AddYears(-2)) };
            using (var cal = new MonthCalendarExtender(dates))
            {
                // GetDisplayRange(false) includes the leading days of the previous month. Position
                // is (week row + 1, weekday column): if the range starts 10 days before the 15th,
                // days is 10 and the point is (2, 3).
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

                // A press and release at the same point draws no band, so no event fires.
                Raise(form, "OnMouseDown", Mouse(10, 10));
                Raise(form, "OnMouseUp", Mouse(10, 10));
                Assert.Null(got);

                // The drag runs up and left from (100,80) to (40,30), so the corners are swapped
                // into (40,30) with size 60 by 50. The move and release at (500,500), outside the
                // 200 by 200 client area, leave that rectangle unchanged.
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
                // Without the empty new-row line the grid holds exactly the five data rows.
                var grid = new DataGridView { Dock = DockStyle.Fill, AllowUserToAddRows = false };
                form.Controls.Add(grid);
                grid.Columns.Add("c", "c");
                foreach (var s in new[] { "A", "B", "C", "D", "E" }) grid.Rows.Add(s);
                // The instance is not kept; it works only through handlers on the grid.
                new DataGridViewDragDropRows(grid);
                form.Show();

                Rectangle from = grid.GetRowDisplayRectangle(1, false), to = grid.GetRowDisplayRectangle(3, false);
                // Pressing on row 1 (B) marks the dragged row. The drop point is given in screen
                // coordinates over row 3, so B moves from index 1 to 3, giving ACDBE.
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
                // DoEvents lets the form's load handling run, so the form is hidden and the tray
                // icon shown with the form's title.
                Application.DoEvents();

                Assert.False(form.Visible);
                Assert.True(icon.Visible);
                Assert.Equal("nvr", icon.Text);
                form.Close();
                Assert.False(icon.Visible);
            }
        }

        [Fact]
        public void ContextMenuStripHelper_BuildsEntriesOnOpeningAndReportsClickedText()
        {
            using (var form = new Form())
            {
                var helper = new ContextMenuStripHelper(form);
                helper.Items.Add("a");
                // Opening twice yields one a but two b entries: the menu is rebuilt from Items on
                // each opening and BeforeShown adds to that list each time.
                helper.BeforeShown += (object s, ref System.Collections.ArrayList items) => items.Add("b");
                object sender = null; string clicked = null;
                helper.ItemClicked += (s, text) => { sender = s; clicked = text; };
                var menu = form.ContextMenuStrip;

                typeof(ToolStripDropDown).GetMethod("OnOpening", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(menu, new object[] { new System.ComponentModel.CancelEventArgs() });
                typeof(ToolStripDropDown).GetMethod("OnOpening", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(menu, new object[] { new System.ComponentModel.CancelEventArgs() });
                Assert.Equal(new[] { "a", "b", "b" }, menu.Items.Cast<ToolStripItem>().Select(i => i.Text));

                // Clicking the second entry reports the form as sender, not the menu, together
                // with the entry's text.
                typeof(ToolStrip).GetMethod("OnItemClicked", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(menu, new object[] { new ToolStripItemClickedEventArgs(menu.Items[1]) });
                Assert.Same(form, sender);
                Assert.Equal("b", clicked);
            }
        }

        [Fact]
        public void CustomButton_SwapsImagesAndClicksOnlyOnReleaseInside()
        {
            using (var box = new PictureBox { Size = new Size(40, 20) })
            using (Image down = new Bitmap(2, 2), up = new Bitmap(2, 2))
            {
                var button = new CustomButton(box, down, up);
                int clicks = 0;
                button.Clicked += pb => { Assert.Same(box, pb); clicks++; };
                // The up image shows at rest and the down image while the mouse is pressed.
                Assert.Same(up, box.BackgroundImage);

                Raise(box, "OnMouseDown", Mouse(5, 5));
                Assert.Same(down, box.BackgroundImage);
                Raise(box, "OnMouseUp", Mouse(5, 5));
                Raise(box, "OnMouseDown", Mouse(5, 5));
                // Release at (45,5) lies outside the 40-pixel-wide box, so no click is counted,
                // yet the up image returns.
                Raise(box, "OnMouseUp", Mouse(45, 5));

                Assert.Equal(1, clicks);
                Assert.Same(up, box.BackgroundImage);
            }
        }

        [Fact]
        public void DataGridViewProgressColumn_PaintsValueAsBar()
        {
            using (var grid = new DataGridView { Size = new Size(300, 100), RowHeadersVisible = false, AllowUserToAddRows = false })
            {
                grid.Columns.Add(new DataGridViewProgressColumn { Width = 200 });
                // Casting to object picks the params overload, adding one row holding 40 instead
                // of forty empty rows.
                grid.Rows.Add((object)40);
                // Clearing the selection keeps the highlight colour out of the sampled pixels.
                grid.ClearSelection();
                Rectangle cell = grid.GetCellDisplayRectangle(0, 0, false);
                using (var bm = new Bitmap(grid.Width, grid.Height))
                {
                    grid.DrawToBitmap(bm, new Rectangle(Point.Empty, grid.Size));
                    // A pixel 10 in from the cell's left edge falls inside the painted bar of
                    // value 40; one 150 in lies past its end.
                    Assert.Equal(Color.FromArgb(80, 160, 80).ToArgb(), bm.GetPixel(cell.X + 10, cell.Y + 4).ToArgb());
                    Assert.NotEqual(Color.FromArgb(80, 160, 80).ToArgb(), bm.GetPixel(cell.X + 150, cell.Y + 4).ToArgb());
                }
            }
        }
    }
}
