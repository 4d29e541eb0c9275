using System;
using System.Collections.Generic;
using CALRIDEX.PRIRORIO.Core.Domain;
using System.Windows;
namespace CALRIDEX.PRIVELIX.Application.Entity.Sjzl
{
    /// <summary>
    /// 科目对应规则中的词汇对象
    /// </summary>
    public class PatternInfo
    {
        /// <summary>
        /// 词汇类型 0括号，1操作数，2 数值，3 字符串 ，4 变量**编码，5变量**名称
        /// </summary>
        public int Type { get; set; }

        /// <summary>
        /// 词汇字符串
        /// </summary>
        public string Pattern { get; set; }

        /// <summary>
        /// 判断是否包含且不包含
        /// </summary>
        public bool IsAnd { get; set; }

        /// <summary>
        /// 变量的值集合
        /// </summary>
        public List<string> Values { get; set; }

       
    }
}
