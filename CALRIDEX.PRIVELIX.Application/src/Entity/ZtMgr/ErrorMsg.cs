/*
 * Carries a numeric error type and its message text, nothing more.
 */
namespace CALRIDEX.PRIVELIX.Application.Entity.ZtMgr
{
    /// <summary>
    /// 日志信息
    /// </summary>
    public class ErrorMsg
    {
        public int ErrorType { get; set; }

        public string Msg { get; set; }
    }
}
