/*
 * Sends pre-formed text under this object's ServiceID and only reports success or failure; it
 * exposes no result data.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CALRIDEX.PRIRORIO.Core;
using CALRIDEX.PRIRORIO.Core.Packet;
using System.Data;
using CALRIDEX.PRIVELIX.Seedwork.Packet;

namespace CALRIDEX.PRIVELIX.Application.BLL.Packet.CellControl
{
    public class SaveCellDataPO : DefaultSubPackBO
    {
        public override CALRIDEX.PRIRORIO.Core.Packet.subPackageType[] BDBox(object param)
        {
            // Unlike the other packets here, the body is not built by PacketHelper.GenPacket.
            // param.ToString() is UTF-8 encoded into a single subpackage with id 1, so param must
            // already be the complete text, and a null param throws NullReferenceException.
            List<subPackageType> sub = new List<subPackageType>();
            subPackageType st = new subPackageType()
             {
                 id = 1,
                 plaintext = System.Text.Encoding.GetEncoding("UTF-8").GetBytes(param.ToString()),
             };
            sub.Add(st);
            return sub.ToArray();
        }

        public override void BizProc(object bizdata, object param)
        {
            ReturnValue<DataSet> ret = PacketHelper.ProcessReturnPacket(ServiceID, (byte[])bizdata);
            if (!ret.Success)
            {
                errcode = ret.MessageCode;
                errmsg = ret.Message;
                rtnstate = false;
                return;
            }
        }
    }
}
