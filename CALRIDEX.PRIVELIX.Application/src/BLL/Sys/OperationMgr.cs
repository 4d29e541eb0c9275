/*
 * Records a user operation on the server through PRIVELIX_CZLC_01, mapping project, user, office,
 * type and description into the request.
 */
using System;
using System.Collections;

using CALRIDEX.PRIRORIO.Core;
using CALRIDEX.PRIVELIX.Application.Common;
using CALRIDEX.PRIVELIX.Application.Entity.Sys;
using System.Data;

namespace CALRIDEX.PRIVELIX.Application.BLL.Sys
{
    public static class OperationMgr
    {
        public static ReturnValue Log(OperationInfo op)
        {
            ReturnValue rt = new ReturnValue();

            rt.Success = true;

            // A null operation counts as success, and nothing is sent.
            if (op == null)
            {
                return rt;
            }

            var param = new Hashtable()
            {
                {"XMBM",op.ProjectNumber},
                {"CZYH",op.UserName},
                {"SWSBM",op.TaxOfficeNumber},
                {"CZLX",op.Type},
                {"CZMS",op.Description}
            };

            var result = Utils.SendPacket<DataTable>("PRIVELIX_CZLC_01", param);

            // Only a failure carries a code and message back; the reply data is not used.
            if (!result.Success)
            {
                rt.Success = false;
                rt.MessageCode = result.MessageCode;
                rt.Message = result.Message;
            }

            return rt;
        }
    }
}
