/*
 * Plain settable record of one cell value, tied to a CRepCode and an IRow/ICol position, with
 * flag, validity, hint, BudOrder and Velocity strings.
 */
namespace CALRIDEX.PRIRORIO.CELL.Entities
{
    public class FtclCellData
    {
        public string BudOrder { get; set; }
        public string CFlag { get; set; }
        public string CValid { get; set; }
        public string CHint { get; set; }
        public string CRepCode { get; set; }
        public string CValue { get; set; }
        /// <summary>
        /// ICol and IRow read zero until assigned.
        /// </summary>
        public int ICol { get; set; }
        public int IRow { get; set; }
        public string Velocity { get; set; }
    }
}
