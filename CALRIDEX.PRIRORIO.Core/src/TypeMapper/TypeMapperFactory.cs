namespace CALRIDEX.PRIRORIO.Core.TypeMapper
{
    /// <summary>
    /// 類型工廠入口: the program sets the configured factory once at start-up.
    /// </summary>
    public static class TypeMapperFactory
    {
        private static ITypeMapperFactory _currentTypeMapperFactory;

        /// <summary>
        /// 設定目前的類型工廠
        /// </summary>
        /// <param name="typeMapperFactory">類型工廠</param>
        public static void SetCurrent(ITypeMapperFactory typeMapperFactory)
        {
            _currentTypeMapperFactory = typeMapperFactory;
        }

        /// <summary>
        /// 建立類型轉換物件. Until SetCurrent is called, the factory registered in IocContainer is used.
        /// </summary>
        /// <returns>類型轉換物件</returns>
        public static ITypeMapper CreateMapper()
        {
            if (_currentTypeMapperFactory == null)
            {
                _currentTypeMapperFactory = IocContainer.Current.Resolve<ITypeMapperFactory>();
            }
            return _currentTypeMapperFactory.Create();
        }
    }
}
