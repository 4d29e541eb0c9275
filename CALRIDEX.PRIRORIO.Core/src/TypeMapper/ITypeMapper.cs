namespace CALRIDEX.PRIRORIO.Core.TypeMapper
{
    /// <summary>
    /// 介面 - 類型轉換
    /// </summary>
    public interface ITypeMapper
    {
        /// <summary>
        /// 類型轉換
        /// </summary>
        /// <typeparam name="TSource">來源類型</typeparam>
        /// <typeparam name="TTarget">目的類型</typeparam>
        /// <param name="source">來源類型物件</param>
        /// <returns>目的類型物件</returns>
         TTarget Map<TSource, TTarget>(TSource source) where TSource : class where TTarget : class, new();

        /// <summary>
        /// 類型轉換
        /// </summary>
        /// <typeparam name="TTarget">目的類型</typeparam>
        /// <param name="source">來源類型物件</param>
        /// <returns>目的類型物件</returns>
        TTarget Map<TTarget>(object source) where TTarget : class, new();
    }
}
