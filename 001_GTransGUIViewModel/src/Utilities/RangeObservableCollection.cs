using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Collections.ObjectModel;
using System.Windows.Data;

namespace GTransGUI.ViewModel.Utilities
{
    /// <summary>
    /// An ObservableCollection that can add or remove many items while raising a single
    /// notification.
    /// </summary>
    public class RangeObservableCollection<T> : ObservableCollection<T>
    {
        private bool _suppressNotification = false;

        /// <summary>
        /// This shadows the base event, so handlers attached here are raised only by
        /// OnCollectionChangedMultiItem.
        /// </summary>
        public override event NotifyCollectionChangedEventHandler CollectionChanged;

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (!_suppressNotification)
                base.OnCollectionChanged(e);
        }

        protected virtual void OnCollectionChangedMultiItem(NotifyCollectionChangedEventArgs e)
        {
            NotifyCollectionChangedEventHandler evt = CollectionChanged;
            if (evt != null)
                foreach (NotifyCollectionChangedEventHandler handler in evt.GetInvocationList())
                {
                    // CollectionView handlers are refreshed instead of called, because they do not
                    // accept multi-item change arguments.
                    if (handler.Target is CollectionView)
                        ((CollectionView)handler.Target).Refresh();
                    else
                        handler(this, e);
                }
        }

        public void AddRange(IEnumerable<T> list)
        {
            if (list == null)
                throw new ArgumentNullException("list");

            // Per-item notifications are suppressed during the loop, and one event follows at the
            // end.
            _suppressNotification = true;
            foreach (T item in list)
            {
                Add(item);
            }
            _suppressNotification = false;
            // A list that does not implement IList gives null changed items.
            var e = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, list as System.Collections.IList);
            OnCollectionChangedMultiItem(e);
        }

        public void RemoveRange(IEnumerable<T> list)
        {
            if (list == null)
                throw new ArgumentNullException("list");

            _suppressNotification = true;
            foreach (T item in list)
            {
                Remove(item);
            }
            _suppressNotification = false;
            var e = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, list as System.Collections.IList);
            OnCollectionChangedMultiItem(e);
        }
    }
}
