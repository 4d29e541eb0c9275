/*
 * A plain property bag with six string properties and one int, JC; it raises no change
 * notifications and holds no logic.
 */
using AutoMapper;
using CALRIDEX.PRIRORIO.Core.Domain;

namespace CALRIDEX.PRIVELIX.Application.Entity.FileMgr
{
    public class Directoryxx
    {
        public string DIR { get; set; }
        public string PATH { get; set; }
        public string TYPE { get; set; }
        /// <summary>
        /// TIME is a string, so no date parsing or ordering happens here.
        /// </summary>
        public string TIME { get; set; }
        public string FATHER { get; set; }
        public int JC { get; set; }
        public string QYBZ { get; set; }
    }
}
