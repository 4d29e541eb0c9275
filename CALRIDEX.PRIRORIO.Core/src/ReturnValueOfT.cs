namespace CALRIDEX.PRIRORIO.Core
{
    /// <summary>
    /// 服務回傳格式結構
    /// </summary>
    /// <typeparam name="T">回傳資料類型</typeparam>
    public class ReturnValue<T>
    {
        /// <summary>
        /// 是否成功
        /// </summary>
        public bool Success { get; set; }

        /// <summary>
        /// 訊息
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// 訊息代碼
        /// </summary>
        public string MessageCode { get; set; }

        /// <summary>
        /// 回傳資料
        /// </summary>
        public T Data { get; set; }
    }
}
