namespace CALRIDEX.PRIVELIX.Application.Entity.Sys
{
    /// <summary>
    /// 错误日志对象
    /// </summary>
    public class ErrorInfo
    {
        /// <summary>
        /// 错误信息
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// 错误详情
        /// </summary>
        public string Detail { get; set; }
    }
}
