/*
 * Adds a DeepClone extension to any value of any type, passing the copying itself to the core
 * library's DataObject.DeepClone.
 */
using CALRIDEX.PRIRORIO.Core;

namespace CALRIDEX.PRIVELIX.Seedwork.Util
{
    /// <summary>
    /// 深拷贝扩展方法
    /// </summary>
    public static class CloneExtensions
    {
        /// <summary>
        /// 深拷贝对象（序列化后再反序列化），拷贝与原对象不共用任何节点；对象图中的类型须可序列化
        /// </summary>
        public static T DeepClone<T>(this T source)
        {
            return DataObject.DeepClone(source);
        }
    }
}
