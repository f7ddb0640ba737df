using System.Collections.ObjectModel;

namespace DalneTec.Common
{
    /// <summary>
    /// An observable collection of at most Size items: adding to the front drops items from the end.
    /// </summary>
    public class FixedSizedObservableCollection<T> : ObservableCollection<T>
    {
        private int _size;

        public FixedSizedObservableCollection(int size)
        {
            _size = size;
        }

        /// <summary>
        /// A smaller size drops the items beyond it at once.
        /// </summary>
        public int Size
        {
            get => _size;
            set
            {
                _size = value;
                TrimToSize();
            }
        }

        public void AddToFirst(T item)
        {
            Insert(0, item);
            TrimToSize();
        }

        private void TrimToSize()
        {
            while (Count > _size && Count > 0)
                RemoveAt(Count - 1);
        }
    }
}
