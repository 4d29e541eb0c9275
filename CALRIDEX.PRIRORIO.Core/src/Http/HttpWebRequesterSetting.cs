namespace CALRIDEX.PRIRORIO.Core.Http
{
    /// <summary>
    /// Http 請求設定
    /// </summary>
    public class HttpWebRequesterSetting
    {
        /// <summary>
        /// 逾時 (毫秒)
        /// </summary>
        public int Timeout { get; set; }

        /// <summary>
        /// Http 請求設定, 預設逾時 100 秒
        /// </summary>
        public HttpWebRequesterSetting()
        {
            Timeout = 100 * 1000;
        }
    }
}
