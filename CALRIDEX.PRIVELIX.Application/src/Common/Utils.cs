/*
 * Static helpers for talking to a remote platform over HTTP through HttpWebRequester, with server
 * addresses and the proxy read from the shared static NetParamsMgr settings. The RequestUrl
 * overloads send a body or form pairs with a 20-second timeout and hand back the reply. The upload
 * and download methods post the fixed fields serviceName, methodName "doService" and an optional
 * requestJson, allow five hours, and turn a WebException into a failed ReturnValue via
 * GetWebExceptionMsg and a log entry. SendPacket and TestNetwork delegate to PacketHelper.
 * ListData splits a DataTable into batches, and SQLEncode doubles single quotes.
 */
using CALRIDEX.PRIRORIO.Core;
using CALRIDEX.PRIRORIO.Core.Http;
using CALRIDEX.PRIRORIO.Core.Logging;
using CALRIDEX.PRIVELIX.Application.BLL.Sys;
using CALRIDEX.PRIVELIX.Seedwork.Packet;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;

namespace CALRIDEX.PRIVELIX.Application.Common
{
    /// <summary>
    /// 通用方法类
    /// </summary>
    public static class Utils
    {
        #region 平台服务通用方法

        /// <summary>
        /// 请求URL
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static string RequestUrl(string data)
        {
            // Targets the shared server address and proxy, so NetParamsMgr must already hold them
            // before this is called.
            return RequestUrl(NetParamsMgr.NetParams.Server, data, NetParamsMgr.WebProxyInfo);
        }

        /// <summary>
        /// 请求URL
        /// </summary>
        /// <param name="url"></param>
        /// <param name="data"></param>
        /// <param name="proxy"></param>
        /// <returns></returns>
        public static string RequestUrl(string url, string data, WebProxyInfo proxy)
        {
            return RequestUrl(url, data, proxy, Encoding.UTF8);
        }

        /// <summary>
        /// 请求URL
        /// </summary>
        /// <param name="url"></param>
        /// <param name="data"></param>
        /// <param name="proxy"></param>
        /// <param name="encode"></param>
        /// <returns></returns>
        public static string RequestUrl(string url, string data, WebProxyInfo proxy, Encoding encode)
        {
            // A null or empty string leaves buff null rather than an empty array, and that null is
            // what Send receives.
            byte[] buff = null;
            if (!string.IsNullOrEmpty(data))
            {
                buff = encode.GetBytes(data);
            }
            HttpWebRequesterSetting setting = new HttpWebRequesterSetting();
            // 20 * 1000 = 20,000, i.e. 20 seconds in the same millisecond unit the five-hour
            // timeouts below use.
            setting.Timeout = 20 * 1000;
            HttpWebRequester hwr = new HttpWebRequester(url, setting, proxy);
            // The reply bytes are decoded with the same encoding used for the request body, which
            // is UTF-8 unless the caller passes another.
            var recData = encode.GetString(hwr.Send(buff));
            return recData;
        }

        /// <summary>
        /// Byte-level counterpart of RequestUrl(string): no encoding step in either direction.
        /// </summary>
        public static byte[] RequestUrl(byte[] data)
        {
            return RequestUrl(NetParamsMgr.NetParams.Server, data, NetParamsMgr.WebProxyInfo);
        }

        /// <summary>
        /// Same 20-second setting as the string overloads; the reply bytes are returned untouched.
        /// </summary>
        public static byte[] RequestUrl(string url, byte[] data, WebProxyInfo proxy)
        {
            HttpWebRequesterSetting setting = new HttpWebRequesterSetting();
            setting.Timeout = 20 * 1000;
            HttpWebRequester hwr = new HttpWebRequester(url, setting, proxy);
            var recData = hwr.Send(data);
            return recData;
        }

        /// <summary>
        /// 请求URL,带formdata
        /// </summary>
        /// <param name="url"></param>
        /// <param name="formdata"></param>
        /// <param name="proxy"></param>
        /// <returns></returns>
        public static byte[] RequestUrl(string url, IEnumerable<KeyValuePair<string, string>> formdata, WebProxyInfo proxy)
        {
            // Hands the pairs to Send's key/value overload rather than a prebuilt body, so the
            // requester decides how they are encoded.
            HttpWebRequesterSetting setting = new HttpWebRequesterSetting();
            setting.Timeout = 20 * 1000;
            HttpWebRequester hwr = new HttpWebRequester(url, setting, proxy);
            var recData = hwr.Send(formdata);
            return recData;
        }

