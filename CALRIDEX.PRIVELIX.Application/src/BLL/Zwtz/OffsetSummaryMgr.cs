using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.Data;
using CALRIDEX.PRIRORIO.Core;
using CALRIDEX.PRIVELIX.Application.Common;
using System.Transactions;
using static CALRIDEX.PRIVELIX.Application.Common.DB;
using CALRIDEX.PRIRORIO.Core.DBHelper;
using CALRIDEX.PRIVELIX.Application.Entity.Zwtz;

namespace CALRIDEX.PRIVELIX.Application.BLL.Zwtz
{
    public class OffsetSummaryMgr
    {
        /// <summary>
        /// 获取内部往来关系列表
        /// </summary>
        /// <returns></returns>
        public static List<EnterpriseInfo> GetOtherEnterpises()
        {
            // Each early exit returns this empty list, never null.
            List<EnterpriseInfo> enterprises = new List<EnterpriseInfo>();
            DataTable dtEnterprises = AppContext.TODOList;
            if (dtEnterprises == null) return enterprises;
            List<EnterpriseInfo> listAll = new List<EnterpriseInfo>();
            EnterpriseInfo model = null;
            foreach (DataRow dr in dtEnterprises.Rows)
            {
                model = new EnterpriseInfo();
                model.CompanyName = dr["BJZR_MC"].ToString();
                model.TypeID = dr["XMLXFL"].ToString();
                model.NumberProject = dr["XMBM"].ToString();
                model.NumberSummary = dr["KHDZXMBM"].ToString();
                listAll.Add(model);
            }
            // If the value is DBNull, ToString yields an empty string, which the next check
            // catches.
            if (AppContext.CurrentTODO["XMBM"] == null) return enterprises;
            string projectNumber = AppContext.CurrentTODO["XMBM"].ToString();
            if (string.IsNullOrWhiteSpace(projectNumber)) return enterprises;
            var modelEnterprise = listAll.SingleOrDefault(x => x.NumberProject == projectNumber);
            if (modelEnterprise == null) return enterprises;
            // Example: if the current project's row has KHDZXMBM "K1", the result is every row
            // with KHDZXMBM "K1" and XMLXFL "02" or "03". That can include the current project's
            // own row when its type matches.
            enterprises = listAll.Where(x => x.NumberSummary == modelEnterprise.NumberSummary
                && (x.TypeID == "02" || x.TypeID == "03")).ToList();
            return enterprises;
        }
        /// <summary>
        /// 保存对账汇总
        /// </summary>
        public static ReturnValue SaveSummaryList(List<OffsetSummaryInfo> list)
        {            
            // The result starts as successful and is only changed by a failed packet; a null list
            // throws before any packet is sent.
            ReturnValue result = new ReturnValue();
            result.Success = true;
            Hashtable param = new Hashtable();
            List<Hashtable> listEntity = new List<Hashtable>();
            foreach (OffsetSummaryInfo model in list)
            {
                Hashtable entity = new Hashtable();
                // User, enterprise and project keys are repeated in every entity, and an empty
                // list sends an empty LIST.
                entity.Add("USERBM", AppContext.CurrentUser.UserID);
                entity.Add("SWSBM", AppContext.CurrentUser.EnterpriseID);
                entity.Add("XMBM", AppContext.CurrentTODO["XMBM"]);
                entity.Add("XTKMDM", model.Number);
                entity.Add("JFDXJE", model.AmountOffsetDebtor);
                entity.Add("DFDXJE", model.AmountOffsetCreditor);
                entity.Add("JDFX", model.AmountDirection);
                listEntity.Add(entity);
            }
            param.Add("LIST", listEntity);
            // Only Success, MessageCode and Message are taken from the reply; its DataTable is not
            // read.
            ReturnValue<DataTable> returnValue = Utils.SendPacket<DataTable>("PRIVELIX_HZDX_01", param);
            if (!returnValue.Success)
            {
                result.Success = false;
                result.MessageCode = returnValue.MessageCode;
                result.Message = returnValue.Message;
            }
            return result;
        }
        /// <summary>
        /// 获取对账汇总
        /// </summary>
        /// <returns></returns>
        public static List<OffsetSummaryInfo> GetOffsetSummaries(string projectNumber = "")
        {
            List<OffsetSummaryInfo> result = new List<OffsetSummaryInfo>();
            string project = string.IsNullOrWhiteSpace(projectNumber) ? AppContext.CurrentTODO["XMBM"].ToString() : projectNumber;
            Hashtable entity = new Hashtable()
            {                
                {"XMBM",project}
            };
            ReturnValue<DataTable> returnValue = CALRIDEX.PRIVELIX.Application.Common.Utils.SendPacket<DataTable>("PRIVELIX_HZDX_02", entity);
            if (!returnValue.Success) return result;
            DataTable table = returnValue.Data;
            if (table == null) return result;
            foreach (DataRow dr in table.Rows)
            {
                OffsetSummaryInfo model = new OffsetSummaryInfo();
                model.Number = dr["XTKMDM"].ToString();
                double entersHere = 0;
                double entersOppsite = 0;
                // DFDXJE feeds AmountOffsetCreditor and JFDXJE feeds AmountOffsetDebtor, the same
                // mapping SaveSummaryList writes. A value that fails to parse, including DBNull as
                // an empty string, leaves 0.
                double.TryParse(dr["DFDXJE"].ToString(), out entersHere);
                double.TryParse(dr["JFDXJE"].ToString(), out entersOppsite);
                model.AmountOffsetDebtor = entersOppsite;
                model.AmountOffsetCreditor = entersHere;
                result.Add(model);
            }
            return result;
        }

