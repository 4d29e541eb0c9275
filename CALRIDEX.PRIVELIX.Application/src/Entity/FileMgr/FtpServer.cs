/*
 * Six string properties (dzbm, ip, port, yhm, mm, root), with the port held as text; there is no
 * logic or validation.
 */
using AutoMapper;
using CALRIDEX.PRIRORIO.Core.Domain;

namespace CALRIDEX.PRIVELIX.Application.Entity.FileMgr
{
    public class FtpServer
    {
        public string dzbm { get; set; }
        public string ip { get; set; }
        public string port { get; set; }
        public string yhm { get; set; }
        public string mm { get; set; }
        public string root { get; set; }
    }
}
