// Stands in for the business server: the HTTP side (packet envelope, form uploads and downloads).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using System.Xml.Serialization;
using CALRIDEX.PRIRORIO.Core.Packet;
using Newtonsoft.Json;

namespace CALRIDEX.Server
{
    /// <summary>
    /// HttpListener on 127.0.0.1. A POST to /upload or /download is a form transfer, a GET under
    /// /work/privelix/jzbg/ is the review report page, anything else is a packet envelope.
    /// Requests are served one at a time, so the store needs no locking.
    /// </summary>
    public class StandInServer
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly Services services;
        private Thread thread;

        public StandInServer(int port, string dataDir, string seedDir)
        {
            Port = port;
            Store = new Store(dataDir, seedDir);
            services = new Services(Store);
            listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
        }

        public int Port { get; private set; }

        public Store Store { get; private set; }

        public void Start()
        {
            listener.Start();
            thread = new Thread(Serve) { IsBackground = true };
            thread.Start();
        }

        public void Stop()
        {
            listener.Close();
            thread.Join(5000);
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    Handle(context);
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine(ex);
                    Answer(context.Response, 500, Encoding.UTF8.GetBytes(ex.Message), "text/plain");
                }
            }
        }

        private void Handle(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string path = request.Url.AbsolutePath.TrimEnd('/');
            byte[] body;
            using (var ms = new MemoryStream())
            {
                request.InputStream.CopyTo(ms);
                body = ms.ToArray();
            }
            if (path.EndsWith("/upload", StringComparison.OrdinalIgnoreCase) || path.EndsWith("/download", StringComparison.OrdinalIgnoreCase))
            {
                var fields = new Dictionary<string, string>();
                var files = new List<byte[]>();
                ReadForm(request, body, fields, files);
                string name;
                fields.TryGetValue("serviceName", out name);
                string json;
                var args = fields.TryGetValue("requestJson", out json) && !string.IsNullOrEmpty(json)
                    ? new Rec(JsonConvert.DeserializeObject<Dictionary<string, string>>(json))
                    : new Rec();
                if (path.EndsWith("/upload", StringComparison.OrdinalIgnoreCase))
                {
                    XElement reply = services.Upload(name ?? string.Empty, args, files);
                    Answer(context.Response, 200, Encoding.UTF8.GetBytes(reply.ToString(SaveOptions.DisableFormatting)), "text/xml; charset=utf-8");
                }
                else
                {
                    string file = services.Download(name ?? string.Empty, args);
                    if (file == null || !File.Exists(file))
                    {
                        Answer(context.Response, 404, Encoding.UTF8.GetBytes("not found"), "text/plain");
                    }
                    else
                    {
                        Answer(context.Response, 200, File.ReadAllBytes(file), "application/octet-stream");
                    }
                }
            }
            else if (request.HttpMethod == "GET" && path.IndexOf("/jzbg/", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                string page = services.ReportPage(request.QueryString["xmbm"] ?? string.Empty);
                Answer(context.Response, 200, Encoding.UTF8.GetBytes(page), "text/html; charset=utf-8");
            }
            else
            {
                Answer(context.Response, 200, Packet(body), "text/xml; charset=utf-8");
            }
        }

        /// <summary>
        /// Undoes the envelope's control steps in reverse on each sub-package, runs the service,
        /// and answers with the same steps applied forward to the business reply.
        /// </summary>
        private byte[] Packet(byte[] body)
        {
            var serializer = new XmlSerializer(typeof(tiripPackageType));
            var request = (tiripPackageType)serializer.Deserialize(new StringReader(Encoding.GetEncoding("gb2312").GetString(body)));
            string serviceId = request.identity.serviceId;
            controlType[] steps = request.contentControl ?? new controlType[0];
            XElement reply = null;
            foreach (subPackageType subPackage in request.businessContent ?? new subPackageType[0])
            {
                object content = subPackage.content;
                for (int i = steps.Length - 1; i >= 0; i--)
                {
                    content = Encoder(steps[i]).Decode(content);
                }
                string text = Encoding.UTF8.GetString((byte[])content).TrimStart('\uFEFF');
                reply = services.Run(serviceId, XElement.Parse(text));
            }
            if (reply == null)
            {
                reply = Services.Fail("99", "报文没有业务内容");
            }
            object output = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?>" + reply.ToString(SaveOptions.DisableFormatting));
            foreach (controlType step in steps)
            {
                output = Encoder(step).Encode(output);
            }
            var answer = new tiripPackageType
            {
                version = request.version,
                identity = request.identity,
                routerSession = request.routerSession,
                contentControl = request.contentControl,
                businessContent = new[] { new subPackageType { id = 1, content = output.ToString() } },
                returnState = new returnStateType { returnCode = "00000000", returnMessage = string.Empty }
            };
            using (var ms = new MemoryStream())
            {
                serializer.Serialize(ms, answer);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// The encoder class a control names, looked up in the packet library beside OrgPackSrv.
        /// </summary>
        private static IParsEncode Encoder(controlType control)
        {
            string typeName = control.implclass.Substring(control.implclass.IndexOf(':') + 1);
            Type type = typeof(OrgPackSrv).Assembly.GetType(typeName, true);
            return (IParsEncode)Activator.CreateInstance(type);
        }

        private static void Answer(HttpListenerResponse response, int status, byte[] bytes, string contentType)
        {
            try
            {
                response.StatusCode = status;
                response.ContentType = contentType;
                response.ContentLength64 = bytes.Length;
                response.OutputStream.Write(bytes, 0, bytes.Length);
                response.Close();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Fields and file contents of a multipart form, or fields of a URL-encoded form.
        /// </summary>
        private static void ReadForm(HttpListenerRequest request, byte[] body, Dictionary<string, string> fields, List<byte[]> files)
        {
            string contentType = request.ContentType ?? string.Empty;
            int b = contentType.IndexOf("boundary=", StringComparison.OrdinalIgnoreCase);
            if (b < 0)
            {
                foreach (string pair in Encoding.UTF8.GetString(body).Split('&').Where(p => p.Length > 0))
                {
                    string[] kv = pair.Split(new[] { '=' }, 2);
                    fields[WebUtility.UrlDecode(kv[0])] = kv.Length > 1 ? WebUtility.UrlDecode(kv[1]) : string.Empty;
                }
                return;
            }
            string boundary = contentType.Substring(b + 9).Split(';')[0].Trim().Trim('"');
            // Latin-1 keeps one char per byte, so part offsets are byte offsets.
            string raw = Encoding.GetEncoding(28591).GetString(body);
            string[] parts = raw.Split(new[] { "--" + boundary }, StringSplitOptions.None);
            foreach (string part in parts.Skip(1))
            {
                int headerEnd = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                if (headerEnd < 0)
                {
                    continue;
                }
                string headers = part.Substring(0, headerEnd);
                string value = part.Substring(headerEnd + 4);
                if (value.EndsWith("\r\n", StringComparison.Ordinal))
                {
                    value = value.Substring(0, value.Length - 2);
                }
                byte[] bytes = Encoding.GetEncoding(28591).GetBytes(value);
                string name = HeaderParam(headers, "name");
                if (HeaderParam(headers, "filename") != null)
                {
                    files.Add(bytes);
                }
                else if (name != null)
                {
                    fields[name] = Encoding.UTF8.GetString(bytes);
                }
            }
        }

        private static string HeaderParam(string headers, string name)
        {
            foreach (string item in headers.Split(';', '\r', '\n').Select(s => s.Trim()))
            {
                if (item.StartsWith(name + "=", StringComparison.OrdinalIgnoreCase))
                {
                    return Encoding.UTF8.GetString(Encoding.GetEncoding(28591).GetBytes(item.Substring(name.Length + 1).Trim('"')));
                }
            }
            return null;
        }
    }
}
