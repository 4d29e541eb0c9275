using System;
using System.Collections;
using System.Linq;
using CALRIDEX.PRIRORIO.Core;
using CALRIDEX.PRIRORIO.Core.Logging;
using CALRIDEX.PRIRORIO.Core.Packet;
using CALRIDEX.PRIVELIX.Application.Common;
using CALRIDEX.PRIVELIX.Seedwork.Packet;
using System.Data;
namespace CALRIDEX.PRIVELIX.Application.BLL.Packet.Customer
{
    /// <summary>
    /// Loads the current engagement's customer; param is ignored and every key comes from
    /// AppContext.
    /// </summary>
    public class RequestCustomerInfoPO : DefaultSubPackBO, IGetStateEntend
    {
        DataTable dtCustomerInfo;
        public override CALRIDEX.PRIRORIO.Core.Packet.subPackageType[] BDBox(object param)
        {
         

            Hashtable h = new Hashtable();
            h["USERBM"] = AppContext.CurrentUser.UserID;//登录的用户
            h["SWSBM"] = AppContext.CurrentUser.EnterpriseID;//登录的账套
            h["KHBM"] = AppContext.CurrentTODO["BJZR_KHBM"].ToString();
            return PacketHelper.GenPacket("PRIVELIX_KH_01", h, 1).ToArray();
        }

        public override void BizProc(object bizdata, object param)
        {
            ReturnValue<DataSet> ret = PacketHelper.ProcessReturnPacket("PRIVELIX_KH_01", (byte[])bizdata);
            if (!ret.Success)
            {
                errcode = ret.MessageCode;
                errmsg = ret.Message;
                rtnstate = false;
                return;
            }
            // Customer fields arrive in AttachMsg, not ITEM; null when the call fails.
            dtCustomerInfo = ret.Data.Tables["AttachMsg"];

        }

        public object GetAddtionState()
        {
            // Returned as object, so callers cast it back to DataTable and check it for null.
            return dtCustomerInfo;
        }



    }
}
