using System.Collections;
using System.Windows.Forms;

namespace ValriRen.Utilities.UI
{
    /// <summary>
    /// ContextMenuStripHelper: the item texts can be changed before the menu opens.
    /// </summary>
    public delegate void BeforeShownDelegate(object sender, ref ArrayList items);

    public delegate void ItemClickedDelegate(object sender, string item_text);

    public delegate void CustomButtonClicked(PictureBox picture_box);
}
