/*
 * Handles the PRIVELIX_XT_01 login exchange with the same request and reply steps as the other
 * sub-packages. BDBox turns the login Hashtable into sub-packages through PacketHelper, BizProc
 * parses the reply and keeps its ITEM table, and GetAddtionState returns that table. A failed
 * reply fills the inherited errcode, errmsg and rtnstate instead and leaves the table null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;

using CALRIDEX.PRIRORIO.Core;
using CALRIDEX.PRIRORIO.Core.Packet;
using CALRIDEX.PRIVELIX.Seedwork.Packet;

namespace CALRIDEX.PRIVELIX.Application.BLL.Packet.Sys
{
    /// <summary>
    /// 登陆业务包
    /// </summary>
    public class LoginPO : DefaultSubPackBO, IGetStateEntend
    {
        /// <summary>
        /// Holds the user rows from the last successful reply. It is null before BizProc runs or
        /// after a failure.
        /// </summary>
        DataTable dtUser;

        #region IBasicBizSubPackageOpr 成员

        /// <summary>
        /// Param must be a Hashtable with the login fields; it becomes the PRIVELIX_XT_01 request.
        /// </summary>
        public override subPackageType[] BDBox(object param)
        {
            var condition = param as Hashtable;

            if (condition == null)
            {
                throw new ArgumentNullException("param");
            }

            List<subPackageType> lstSubPacketType = PacketHelper.GenPacket("PRIVELIX_XT_01", condition);

            return lstSubPacketType.ToArray();
        }

        public override void BizProc(object bizdata, object param)
        {
            ReturnValue<DataSet> result = PacketHelper.ProcessReturnPacket("PRIVELIX_XT_01", (byte[])bizdata);

            if (!result.Success)
            {
                this.errcode = result.MessageCode;
                this.errmsg = result.Message;
                this.rtnstate = false;
                return;
            }

            // Only the ITEM table is kept, and any other tables in the reply are dropped.
            this.dtUser = result.Data.Tables["ITEM"];
        }

        #endregion

        #region IGetStateEntend 成员

        public object GetAddtionState()
        {
            return this.dtUser;
        }

        #endregion
    }
}