        public static List<CALRIDEX.PRIVELIX.Application.Entity.Sjzl.SubjectInfo> LoadStandardSubjects()
        {
            Hashtable ht = new Hashtable();
            ht.Add("ND", "2015");
            // ND is a fixed value, and the accounting system code comes from the current project's
            // SydKjzz.
            ht.Add("KJZD_DM", AppContext.CurrentProjectInfo.SydKjzz);
            return CALRIDEX.PRIVELIX.Application.BLL.Sjzl.KmdyMgr.LoadStandardSubjects(ht);
        }

        /// <summary>
        /// 读取令牌获取科目汇总
        /// </summary>
        /// <returns>科目汇总列表</returns>
        public static List<SubjectSummaryInfo> GetSubjectSummaries(string projectNumber = "")
        {
            List<SubjectSummaryInfo> result = new List<SubjectSummaryInfo>();
            int year = 0;
            if (AppContext.CurrentProjectInfo == null || !AppContext.CurrentProjectInfo.QSRQ_Q.HasValue) return result;
            // The year is taken from the start date.
            year = AppContext.CurrentProjectInfo.QSRQ_Q.Value.Year;
            IDBHelper helper = null;
            // A blank projectNumber uses the default ZtDBHelper; otherwise a helper is looked up
            // by number, and a null helper yields an empty list. ND and KJZD_DM still come from
            // the current project in either case.
            if (string.IsNullOrWhiteSpace(projectNumber)) helper = ZtDBHelper;
            else helper = ZtDBHelperByNumber(projectNumber);
            if (helper == null) return result;
            Hashtable entity = new Hashtable();
            entity.Add("ND", year);
            entity.Add("KJZD_DM", AppContext.CurrentProjectInfo.SydKjzz);
            DataTable table = helper.QueryForDataTable("getFormulaDataSources", entity);
            if (table == null) return result;
            foreach (DataRow dr in table.Rows)
            {
                SubjectSummaryInfo model = new SubjectSummaryInfo();
                model.Number = dr["XTKM_DM"].ToString();
                model.Name = dr["XTKM_MC"].ToString();
                double amountCreditor = 0;
                double amountDebtor = 0;
                double amountEnding = 0;
                double dataNonChecked = 0;
                // Each amount goes through TryParse, so DBNull, which prints as an empty string,
                // or any other non-numeric text becomes 0 rather than throwing.
                double.TryParse(dr["DFJE"].ToString(), out amountCreditor);
                double.TryParse(dr["JFJE"].ToString(), out amountDebtor);
                double.TryParse(dr["QMYE"].ToString(), out amountEnding);
                double.TryParse(dr["WSS"].ToString(), out dataNonChecked);
                model.AmountCreditor = amountCreditor;
                model.AmountDebtor = amountDebtor;
                model.AmountEnding = amountEnding;
                model.DataNonChecked = dataNonChecked;
                model.Category = dr["Category"] == DBNull.Value ? string.Empty : dr["Category"].ToString();
                result.Add(model);
            }
            return result;
        }
    }
}
