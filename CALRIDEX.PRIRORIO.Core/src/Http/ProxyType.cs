namespace CALRIDEX.PRIRORIO.Core.Http
{

    /// <summary>
    /// Proxy Type.
    /// </summary>
    public enum ProxyType : byte
    {
        /// <summary>
        /// None.
        /// </summary>
        None,

        /// <summary>
        /// IE.
        /// </summary>
        IE,

        /// <summary>
        /// Http
        /// </summary>
        Http,

        /// <summary>
        /// 指定的 Http 代理 (= Http).
        /// </summary>
        Specified = Http,

        /// <summary>
        /// 瀏覽器代理設定 (= IE).
        /// </summary>
        BrowserSetting = IE,

        /// <summary>
        /// 不使用代理 (= None).
        /// </summary>
        Empty = None
    }
}
