/*
 * Groups the per-table preparer and reviewer records with a list of typed person names.
 */
using System.Collections.Generic;

namespace CALRIDEX.PRIVELIX.Application.Entity.UnionModification
{
    /// <summary>
    /// 多个表的制表和复核人存储对象
    /// </summary>
    public class ResultInfo
    {
        public ResultInfo()
        {
            // Both lists start empty, so callers can add to them without a null check.
            this.PaperList = new List<PaperPersonInfo>();
            this.PersonList = new List<PersonInfo>();
        }

        public List<PaperPersonInfo> PaperList { get; set; }

        public List<PersonInfo> PersonList { get; set; }
    }
}
