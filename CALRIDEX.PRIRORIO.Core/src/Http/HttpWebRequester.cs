/*
 * Sends every call as one POST. The Send overloads and Upload turn their input into a content type
 * and a byte body for Post. Post uses CreateRequest and reads the whole response into memory.
 * Download shares CreateRequest but streams the response into a file. CreateRequest writes the
 * body before any response is requested and builds a proxy from WebProxyInfo for each request.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

namespace CALRIDEX.PRIRORIO.Core.Http
{
    /// <summary>
    /// Http 請求: every call is one POST to the url. Transport failures and HTTP error statuses
    /// surface as WebException (Status and, for HTTP errors, Response set).
    /// </summary>
    public class HttpWebRequester
    {
        private readonly string _url;
        /// <summary>
        /// Must not be null: CreateRequest reads its Timeout on every call.
        /// </summary>
        private readonly HttpWebRequesterSetting _setting;
        private readonly WebProxyInfo _proxy;

        /// <summary>
        /// Http 請求
        /// </summary>
        /// <param name="url">位址</param>
        /// <param name="setting">設定</param>
        /// <param name="proxy">代理, null 表示不使用代理</param>
        public HttpWebRequester(string url, HttpWebRequesterSetting setting, WebProxyInfo proxy)
        {
            _url = url;
            _setting = setting;
            _proxy = proxy;
        }

        /// <summary>
        /// 送出資料 (body = data; null 送出空 body), 回傳回應內容
        /// </summary>
        public byte[] Send(byte[] data)
        {
            // A null body is sent with ContentLength 0.
            return Post("application/octet-stream", data ?? new byte[0]);
        }

        /// <summary>
        /// 送出表單欄位 (application/x-www-form-urlencoded, UTF-8), 回傳回應內容
        /// </summary>
        public byte[] Send(IEnumerable<KeyValuePair<string, string>> formdata)
        {
            return Post("application/x-www-form-urlencoded", EncodeForm(formdata));
        }

        /// <summary>
        /// 送出 HttpContent (例如 MultipartFormDataContent), 回傳回應內容
        /// </summary>
        public byte[] Send(HttpContent content)
        {
            // The content is buffered synchronously. Its Content-Type header must be set; for
            // multipart content it carries the boundary the server uses to split the parts.
            byte[] body = content.ReadAsByteArrayAsync().Result;
            return Post(content.Headers.ContentType.ToString(), body);
        }

        /// <summary>
        /// 上傳檔案 (multipart/form-data: 欄位 + 每個檔案一個 "file" 部分), 回傳回應內容
        /// </summary>
        public byte[] Upload(string[] files, IEnumerable<KeyValuePair<string, string>> formdata)
        {
            // Disposing the multipart content after Send also disposes the parts added to it.
            using (MultipartFormDataContent content = new MultipartFormDataContent())
            {
                if (formdata != null)
                {
                    foreach (KeyValuePair<string, string> item in formdata)
                    {
                        // Null values are sent as empty strings; each key becomes the part name.
                        content.Add(new StringContent(item.Value ?? string.Empty, Encoding.UTF8), item.Key);
                    }
                }
                foreach (string file in files)
                {
                    // Each file is read fully into memory before sending; a missing file throws
                    // before anything is sent.
                    ByteArrayContent fileContent = new ByteArrayContent(File.ReadAllBytes(file));
                    fileContent.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                    // Backslashes become slashes so only the bare name is sent on any platform:
                    // "C:\data\a.txt" is sent as "a.txt".
                    content.Add(fileContent, "file", Path.GetFileName(file.Replace('\\', '/')));
                }
                return Send(content);
            }
        }

        /// <summary>
        /// 送出表單欄位並把回應內容存成檔案
        /// </summary>
        public void Download(string filePath, IEnumerable<KeyValuePair<string, string>> formdata)
        {
            // The form is encoded the same way as Send(formdata). File.Create replaces any
            // existing file at filePath.
            HttpWebRequest request = CreateRequest("application/x-www-form-urlencoded", EncodeForm(formdata));
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            using (Stream stream = response.GetResponseStream())
            using (FileStream file = File.Create(filePath))
            {
                stream.CopyTo(file);
            }
        }

        private byte[] Post(string contentType, byte[] body)
        {
            HttpWebRequest request = CreateRequest(contentType, body);
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            using (Stream stream = response.GetResponseStream())
            using (MemoryStream ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                return ms.ToArray();
            }
        }

        private HttpWebRequest CreateRequest(string contentType, byte[] body)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(_url);
            request.Method = "POST";
            // The same value bounds the wait for the response and each read or write on the
            // streams.
            request.Timeout = _setting.Timeout;
            request.ReadWriteTimeout = _setting.Timeout;
            request.ContentType = contentType;
            // A null proxy means the request goes out directly.
            request.Proxy = CreateProxy();
            // ContentLength is set before the request stream is opened, and the body is written
            // here, so the request is complete before GetResponse.
            request.ContentLength = body.Length;
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(body, 0, body.Length);
            }
            return request;
        }

        private IWebProxy CreateProxy()
        {
            // Missing or disabled proxy settings give a direct connection.
            if (_proxy == null || !_proxy.EnableProxy)
            {
                return null;
            }
            IWebProxy webProxy;
            switch (_proxy.ProxyType)
            {
                case ProxyType.Http:
                    // Http uses the configured Address; IE takes the system proxy settings. Any
                    // other ProxyType value returns null, and the credentials are ignored.
                    webProxy = new WebProxy(_proxy.Address);
                    break;
                case ProxyType.IE:
                    webProxy = WebRequest.GetSystemWebProxy();
                    break;
                default:
                    return null;
            }
            // Credentials are assigned only when given; otherwise the proxy keeps its default.
            if (_proxy.Credentials != null)
            {
                webProxy.Credentials = _proxy.Credentials;
            }
            return webProxy;
        }

        private static byte[] EncodeForm(IEnumerable<KeyValuePair<string, string>> formdata)
        {
            StringBuilder form = new StringBuilder();
            if (formdata != null)
            {
                foreach (KeyValuePair<string, string> item in formdata)
                {
                    // Pairs are joined with '&' and both sides are URL-encoded: ("a","1 2") and
                    // ("b",null) give "a=1+2&b=".
                    if (form.Length > 0)
                    {
                        form.Append('&');
                    }
                    form.Append(WebUtility.UrlEncode(item.Key)).Append('=').Append(WebUtility.UrlEncode(item.Value ?? string.Empty));
                }
            }
            // Null or empty form data gives a zero-length body.
            return Encoding.UTF8.GetBytes(form.ToString());
        }
    }
}
