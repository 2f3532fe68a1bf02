/*
 * Shows a modal WinForms dialog in which the user builds an ordered list of DataParsingCriteria,
 * one grid row per criterion, each with an enable check box, an action picked from a drop-down and
 * two text values. The constructor builds the form, the grid and the Apply and Cancel buttons.
 * Show(criteria) first fills the grid through SetCriteria, and either Show overload then runs the
 * dialog and disposes the form. Apply turns the rows into the Criteria array through
 * GetValidRowCount and GetCriteria before closing with OK, while Cancel closes with Cancel.
 * DataParsing converts action display text to and from DataParseActions in both directions.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

//
// Utility class to allow the user to individually parse data strings
//

namespace ValriRen.Utilities.StringManipulation.Parsing
{
    public class DataParsingUI
    {
        /// <summary>
        /// Only the message boxes pick up a new value, because the window caption is copied from
        /// _Title once in the constructor.
        /// </summary>
        public string Title
        { get { return _Title; } set { _Title = value; } }
        /// <summary>
        /// Null until Apply succeeds; after Apply it holds one entry per grid row up to the last
        /// row with an action, or an empty array if there are none.
        /// </summary>
        public DataParsingCriteria[] Criteria
        { get { return _Criteria; } }
        /// <summary>
        /// Copied to the form only when Show runs, so it can be set at any time before then.
        /// </summary>
        public FormStartPosition StartPosition
        { get { return _StartPosition; } set { _StartPosition = value; } }

        private Form _form = new Form();
        private DataGridView _datagridview = new DataGridView();
        private UI.DataGridViewDragDropRows _draganddrop_rows;
        private Button _button_apply = new Button();
        private Button _button_cancel = new Button();
        /// <summary>
        /// Pixel gap between the two buttons and, doubled, the space kept free under the grid.
        /// </summary>
        int _button_margin = 2;
        private FormStartPosition _StartPosition = FormStartPosition.CenterParent;
        private string _Title = "Select Criteria";
        private DataParsingCriteria[] _Criteria;
        /// <summary>
        /// Starts true so the parameterless Show never reports a load error; only Show(criteria)
        /// can set it false.
        /// </summary>
        private bool _set_criteria_success = true;

        /// <summary>
        /// These names are both the column names and their header texts, and they index cells in
        /// every read and write below.
        /// </summary>
        const string COLUMN_ACTION = "Action";
        const string COLUMN_ENABLED = "Enable";
        const string COLUMN_VALUE1 = "Value1";
        const string COLUMN_VALUE2 = "Value2";

        public DataParsingUI()
        {
            _form.Width = 570;
            _form.Height = 170;
            _form.Text = _Title;
            _form.Controls.Add(_datagridview);

            // Order matters: the grid must be sized to the client area before AddButtons places
            // the buttons against that area, and the buttons must exist before the grid is shrunk
            // below.
            CustomizeDataGridView();
            AddButtons();

            // size datagrid to accomodate buttons
            _datagridview.Size = new Size(_datagridview.Size.Width, _datagridview.ClientSize.Height - _button_apply.Size.Height - (_button_margin*2));

            // add drag and drop support to rows
            _draganddrop_rows = new UI.DataGridViewDragDropRows(_datagridview);

            // event used to add new row values
            _datagridview.RowsAdded += new DataGridViewRowsAddedEventHandler(_datagridview_RowsAdded);

            // With the 28-pixel button height and a margin of 2, the grid ends up 32 pixels
            // shorter than the client area, leaving a strip for the buttons.
            _datagridview.Visible = true;

            _form.Shown += new EventHandler(_form_Shown);
            _form.FormClosing += new FormClosingEventHandler(_form_FormClosing);

        }

        private void _form_FormClosing(object sender, FormClosingEventArgs e)
        {
        }

        private void _form_Shown(object sender, EventArgs e)
        {
            // Deferred to Shown so the error box appears over the dialog rather than before it
            // opens.
            if (!_set_criteria_success)
                MessageBox.Show("There was an error loading criteria", _Title, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        private void _datagridview_RowsAdded(object sender, DataGridViewRowsAddedEventArgs e)
        {
            // Gives each added row a checked Enable box unless a value was already supplied, as
            // SetCriteria does. GetCriteria casts that cell straight to bool.
            if (_datagridview.Rows[e.RowIndex].Cells[COLUMN_ENABLED].Value == null)
                _datagridview.Rows[e.RowIndex].Cells[COLUMN_ENABLED].Value = true;
        }

        /// <summary>
        /// Show a parsing criteria form, with defaults values set (if supported by parsing)
        /// </summary>
        /// <param name="criteria"></param>
        /// <returns></returns>
        public DialogResult Show(DataParsingCriteria[] criteria)
        {
            // A null or empty array, or an exception while filling rows, leaves the flag false and
            // makes the Shown handler report an error, but the dialog still opens.
            _set_criteria_success = SetCriteria(_datagridview, criteria);
            return Show();
        }

        /// <summary>
        /// Show a ready to be filled parsing criteria form
        /// </summary>
        /// <returns></returns>
        public DialogResult Show()
        {
            _form.StartPosition = _StartPosition;
            // The buttons close the modal loop by setting the form's DialogResult; closing the
            // window from its title bar gives Cancel.
            _form.ShowDialog();
            // The form is disposed here, so one instance runs its dialog only once; the result is
            // read from the disposed form afterwards.
            _form.Dispose();
            return _form.DialogResult;
        }

        void AddButtons()
        {
            _button_apply.Name = "_button_apply";
            _button_apply.Size = new System.Drawing.Size(73, 28);
            _button_apply.TabIndex = 6;
            _button_apply.Text = "Apply";
            _button_apply.UseVisualStyleBackColor = true;
            _button_cancel.Name = "_button_cancel";
            _button_cancel.Size = new System.Drawing.Size(73, 28);
            _button_cancel.TabIndex = 6;
            _button_cancel.Text = "Cancel";
            _button_cancel.UseVisualStyleBackColor = true;

            // Cancel sits flush in the bottom-right corner of the client area, and Apply sits just
            // left of it: for a client width W, Cancel starts at W-73 and Apply at W-73-73-2 =
            // W-148.
            _button_cancel.Location = new Point(_form.ClientRectangle.Right - _button_cancel.Width, _form.ClientRectangle.Bottom - _button_cancel.Height);
            _button_apply.Location = new Point(_button_cancel.Left - _button_apply.Width - _button_margin, _button_cancel.Top);

            _form.Controls.Add(_button_apply);
            _form.Controls.Add(_button_cancel);
            // The bottom-right anchors keep both buttons in the corner while the form is resized,
            // matching the grid's four-side anchor.
            _button_apply.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            _button_cancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;

            _button_apply.Visible = true;
            _button_cancel.Visible = true;
            _button_cancel.Click += new EventHandler(_button_cancel_Click);
            _button_apply.Click += new EventHandler(_button_apply_Click);

        }

        private void _button_apply_Click(object sender, EventArgs e)
        {
            DialogResult dr = DialogResult.No;

            _Criteria = GetCriteria(_datagridview);
            // An empty result means no row up to the last one has an action. Yes closes with
            // Cancel; No leaves the dialog open for more editing.
            if (_Criteria == null || _Criteria.Length == 0)
            {
                dr = MessageBox.Show("No parameters have been defined.\n\rExit ?", _Title, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (dr == DialogResult.Yes)
                    _form.DialogResult = DialogResult.Cancel;
            }
            else
            {
                _Criteria = GetCriteria(_datagridview);
                // Setting DialogResult on the modal form ends ShowDialog and returns OK to Show.
                _form.DialogResult = DialogResult.OK;
            }
        }

        private void _button_cancel_Click(object sender, EventArgs e)
        {
            _form.DialogResult = DialogResult.Cancel;
        }

        private void CustomizeDataGridView()
        {
            DataGridViewCellStyle dataGridViewCellStyle1 = new DataGridViewCellStyle();
            DataGridViewCellStyle dataGridViewCellStyle2 = new DataGridViewCellStyle();
            DataGridViewCellStyle dataGridViewCellStyle3 = new DataGridViewCellStyle();
            DataGridViewCheckBoxColumn dataGridViewCheckBoxColumn = new DataGridViewCheckBoxColumn();
            DataGridViewComboBoxColumn dataGridViewComboBoxColumn = new DataGridViewComboBoxColumn();
            DataGridViewTextBoxColumn dataGridViewTextBoxColumn = new DataGridViewTextBoxColumn();
            DataGridViewTextBoxColumn dataGridViewTextBoxColumn2 = new DataGridViewTextBoxColumn();

            _datagridview.AllowDrop = true;
            _datagridview.AllowUserToResizeRows = false;
            // The column header and row header styles use the Control back colour with wrapping,
            // while data cells use the Window colour without wrapping.
            dataGridViewCellStyle1.Alignment = DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle1.BackColor = SystemColors.Control;
            dataGridViewCellStyle1.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular,GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle1.ForeColor = SystemColors.WindowText;
            dataGridViewCellStyle1.SelectionBackColor = SystemColors.Highlight;
            dataGridViewCellStyle1.SelectionForeColor = SystemColors.HighlightText;
            dataGridViewCellStyle1.WrapMode = DataGridViewTriState.True;
            _datagridview.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
            _datagridview.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            // This column order (Enable, Action, Value1, Value2) is the order SetCriteria relies
            // on when it adds rows as plain value lists.
            _datagridview.Columns.AddRange(new DataGridViewColumn[] {
            dataGridViewCheckBoxColumn,
            dataGridViewComboBoxColumn,
            dataGridViewTextBoxColumn,
            dataGridViewTextBoxColumn2});
            _datagridview.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.DisplayedCells;
            dataGridViewCellStyle2.Alignment = DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle2.BackColor = SystemColors.Window;
            dataGridViewCellStyle2.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle2.ForeColor = SystemColors.ControlText;
            dataGridViewCellStyle2.SelectionBackColor = SystemColors.Highlight;
            dataGridViewCellStyle2.SelectionForeColor = SystemColors.HighlightText;
            dataGridViewCellStyle2.WrapMode = DataGridViewTriState.False;
            _datagridview.DefaultCellStyle = dataGridViewCellStyle2;
            _datagridview.Location = new Point(0, 0);
            _datagridview.Size = _form.ClientSize;
            _datagridview.Anchor = (AnchorStyles)(AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
            _datagridview.Name = "_datagridview";
            dataGridViewCellStyle3.Alignment = DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle3.BackColor = SystemColors.Control;
            dataGridViewCellStyle3.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle3.ForeColor = SystemColors.WindowText;
            dataGridViewCellStyle3.SelectionBackColor = SystemColors.Highlight;
            dataGridViewCellStyle3.SelectionForeColor = SystemColors.HighlightText;
            dataGridViewCellStyle3.WrapMode = DataGridViewTriState.True;
            _datagridview.RowHeadersDefaultCellStyle = dataGridViewCellStyle3;
            _datagridview.TabIndex = 1;
            dataGridViewCheckBoxColumn.HeaderText = COLUMN_ENABLED;
            dataGridViewCheckBoxColumn.Name = COLUMN_ENABLED;
            dataGridViewCheckBoxColumn.Width = 46;
            dataGridViewComboBoxColumn.HeaderText = COLUMN_ACTION;
            dataGridViewComboBoxColumn.Name = COLUMN_ACTION;
            dataGridViewComboBoxColumn.Width = 150;
            dataGridViewTextBoxColumn.HeaderText = COLUMN_VALUE1;
            dataGridViewTextBoxColumn.Name = COLUMN_VALUE1;
            dataGridViewTextBoxColumn.Resizable = DataGridViewTriState.True;
            dataGridViewTextBoxColumn.SortMode = DataGridViewColumnSortMode.NotSortable;
            dataGridViewTextBoxColumn.Width = 55;
            dataGridViewTextBoxColumn2.HeaderText = COLUMN_VALUE2;
            dataGridViewTextBoxColumn2.Name = COLUMN_VALUE2;
            dataGridViewTextBoxColumn2.Resizable = DataGridViewTriState.True;
            dataGridViewTextBoxColumn2.SortMode = DataGridViewColumnSortMode.NotSortable;
            dataGridViewTextBoxColumn2.Width = 55;

            // add list of actions to dropdown column
            DataParsing dataparsing = new DataParsing();
            // The drop-down offers every action text DataParsing lists; GetCriteria maps the
            // chosen text back to an action, so both directions must use the same texts.
            DataGridViewComboBoxColumn CriteriaTooNameFilteringColumn = (DataGridViewComboBoxColumn)_datagridview.Columns[COLUMN_ACTION];
            CriteriaTooNameFilteringColumn.Items.AddRange(dataparsing.GetParseActionTextList());
            // remove undefined (internal use only)
            CriteriaTooNameFilteringColumn.Items.Remove(dataparsing.GetText(DataParseActions.Undefined));

            // Row 0 is the grid's empty new-entry row. RowsAdded is not attached until later in
            // the constructor, so this row's check box is set by hand.
            _datagridview.Rows[0].Cells[COLUMN_ENABLED].Value = true;

        }

        /// <summary>
        /// Get parsing criteria from the rows entered in the grid
        /// </summary>
        /// <param name="data_grid"></param>
        /// <returns>An array of DataParsingCriteria values.</returns>
        private DataParsingCriteria[] GetCriteria(DataGridView data_grid)
        {
            int i = 0;
            DataParsing dataparsing = new DataParsing();
            // total number of valid criteria entries
            int count = GetValidRowCount(data_grid);
            // allocate criteria table
            DataParsingCriteria[] criteria = new DataParsingCriteria[count];
            // fill out criteria table with user entries
            for (i = 0; i < count; i++)
            {
                criteria[i] = new DataParsingCriteria();
                criteria[i].Enabled = (bool)data_grid.Rows[i].Cells[COLUMN_ENABLED].Value;
                criteria[i].ParseAction = dataparsing.GetParseAction((string)data_grid.Rows[i].Cells[COLUMN_ACTION].Value);
                criteria[i].Value1 = (string)data_grid.Rows[i].Cells[COLUMN_VALUE1].Value;
                criteria[i].Value2 = (string)data_grid.Rows[i].Cells[COLUMN_VALUE2].Value;
                // Empty text cells come back as null and are stored as empty strings, so Value1
                // and Value2 are never null.
                if (criteria[i].Value1 == null)
                    criteria[i].Value1 = string.Empty;
                if (criteria[i].Value2 == null)
                    criteria[i].Value2 = string.Empty;
            }

            return criteria;
        }


        /// <summary>
        /// Set parsing criteria from an array of DataParsingCriteria values
        /// </summary>
        /// <param name="data_grid"></param>
        /// <param name="criteria"></param>
        /// <returns>True if successful, otherwise false.</returns>
        private bool SetCriteria(DataGridView data_grid, DataParsingCriteria[] criteria)
        {
            int i = 0;
            // A null array counts as zero entries; both null and empty arrays fall through to
            // return false without touching the grid.
            int count = criteria == null ? 0 : criteria.Length;
            DataParsing dataparsing = new DataParsing();
            bool success = false;

            if (criteria != null)
            {
                if (criteria.Length != 0)
                {
                    try
                    {
                        // Existing rows, including the default one, are removed first. If an
                        // exception is thrown later, the grid keeps only the rows added before it.
                        data_grid.Rows.Clear();
                        for (i = 0; i < count; i++)
                        {
                            // Values are given in column order, and the action is stored as its
                            // display text so it matches an item of the drop-down column.
                            data_grid.Rows.Add(criteria[i].Enabled, dataparsing.GetText(criteria[i].ParseAction), criteria[i].Value1, criteria[i].Value2);
                        }
                        success = true;
                    }
                    catch (Exception)
                    {
                        success = false;
                    }
                }
            }

            return success;
        }

        /// <summary>
        /// Counts up to the last row whose Action cell is not null or empty, so gaps in the middle
        /// are included. For example, actions in rows 0 and 2, with row 1 and the new-entry row 3
        /// empty, give 2 + 1 = 3.
        /// </summary>
        public int GetValidRowCount(DataGridView data_grid)
        {
            int count = 0;
            // determine how many valid entries we have

            for (int i = 0; i < data_grid.Rows.Count; i++)
                if (!String.IsNullOrEmpty((string)data_grid.Rows[i].Cells[COLUMN_ACTION].Value))
                    count = i + 1;

            return count;
        }
    }
}
