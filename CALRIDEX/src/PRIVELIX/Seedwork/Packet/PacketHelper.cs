/*
 * Wraps service calls in the packet layer. GenPacket turns a parameter into a UTF-8 XML
 * sub-package, and SendPacket builds the full package through OrgPackSrv, posts it over HTTP and
 * unpacks the reply. The two Process methods check a returned ROOT record. Each method reports
 * through a ReturnValue whose Success, MessageCode and Message carry the first failure met.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Net;
using System.Text;
using CALRIDEX.PRIRORIO.Core;
using CALRIDEX.PRIRORIO.Core.Http;
using CALRIDEX.PRIRORIO.Core.Logging;
using CALRIDEX.PRIRORIO.Core.Packet;

namespace CALRIDEX.PRIVELIX.Seedwork.Packet
{
    public static class PacketHelper
    {
        private const string PACKET_ENCODING_NAME = "UTF-8";

        public static List<subPackageType> GenPacket(string serviceID, object param, int subpacketID = 1, List<subPackageType> subPackets = null)
        {
            DataObject dataobj = new DataObject(param, Encoding.GetEncoding(PACKET_ENCODING_NAME), "ROOT");
            return GenPacket(serviceID, dataobj, subpacketID, subPackets);
        }

        public static List<subPackageType> GenPacket(string serviceID, IDictionary param, int subpacketID = 1, List<subPackageType> subPackets = null)
        {
            DataObject dataobj = new DataObject(param, Encoding.GetEncoding(PACKET_ENCODING_NAME), "ROOT", "ITEM");
            return GenPacket(serviceID, dataobj, subpacketID, subPackets);
        }

        /// <summary>
        /// Logs the XML, then appends one sub-package with the given id to subPackets and returns
        /// that same list, creating the list when it is null. Passing the result back with
        /// subpacketID 2 gives a list of two sub-packages with ids 1 and 2.
        /// </summary>
        private static List<subPackageType> GenPacket(string serviceID, DataObject dataobj, int subpacketID = 1, List<subPackageType> subPackets = null)
        {
            LoggerFactory.Create("packet").Debug("发送的报文（{0}）：{1}{2}", serviceID, Environment.NewLine, dataobj.Xml);
            if (subPackets == null)
            {
                subPackets = new List<subPackageType>();
            }
            subPackageType subPacket = new subPackageType();
            subPacket.id = subpacketID;
            subPacket.plaintext = dataobj.XmlBytes;
            subPackets.Add(subPacket);
            return subPackets;
        }

        /// <summary>
        /// Packaging failures return before any request is sent. Only WebException is turned into a
        /// result, with MessageCode set to the status name, for example Timeout; other exceptions
        /// propagate.
        /// </summary>
        public static ReturnValue<T> SendPacket<T>(string url, WebProxyInfo proxy, string serviceID, object param = null)
        {
            ReturnValue<T> result = new ReturnValue<T>();
            result.Success = true;
            ReturnValue<byte[]> packet = OrgPackSrv.BuiTirPack(serviceID, param);
            if (!packet.Success)
            {
                result.Success = false;
                result.MessageCode = packet.MessageCode;
                result.Message = packet.Message;
                return result;
            }
            byte[] responseData = null;
            try
            {
                HttpWebRequesterSetting setting = new HttpWebRequesterSetting();
                setting.Timeout = 60000;
                HttpWebRequester requester = new HttpWebRequester(url, setting, proxy);
                responseData = requester.Send(packet.Data);
            }
            catch (WebException ex)
            {
                result.Success = false;
                result.MessageCode = ex.Status.ToString();
                switch (ex.Status)
                {
                    case WebExceptionStatus.ConnectFailure:
                        result.Message = "无法连接到远程服务器";
                        break;
                    case WebExceptionStatus.Timeout:
                        result.Message = "连接超时，请稍后重试";
                        break;
                    case WebExceptionStatus.ProtocolError:
                        HttpWebResponse response = ex.Response as HttpWebResponse;
                        if (response != null && response.StatusCode == HttpStatusCode.NotFound)
                        {
                            result.Message = "远程服务器返回错误: (404) 未找到";
                        }
                        else
                        {
                            result.Message = ex.Message;
                        }
                        break;
                    default:
                        result.Message = ex.Message;
                        break;
                }
                return result;
            }
            ReturnValue returnValue = OrgPackSrv.ProceByReturnTirPack(responseData);
            if (!returnValue.Success)
            {
                result.Success = false;
                result.MessageCode = returnValue.MessageCode;
                result.Message = returnValue.Message;
                return result;
            }
            // The cast requires the reply's extra state to be a T; a null Data passes only when T
            // is a reference or nullable type.
            result.Data = (T)returnValue.Data;
            return result;
        }

        /// <summary>
        /// Decodes the reply as UTF-8, logs it and reads it through DataObject.GetObject. Success
        /// requires RtnCode in the first ROOT row to be "00"; otherwise that code and RtnMsg are
        /// returned. A reply without a ROOT table or row throws instead.
        /// </summary>
        public static ReturnValue<DataSet> ProcessReturnPacket(string serviceID, byte[] data)
        {
            ReturnValue<DataSet> result = new ReturnValue<DataSet>();
            result.Success = true;
            string xml = Encoding.GetEncoding(PACKET_ENCODING_NAME).GetString(data);
            LoggerFactory.Create("packet").Debug("收到的报文（{0}）：{1}{2}", serviceID, Environment.NewLine, xml);
            DataSet ds = DataObject.GetObject(xml);
            if (ds.Tables["ROOT"].Rows[0]["RtnCode"].ToString() != "00")
            {
                result.Success = false;
                result.MessageCode = ds.Tables["ROOT"].Rows[0]["RtnCode"].ToString();
                result.Message = ds.Tables["ROOT"].Rows[0]["RtnMsg"].ToString();
                return result;
            }
            result.Data = ds;
            return result;
        }

        /// <summary>
        /// Applies the same RtnCode check but returns the raw XML text instead of the DataSet.
        /// </summary>
        public static ReturnValue<string> SimpleProcessReturnPacket(string serviceID, byte[] data)
        {
            ReturnValue<string> result = new ReturnValue<string>();
            result.Success = true;
            string xml = Encoding.GetEncoding(PACKET_ENCODING_NAME).GetString(data);
            LoggerFactory.Create("packet").Debug("收到的报文（{0}）：{1}{2}", serviceID, Environment.NewLine, xml);
            DataSet ds = DataObject.GetObject(xml);
            if (ds.Tables["ROOT"].Rows[0]["RtnCode"].ToString() != "00")
            {
                result.Success = false;
                result.MessageCode = ds.Tables["ROOT"].Rows[0]["RtnCode"].ToString();
                result.Message = ds.Tables["ROOT"].Rows[0]["RtnMsg"].ToString();
                return result;
            }
            result.Data = xml;
            return result;
        }
    }
}
