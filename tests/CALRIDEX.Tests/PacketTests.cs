/*
 * Builds request envelopes with OrgPackSrv.BuiTirPack and reads them back with XmlSerializer, then
 * undoes their content steps to compare against PacketHelper.GenPacket's plaintext. The Reply
 * helper reuses a request envelope and swaps in a return state, which drives
 * OrgPackSrv.ProceByReturnTirPack through both of its failure sources. The transport test answers
 * one request with 404 from a local HttpListener and points a second call at an unused port. It
 * checks that PacketHelper.SendPacket reports both as failed ReturnValues with a status code and
 * message.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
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
    /// Envelope build and parse (OrgPackSrv, PacketHelper) with the steps of packet.config, and the
    /// failures a reply or the transport can bring (the successful round trips are in ServerTests);
    /// service PRIVELIX_XT_06 is the program's GetKHXXPO (Hashtable in, DataSet out).
    /// </summary>
    public class PacketTests
    {
        /// <summary>
        /// Shared by every test and by Reply, so every envelope here goes through the steps
        /// packet.config gives this one service.
        /// </summary>
        private const string ServiceId = "PRIVELIX_XT_06";

        [Fact]
        public void RequestDecodesThroughConfiguredStepsInReverseToRootXml()
        {
            // KHMC holds XML-special characters and non-ASCII text, so the round trip checks that
            // escaping and encoding survive every step.
            Hashtable param = new Hashtable { { "KHBM", "K001" }, { "KHMC", "甲公司<&>" } };

            ReturnValue<byte[]> packet = OrgPackSrv.BuiTirPack(ServiceId, param);

            Assert.True(packet.Success);
            // Only the envelope is read as gb2312 here; the business content inside is read as
            // UTF-8 further down, after the steps are undone.
            string text = Encoding.GetEncoding("gb2312").GetString(packet.Data);
            Assert.StartsWith("<tiripPackage version=\"1.0\" xmlns=\"http://www.chinatax.gov.cn/dataspec\">", text);
            tiripPackageType envelope = Read(packet.Data);
            Assert.Equal(ServiceId, envelope.identity.serviceId);
            // The steps are listed gzip then base64, so Decode must apply base64 first and gzip
            // second.
            Assert.Equal(new[] { "gzip", "base64" }, envelope.contentControl.Select(c => c.id));
            byte[] plaintext = (byte[])Decode(envelope.contentControl, envelope.businessContent.Single().content);
            // Equality with GenPacket's plaintext shows the configured steps are exactly
            // reversible, byte for byte.
            Assert.Equal(PacketHelper.GenPacket(ServiceId, param)[0].plaintext, plaintext);
            DataRow root = DataObject.GetObject(Encoding.UTF8.GetString(plaintext)).Tables["ROOT"].Rows[0];
            Assert.Equal("K001", root["KHBM"]);
            Assert.Equal("甲公司<&>", root["KHMC"]);
        }

        [Fact]
        public void ReplyWithABusinessOrEnvelopeCodeOtherThanSuccessFails()
        {
            // The envelope code is the success value "00000000" while the business RtnCode is
            // "99", so the failure comes from the business fields; MessageCode and Message are
            // taken from RtnCode and RtnMsg.
            ReturnValue result = OrgPackSrv.ProceByReturnTirPack(Reply("00000000", new Hashtable { { "RtnCode", "99" }, { "RtnMsg", "客户不存在" } }));

            Assert.False(result.Success);
            Assert.Equal("99", result.MessageCode);
            Assert.Equal("客户不存在", result.Message);

            // Here the business fields say "00", but the envelope code differs, so the envelope's
            // returnCode and returnMessage are what get reported.
            result = OrgPackSrv.ProceByReturnTirPack(Reply("10000001", new Hashtable { { "RtnCode", "00" }, { "RtnMsg", "" } }, "服务不可用"));

            Assert.False(result.Success);
            Assert.Equal("10000001", result.MessageCode);
            Assert.Equal("服务不可用", result.Message);
        }

        [Fact]
        public async Task TransportFailuresBecomeFailedResults()
        {
            string url = "http://127.0.0.1:" + ServerFixture.FreePort() + "/";
            using (HttpListener listener = new HttpListener())
            {
                listener.Prefixes.Add(url);
                listener.Start();
                // Serves exactly one request: GetContext blocks until SendPacket connects, so the
                // task is awaited only after the call returns.
                Task server = Task.Run(() =>
                {
                    HttpListenerContext context = listener.GetContext();
                    context.Response.StatusCode = 404;
                    context.Response.Close();
                });

                ReturnValue<DataSet> notFound = PacketHelper.SendPacket<DataSet>(url, null, ServiceId, new Hashtable());

                await server;
                Assert.False(notFound.Success);
                // The code is the transport status name and the message is the transport's error
                // text; neither is parsed from a reply body.
                Assert.Equal("ProtocolError", notFound.MessageCode);
                Assert.Equal("远程服务器返回错误: (404) 未找到", notFound.Message);
            }

            // A fresh free port with no listener, so the connection is refused before any HTTP
            // exchange and only the status code is checked.
            ReturnValue<DataSet> refused = PacketHelper.SendPacket<DataSet>("http://127.0.0.1:" + ServerFixture.FreePort() + "/", null, ServiceId, new Hashtable());

            Assert.False(refused.Success);
            Assert.Equal("ConnectFailure", refused.MessageCode);
        }

        private static tiripPackageType Read(byte[] data)
        {
            return (tiripPackageType)new XmlSerializer(typeof(tiripPackageType)).Deserialize(new MemoryStream(data));
        }

        /// <summary>Undoes the envelope's steps in reverse, as the receiving end does.</summary>
        private static object Decode(controlType[] steps, object content)
        {
            // Reversing the configured order mirrors the sender, which applied the steps first to
            // last.
            foreach (controlType step in steps.Reverse())
            {
                // implclass is "assembly:type"; GetType with throwOnError true makes a misnamed
                // class fail the test instead of returning null.
                string[] parts = step.implclass.Split(':');
                content = ((IParsEncode)Activator.CreateInstance(Assembly.Load(parts[0]).GetType(parts[1], true))).Decode(content);
            }
            return content;
        }

        /// <summary>
        /// A reply envelope as the platform sends it: the business fields under ROOT, run through the
        /// service's steps as a request's are, with the given return state.
        /// </summary>
        private static byte[] Reply(string returnCode, Hashtable business, string returnMessage = "")
        {
            // Going through the request builder means the business fields are already under ROOT
            // and already encoded by the service's steps; only the return state is replaced
            // afterwards.
            tiripPackageType reply = Read(OrgPackSrv.BuiTirPack(ServiceId, business).Data);
            reply.returnState = new returnStateType { returnCode = returnCode, returnMessage = returnMessage };
            MemoryStream ms = new MemoryStream();
            new XmlSerializer(typeof(tiripPackageType)).Serialize(ms, reply);
            return ms.ToArray();
        }
    }
}
