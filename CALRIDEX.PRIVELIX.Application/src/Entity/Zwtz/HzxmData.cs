/*
 * Holds report-row values that raise change notifications, plus plain carrier types for subjects,
 * enterprises and their combined lists. The static lookup reads the shared to-do table from
 * AppContext and turns every row into an EnterpriseInfo. It keeps only the rows linked to the
 * current to-do's project number whose type code is 02 or 03. The carrier classes have no
 * behaviour; CombineEntity pairs one company with its two summary lists.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace CALRIDEX.PRIVELIX.Application.Entity.Zwtz
{
    /// <summary>
    /// 报表中生成显示的数据
    /// </summary>
    public class HzxmData : CALRIDEX.PRIRORIO.Core.Domain.Entity
    {
        /// <summary>
        /// Starts the grouped values as an empty list so callers can add to it without a null
        /// check; the setter can still replace it.
        /// </summary>
        public HzxmData() {
            FZJGData = new List<double>();
        }
        private string kmmc;
        /// <summary>
        /// 科目名称
        /// </summary>
        public string KMMC { get { return kmmc; } set { kmmc = value; RaisePropertyChanged("KMMC"); } }

        private string fx;
        /// <summary>
        /// 方向
        /// </summary>
        public string FX { get { return fx; } set { fx = value; RaisePropertyChanged("FX"); } }

        private double ce;
        /// <summary>
        /// 初额
        /// </summary>
        public double CE { get { return ce; } set { ce = value; RaisePropertyChanged("CE"); } }

        private double hzxm;
        /// <summary>
        /// 汇总列项目
        /// </summary>
        public double HZXM { get { return hzxm; } set { hzxm = value; RaisePropertyChanged("HZXM"); } }

        private double zj;
        public double ZJ { get { return zj; } set { zj = value; RaisePropertyChanged("ZJ"); } }

        private double dx;
        /// <summary>
        /// 对销
        /// </summary>
        public double DX { get { return dx; } set { dx = value; RaisePropertyChanged("DX"); } }

        /// <summary>
        /// 分组结果集
        /// </summary>
        public List<double> FZJGData { get; set; }

        /// <summary>
        /// 获取相关联的企业列表
        /// </summary>
        /// <returns></returns>
        public static List<EnterpriseInfo> GetOtherEnterpises()
        {
            var result = new List<EnterpriseInfo>();
            // Both the table and the current to-do are read from shared AppContext state, so the
            // result depends on what is current at call time.
            var sourceTable = AppContext.TODOList;

            if (sourceTable == null)
                return result;

            var itemList = new List<EnterpriseInfo>();
            // Cells are read with ToString, so a DBNull cell becomes an empty string rather than
            // null; such a row can never match the non-blank project number checked below.
            foreach (DataRow row in sourceTable.Rows)
            {
                var item = new EnterpriseInfo();
                item.CompanyName = row["BJZR_MC"].ToString();
                item.TypeID = row["XMLXFL"].ToString();
                item.NumberProject = row["XMBM"].ToString();
                item.NumberSummary = row["KHDZXMBM"].ToString();
                itemList.Add(item);
            }

            // A missing or blank current project number returns the empty list, so rows whose
            // summary number is empty are never matched.
            if (AppContext.CurrentTODO["XMBM"] == null)
            {
                return result;
            }
            
            var projectNumber = AppContext.CurrentTODO["XMBM"].ToString();

            if (string.IsNullOrWhiteSpace(projectNumber))
            {
                return result;
            }

            // Example: if the current XMBM is P1, a row with KHDZXMBM P1 and XMLXFL 02 is kept,
            // while the same row with XMLXFL 01 is dropped; kept rows stay in table order.
            result = itemList.Where(x => x.NumberSummary == projectNumber && (x.TypeID == "02" || x.TypeID == "03")).ToList();

            return result;
        }
    }

    public class SubjectSummaryInfo
    {
        public string Number { get; set; }
        public string Name { get; set; }
        public double AmountDebtor { get; set; }
        public double AmountCreditor { get; set; }
        public double DataNonChecked { get; set; }
        public double AmountEnding { get; set; }
        public string TypeID { get; set; }
        public string Category { get; set; }
    }

    public class EnterpriseInfo
    {
        public string CompanyName { get; set; }
        public string NumberProject { get; set; }
        public string NumberSummary { get; set; }
        public string TypeID { get; set; }
    }

    public class CombineEntity
    {
        /// <summary>
        /// Both lists start empty, so a new instance can be filled with Add right away; Company
        /// stays null until it is assigned.
        /// </summary>
        public CombineEntity()
        {
            ServerList = new List<OffsetSummaryInfo>();
            ClientList = new List<SubjectSummaryInfo>();
        }
        public EnterpriseInfo Company { get; set; }
        public List<OffsetSummaryInfo> ServerList { get; set; }
        public List<SubjectSummaryInfo> ClientList { get; set; }
    }
}
