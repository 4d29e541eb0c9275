using System.Collections.Generic;
using CALRIDEX.PRIRORIO.Core.Domain;
namespace CALRIDEX.PRIVELIX.Application.Entity.Sjzl
{
    /// <summary>
    /// 企业科目
    /// </summary>
    public class Qykm
    {
        public Qykm()
        {
            Items = new List<Qykm>();
        }
        /// <summary>
        /// 科目代码
        /// </summary>
        public string Kmdm { get; set; }
        /// <summary>
        /// 科目名称
        /// </summary>
        public string Kmmc { get; set; }
        /// <summary>
        /// 科目全称
        /// </summary>
        public string Kmqc { get; set; }
        /// <summary>
        /// 科目类别AQ科目，RX日常科目
        /// </summary>
        public string Kmlb { get; set; }
        /// <summary>
        /// 科目性质:科目性质
        /// </summary>
        public string Kmxz { get; set; }
        /// <summary>
        /// 科目级次
        /// </summary>
        public string Kmjc { get; set; }
        /// <summary>
        /// 上级科目代码
        /// </summary>
        public string Sjkmdm { get; set; }
        /// <summary>
        /// 末级标志:末级 0，非末级 1
        /// </summary>
        public string Mjbz { get; set; }
        public List<Qykm> Items { get; set; }
    }
}
