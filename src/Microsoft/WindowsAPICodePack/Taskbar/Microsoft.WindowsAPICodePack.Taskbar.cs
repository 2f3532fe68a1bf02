/*
 * Wraps a private List<T> as a collection that raises CollectionChanged after each Add, each
 * successful Remove and each Clear, so observers can track its contents.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Specialized;
using System.Collections;

namespace Microsoft.WindowsAPICodePack.Taskbar
{
    internal class JumpListItemCollection<T> : ICollection<T>, INotifyCollectionChanged
    {
        private List<T> items;

        /// <summary>
        /// The empty delegate lets the event be raised without a null check even when nobody
        /// subscribes.
        /// </summary>
        public event NotifyCollectionChangedEventHandler CollectionChanged = delegate { };

        public JumpListItemCollection()
        {
            this.items = new List<T>();
        }

        /// <summary>
        /// Only stored; Add, Remove and Clear do not consult it.
        /// </summary>
        public bool IsReadOnly { get; set; }
        public int Count { get { return this.items.Count; } }

        public void Add(T item)
        {
            this.items.Add(item);
            this.CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item));
        }
        public bool Remove(T item)
        {
            bool result = this.items.Remove(item);
            // Nothing is raised when the item was not in the list.
            if (result)
            {
                this.CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, 0));
            }
            return result;
        }
        public void Clear()
        {
            this.items.Clear();
            // Reset tells observers to reread the whole collection instead of listing the removed
            // items.
            this.CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
        public bool Contains(T item)
        {
            return this.items.Contains(item);
        }
        public void CopyTo(T[] array, int index)
        {
            this.items.CopyTo(array, index);
        }
        /// <summary>
        /// Both enumerators come straight from the inner list, so changing the collection during
        /// enumeration throws as List&lt;T&gt; does.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.items.GetEnumerator();
        }
        IEnumerator<T> IEnumerable<T>.GetEnumerator()
        {
            return this.items.GetEnumerator();
        }
    }
}
