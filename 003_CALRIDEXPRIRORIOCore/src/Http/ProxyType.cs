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
        Http
    }
}
