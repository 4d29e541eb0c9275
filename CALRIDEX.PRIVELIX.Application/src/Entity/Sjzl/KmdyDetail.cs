namespace CALRIDEX.PRIVELIX.Application.Entity.Sjzl
{
    /// <summary>
    /// 科目对应查看助爸汇
    /// </summary>
    public class KmdyDetail
    {
        /// <summary>
        /// 显示
        /// </summary>
        public string DisplayXtkmDm { get; set; }
        /// <summary>
        /// 行社科目代码
        /// </summary>
        public string XtkmDm { get; set; }
        /// <summary>
        /// 行社科目名称
        /// </summary>
        public string XtkmMc { get; set; }
        /// <summary>
        /// 企业科目代码
        /// </summary>
        public string QykmDm { get; set; }
        /// <summary>
        /// 企业科目名称
        /// </summary>
        public string QykmMc { get; set; }
        /// <summary>
        /// 取消对应（操作文字）
        /// </summary>
        public string Qxdy { get; set; }
        /// <summary>
        /// 借贷方向（借/贷）
        /// </summary>
        public string Kmxz { get; set; }
    }
}
