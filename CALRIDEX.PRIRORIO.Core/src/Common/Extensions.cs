/*
 * Adds Each, which runs an action on every element of a sequence in enumeration order and returns
 * nothing.
 */
using System;
using System.Collections.Generic;

namespace CALRIDEX.PRIRORIO.Common.Extensions
{
    /// <summary>
    /// 集合扩展方法
    /// </summary>
    public static class EnumerableExtensions
    {
        /// <summary>
        /// 对每个元素执行操作
        /// </summary>
        public static void Each<T>(this IEnumerable<T> source, Action<T> action)
        {
            // The source is enumerated once; an exception from the action stops the loop at that
            // element.
            foreach (T item in source)
            {
                action(item);
            }
        }
    }
}
