/*
 * Reads subjects and sends voucher adjustments for the project selected in AppContext. GetXtkm and
 * GetXtkmList query subjects by the current project's SydKjzz. SaveShtz turns a list of Pztz lines
 * into one "PRIVELIX_SHTZ_02" packet. For every line whose KM_DM starts with "6", it adds two
 * automatic transfer lines. GetShtzData and DeleteData send "PRIVELIX_SHTZ_01" and
 * "PRIVELIX_SHTZ_03"; the packets carry user, enterprise and XMBM from AppContext.
 */
using CALRIDEX.PRIRORIO.Core;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using CALRIDEX.PRIVELIX.Application.Common;
using static CALRIDEX.PRIVELIX.Application.Common.DB;
using System.Transactions;
using CALRIDEX.PRIVELIX.Application.Entity.Zwtz;
using CALRIDEX.PRIVELIX.Application.Entity.Project;

namespace CALRIDEX.PRIVELIX.Application.BLL.Zwtz
{
    public static class ShtzMgr
    {

        #region 查询专题科目

        public static DataTable GetXtkm()
        {
            DataTable dtReturn = null;
            using (TransactionScope ts = new TransactionScope())
            {
                Hashtable hs = new Hashtable();
                // A null AppContext.CurrentProjectInfo makes this line throw
                // NullReferenceException.
                hs.Add("KJZD_DM", AppContext.CurrentProjectInfo.SydKjzz);
                dtReturn = ZtDBHelper.QueryForDataTable("getXTKM", hs);
            }
            return dtReturn;
        }

        public static IList<DMCommonTree> GetXtkmList()
        {
            Hashtable hsParam = new Hashtable();
            hsParam.Add("KJZD_DM", AppContext.CurrentProjectInfo.SydKjzz);
            return ZtDBHelper.QueryForList<DMCommonTree>("getXTKMLIST", hsParam);
        }    

        #endregion

        public static ReturnValue SaveShtz(List<Pztz> list, string yyyjBm)
        {
            ReturnValue result = new ReturnValue();
            result.Success = true;
            Hashtable hs = new Hashtable();
            hs.Add("USERBM", AppContext.CurrentUser.UserID);
            hs.Add("SWSBM", AppContext.CurrentUser.EnterpriseID);
            hs.Add("XMBM", AppContext.CurrentTODO["XMBM"]);
            hs.Add("PZZ", "");
            // The first line supplies PZH and PZFSRQ for the whole packet, so an empty list throws
            // ArgumentOutOfRangeException here.
            if (!string.IsNullOrEmpty(list[0].Pzh))
            {
                hs.Add("PZH", list[0].Pzh);
            }
            else
            {
                hs.Add("PZH", "");
            }

            // DateTime.Parse throws FormatException on an unparsable Pzfsrq; a valid date is
            // resent in yyyy-MM-dd form.
            hs.Add("PZFSRQ", DateTime.Parse(list[0].Pzfsrq).ToString("yyyy-MM-dd").ToString());
            List<Hashtable> pzs = new List<Hashtable>();
            foreach (Pztz pz in list)
            {
                Hashtable htPz = new Hashtable();
                // XH is only sent for lines that already have one.
                if (!string.IsNullOrEmpty(pz.Xh))
                {
                    htPz.Add("XH", pz.Xh);
                }
                htPz.Add("KM_DM", pz.KmDm);
                htPz.Add("ZY", pz.Zy);
                htPz.Add("KMXZ", pz.Kmxz);
                htPz.Add("JE", pz.Je);
                htPz.Add("YYBM", yyyjBm);
                htPz.Add("SFCYJS", "");
                htPz.Add("SFZDJZ", "");

                pzs.Add(htPz);

                // Example: a line with KM_DM "6001", KMXZ "J" and JE 500 yields three entries: the
                // line itself, "6001" with KMXZ "D" and 500, and "4103" with KMXZ "J" and 500. A
                // null KmDm throws here.
                if (pz.KmDm.ToString().StartsWith("6"))
                {
                    Hashtable htSyz=new Hashtable();
                    htSyz.Add("KM_DM", pz.KmDm);
                    htSyz.Add("ZY", "损益类自动结转");
                    // Only "J" maps to "D"; every other KMXZ, including "D" or empty, maps to "J".
                    if (pz.Kmxz == "J")
                    {
                        htSyz.Add("KMXZ", "D");
                    }
                    else
                    {
                        htSyz.Add("KMXZ", "J");
                    }
                    htSyz.Add("JE", pz.Je);
                    htSyz.Add("YYBM", yyyjBm);
                    // SFZDJZ "Y" marks both added lines, and SFCYJS is "N" only on the reversing
                    // line.
                    htSyz.Add("SFCYJS", "N");
                    htSyz.Add("SFZDJZ", "Y");
                    pzs.Add(htSyz);

                    Hashtable htLr = new Hashtable();
                    htLr.Add("KM_DM", "4103");
                    htLr.Add("ZY", "损益类自动结转");
                    htLr.Add("KMXZ", pz.Kmxz);
                    htLr.Add("JE", pz.Je);
                    htLr.Add("YYBM", yyyjBm);
                    htLr.Add("SFCYJS", "");
                    htLr.Add("SFZDJZ", "Y");

                    pzs.Add(htLr);
                }
            }
            hs.Add("PZS", pzs);
            ReturnValue<DataTable> returnValue = Utils.SendPacket<DataTable>("PRIVELIX_SHTZ_02", hs);
            if (!returnValue.Success)
            {
                result.Success = false;
                result.MessageCode = returnValue.MessageCode;
                result.Message = returnValue.Message;
            }
            return result;
        }

        public static ReturnValue<DataTable> GetShtzData(Hashtable param)
        {
            ReturnValue<DataTable> returnValue = Utils.SendPacket<DataTable>("PRIVELIX_SHTZ_01", param);
            return returnValue;
        }

        public static ReturnValue DeleteData(List<Pztz> list)
        {
            ReturnValue result = new ReturnValue();
            result.Success = true;
            Hashtable hs = new Hashtable();
            hs.Add("USERBM", AppContext.CurrentUser.UserID);
            hs.Add("SWSBM", AppContext.CurrentUser.EnterpriseID);
            hs.Add("XMBM", AppContext.CurrentTODO["XMBM"]);
            List<Hashtable> pzs = new List<Hashtable>();
            foreach (Pztz pz in list)
            {
                Hashtable htPz = new Hashtable();
                // Only XH is sent for each line to delete, and a null Xh is sent as a null value.
                htPz.Add("XH", pz.Xh);
                pzs.Add(htPz);
            }
            hs.Add("PZS", pzs);
            ReturnValue<DataTable> returnValue = Utils.SendPacket<DataTable>("PRIVELIX_SHTZ_03", hs);
            if (!returnValue.Success)
            {
                result.Success = false;
                result.MessageCode = returnValue.MessageCode;
                result.Message = returnValue.Message;
            }
            return result;
        }
    }
}
