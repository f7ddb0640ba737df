using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace DalneTec.Common
{
    public static class ObservableCollectionExtensions
    {
        /// <summary>
        /// Adds the items one by one, each raising its own change notification.
        /// </summary>
        public static void AddRange<T>(this ObservableCollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                collection.Add(item);
            }
        }
    }
}
