/*
 * Converts any sequence into a new ObservableCollection holding its items in enumeration order.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Data_Viewer.Extensions
{
    public static class ListExtensions
    {
        public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> col)
        {
            return new ObservableCollection<T>(col);
        }
    }
}
