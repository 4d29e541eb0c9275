using System.Collections;
using System.Data;

using CALRIDEX.PRIRORIO.Core;
using CALRIDEX.PRIVELIX.Application.Common;
using CALRIDEX.PRIVELIX.Application.Entity.Sys;

namespace CALRIDEX.PRIVELIX.Application.BLL.Sys
{
    public static class TODOListMgr
    {
        /// <summary>
        /// 获取代办事项
        /// </summary>
        /// <param name="param">条件参数</param>
        /// <returns></returns>
        public static ReturnValue<DataSet> GetTODOList(Hashtable param)
        {
            // Param is passed through unchecked and sent as the PRIVELIX_XT_03 request.
            return Utils.SendPacket<DataSet>("PRIVELIX_XT_03", param);
        }

        /// <summary>
        /// 获取项目信息
        /// </summary>
        /// <returns></returns>
        public static ReturnValue<DataSet> GetXMXXByXMBM(Hashtable param)
        {
            // Project details for the conditions given in param.
            return Utils.SendPacket<DataSet>("PRIVELIX_XT_05", param);
        }

        /// <summary>
        /// 获取客户信息
        /// </summary>
        /// <returns></returns>
        public static ReturnValue<DataSet> GetKHXXByKHBM(Hashtable param)
        {
            // Client details for the conditions given in param.
            return Utils.SendPacket<DataSet>("PRIVELIX_XT_06", param);
        }
    }
}
