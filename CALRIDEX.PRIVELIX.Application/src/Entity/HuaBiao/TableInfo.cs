/*
 * An entity with a string NumberType and a bool IsChange flag; neither property raises a change
 * notification.
 */
using CALRIDEX.PRIRORIO.Core.Domain;
namespace CALRIDEX.PRIVELIX.Application.Entity.HuaBiao
{
    /// <summary>
    /// 报表信息
    /// </summary>
    public class TableInfo : CALRIDEX.PRIRORIO.Core.Domain.Entity
    {
        public string NumberType { get; set; }
        public bool IsChange { get; set; }
    }
}
