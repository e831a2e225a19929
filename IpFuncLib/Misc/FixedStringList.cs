using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace IpFuncLib.Misc
{
    /// <summary>
    /// Most-recent-first list of at most a fixed number of strings (the recent files).
    /// </summary>
    public class FixedStringList : ObservableCollection<string>
    {
        private readonly int _capacity;
        private bool _isEmpty = true;

        public FixedStringList(int capacity)
        {
            _capacity = capacity;
        }

        /// <summary>
        /// True when the list holds nothing; raises PropertyChanged when that changes.
        /// </summary>
        public bool IsEmpty => Count == 0;

        /// <summary>
        /// Puts the item first, removing an older equal copy and whatever falls past the capacity.
        /// </summary>
        public new void Add(string item)
        {
            Remove(item);
            Insert(0, item);
            while (Count > _capacity)
                RemoveAt(Count - 1);
        }

        /// <summary>
        /// Appends the item as it is, for filling the list in its saved order.
        /// </summary>
        public void InnerAdd(string item)
        {
            base.Add(item);
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnCollectionChanged(e);
            if (_isEmpty == IsEmpty)
                return;
            _isEmpty = IsEmpty;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsEmpty)));
        }
    }
}
