/*
 * Keeps an ordered list of custom jump-list categories and reports changes through
 * CollectionChanged. When a category is added, the collection also forwards that category's own
 * change events and its item list's change events through the same handler, so one subscription
 * observes changes at all three levels. The constructor sets a no-op handler, so raising the event
 * needs no null check.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace Microsoft.WindowsAPICodePack.Taskbar {
    internal partial class JumpListCustomCategoryCollection: ICollection<JumpListCustomCategory>, INotifyCollectionChanged {
        public bool IsReadOnly { get; set; }
        public int Count { get { return categories.Count; } }
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public void Add(JumpListCustomCategory category) {
            if(category == null) {
                throw new ArgumentNullException("category");
            }

            // The item is stored before the event is raised, so handlers already see it in Count
            // and in enumeration.
            categories.Add(category);
            CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, category));
            // This adds the handler delegate as it stands right now; handlers attached to this
            // collection later are not forwarded from categories added earlier.
            category.CollectionChanged += CollectionChanged;
            category.JumpListItems.CollectionChanged += CollectionChanged;
        }

        public bool Remove(JumpListCustomCategory category) {
            var ret = categories.Remove(category);
            if(ret) {
                CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, 0));
            }
            return ret;
        }

        /// <summary>
        /// A Reset event carries no items, so listeners must rebuild whatever they derived from the
        /// whole collection.
        /// </summary>
        public void Clear() {
            categories.Clear();
            CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public bool Contains(JumpListCustomCategory category) {
            return categories.Contains(category);
        }

        public void CopyTo(JumpListCustomCategory[] array, int index) {
            categories.CopyTo(array, index);
        }


        IEnumerator IEnumerable.GetEnumerator() {
            return categories.GetEnumerator();
        }

        IEnumerator<JumpListCustomCategory> IEnumerable<JumpListCustomCategory>.GetEnumerator() {
            return categories.GetEnumerator();
        }

        public JumpListCustomCategoryCollection() {
            categories = new List<JumpListCustomCategory>();
            // Raising the event without a null check depends on this empty handler; outside code
            // can only add or remove handlers and cannot remove this anonymous one.
            CollectionChanged = (object sender, NotifyCollectionChangedEventArgs e) => { };
        }
    }
}
