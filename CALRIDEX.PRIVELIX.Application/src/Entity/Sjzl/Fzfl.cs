/*
 * Pairs an auxiliary category name with an item code, as plain properties with no notification or
 * validation.
 */
using CALRIDEX.PRIRORIO.Core.Domain;
using MvvmValidation;
using System;
using System.Linq.Expressions;
using System.Windows.Threading;

namespace CALRIDEX.PRIVELIX.Application.Entity.Sjzl
{
    /// <summary>
    /// 辅助核算类别数据（核算类型）
    /// </summary>
    public class Fzfl
    {
        public String FzflMc { get; set; }
        public String FzxmDm { get; set; }
    }
}
