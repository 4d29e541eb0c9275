/*
 * Holds one report record: Jznd, a code, a name and raw bytes in CReportBlob.
 */
namespace CALRIDEX.PRIRORIO.CELL.Entities
{
    public class FtbUsModalReport
    {
        public int Jznd { get; set; }
        public string CRepCode { get; set; }
        public string CRepName { get; set; }
        public byte[] CReportBlob { get; set; }
    }
}
