namespace CALRIDEX.PRIRORIO.Core
{
    /// <summary>
    /// 服務回傳格式結構
    /// </summary>
    public class ReturnValue : ReturnValue<object>
    {
        /// <summary>
        /// 服務回傳格式?構
        /// </summary>
        public ReturnValue() : base() { }
    }
}
