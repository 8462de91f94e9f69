using System;
using System.Collections.Generic;
using System.Linq;

namespace QuariNor.form
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Pairs each element with its position: (element, index).
        /// </summary>
        public static IEnumerable<Tuple<T, int>> WithIndex<T>(this IEnumerable<T> source)
        {
            return source.Select((item, index) => Tuple.Create(item, index));
        }
    }
}
