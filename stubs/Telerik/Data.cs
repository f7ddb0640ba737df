// Plain stand-in for Telerik UI for WPF (Telerik.Windows.Data), not the vendor's code.
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace Telerik.Windows.Data
{
    /// <summary>An observable collection whose change notifications can be held back.</summary>
    public class RadObservableCollection<T> : ObservableCollection<T>
    {
        private bool _suspended;

        public void SuspendNotifications() => _suspended = true;

        public void AddRange(IEnumerable<T> items)
        {
            foreach (T item in items)
            {
                Add(item);
            }
        }

        public void ResumeNotifications()
        {
            _suspended = false;
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (!_suspended)
            {
                base.OnCollectionChanged(e);
            }
        }
    }

    public class ObservableItemCollection<T> : RadObservableCollection<T>
    {
    }
}
