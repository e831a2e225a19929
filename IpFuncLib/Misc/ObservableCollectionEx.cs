using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace IpFuncLib.Misc
{
    /// <summary>
    /// ObservableCollection whose change notices can be paused, as in CircularBufferBase: notices
    /// raised while paused are dropped, and <see cref="RestoreNotifications"/> sends one Reset.
    /// </summary>
    public class ObservableCollectionEx<T> : ObservableCollection<T>
    {
        private bool _suppressNotification;

        public ObservableCollectionEx()
        {
        }

        public ObservableCollectionEx(IEnumerable<T> collection) : base(collection)
        {
        }

        /// <summary>
        /// Adds all items, then raises a single Reset (dropped while notices are paused).
        /// </summary>
        public void AddRange(IEnumerable<T> items)
        {
            CheckReentrancy();
            foreach (var item in items)
                Items.Add(item);

            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>
        /// Pauses collection change notices; those raised meanwhile are dropped.
        /// </summary>
        public void SuppressNotifications()
        {
            _suppressNotification = true;
        }

        /// <summary>
        /// Resumes notices and sends one Reset so views catch up with the changes made while
        /// paused.
        /// </summary>
        public void RestoreNotifications()
        {
            _suppressNotification = false;
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (!_suppressNotification)
                base.OnCollectionChanged(e);
        }
    }
}