        #endregion

        #region 平台上传并执行Web服务通用方法

        /// <summary>
        /// 上传文件目录并执行平台
        /// </summary>
        /// <param name="serviceID"></param>
        /// <param name="formdata"></param>
        public static ReturnValue<System.Data.DataSet> UploadDirectory(string serviceID, IDictionary<string, string> formdata)
        {
            // Despite its name, it adds no file content: it posts only the string fields below as
            // a multipart form to UploadServer, then checks the platform's reply code.
            var result = new ReturnValue<System.Data.DataSet>();
            HttpWebRequesterSetting setting = new HttpWebRequesterSetting();
            // 300 * 60 * 1000 = 18,000,000 ms, i.e. 300 minutes.
            setting.Timeout = 300 * 60 * 1000; //5小时超时时间
            // Every platform call carries these two fields. requestJson is added only when
            // formdata is non-null, serialized by DataObject.GetJsonString.
            var http_paramDic = new Dictionary<string, string>
                                    {
                                        {"serviceName",serviceID},
                                        {"methodName","doService"}
                                    };
            if (formdata != null)
                http_paramDic.Add("requestJson", DataObject.GetJsonString(formdata));
            string recData = null;
            System.Data.DataSet dsResult = null;
            try
            {
                var hwr = new HttpWebRequester(NetParamsMgr.NetParams.UploadServer, setting, NetParamsMgr.WebProxyInfo); //上传服务器
                using (MultipartFormDataContent httpList = new MultipartFormDataContent())
                {
                    if (http_paramDic != null)
                    {
                        // Each pair becomes its own form part named by its key. StringContent
                        // encodes the value as UTF-8 by default.
                        foreach (KeyValuePair<string, string> item in http_paramDic)   //http_paramDic  为键值对集合
                        {
                            StringContent strC = new StringContent(item.Value);
                            httpList.Add(strC, item.Key);
                        }
                    }
                    // The reply is decoded as UTF-8 while the multipart content is still alive;
                    // the using block disposes it right after Send returns.
                    recData = Encoding.UTF8.GetString(hwr.Send(httpList)); //返回值
                }
                // Success is judged by RtnCode in the first row of the ROOT table. For example,
                // RtnCode "01" gives Success false, MessageCode "01" and Message taken from
                // RtnMsg. A reply with no ROOT table or no rows raises a non-Web exception that
                // escapes this method.
                dsResult = DataObject.GetObject(recData);
                if (dsResult.Tables["ROOT"].Rows[0]["RtnCode"].ToString() != "00")
                {
                    result.Success = false;
                    result.MessageCode = dsResult.Tables["ROOT"].Rows[0]["RtnCode"].ToString();
                    result.Message = dsResult.Tables["ROOT"].Rows[0]["RtnMsg"].ToString();
                    return result;
                }
            }
            catch (WebException ex)
            {
                result.Success = false;
                result.MessageCode = ex.Status.ToString();
                result.Message = GetWebExceptionMsg(ex);
                LoggerFactory.Create("exception").LogError("{0}{1}{2}", ex.Message, Environment.NewLine, ex.StackTrace);
                return result;
            }
            // Reached only when RtnCode was "00". The whole parsed DataSet, ROOT table included,
            // is returned to the caller.
            result.Success = true;
            result.Data = dsResult;
            return result;
        }

