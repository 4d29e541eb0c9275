using System;
using System.Net;

namespace CALRIDEX.PRIRORIO.Core.Http
{
    /// <summary>
    /// Web 代理資訊
    /// </summary>
    public class WebProxyInfo
    {
        /// <summary>
        /// 是否啟用代理
        /// </summary>
        public bool EnableProxy { get; set; }

        /// <summary>
        /// 代理類型
        /// </summary>
        public ProxyType ProxyType { get; set; }

        /// <summary>
        /// 代理位址 (ProxyType.Http)
        /// </summary>
        public Uri Address { get; set; }

        /// <summary>
        /// 代理認證
        /// </summary>
        public ICredentials Credentials { get; set; }
    }
}
