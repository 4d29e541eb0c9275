namespace CALRIDEX.PRIVELIX.Application.Entity.Sys
{
    /// <summary>
    /// 升级信息
    /// </summary>
    public class UpgradeInfo
    {
        /// <summary>
        /// 补丁编码
        /// </summary>
        public string CPBM { get; set; }

        /// <summary>
        /// 补丁名称
        /// </summary>
        public string CPMC { get; set; }

        /// <summary>
        /// 版本号
        /// </summary>
        public string BBH { get; set; }

        /// <summary>
        /// 升级描述
        /// </summary>
        public string SM { get; set; }

        /// <summary>
        /// 是否升级
        /// </summary>
        public string IS_UP { get; set; }

        /// <summary>
        /// 补丁链接
        /// </summary>
        public string LINK { get; set; }

        /// <summary>
        /// md5
        /// </summary>
        public string MD5 { get; set; }

        /// <summary>
        /// 补丁大小
        /// </summary>
        public string SIZE { get; set; }
    }
}
