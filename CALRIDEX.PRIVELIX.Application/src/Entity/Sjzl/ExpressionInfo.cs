using System.Collections.Generic;
using CALRIDEX.PRIRORIO.Core.Domain;

namespace CALRIDEX.PRIVELIX.Application.Entity.Sjzl
{
    /// <summary>
    /// 科目对应规则中的表达式对象
    /// </summary>
    public class ExpressionInfo
    {
       
        public ExpressionInfo()
        {
            Patterns = new List<PatternInfo>();
        }

        /// <summary>
        /// 规则原始字符串
        /// </summary>
        public string Line { get; set; }

        /// <summary>
        /// 词汇对象集合
        /// </summary>
        public List<PatternInfo> Patterns { get; set; }

        /// <summary>
        /// 被引用颜色
        /// </summary>
        public string Color { get; set; }

        /// <summary>
        /// 被引用透明度 
        /// </summary>
        public double Opacity { get; set; }

        /// <summary>
        /// 判断是否包含且不包含
        /// </summary>
        public bool IsAnd { get; set; }
    }
}
