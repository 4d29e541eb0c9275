/*
 * Adds a string-array Contains that takes a StringComparison; DataObject uses it to match excluded
 * columns case-insensitively.
 */
using System;

namespace CALRIDEX.PRIRORIO.Core.Utility
{

    /// <summary>
    /// 擴展方法
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// 比較陣列是否存在此值: 等於null比較會先看是不是有同null,與其他字串會return false, 與其他字串要區分大小寫用Ordinal, 不區分用OrdinalIgnoreCase
        /// </summary>
        /// <param name="source"></param>
        /// <param name="value"></param>
        /// <param name="comparison"></param>
        /// <returns></returns>
        public static bool Contains(this string[] source, string value, StringComparison comparison = StringComparison.Ordinal)
        {
            // A null value matches only a null element, and a null array throws on enumeration.
            // {"Id","Name"} with "name" is true under OrdinalIgnoreCase and false under Ordinal.
            foreach (var item in source)
            {
                if (item == null && value == null)
                {
                    return true;
                }

                if (item != null && item.Equals(value, comparison))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
