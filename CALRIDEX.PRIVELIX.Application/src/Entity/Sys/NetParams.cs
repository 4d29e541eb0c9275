/*
 * Holds network settings for binding and saving: the main server address, several other server
 * addresses, and proxy options (enabled flag, type, address, port, domain, authentication flag,
 * user name and password). Properties with backing fields raise a change notification named after
 * the property, and all of them except ProxyEnabled store only changed values and then re-run
 * their validation. The constructor registers rules for Server, ProxyServer and ProxyPort. The
 * server address is required and must parse with the Uri constructor, while the proxy checks apply
 * only when the proxy is enabled.
 */
using System;
using CALRIDEX.PRIRORIO.Core.Domain;
using System.Linq.Expressions;
using MvvmValidation;

namespace CALRIDEX.PRIVELIX.Application.Entity.Sys
{
    /// <summary>
    /// 工具-->系统设置-->网络设置  数据保存对象
    /// </summary>
    public class NetParams : CALRIDEX.PRIRORIO.Core.Domain.Entity
    {
        private string server;

        /// <summary>
        /// 服务器地址
        /// </summary>
        public string Server
        {
            get { return this.server; }
            set
            {
                if (this.server != value)
                {
                    this.server = value;
                    this.RaisePropertyChanged("Server");
                    // This runs both Server rules: the required rule and the URI parse check.
                    this.Validator.Validate(() => this.Server);
                }
            }
        }

        /// <summary>
        /// 忘记密码
        /// </summary>
        public string ForgetPasswordUrl { get; set; }

        /// <summary>
        /// 上传服务器
        /// </summary>
        public string UploadServer { get; set; }

        /// <summary>
        /// 下载服务器
        /// </summary>
        public string DownloadServer { get; set; }

        /// <summary>
        /// 升级服务器
        /// </summary>
        public string UpgradeServer { get; set; }

        /// <summary>
        /// 升级下载服务器
        /// </summary>
        public string UpgradeDownloadServer { get; set; }

        /// <summary>
        /// 自主报告报表生成服务器
        /// </summary>
        public string CreateReportServer { get; set; }


        /// <summary>
        /// 下载自主报告补录表Excel接口URL
        /// </summary>
        public string DownloadExcelZTMBUrl { get; set; }

        private bool proxyEnabled;

        /// <summary>
        /// 使用代理服务器
        /// </summary>
        public bool ProxyEnabled
        {
            get { return this.proxyEnabled; }
            set
            {
                // There is no comparison and no validation here. Toggling the proxy does not
                // re-run the ProxyServer or ProxyPort rules, so their error state changes only
                // when those properties are set again or the whole validator is run.
                this.proxyEnabled = value;
                this.RaisePropertyChanged("ProxyEnabled");
            }
        }

        private string proxyServer;
        private string proxyPort;
        private string proxyType;

        /// <summary>
        /// 代理服务器类型
        /// </summary>
        public string ProxyType
        {
            get { return this.proxyType; }
            set
            {
                if (this.proxyType != value)
                {
                    this.proxyType = value;
                    this.RaisePropertyChanged("ProxyType");
                    // ProxyType decides whether the ProxyServer rule applies, but changing it
                    // re-validates only ProxyType, not ProxyServer.
                    this.Validator.Validate(() => this.ProxyType);
                }
            }
        }

        /// <summary>
        /// 代理服务器地址
        /// </summary>
        public string ProxyServer
        {
            get { return this.proxyServer; }
            set
            {
                if (this.proxyServer != value)
                {
                    this.proxyServer = value;
                    this.RaisePropertyChanged("ProxyServer");
                    // This re-runs the ProxyServer rule, which reads the proxyServer field that
                    // was just assigned.
                    this.Validator.Validate(() => this.ProxyServer);
                }
            }
        }

        /// <summary>
        /// 代理服务器端口
        /// </summary>
        public string ProxyPort
        {
            get { return this.proxyPort; }
            set
            {
                if (this.proxyPort != value)
                {
                    this.proxyPort = value;
                    this.RaisePropertyChanged("ProxyPort");
                    this.Validator.Validate(() => this.ProxyPort);
                }
            }
        }

        private string domain;

