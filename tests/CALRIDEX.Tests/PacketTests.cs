using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Serialization;
using CALRIDEX.PRIRORIO.Core;
using CALRIDEX.PRIRORIO.Core.Packet;
using CALRIDEX.PRIVELIX.Seedwork.Packet;
using Xunit;

namespace CALRIDEX.Tests
{
    /// <summary>
    /// Envelope build and parse (OrgPackSrv, PacketHelper) with the steps of packet.config; service
    /// PRIVELIX_XT_06 is the program's GetKHXXPO (Hashtable in, DataSet out).
    /// </summary>
    public class PacketTests
    {
        private const string ServiceId = "PRIVELIX_XT_06";

        [Fact]
        public void RequestDecodesThroughConfiguredStepsInReverseToRootXml()
        {
            Hashtable param = new Hashtable { { "KHBM", "K001" }, { "KHMC", "甲公司<&>" } };

            ReturnValue<byte[]> packet = OrgPackSrv.BuiTirPack(ServiceId, param);

            Assert.True(packet.Success);
            string text = Encoding.GetEncoding("gb2312").GetString(packet.Data);
            Assert.StartsWith("<tiripPackage version=\"1.0\" xmlns=\"http://www.chinatax.gov.cn/dataspec\">", text);
            tiripPackageType envelope = Read(packet.Data);
            Assert.Equal(ServiceId, envelope.identity.serviceId);
            Assert.Equal(new[] { "gzip", "base64" }, envelope.contentControl.Select(c => c.id));
            byte[] plaintext = (byte[])Decode(envelope.contentControl, envelope.businessContent.Single().content);
            Assert.Equal(PacketHelper.GenPacket(ServiceId, param)[0].plaintext, plaintext);
            DataRow root = DataObject.GetObject(Encoding.UTF8.GetString(plaintext)).Tables["ROOT"].Rows[0];
            Assert.Equal("K001", root["KHBM"]);
            Assert.Equal("甲公司<&>", root["KHMC"]);
        }

        [Fact]
        public void ReplyIsDecodedAndHandedToTheUnboxClass()
        {
            ReturnValue result = OrgPackSrv.ProceByReturnTirPack(Reply("00000000", "<ROOT><RtnCode>00</RtnCode><RtnMsg>成功</RtnMsg><ITEM><KHBM>K001</KHBM></ITEM></ROOT>"));

            Assert.True(result.Success);
            Assert.Equal("K001", ((DataSet)result.Data).Tables["ITEM"].Rows[0]["KHBM"]);
        }

        [Fact]
        public void ReplyWithBusinessRtnCodeOtherThan00Fails()
        {
            ReturnValue result = OrgPackSrv.ProceByReturnTirPack(Reply("00000000", "<ROOT><RtnCode>99</RtnCode><RtnMsg>客户不存在</RtnMsg></ROOT>"));

            Assert.False(result.Success);
            Assert.Equal("99", result.MessageCode);
            Assert.Equal("客户不存在", result.Message);
        }

        [Fact]
        public void ReplyWithEnvelopeReturnCodeOtherThanZerosFails()
        {
            ReturnValue result = OrgPackSrv.ProceByReturnTirPack(Reply("10000001", "<ROOT><RtnCode>00</RtnCode><RtnMsg></RtnMsg></ROOT>", "服务不可用"));

            Assert.False(result.Success);
            Assert.Equal("10000001", result.MessageCode);
            Assert.Equal("服务不可用", result.Message);
        }

        [Fact]
        public async Task SendPacketPostsTheEnvelopeAndReturnsTheTypedResult()
        {
            using (HttpListener listener = Listen(out string url))
            {
                Task server = Task.Run(() =>
                {
                    HttpListenerContext context = listener.GetContext();
                    MemoryStream body = new MemoryStream();
                    context.Request.InputStream.CopyTo(body);
                    tiripPackageType request = Read(body.ToArray());
                    string xml = Encoding.UTF8.GetString((byte[])Decode(request.contentControl, request.businessContent[0].content));
                    string khbm = DataObject.GetObject(xml).Tables["ROOT"].Rows[0]["KHBM"].ToString();
                    byte[] reply = Reply("00000000", "<ROOT><RtnCode>00</RtnCode><RtnMsg></RtnMsg><ITEM><KHBM>" + khbm + "</KHBM></ITEM></ROOT>");
                    context.Response.OutputStream.Write(reply, 0, reply.Length);
                    context.Response.Close();
                });

                ReturnValue<DataSet> result = PacketHelper.SendPacket<DataSet>(url, null, ServiceId, new Hashtable { { "KHBM", "K042" } });

                await server;
                Assert.True(result.Success, result.Message);
                Assert.Equal("K042", result.Data.Tables["ITEM"].Rows[0]["KHBM"]);
            }
        }

        [Fact]
        public async Task TransportFailuresBecomeFailedResults()
        {
            using (HttpListener listener = Listen(out string url))
            {
                Task server = Task.Run(() =>
                {
                    HttpListenerContext context = listener.GetContext();
                    context.Response.StatusCode = 404;
                    context.Response.Close();
                });

                ReturnValue<DataSet> notFound = PacketHelper.SendPacket<DataSet>(url, null, ServiceId, new Hashtable());

                await server;
                Assert.False(notFound.Success);
                Assert.Equal("ProtocolError", notFound.MessageCode);
                Assert.Equal("远程服务器返回错误: (404) 未找到", notFound.Message);
            }

            ReturnValue<DataSet> refused = PacketHelper.SendPacket<DataSet>("http://127.0.0.1:" + FreePort() + "/", null, ServiceId, new Hashtable());

            Assert.False(refused.Success);
            Assert.Equal("ConnectFailure", refused.MessageCode);
        }

        private static tiripPackageType Read(byte[] data)
        {
            return (tiripPackageType)new XmlSerializer(typeof(tiripPackageType)).Deserialize(new MemoryStream(data));
        }

        private static IParsEncode Step(controlType control)
        {
            string[] parts = control.implclass.Split(':');
            return (IParsEncode)Activator.CreateInstance(Assembly.Load(parts[0]).GetType(parts[1], true));
        }

        private static object Decode(controlType[] steps, object content)
        {
            foreach (controlType step in steps.Reverse())
            {
                content = Step(step).Decode(content);
            }
            return content;
        }

        /// <summary>
        /// A reply envelope as the platform sends it: business XML run through the service's steps in order.
        /// </summary>
        private static byte[] Reply(string returnCode, string businessXml, string returnMessage = "")
        {
            controlType[] steps = Read(OrgPackSrv.BuiTirPack(ServiceId, new Hashtable()).Data).contentControl;
            object content = Encoding.UTF8.GetBytes(businessXml);
            foreach (controlType step in steps)
            {
                content = Step(step).Encode(content);
            }
            tiripPackageType reply = new tiripPackageType
            {
                version = "1.0",
                identity = new identityType { serviceId = ServiceId },
                contentControl = steps,
                returnState = new returnStateType { returnCode = returnCode, returnMessage = returnMessage },
                businessContent = new[] { new subPackageType { id = 1, content = (string)content } }
            };
            MemoryStream ms = new MemoryStream();
            new XmlSerializer(typeof(tiripPackageType)).Serialize(ms, reply);
            return ms.ToArray();
        }

        private static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private static HttpListener Listen(out string url)
        {
            url = "http://127.0.0.1:" + FreePort() + "/";
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            return listener;
        }
    }
}
