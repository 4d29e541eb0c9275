namespace CALRIDEX.PRIRORIO.Core.TypeMapper
{
    /// <summary>
    /// 介面 - 類型工廠
    /// </summary>
    public interface ITypeMapperFactory
    {
        /// <summary>
        /// 建立類型轉換物件
        /// </summary>
        /// <returns>類型轉換物件</returns>
        ITypeMapper Create();
    }
}
