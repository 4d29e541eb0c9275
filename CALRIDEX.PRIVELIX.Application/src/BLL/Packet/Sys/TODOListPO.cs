/*
 * Sends a Hashtable of conditions as a PRIVELIX_XT_03 request and reads back a DataSet. BDBox
 * builds the subpackets through PacketHelper, and BizProc parses the reply under the same code. On
 * failure, BizProc copies the message code and text into the error fields. On success, it stores
 * the DataSet, which GetAddtionState then returns, so BizProc must run first.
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
    /// 代办事项业务包
    /// </summary>
    public class TODOListPO : DefaultSubPackBO, IGetStateEntend
    {
        #region variables

        /// <summary>
        /// Null until a BizProc succeeds; a failed reply leaves any earlier value in place.
        /// </summary>
        DataSet dsTODOList;

        #endregion variables
        
        #region IBasicBizSubPackageOpr 成员

        /// <summary>
        /// Param must be a Hashtable of conditions; it becomes the PRIVELIX_XT_03 request.
        /// </summary>
        public override CALRIDEX.PRIRORIO.Core.Packet.subPackageType[] BDBox(object param)
        {
            var condition = param as Hashtable;

            // A non-null argument that is not a Hashtable also fails the cast and gets this
            // exception.
            if (condition == null)
            {
                throw new ArgumentNullException("param");
            }

            List<subPackageType> lstSubPacketType = PacketHelper.GenPacket("PRIVELIX_XT_03", condition);

            return lstSubPacketType.ToArray();
        }

        public override void BizProc(object bizdata, object param)
        {
            ReturnValue<DataSet> result = PacketHelper.ProcessReturnPacket("PRIVELIX_XT_03", (byte[])bizdata);

            if (!result.Success)
            {
                this.errcode = result.MessageCode;
                this.errmsg = result.Message;
                this.rtnstate = false;
                return;
            }

            // Keeps the whole DataSet, not only ITEM, so callers choose the tables.
            this.dsTODOList = result.Data;
        }

        #endregion IBasicBizSubPackageOpr 成员

        #region IGetStateEntend 成员

        /// <summary>
        /// Returns the DataSet as object, so callers must cast it.
        /// </summary>
        public object GetAddtionState()
        {
            return this.dsTODOList;
        }

        #endregion
    }
}