        /// <summary>
        /// 代理服务器域
        /// </summary>
        public string Domain
        {
            get { return this.domain; }
            set
            {
                if (this.domain != value)
                {
                    this.domain = value;
                    this.RaisePropertyChanged("Domain");
                    this.Validator.Validate(() => this.Domain);
                }
            }
        }

        /// <summary>
        /// 代理服务器认证
        /// </summary>
        public bool AuthEnable { get; set; }


        private string username;

        /// <summary>
        /// 代理服务器用户名
        /// </summary>
        public string UserName
        {
            get { return this.username; }
            set
            {
                if (this.username != value)
                {
                    this.username = value;
                    this.RaisePropertyChanged("UserName");
                    this.Validator.Validate(() => this.UserName);
                }
            }
        }

        private string password;

        /// <summary>
        /// 代理服务器密码
        /// </summary>
        public string Password
        {
            get { return this.password; }
            set
            {
                if (this.password != value)
                {
                    this.password = value;
                    this.RaisePropertyChanged("Password");
                    this.Validator.Validate(() => this.Password);
                }
            }
        }

        public NetParams()
        {
            // Rules are added once per instance, while every field still holds its default value.
            this.ConfigureValidationRules();
        }

        private void ConfigureValidationRules()
        {
            // This required rule fails while Server is missing.
            this.Validator.AddRequiredRule(() => this.Server, "服务器地址不能为空");

            this.Validator.AddRule(() => this.Server,
                () =>
                {
                    try
                    {
                        // Only whether the constructor throws matters; the Uri itself is
                        // discarded. A bare host name with no scheme throws UriFormatException and
                        // is reported as invalid.
                        Uri uri = new Uri(this.Server);
                    }
                    catch (UriFormatException)
                    {
                        // Only UriFormatException is caught, and its message becomes this rule's
                        // failure result.
                        return RuleResult.Invalid("服务器地址错误");
                    }
                    return RuleResult.Valid();
                });

            this.Validator.AddRule(() => this.ProxyServer,
                () =>
                {
                    // The proxy address is checked only when three conditions hold: the proxy is
                    // on, a type is chosen, and that type is not the one literal in this
                    // condition. In every other case the rule passes, even with an empty address.
                    if (this.ProxyEnabled && !string.IsNullOrWhiteSpace(ProxyType) && ProxyType != "使用浏览器代理")
                    {
                        if (string.IsNullOrWhiteSpace(this.proxyServer))
                        {
                            // An empty or whitespace-only address is rejected before parsing, so
                            // the parse below always receives non-blank text.
                            return RuleResult.Invalid("代理服务器地址不能为空");
                        }
                        try
                        {
                            // This is the same parse check as for Server: text that the Uri
                            // constructor cannot accept is reported as an error.
                            Uri uri = new Uri(this.proxyServer);
                        }
                        catch (UriFormatException)
                        {
                            return RuleResult.Invalid("代理服务器地址错误");
                        }
                    }
                    return RuleResult.Valid();
                });

            this.Validator.AddRule(() => this.ProxyPort,
                () =>
                {
                    // The port is checked only while the proxy is enabled. With the proxy off, any
                    // text passes.
                    if (this.ProxyEnabled)
                    {
                        //可以为空，用于IE与Excel代理，如果填写了，必须为数字，且范围在（1,65535）
                        if (string.IsNullOrEmpty(this.proxyPort))
                        {
                            // Null and empty are accepted, but a whitespace-only port is not
                            // caught here and fails the parse below.
                            return RuleResult.Valid();
                        }
                        int port;
                        string message = "端口错误";
                        // int.TryParse with default settings accepts surrounding spaces and a
                        // sign. So " 8080 " passes, and "-1" parses but is then rejected by the
                        // range check. Text such as "abc", or a number beyond the int range, fails
                        // to parse and is reported with the same message.
                        if (int.TryParse(this.proxyPort, out port))
                        {
                            // The allowed range is 1 to 65535 inclusive: 0 and 65536 are rejected,
                            // while 1 and 65535 pass.
                            if (port > 65535 || port < 1)
                            {
                                return RuleResult.Invalid(message);
                            }
                        }
                        else
                        {
                            return RuleResult.Invalid(message);
                        }
                    }
                    return RuleResult.Valid();
                });
        }
    }
}
