/*
 * Pairs a person's name with a type string, with no notification or validation.
 */
using System;

namespace CALRIDEX.PRIVELIX.Application.Entity.UnionModification
{
    /// <summary>
    /// 某种类型的人员姓名
    /// </summary>
    public class PersonInfo
    {
        public string Name { get; set; }

        public string Type { get; set; }
    }
}
