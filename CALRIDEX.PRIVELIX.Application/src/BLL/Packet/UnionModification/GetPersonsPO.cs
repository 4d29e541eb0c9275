/*
 * Queries subordinate units' staff: the caller's Hashtable is packed under PRIVELIX_YJQM_02, and
 * BizProc decodes the reply with that code. On success only the ITEM table is kept and
 * GetAddtionState returns it. On failure the inherited error fields are set and the table keeps
 * its previous value.
 */
using System;
using System.Collections;
using System.Data;
using CALRIDEX.PRIRORIO.Core;
using CALRIDEX.PRIRORIO.Core.Packet;
using CALRIDEX.PRIVELIX.Seedwork.Packet;

namespace CALRIDEX.PRIVELIX.Application.BLL.Packet.UnionModification
{
    /// <summary>
    /// 查询下属单位人员信息
    /// </summary>
    public class GetPersonsPO : DefaultSubPackBO, IGetStateEntend
    {
        /// <summary>
        /// Holds the ITEM table of the staff query reply, PRIVELIX_YJQM_02.
        /// </summary>
        DataTable dtPzbc;
        public override subPackageType[] BDBox(object param)
        {
            // A param of the wrong type is treated like null and throws ArgumentNullException.
            Hashtable ht = param as Hashtable;
            if (ht == null)
            {
                throw new ArgumentNullException("param");
            }
            return PacketHelper.GenPacket("PRIVELIX_YJQM_02", ht).ToArray();
        }
        public override void BizProc(object bizdata, object param)
        {
            var ret = PacketHelper.ProcessReturnPacket("PRIVELIX_YJQM_02", (byte[])bizdata);
            if (!ret.Success)
            {
                this.errcode = ret.MessageCode;
                this.errmsg = ret.Message;
                this.rtnstate = false;
                return;
            }
            dtPzbc = ret.Data.Tables["ITEM"];
        }
        public object GetAddtionState()
        {
            return dtPzbc;
        }
    }
}
