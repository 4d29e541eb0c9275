/*
 * A node of an auxiliary item tree, holding a code, a name, a Sj_Fzxm_Dm value and child nodes,
 * with no notification or validation.
 */
using CALRIDEX.PRIRORIO.Core.Domain;
using MvvmValidation;
using System;
using System.Linq.Expressions;
using System.Windows.Threading;
using System.Collections.Generic;

namespace CALRIDEX.PRIVELIX.Application.Entity.Sjzl
{
    /// <summary>
    /// 核算项目
    /// </summary>
    public class Fzxm
    {
        public Fzxm()
        {
            // Items starts empty, so children can be added without a null check.
            Items = new List<Fzxm>();
        }
        public String FzxmDm { get; set; }
        public String FzxmMc { get; set; }
        public String Sj_Fzxm_Dm { get; set; }
        public List<Fzxm> Items { get; set; }
    }
}
