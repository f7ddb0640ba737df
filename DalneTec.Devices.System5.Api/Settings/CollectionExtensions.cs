using System;
using System.Collections.Generic;
using System.Linq;

namespace DalneTec.Devices.System5.Api.Settings
{
    public static class CollectionExtensions
    {
        /// <summary>
        /// True when an item of the collection has the same key as the given item, for example a
        /// material of the same name.
        /// </summary>
        public static bool ContainsBy<T, TKey>(this IEnumerable<T> items, T item, Func<T, TKey> keySelector)
        {
            var key = keySelector(item);
            return items.Any(x => EqualityComparer<TKey>.Default.Equals(keySelector(x), key));
        }
    }
}
