/*
 * Joins a sequence into one string with a separator, a comma by default.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace GarvaNor
{
    public static class ListHelper
    {
        /// <summary>
        /// Each item's text comes from strFunc, or from ToString when strFunc is null or returns
        /// null. A null item adds no text but still gets its separator, so [1, null, 3] with ";"
        /// gives "1;;3". A null sequence gives "".
        /// </summary>
        public static string ToString<T>(IEnumerable<T> items, Func<T, string> strFunc, string separator)
        {
            StringBuilder sb = new StringBuilder();
            if (items != null)
            {
                // The separator goes before every item but the first, so there is none at either
                // end.
                bool first = true;
                foreach (T item in items)
                {
                    if (!first)
                    {
                        sb.Append(separator);
                    }
                    first = false;
                    string text = strFunc == null ? null : strFunc(item);
                    if (text == null)
                    {
                        text = item == null ? null : item.ToString();
                    }
                    sb.Append(text);
                }
            }
            return sb.ToString();
        }

        public static string ToString<T>(IEnumerable<T> items, string separator)
        {
            return ToString(items, null, separator);
        }

        public static string ToString<T>(IEnumerable<T> items)
        {
            return ToString(items, null, ",");
        }
    }
}
