/*
 * Base for circular buffers that raise INotifyCollectionChanged events, with a flag that silences
 * a batch of changes and then sends one Reset.
 */
using System.Collections.Specialized;

namespace IpFuncLib.CircularBuffer
{
    // helper functions for a circular buffer to provide support for INotifyCollectionChanged events which are used in WPF to automatically update UI
    public abstract class CircularBufferBase : INotifyCollectionChanged
    {
        public abstract void Clear();

        public bool SuppressNotification { get; set; }

        public event NotifyCollectionChangedEventHandler CollectionChanged;        
        protected void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // While suppressed, events are dropped, not queued.
            if (SuppressNotification)
                return;
            if (CollectionChanged != null)
                CollectionChanged(this, e);
        }

        /// <summary>
        /// Raises Reset even while SuppressNotification is true, unlike OnCollectionChanged, so
        /// listeners can be refreshed mid-batch.
        /// </summary>
        public void SendNotification()
        {
            if (CollectionChanged != null)
                CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
        
        protected void OnCollectionChanged(NotifyCollectionChangedAction action, object item, int index)
        {
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(action, item, index));
        }

        public void SuppressNotifications()
        {
            SuppressNotification = true;
        }

        public void RestoreNotifications()
        {
            SuppressNotification = false;
            // Reset tells listeners to reread the whole collection, covering every change dropped
            // while suppressed.
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
