/*
 * Wraps the PRIVELIX_DZZL_01 exchange as a sub-package. BDBox turns a Hashtable of conditions into
 * request sub-packages through PacketHelper. BizProc then parses the returned bytes and keeps the
 * ITEM table, and GetAddtionState hands that table to the caller. The calls are meant in that
 * order, and until BizProc succeeds the table is null. A failed reply instead fills the inherited
 * errcode and errmsg and sets rtnstate to false.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;

using CALRIDEX.PRIRORIO.Core;
using CALRIDEX.PRIRORIO.Core.Packet;
using CALRIDEX.PRIVELIX.Application.BLL.Sys;
using CALRIDEX.PRIVELIX.Seedwork.Packet;

namespace CALRIDEX.PRIVELIX.Application.BLL.Packet.FileMgr
{
    /// <summary>
    /// 获取电子文件清单业务包
    /// </summary>
    public class GetDzzlQdPO : DefaultSubPackBO, IGetStateEntend
    {
        #region fields

        /// <summary>
        /// Set only by a successful BizProc and stays null otherwise.
        /// </summary>
        DataTable dtDzzlQd;

        #endregion fields

        #region IBasicBizSubPackageOpr 成员

        /// <summary>
        /// Param must be a Hashtable of query conditions; it becomes the PRIVELIX_DZZL_01 request.
        /// </summary>
        public override subPackageType[] BDBox(object param)
        {
            var condition = param as Hashtable;

            if (condition == null)
            {
                throw new ArgumentNullException("param");
            }

            List<subPackageType> lstSubPacketType = PacketHelper.GenPacket("PRIVELIX_DZZL_01", condition);

            return lstSubPacketType.ToArray();
        }

        public override void BizProc(object bizdata, object param)
        {
            ReturnValue<DataSet> result = PacketHelper.ProcessReturnPacket("PRIVELIX_DZZL_01", (byte[])bizdata);

            if (!result.Success)
            {
                this.errcode = result.MessageCode;
                this.errmsg = result.Message;
                this.rtnstate = false;
                return;
            }

            this.dtDzzlQd = result.Data.Tables["ITEM"];
        }

        #endregion IBasicBizSubPackageOpr 成员

        #region IGetStateEntend 成员

        public object GetAddtionState()
        {
            return this.dtDzzlQd;
        }

        #endregion IGetStateEntend 成员
    }
}
