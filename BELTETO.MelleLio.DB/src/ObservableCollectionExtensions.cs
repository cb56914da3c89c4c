/*
 * Adds items to an ObservableCollection one at a time via Add, so each item raises its own change
 * notification.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace BELTETO.MelleLio.DB
{
    public static class ObservableCollectionExtensions
    {
        public static void AddRange<T>(this ObservableCollection<T> collection, IEnumerable<T> items)
        {
            foreach (T item in items)
            {
                collection.Add(item);
            }
        }
    }
}
