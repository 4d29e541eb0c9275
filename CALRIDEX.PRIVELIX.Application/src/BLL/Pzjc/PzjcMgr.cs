/*
 * Sends packet requests to read, save and delete report data for the current project, and reads
 * one data set through a local named query. Read results come back as the packet's DataSet. Save
 * and delete reduce the reply to a status and copy the code and message only on failure.
 */
using System.Collections;
using CALRIDEX.PRIRORIO.Core;
using CALRIDEX.PRIVELIX.Application.Common;
using System.Data;
using static CALRIDEX.PRIVELIX.Application.Common.DB;

namespace CALRIDEX.PRIVELIX.Application.BLL.Pzjc
{
    public class PzjcMgr
    {
        public static ReturnValue<DataSet> GetPzjcNet(string bbdm)
        {
            Hashtable hs = new Hashtable
            {
                {"USERBM",AppContext.CurrentUser.UserID},
                {"SWSBM",AppContext.CurrentUser.EnterpriseID},
                {"XMBM",AppContext.CurrentTODO["XMBM"]},
                {"BBZL_DM",bbdm}
            };

            ReturnValue<DataSet> ret = Utils.SendPacket<DataSet>("PRIVELIX_PZJCB_01", hs);
            return ret;

        }

        public static ReturnValue SavePzjcNet(Hashtable reqParam)
        {

            // Success starts true, so only a failed reply needs to change it.
            ReturnValue returnValue = new ReturnValue();
            returnValue.Success = true;
            ReturnValue<object> ret = Utils.SendPacket<object>("PRIVELIX_PZJCB_02", reqParam);

            if (!ret.Success)
            {
                returnValue.Success = false;
                returnValue.MessageCode = ret.MessageCode;
                returnValue.Message = ret.Message;
                return returnValue;
            }

            return returnValue;

        }

        public static ReturnValue DeletePzje(Hashtable hs)
        {
            ReturnValue returnValue = new ReturnValue();
            returnValue.Success = true;
            ReturnValue<object> ret = Utils.SendPacket<object>("PRIVELIX_PZJCB_03", hs);

            if (!ret.Success)
            {
                returnValue.Success = false;
                returnValue.MessageCode = ret.MessageCode;
                returnValue.Message = ret.Message;
                return returnValue;
            }

            return returnValue;
        }
        /// <summary>
        /// Runs a database query with the project's FQRQ and CURRENT_DATE values instead of sending
        /// a packet. It returns the DataSet directly, with no status wrapper.
        /// </summary>
        public static DataSet getJzzg()
        {
            Hashtable hs = new Hashtable();
            hs.Add("FQRQ", AppContext.CurrentProjectInfo.FQRQ);
            hs.Add("CURRENT_DATE", AppContext.CurrentProjectInfo.CURRENTDATE);
            return Default.QueryForDataSet("getJzdg", hs);
        }

    }
}
