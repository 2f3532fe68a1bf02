// A stand-in for the Windows API Code Pack's JumpListCustomCategory (and the collection's list field), which is not served.
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Microsoft.WindowsAPICodePack.Taskbar
{
    internal class JumpListCustomCategory
    {
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public JumpListItemCollection<object> JumpListItems { get; } = new JumpListItemCollection<object>();
    }

    internal partial class JumpListCustomCategoryCollection
    {
        private List<JumpListCustomCategory> categories;
    }
}
