/*
 * Defines a DataGridView image column whose cells are created from a DataGridViewProgressCell
 * template.
 */
using System.Windows.Forms;

namespace ValriRen.Utilities.UI
{
    public class DataGridViewProgressColumn : DataGridViewImageColumn
    {
        public DataGridViewProgressColumn()
        {
            CellTemplate = new DataGridViewProgressCell();
        }
    }
}
