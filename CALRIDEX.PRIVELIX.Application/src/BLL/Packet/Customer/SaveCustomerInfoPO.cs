/*
 * Turns a CustomerInfo into a Hashtable, stamps it with the current user, enterprise and client
 * code from AppContext, and sends it to PRIVELIX_KH_02. The reply only signals success or failure.
 */
using System;
using System.Collections;
using System.Linq;
using CALRIDEX.PRIRORIO.Core;
using CALRIDEX.PRIRORIO.Core.Logging;
using CALRIDEX.PRIRORIO.Core.Packet;
using CALRIDEX.PRIRORIO.Core.TypeMapper;
using CALRIDEX.PRIVELIX.Application.Common;
using CALRIDEX.PRIVELIX.Application.Entity.Customer;
using CALRIDEX.PRIVELIX.Seedwork.Packet;
using System.Data;

namespace CALRIDEX.PRIVELIX.Application.BLL.Packet.Customer
{
    public class SaveCustomerInfoPO : DefaultSubPackBO
    {
        public override CALRIDEX.PRIRORIO.Core.Packet.subPackageType[] BDBox(object param)
        {
            // A param that is not a CustomerInfo becomes null through the as-cast and is rejected
            // like a null argument.
            CustomerInfo customerInfo = param as CustomerInfo;
            if (customerInfo == null)
                throw new ArgumentNullException("param");
            Hashtable hs = TypeMapperFactory.CreateMapper().Map<Hashtable>(customerInfo);
            // Indexer assignment overwrites any same-named key the mapper produced, so these
            // session values replace the mapped ones.
            hs["USERBM"] = AppContext.CurrentUser.UserID;//登录的用户
            hs["SWSBM"] = AppContext.CurrentUser.EnterpriseID;//登录的账套
            // ToString throws NullReferenceException if the BJZR_KHBM value is null.
            hs["KHBM"] = AppContext.CurrentTODO["BJZR_KHBM"].ToString();
            return PacketHelper.GenPacket("PRIVELIX_KH_02", hs, 1).ToArray();
        }

        public override void BizProc(object bizdata, object param)
        {
            ReturnValue<DataSet> ret = PacketHelper.ProcessReturnPacket("PRIVELIX_KH_02", (byte[])bizdata);
            if (!ret.Success)
            {
                errcode = ret.MessageCode;
                errmsg = ret.Message;
                rtnstate = false;
            }
        }

    }
}
