using MvvmValidation;
using System.Linq.Expressions;
using CALRIDEX.PRIRORIO.Core.Domain;

namespace CALRIDEX.PRIVELIX.Application.Entity.Project
{
    /// <summary>
    /// Code-list row. Every field is a string, so any flag values here are compared as text, not as
    /// booleans.
    /// </summary>
    public class DMCommon : CALRIDEX.PRIRORIO.Core.Domain.Entity
    {
        /// <summary>
        /// 代码
        /// </summary>
        public string DM { get; set; }

        /// <summary>
        /// 名称
        /// </summary>
        public string MC { get; set; }

        /// <summary>
        /// 下一标志
        /// </summary>
        public string XYBZ { get; set; }

        /// <summary>
        /// 有效标志
        /// </summary>
        public string YXBZ { get; set; }

        /// <summary>
        /// 类型
        /// </summary>
        public string LX { get; set; }
    }
}
