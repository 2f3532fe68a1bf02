/*
 * Draws each cell value as a green bar filling that share of the cell, with the percentage centred
 * over it. The image-cell base paints background, border and selection, while GetFormattedValue
 * hands it a blank 1x1 bitmap so no image shows.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ValriRen.Utilities.UI
{
    /// <summary>
    /// Shows its value (a percentage, 0 to 100) as a filled bar with the percentage written on it.
    /// </summary>
    public class DataGridViewProgressCell : DataGridViewImageCell
    {
        static readonly Bitmap _empty = new Bitmap(1, 1);

        public DataGridViewProgressCell()
        {
            ValueType = typeof(int);
        }

        protected override object GetFormattedValue(object value, int rowIndex, ref DataGridViewCellStyle cellStyle, TypeConverter valueTypeConverter, TypeConverter formattedValueTypeConverter, DataGridViewDataErrorContexts context)
        {
            // Nothing to convert to an image: Paint draws the bar itself.
            return _empty;
        }

        protected override void Paint(System.Drawing.Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex, DataGridViewElementStates cellState, object value, object formattedValue, string errorText, DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
        {
            double number;
            // A null or non-numeric value leaves number at 0, so the cell shows 0%.
            double.TryParse(Convert.ToString(value), out number);
            // Clamped then truncated: 150 shows 100%, -5 shows 0%, 42.9 shows 42%.
            int percent = (int)System.Math.Max(0, System.Math.Min(100, number));
            // Masking ContentForeground keeps the base from drawing the blank image over the bar.
            base.Paint(graphics, clipBounds, cellBounds, rowIndex, cellState, value, formattedValue, errorText, cellStyle, advancedBorderStyle, paintParts & ~DataGridViewPaintParts.ContentForeground);
            // Inset 2 px; in a 105-px-wide cell at 50% the bar is (105 - 5) * 50 / 100 = 50 px
            // wide.
            Rectangle bar = new Rectangle(cellBounds.X + 2, cellBounds.Y + 2, (cellBounds.Width - 5) * percent / 100, cellBounds.Height - 5);
            using (Brush fill = new SolidBrush(Color.FromArgb(80, 160, 80)))
            using (Brush text = new SolidBrush(cellStyle.ForeColor))
            using (StringFormat format = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
            {
                graphics.FillRectangle(fill, bar);
                graphics.DrawString(percent.ToString() + "%", cellStyle.Font, text, cellBounds, format);
            }
        }
    }
}
