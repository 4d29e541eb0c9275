/*
 * Appends key/value pairs to a URL's query string and returns the resulting Uri, keeping any query
 * the URL already had.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace CALRIDEX.PRIRORIO.Core.Utility
{
    /// <summary>
    /// 金流商介接共用功能
    /// </summary>
    public static class Mis
    {
        /// <summary>
        /// 將網址及參數組合，產出 Uri
        /// </summary>
        /// <param name="url">原網址</param>
        /// <param name="queries">參數集合</param>
        /// <returns>帶有參數的 Uri</returns>
        public static Uri GetUri(string url, IEnumerable<KeyValuePair<string, string>> queries)
        {
            var builder = new UriBuilder(url);

            if (queries == null)
            {
                return builder.Uri;
            }

            var text = new StringBuilder();

            // Every pair is prefixed with "&", and keys and values are appended as given, with no
            // escaping.
            foreach (var item in queries)
            {
                text.Append("&");
                text.Append(item.Key);
                text.Append("=");
                text.Append(item.Value);
            }

            if (builder.Query != null && builder.Query.Length > 1)
            {
                builder.Query = builder.Query.Substring(1) + text.ToString();
            }
            else
            {
                if (text.Length > 0)
                {
                    // With no existing query, the leading "&" is removed, so b=2 alone gives
                    // "?b=2".
                    text.Remove(0, 1);
                }
                builder.Query = text.ToString();
            }


            return builder.Uri;
        }
    }
}
