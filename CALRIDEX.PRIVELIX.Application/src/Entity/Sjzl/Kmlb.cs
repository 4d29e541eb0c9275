/*
 * Holds one account category as a code and name pair.
 */
namespace CALRIDEX.PRIVELIX.Application.Entity.Sjzl
{
    /// <summary>
    /// 科目类别
    /// </summary>
    public class Kmlb
    {
        public string Kmlb_DM { get; set; }
        public string Kmlb_MC { get; set; }
    }
}