        /// <summary>
        /// 上传文件并执行平台
        /// </summary>
        /// <param name="serviceID"></param>
        /// <param name="filePath"></param>
        /// <param name="formdata"></param>
        public static ReturnValue<System.Data.DataSet> UploadFile(string serviceID, string filePath, IDictionary<string, string> formdata = null)
        {
            // Same field set and reply check as UploadDirectory, but the file at filePath goes
            // through hwr.Upload together with the fields.
            var result = new ReturnValue<System.Data.DataSet>();

            var http_paramDic = new Dictionary<string, string>
                                    {
                                        {"serviceName",serviceID},
                                        {"methodName","doService"}
                                    };
            if (formdata != null)
                http_paramDic.Add("requestJson", DataObject.GetJsonString(formdata));

            HttpWebRequesterSetting setting = new HttpWebRequesterSetting();
            setting.Timeout = 300 * 60 * 1000; //5小时超时时间
            string recData = null;
            System.Data.DataSet dsResult = null;
            try
            {
                var hwr = new HttpWebRequester(NetParamsMgr.NetParams.UploadServer, setting, NetParamsMgr.WebProxyInfo); //上传服务器
                // The single path is wrapped in an array because Upload takes a list of files.
                recData = Encoding.UTF8.GetString(hwr.Upload(new string[] { filePath }, http_paramDic));
                dsResult = DataObject.GetObject(recData);
                if (dsResult.Tables["ROOT"].Rows[0]["RtnCode"].ToString() != "00")
                {
                    result.Success = false;
                    result.MessageCode = dsResult.Tables["ROOT"].Rows[0]["RtnCode"].ToString();
                    result.Message = dsResult.Tables["ROOT"].Rows[0]["RtnMsg"].ToString();
                    return result;
                }
            }
            catch (WebException ex)
            {
                result.Success = false;
                result.MessageCode = ex.Status.ToString();
                result.Message = GetWebExceptionMsg(ex);
                LoggerFactory.Create("exception").LogError("{0}{1}{2}", ex.Message, Environment.NewLine, ex.StackTrace);
                return result;
            }
            result.Success = true;
            result.Data = dsResult;
            return result;
        }
        /// <summary>
        /// 从平台下载文件
        /// </summary>
        /// <param name="serviceID"></param>
        /// <param name="filePath"></param>
        /// <param name="formdata"></param>
        /// <returns></returns>
        public static ReturnValue DownloadFile(string serviceID, string filePath, IDictionary<string, string> formdata = null)
        {
            // Uses the regular download server; DownloadUpgradeFile differs only in using
            // UpgradeDownloadServer.
            return DownloadFile(serviceID, filePath, NetParamsMgr.NetParams.DownloadServer, formdata);
        }
        /// <summary>
        /// 从平台升级路径下载文件
        /// </summary>
        /// <param name="serviceID"></param>
        /// <param name="filePath"></param>
        /// <param name="formdata"></param>
        /// <returns></returns>
        public static ReturnValue DownloadUpgradeFile(string serviceID, string filePath, IDictionary<string, string> formdata = null)
        {
            return DownloadFile(serviceID, filePath, NetParamsMgr.NetParams.UpgradeDownloadServer, formdata);
        }
        /// <summary>
        /// Unlike the upload methods, no reply code is parsed: Success is true whenever Download
        /// returns without throwing a WebException.
        /// </summary>
        private static ReturnValue DownloadFile(string serviceID, string filePath, string url, IDictionary<string, string> formdata = null)
        {
            var result = new ReturnValue();
            var http_paramDic = new Dictionary<string, string>
                                    {
                                        {"serviceName",serviceID},
                                        {"methodName","doService"}
                                    };
            if (formdata != null)
                http_paramDic.Add("requestJson", DataObject.GetJsonString(formdata));
            HttpWebRequesterSetting setting = new HttpWebRequesterSetting();
            setting.Timeout = 300 * 60 * 1000; //5小时超时时间
            try
            {
                var hwr = new HttpWebRequester(url, setting, NetParamsMgr.WebProxyInfo);
                hwr.Download(filePath, http_paramDic);
            }
            catch (WebException ex)
            {
                result.Success = false;
                result.MessageCode = ex.Status.ToString();
                result.Message = GetWebExceptionMsg(ex);
                LoggerFactory.Create("exception").LogError("{0}{1}{2}", ex.Message, Environment.NewLine, ex.StackTrace);
                return result;
            }
            result.Success = true;
            return result;
        }


        /// <summary>
        /// 发送数据包
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="serviceID"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public static ReturnValue<T> SendPacket<T>(string serviceID, object param = null, string serverUrl = null)
        {
            if (string.IsNullOrWhiteSpace(serverUrl))
            {
                if (string.IsNullOrWhiteSpace(NetParamsMgr.NetParams.Server))
                {
                    // With no server anywhere, it fails at once with a prompt to configure the
                    // network settings, and no request is made.
                    return new ReturnValue<T>() { Success = false, Message = "请先在网络设置中配置服务器信息！" };
                }
                serverUrl = NetParamsMgr.NetParams.Server;
            }
            return PacketHelper.SendPacket<T>(serverUrl, NetParamsMgr.WebProxyInfo, serviceID, param);
        }
        #endregion

