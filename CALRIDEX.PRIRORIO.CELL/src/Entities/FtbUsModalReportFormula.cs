/*
 * Plain settable record of one formula entry, carrying CRepCode, a page number and a row and
 * column position, alongside string fields for formula, hint, validity, error text, display
 * expression, range, Velocity and XMLPath.
 */
namespace CALRIDEX.PRIRORIO.CELL.Entities
{
    public class FtbUsModalReportFormula
    {
        public string BSave { get; set; }
        public string CFormula { get; set; }
        public string CHint { get; set; }
        public string CRepCode { get; set; }
        public string CShowExpr { get; set; }
        public string CValid { get; set; }
        public string CValidError { get; set; }
        /// <summary>
        /// ICol, IPageNumber and IRow read zero until assigned, while string fields read null.
        /// </summary>
        public int ICol { get; set; }
        public int IPageNumber { get; set; }
        public int IRow { get; set; }
        public string Range { get; set; }
        public string Velocity { get; set; }
        public string XMLPath { get; set; }
    }
}
