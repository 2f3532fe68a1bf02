/*
 * Builds a horizontal row of equally spaced clickable blocks inside a panel, places that panel on
 * a caller's container, tracks one selected block, and reports clicks and hovers through its own
 * events. Draw creates the blocks and names and tags each one by its index, and every later lookup
 * goes through those names. _DrawBar lays the row out from BlockSize and Padding. When the
 * container is resized, the block width is chosen from a table built by PossibleWidthsGenerator so
 * the row fits the container's width. Selection lives in _selected, with -1 meaning none, and
 * UpdateBlocks can move it to the nearest visible block when it hides the selected one. Draw must
 * run before Show, Hide or ReDraw.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using ValriRen.Utilities.UI;


namespace ValriRen.Utilities.UI
{
	public class BlockBar
    {
        /// <summary>
        /// The panel that holds the blocks; Draw adds it to the container at the top-left corner,
        /// and _DrawBar sizes it to the row of blocks.
        /// </summary>
        public Panel BackPanel
        {
            get { return _panel; }
        }

        /// <summary>
        /// Width is replaced on every resize of the container by the block width FindClosest picks;
        /// height is used as the row height, and Padding.Bottom is taken off each block.
        /// </summary>
        public Size BlockSize { get; set; }
        /// <summary>
        /// Left is the gap between neighbouring blocks, Top moves each block down, and Bottom
        /// shortens each block; Right is not read here.
        /// </summary>
        public Drawing.Sides Padding { get; set; }
        /// <summary>
        /// Number of blocks Draw creates; it must not grow after Draw, because _DrawBar looks up
        /// every index below Count by name and a missing block gives null.
        /// </summary>
        public int Count { get; set; }

        public Color BlockColour { get; set; }
        public Color SelectedColour { get; set; }
        public Color ForeColour { get; set; }

        /// <summary>
        /// Draw compares only the type's Name with Button, Label and PictureBox, and creates blocks
        /// only for those three.
        /// </summary>
        public Type BlockType { get; set; }

        /// <summary>
        /// Limits for the block width chosen on resize; Draw copies them into the width table, so
        /// changes take effect only at the next Draw.
        /// </summary>
        public int MaximumBlockWidth { get; set; }
        public int MinimumBlockWidth { get; set; }

        /// <summary>
        /// Direction in which UpdateBlocks searches for a visible block when the selected one is
        /// hidden; None leaves nothing selected.
        /// </summary>
        public enum AutoSelectionType { GreaterThan, LessThan, None };
        public AutoSelectionType AutoSelection { get; set; }
        /// <summary>
        /// Whether that automatic reselection raises Click.
        /// </summary>
        public bool AutoSelectionRaiseEvent { get; set; }
                
        public string Name
        {
            get { return _panel.Name; }
            set { _panel.Name = value; }
        }

        /// <summary>
        /// Stored in the panel's Tag and reported as BlockBarIndex, together with BlockBarName, in
        /// Click.
        /// </summary>
        public int Index
        {
            get { return (int)_panel.Tag; }
            set { _panel.Tag = value; }
        }

        /// <summary>
        /// The two selection indices use -1 for no selection; BlockBarName and BlockBarIndex are
        /// filled only for Click.
        /// </summary>
        public class BlockBarEventArgs : EventArgs
        {
            public int PreviousSelectedBlockIndex { get; set; }
            public int SelectedBlockIndex { get; set; }
            public string BlockBarName { get; set; }
            public int BlockBarIndex { get; set; }
        }

        public delegate void BlockBarEventDelegate(object sender, BlockBarEventArgs e);

        public event BlockBarEventDelegate Click;
        public event BlockBarEventDelegate MouseOver;

        /// <summary>
        /// One tool tip shared by all blocks; each hover sets the hovered block's text from
        /// _tool_tips.
        /// </summary>
        private ToolTip _t = new ToolTip();
        /// <summary>
        /// Index of the selected block, or -1 when none; checked through IsABlockSelected.
        /// </summary>
        private int _selected = -1;

        /// <summary>
        /// Container from the last Draw; null until then.
        /// </summary>
        private Control _parent = null;
        private Panel _panel = new Panel();

        /// <summary>
        /// One tip per block, indexed like the blocks; Draw fills each entry with its index as
        /// text.
        /// </summary>
        private string[] _tool_tips = new string[0];

        /// <summary>
        /// Precomputes the total width a row of BlockCount blocks would take for each block width
        /// in the allowed range, so a resize can pick the widest blocks that fit.
        /// </summary>
        private class PossibleWidthsGenerator
        {
            public int PaddingBetweenBlocks { get; set; }
            public int BlockCount { get; set; }
            public int MinimumBlockWidth { get; set; }
            public int MaximumBlockWidth { get; set; }

            /// <summary>
            /// Parallel arrays: entry i holds a block width and the row width it gives; entries
            /// past the last filled one stay 0.
            /// </summary>
            private int[] _all_possible_block_widths = new int[0];
            private int[] _all_possible_container_widths = new int[0];

            public PossibleWidthsGenerator()
            {
                // -1 marks a setting as not yet given; _ValidatePrequsites refuses to work until
                // all four are set.
                PaddingBetweenBlocks = -1;
                BlockCount = -1;
                MinimumBlockWidth = -1;
                MaximumBlockWidth = -1;
            }

            private bool _ValidatePrequsites()
            {
                bool v = true;

                if (PaddingBetweenBlocks == -1 || BlockCount == -1 || MinimumBlockWidth == -1 || MaximumBlockWidth == -1)
                {
                    v = false;
                }

                return v;
            }

            /// <summary>
            /// Builds the table only when every setting has been given; otherwise the arrays keep
            /// their previous contents.
            /// </summary>
            public bool Generate()
            {
                bool g = false;

                if (_ValidatePrequsites() == true)
                {
                    _Generate();
                }

                return g;
            }

            private void _Generate()
            {
                int pb = PaddingBetweenBlocks;
                int nb = BlockCount;
                int w1 = MinimumBlockWidth;
                int w2 = MaximumBlockWidth;

                _all_possible_container_widths = new int[3000];
                _all_possible_block_widths = new int[_all_possible_container_widths.Length];

                // The first entry is MinimumBlockWidth + 1, since w1a is raised before it is
                // stored; filling stops after MaximumBlockWidth or at 3000 entries.
                int w1a = w1;

                for (int i = 0; i < _all_possible_container_widths.Length; i++)
                {
                    w1a++;

                    if (w1a > w2)
                    {
                        break;
                    }

                    // A row of nb blocks has nb - 1 gaps; with 24 blocks and a gap of 2, width 6
                    // gives (6 + 2) * 24 - 2 = 190, and each extra pixel of block width adds 24.
                    _all_possible_container_widths[i] = (w1a + pb) * nb - pb;
                    _all_possible_block_widths[i] = w1a;
                }
            }   
            
            /// <summary>
            /// Walks the rising row widths and keeps the last one strictly narrower than the
            /// request. With 24 blocks, a gap of 2 and limits 5 to 50, a request of 500 stops at
            /// block width 19 (row 502) and returns 18 with row 478. The return value only says
            /// whether all four settings were given.
            /// </summary>
            public bool FindClosest(int requested_container_width, out int block_width, out int container_width)
            {
                block_width = -1;
                container_width = -1;

                bool v = _ValidatePrequsites();

                if (v == true)
                {
                    int c_min = int.MaxValue;
                    int cc_closest = -1;

                    for (int i = 0; i < _all_possible_container_widths.Length; i++)
                    {
                        int w = requested_container_width - _all_possible_container_widths[i];

                        // Row narrower than requested; as rows widen w shrinks, so each entry
                        // taken here is the best so far.
                        if (w > 0)
                        {
                            if (w < c_min)
                            {
                                c_min = w;
                                cc_closest = _all_possible_container_widths[i];
                                block_width = _all_possible_block_widths[i];
                            }
                        }
                        else
                        {
                            // This row is too wide or exactly equal, so no later one fits; the
                            // first entry is kept as a fallback so a narrow container still gets a
                            // block width.
                            if (i == 0 || i == _all_possible_container_widths.Length - 1)
                            {
                                cc_closest = _all_possible_container_widths[i];
                                block_width = _all_possible_block_widths[i];
                            }
                            break;
                        }
                    }

                    container_width = cc_closest;
                }

                return v;
            }
        }

        public BlockBar()
		{
            _BlockBar();
		}

        private void _BlockBar()
        {
            // Short delays so a block's tip shows almost at once on hover.
            _t.InitialDelay = 1;
            _t.ReshowDelay = 1;

            // Gives the Index getter's cast an int to read before Index is set.
            _panel.Tag = -1;

            // Defaults: 24 square blocks of 24 pixels with gaps of 2, dark green turning red when
            // selected, text in the block colour.
            BlockSize = new Size(24, 24);
            Padding = new Drawing.Sides(2, 2, 2, 2);
            Count = 24;

            BlockColour = Color.DarkGreen;
            SelectedColour = Color.Red;
            ForeColour = BlockColour;

            BlockType = typeof(Button);

            MaximumBlockWidth = 50;
            MinimumBlockWidth = 5;

            AutoSelection = AutoSelectionType.GreaterThan;
            AutoSelectionRaiseEvent = true;
        }

        /// <summary>
        /// May be called again with another container; the blocks are rebuilt from the current
        /// settings.
        /// </summary>
        public void Draw(Control container)
        {
            _InitializeBar(container);
        }

        /// <summary>
        /// Shows the container, not just the panel, so Draw must have run first.
        /// </summary>
        public void Show()
        {
            _parent.Visible = true;
        }

        public void Hide()
        {
            _parent.Visible = false;
        }

        /// <summary>
        /// Lays the existing blocks out again with the current BlockSize and Padding; the selection
        /// is kept.
        /// </summary>
        public void ReDraw()
        {
            _DrawBar(false);
        }

        private void _InitializeBar(Control parent)
        {
            if (_parent != null)
            {
                if (_parent.Controls.Contains(_panel) == true)
                {
                    _parent.Controls.Remove(_panel);
                }
            }

            // Walks backwards so removing a block does not shift the indices still to visit;
            // handlers are detached before each block is disposed.
            for (int i = _panel.Controls.Count - 1; i >= 0; i--)
            {
                Control c = _panel.Controls[i];
                _panel.Controls.Remove(c);
                c.MouseHover -= new EventHandler(_b_MouseHover);
                c.Click -= new EventHandler(_b_Click);
                c.Dispose();
            }

            _parent = parent;

            _parent.Controls.Add(_panel);
            _panel.Location = new Point(0, 0);
            _panel.Size = _parent.ClientSize;

            _tool_tips = new string[Count];
            for (int b = 0; b < Count; b++)
            {
                if (BlockType.Name == typeof(Button).Name)
                {
                    Button block = new Button();
                    _panel.Controls.Add(block);
                    block.Name = b.ToString();
                }

                if (BlockType.Name == typeof(Label).Name)
                {
                    Label block = new Label();
                    _panel.Controls.Add(block);
                    block.Name = b.ToString();
                }

                if (BlockType.Name == typeof(PictureBox).Name)
                {
                    PictureBox block = new PictureBox();
                    _panel.Controls.Add(block);
                    block.Name = b.ToString();
                }
            }

            // Every later lookup uses Controls[name], so each block is named by its index; Tag
            // holds the same index for the click and hover handlers.
            for (int c = 0; c < Count; c++)
            {
                Control block = GetBlock(c);

                block.Name = c.ToString();
                block.Tag = c;
                // Blocks start hidden until SetAllBlocksVisible or UpdateBlocks shows them.
                block.Visible = false;
                block.MouseHover += new EventHandler(_b_MouseHover);
                block.Click += new EventHandler(_b_Click);

                _tool_tips[c] = c.ToString();
            }

            // The gap between blocks is Padding.Left, as in _DrawBar, so the table's row widths
            // match the laid-out row.
            _pwidths_generator.BlockCount = Count;
            _pwidths_generator.MinimumBlockWidth = MinimumBlockWidth;
            _pwidths_generator.MaximumBlockWidth = MaximumBlockWidth;
            _pwidths_generator.PaddingBetweenBlocks = Padding.Left;
            _pwidths_generator.Generate();

            _panel.Visible = true;

            _DrawBar(false);

            // Attached before the height change below, which raises Resize when the height
            // changes, so the block width is fitted to the container at once.
            _parent.Resize += new EventHandler(_parent_Resize);

            // Keeps the container's width and makes it 5 pixels taller than the row.
            _parent.Size = new Size(_parent.Size.Width, _panel.Size.Height + 5);
        }

        /// <summary>
        /// Settings are copied in on each Draw; FindClosest reads the table built then.
        /// </summary>
        private PossibleWidthsGenerator _pwidths_generator = new PossibleWidthsGenerator();

        /// <summary>
        /// Fits the blocks to the container's new client width; only the block width changes.
        /// </summary>
        private void _parent_Resize(object sender, EventArgs e)
        {
            int w, c;

            if(_pwidths_generator.FindClosest(_parent.ClientSize.Width, out w, out c) == true)
            {
                BlockSize = new Size(w, BlockSize.Height);
                _DrawBar(false);
            }
        }

        public int GetSelectedBlock()
        {
            int b = _selected;

            return b;
        }

        /// <summary>
        /// Row width follows the table's formula: 24 blocks of 24 with gap 2 give (24 + 2) * 24 - 2
        /// = 622. Blocks are all recoloured as unselected, then the selection is recoloured without
        /// an event, so a redraw never raises Click.
        /// </summary>
        private void _DrawBar(bool raise_click_event)
        {
            _panel.ClientSize = new Size(((BlockSize.Width + Padding.Left) * Count) - Padding.Left, BlockSize.Height);

            for (int p = 0; p < Count; p++)
            {
                Control b = _panel.Controls[p.ToString()];

                _SetColours(b, false);

                b.Top = Padding.Top;
                b.Width = BlockSize.Width;
                b.Height = BlockSize.Height - Padding.Bottom;
                // Each earlier block adds one block width plus one gap: with width 24 and gap 2,
                // block 3 starts at 78.
                b.Left = (BlockSize.Width + Padding.Left) * p;
            }

            if (IsABlockSelected() == true)
            {
                SelectBlock(_selected, false);
            }
        }

        /// <summary>
        /// ForeColor is set in both states; only BackColor depends on selection.
        /// </summary>
        private void _SetColours(Control b, bool selected)
        {
            b.ForeColor = ForeColour;

            Color c = BlockColour;

            if (selected == true)
            {
                c = SelectedColour;
            }

            b.BackColor = c;
        }

        private void _b_Click(object sender, EventArgs e)
        {
            _DoBlockClicked(sender);
        }

        /// <summary>
        /// Reads the previous index before ClearSelected resets _selected to -1; the sender's Tag
        /// gives the new index. Serves both real clicks and SelectBlock with an event, so both
        /// report Click the same way.
        /// </summary>
        private void _DoBlockClicked(object sender) 
        {
            BlockBarEventArgs b = new BlockBarEventArgs();
            b.PreviousSelectedBlockIndex = _selected;

            ClearSelected();

            Control c = (Control)sender;
            _selected = (int)c.Tag;
            b.SelectedBlockIndex = _selected;

            _SetColours(c, true);

            _DoBlockClickedEvent(sender, b);
        }

        /// <summary>
        /// The bar's name and index are added only when a handler is attached.
        /// </summary>
        private void _DoBlockClickedEvent(object sender, BlockBarEventArgs e)
        {
            if (Click != null)
            {
                e.BlockBarName = _panel.Name;
                e.BlockBarIndex = (int)_panel.Tag;
                Click(sender, e);
            }
        }

        private void _b_MouseHover(object sender, EventArgs e)
        {
            _DisplayToolTip(sender);
        }

        /// <summary>
        /// Sets the tip at hover time, so texts changed by UpdateToolTips show on the next hover.
        /// MouseOver passes the hovered block as sender and the current selection, not the hovered
        /// index, as SelectedBlockIndex.
        /// </summary>
        private void _DisplayToolTip(object sender)
        {
            Control c = (Control)sender;

            int i = (int)c.Tag;

            _t.SetToolTip(c, _tool_tips[i]);

            BlockBarEventArgs b = new BlockBarEventArgs();
            b.PreviousSelectedBlockIndex = -1;
            b.SelectedBlockIndex = _selected;

            _DoMouseOver(sender, b);
        }

        private void _DoMouseOver(object sender, BlockBarEventArgs e)
        {
            if (MouseOver != null)
            {
                MouseOver(sender, e);
            }
        }

        /// <summary>
        /// Shows every block by passing an all-true array of length Count to UpdateBlocks.
        /// </summary>
        public void SetAllBlocksVisible()
        {
            bool[] vb = new bool[Count];

            for (int v = 0; v < vb.Length; v++)
            {
                vb[v] = true;
            }

            UpdateBlocks(vb);
        }

        /// <summary>
        /// Entry v sets block v's visibility; entries with no block are skipped, and blocks past
        /// the array's end keep their state. If the selected block ends up hidden, the selection is
        /// cleared and, unless AutoSelection is None, the nearest visible block in that direction
        /// is selected. With block 5 selected and blocks 5 and 6 hidden, GreaterThan selects 7. If
        /// none is found, nothing stays selected.
        /// </summary>
        public void UpdateBlocks(bool[] visible_blocks)
        {
            for (int v = 0; v < visible_blocks.Length; v++)
            {
                if (_panel.Controls.ContainsKey(v.ToString()) == true)
                {
                    Control c = _panel.Controls[v.ToString()];
                    c.Visible = visible_blocks[v];
                }
            }

            if (IsABlockSelected() == true)
            {
                Control c = GetBlock(_selected);

                if (c.Visible == false)
                {
                    // Saved because ClearSelected sets _selected to -1.
                    int selected = _selected;
                    ClearSelected();

                    switch (AutoSelection)
                    {
                        case AutoSelectionType.GreaterThan: SelectNearestBlockGreaterThan(selected, AutoSelectionRaiseEvent); break;
                        case AutoSelectionType.LessThan: SelectNearestBlockLessThan(selected, AutoSelectionRaiseEvent); break;
                    }
                }
            }
        }

        /// <summary>
        /// Copies the texts over the first entries only when the array fits; a longer array is
        /// ignored entirely, and a shorter one leaves the remaining tips unchanged.
        /// </summary>
        public void UpdateToolTips(string[] text)
        {
            if(_tool_tips.Length >= text.Length) 
            {
                text.CopyTo(_tool_tips, 0);
            }
        }

        /// <summary>
        /// Returns null when no block has that index, such as before Draw or outside 0 to Count -
        /// 1.
        /// </summary>
        public Control GetBlock(int index)
        {
            Control b = null;

            if (_panel.Controls.ContainsKey(index.ToString()) == true)
            {
                b = _panel.Controls[index.ToString()];
            }

            return b;
        }

        public void SelectBlock(int index)
        {
            SelectBlock(index, true);
        }

        public bool IsABlockSelected()
        {
            bool v = _selected != -1 ? true : false;

            return v;
        }

        /// <summary>
        /// An index with no block is ignored and the selection stays. Without an event, the block
        /// is selected and coloured directly.
        /// </summary>
        public void SelectBlock(int index, bool raise_event)
        {
            if (_panel.Controls.ContainsKey(index.ToString()) == true)
            {
                Control c = _panel.Controls[index.ToString()];

                if (raise_event == true)
                {
                    // _DoBlockClicked selects and colours the block, and reports the one selected before.
                    _DoBlockClicked(c);
                }
                else
                {
                    ClearSelected();
                    _selected = index;
                    _SetColours(c, true);
                }
            }
        }

        /// <summary>
        /// Selects index itself if visible, otherwise the first visible block above it. Returns
        /// false when index has no block or no visible block lies above it.
        /// </summary>
        public bool SelectNearestBlockGreaterThan(int index, bool raise_event)
        {
            bool v = false;

            if (_panel.Controls.ContainsKey(index.ToString()) == true)
            {
                Control c = _panel.Controls[index.ToString()];

                if (c.Visible == true)
                {
                    SelectBlock(index, raise_event);
                    v = true;
                }
                else
                {
                    for (int i = index + 1; i < Count; i++)
                    {
                        c = _panel.Controls[i.ToString()];

                        if (c.Visible == true)
                        {
                            SelectBlock(i, raise_event);
                            v = true;
                            break;
                        }
                    }
                }
            }

            return v;
        }

        /// <summary>
        /// Same as the method above, but searches downwards to block 0.
        /// </summary>
        public bool SelectNearestBlockLessThan(int index, bool raise_event)
        {
            bool v = false;

            if (_panel.Controls.ContainsKey(index.ToString()) == true)
            {
                Control c = _panel.Controls[index.ToString()];

                if (c.Visible == true)
                {
                    SelectBlock(index, raise_event);
                    v = true;
                }
                else
                {
                    for (int i = index - 1; i >= 0; i--)
                    {
                        c = _panel.Controls[i.ToString()];

                        if (c.Visible == true)
                        {
                            SelectBlock(i, raise_event);
                            v = true;
                            break;
                        }
                    }
                }
            }

            return v;
        }

        /// <summary>
        /// Restores the block colour of the selected block and sets the selection to none; does
        /// nothing when none is selected.
        /// </summary>
        public void ClearSelected()
        {
            if (IsABlockSelected() == true)
            {
                Control b = _panel.Controls[_selected.ToString()];

                _SetColours(b, false);

                _selected = -1;
            }
        }
    }
}
