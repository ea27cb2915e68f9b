// Stand-in for the bulk-update observable collection of the mpv wrapper library (libmpv.Collections),
// which is not part of this program's source. Written from the callers in src/: an ObservableCollection
// whose bulk changes raise one Reset instead of one notice per item.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading;

namespace libmpv.Collections
{
    public class ManualObservableCollection<T> : ObservableCollection<T>
    {
        public ManualObservableCollection()
        {
        }

        /// <summary>Takes the items of any list, generic or not (a null list gives an empty collection).</summary>
        public ManualObservableCollection(IEnumerable items)
        {
            if (items == null) return;
            foreach (T item in items)
            {
                Items.Add(item);
            }
        }

        /// <summary>Replaces the contents with the items (null: none). Nothing changes when ct is already cancelled.</summary>
        public void ReplaceRange(IEnumerable items, CancellationToken ct = default)
        {
            if (ct.IsCancellationRequested) return;
            CheckReentrancy();
            Items.Clear();
            AddItems(items == null ? Enumerable.Empty<T>() : items.Cast<T>());
        }

        public void AddRange(IEnumerable<T> items)
        {
            CheckReentrancy();
            AddItems(items);
        }

        /// <summary>Replaces the contents with one item.</summary>
        public void Replace(T item)
        {
            CheckReentrancy();
            Items.Clear();
            AddItems(new[] { item });
        }

        private void AddItems(IEnumerable<T> items)
        {
            foreach (T item in items)
            {
                Items.Add(item);
            }
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
