/*
 * Keeps the network settings in static state, loaded from netparam.config in the application base
 * directory. Reset deserializes that file under a lock, trims the server addresses and derives
 * WebProxyInfo from the result. Save writes new settings and then calls Reset, so both static
 * values follow the file. ToWebProxyInfo converts any settings object, saved or not. The static
 * constructor loads the file once, so the settings are in place on first use of the class.
 */
using System;
using System.IO;
using System.Xml.Serialization;

using CALRIDEX.PRIRORIO.Core.Http;
using CALRIDEX.PRIVELIX.Application.Entity.Sys;

namespace CALRIDEX.PRIVELIX.Application.BLL.Sys
{
    /// <summary>
    /// 网络参数管理
    /// </summary>
    public static class NetParamsMgr
    {
        /// <summary>
        /// Serializes Reset calls so that netParams and webProxyInfo are replaced together.
        /// </summary>
        private static object syncRoot = new object();

        /// <summary>
        /// Starts as an empty NetParams, which stays in place if the first load fails.
        /// </summary>
        private static NetParams netParams = new NetParams();

        /// <summary>
        /// Null while no load has succeeded, and after a load whose settings have the proxy off or
        /// a malformed proxy address.
        /// </summary>
        private static WebProxyInfo webProxyInfo;

        public static NetParams NetParams
        {
            get
            {
                return netParams;
            }
            set
            {
                netParams = value;
            }
        }

        public static WebProxyInfo WebProxyInfo { get { return webProxyInfo; } }

        static NetParamsMgr()
        {
            // Field initializers run before a static constructor body, so configFile is already
            // set here even though it is declared below.
            Reset();
        }

        static string configFile = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "netparam.config");

        public static void Reset()
        {
            lock (syncRoot)
            {
                XmlSerializer xs = new XmlSerializer(typeof(NetParams));

                try
                {
                    using (FileStream fs = new FileStream(configFile, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        // If opening or deserializing throws, this assignment never happens and
                        // the catch below leaves the previous netParams and webProxyInfo in place.
                        netParams = xs.Deserialize(fs) as NetParams;

                        fs.Close();

                        if (netParams.Server != null)
                        {
                            netParams.Server = netParams.Server.Trim();
                        }

                        if (netParams.ProxyServer != null)
                        {
                            netParams.ProxyServer = netParams.ProxyServer.Trim();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors are only logged, so Reset gives its callers no signal. Save therefore
                    // still reports success when only this reload fails.
                    CALRIDEX.PRIRORIO.Core.Logging.LoggerFactory.Create("exception").LogError
                        ("{0}{1}{2}", ex.Message, Environment.NewLine, ex.StackTrace);
                    return;
                }

                // Runs only after a successful read; ToWebProxyInfo returns null when the proxy is off.
                webProxyInfo = ToWebProxyInfo(netParams);
            }
        }

        /// <summary>
        /// 保存网络参数
        /// </summary>
        /// <param name="netParams"></param>
        public static bool Save(NetParams netParams)
        {
            if (netParams == null || string.IsNullOrWhiteSpace(netParams.Server))
            {
                throw new ArgumentNullException("netParams");
            }

            // Values are trimmed before serializing, so the file holds the trimmed text.
            netParams.Server = netParams.Server.Trim();
            if (netParams.ProxyServer != null)
            {
                netParams.ProxyServer = netParams.ProxyServer.Trim();
            }

            bool result = true;

            XmlSerializer xs = new XmlSerializer(typeof(NetParams));

            try
            {
                // FileMode.Create overwrites any existing file.
                using (FileStream fs = new FileStream(configFile, FileMode.Create))
                {
                    xs.Serialize(fs, netParams);
                    fs.Close();
                }

                // Reloads from the file just written, so NetParams and WebProxyInfo match what was
                // saved.
                Reset();
            }
            catch (Exception ex)
            {
                CALRIDEX.PRIRORIO.Core.Logging.LoggerFactory.Create("exception").LogError
                    ("{0}{1}{2}", ex.Message, Environment.NewLine, ex.StackTrace);
                result = false;
            }

            return result;
        }

        /// <summary>
        /// 将网络参数转换成Web代理, 如果没有开启代理, 则返回空
        /// </summary>
        /// <param name="netParams"></param>
        /// <returns></returns>
        public static WebProxyInfo ToWebProxyInfo(NetParams netParams)
        {
            if (netParams == null || !netParams.ProxyEnabled)
            {
                return null;
            }

            // A local: converting other params (the settings window's test) leaves the current
            // WebProxyInfo alone.
            WebProxyInfo webProxyInfo = new WebProxyInfo();

            webProxyInfo.EnableProxy = netParams.ProxyEnabled;

            // ToLower leaves the Chinese labels unchanged. A null or unrecognised type selects
            // ProxyType.Empty.
            switch (netParams.ProxyType == null ? null : netParams.ProxyType.ToLower())
            {
                case "http代理":
                    webProxyInfo.ProxyType = ProxyType.Specified;

                    try
                    {
                        var proxyServer = (netParams.ProxyServer ?? string.Empty).Trim();

                        if (!string.IsNullOrEmpty(proxyServer))
                        {
                            if (string.IsNullOrEmpty(netParams.ProxyPort))
                            {
                                webProxyInfo.Address = new Uri(proxyServer);
                            }
                            else
                            {
                                webProxyInfo.Address = new Uri(netParams.ProxyServer.Trim().TrimEnd(new char[] { '/' }) + ":" + netParams.ProxyPort.Trim());
                            }
                        }
                    }
                    catch (UriFormatException)
                    {
                        // A malformed address discards the whole proxy, credentials included.
                        return null;
                    }

                    break;

                case "使用浏览器代理":
                    webProxyInfo.ProxyType = ProxyType.BrowserSetting;
                    break;

                default:
                    webProxyInfo.ProxyType = ProxyType.Empty;
                    break;
            }

            // Credentials are attached for any proxy type whenever a user name is given. Password
            // and Domain are copied as they are.
            if (!string.IsNullOrEmpty(netParams.UserName))
            {
                var credential = new System.Net.NetworkCredential();
                credential.UserName = netParams.UserName;
                credential.Password = netParams.Password;
                credential.Domain = netParams.Domain;

                webProxyInfo.Credentials = credential;
            }

            return webProxyInfo;
        }
    }
}