        #region 网络连接测试

        /// <summary>
        /// 网络连接测试
        /// </summary>
        public static bool TestNetwork()
        {
            return TestNetwork(NetParamsMgr.NetParams.Server, NetParamsMgr.WebProxyInfo);
        }

        /// <summary>
        /// 网络连接测试
        /// </summary>
        /// <param name="url"></param>
        /// <param name="proxy"></param>
        /// <returns></returns>
        public static bool TestNetwork(string url, WebProxyInfo proxy)
        {
            // A blank URL counts as no network without sending anything. Otherwise the result is
            // the Success flag of a parameterless SERVICEID_TESTNETWORK packet.
            if (string.IsNullOrWhiteSpace(url))
            {
                return false;
            }
            return PacketHelper.SendPacket<object>(url, proxy, Constant.SERVICEID_TESTNETWORK).Success;
        }

        /// <summary>
        /// Doubles every single quote for embedding in a quoted SQL literal, e.g. it's becomes
        /// it''s. A null sql throws.
        /// </summary>
        public static string SQLEncode(string sql)
        {
            return sql.Replace("'", "''");
        }

        #endregion

        #region 将DataTable按每个批次元素数分批

        /// <summary>
        /// 将DataTable按每个批次元素数分批
        /// </summary>
        /// <param name="dtData">需要分批的表</param>
        /// <param name="rowsNum">每批元素的数量</param>
        /// <returns>分批的数量</returns>
        public static IList<System.Data.DataTable> ListData(System.Data.DataTable dtData, int rowsNum)
        {
            // i is the ceiling of Count / rowsNum. With 25 rows and rowsNum 10, i = 2 and j = 5,
            // so i becomes 3: batches hold rows 0–9, 10–19 and 20–24. A rowsNum of 0 throws
            // DivideByZeroException.
            var listData = new List<System.Data.DataTable>();
            int i = dtData.Rows.Count / rowsNum;
            int j = dtData.Rows.Count % rowsNum;
            if (j != 0)
            {
                i++;
            }

            // A single batch returns the caller's own table instance, not a copy. Zero rows give i
            // = 0 and an empty list.
            if (i == 1)
            {
                listData.Add(dtData);
            }
            else//多次执行
            {
                for (int k = 0; k < i; k++)
                {
                    // Clone copies only the schema, so each batch starts empty with matching
                    // columns before ImportRow copies values and row state.
                    System.Data.DataTable dtbak = dtData.Clone();
                    dtbak.Clear();
                    if (k != i - 1)        //不等于最后一批
                    {
                        for (int c = (k * rowsNum); c < ((k + 1) * rowsNum); c++)
                        {
                            dtbak.ImportRow(dtData.Rows[c]);
                        }
                    }
                    else  //等于最后一批
                    {
                        // The last batch runs to Rows.Count instead of a full rowsNum, picking up
                        // the remainder. With 20 rows and rowsNum 10 it is simply the second full
                        // batch.
                        for (int c = (k * rowsNum); c < dtData.Rows.Count; c++)
                        {
                            dtbak.ImportRow(dtData.Rows[c]);
                        }
                    }
                    listData.Add(dtbak);
                }
            }

            return listData;
        }
        #endregion


        #region WebException获取错误信息
        /// <summary>
        /// Gives fixed texts for connect failure, timeout and HTTP 404. Any other protocol error,
        /// and every other status, falls back to ex.Message.
        /// </summary>
        private static string GetWebExceptionMsg(WebException ex)
        {
            string message = string.Empty;
            switch (ex.Status)
            {
                case WebExceptionStatus.ConnectFailure: message = "无法连接到远程服务器"; break;
                case WebExceptionStatus.Timeout: message = "连接超时，请稍后重试"; break;
                case WebExceptionStatus.ProtocolError:
                    // Response is null when the request never got an HTTP reply, so the as-cast
                    // plus null check keeps that case on the ex.Message path.
                    HttpWebResponse response2 = ex.Response as HttpWebResponse;
                    if (response2 != null && response2.StatusCode == HttpStatusCode.NotFound) //错误:404
                    {
                        message = "远程服务器返回错误: (404) 未找到";
                    }
                    else
                    {
                        message = ex.Message;
                    }
                    break;
                default: message = ex.Message; break;
            }
            return message;
        }

        #endregion
    }

}
