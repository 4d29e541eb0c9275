/*
 * Shows the entries of one voucher. Init reads the voucher number and date passed in ParamsData,
 * and QueryPzxx loads the matching entry rows, turns each into a Pzxx, sums debit and credit, and
 * appends a total row.
 */
using System;
using System.Text;

using CALRIDEX.PRIRORIO.WPF.MVVM;
using CALRIDEX.PRIVELIX.Application.Entity.Zwtz;
using System.Collections;
using CALRIDEX.PRIVELIX.Application.BLL.ZtView;
using System.Collections.ObjectModel;
using System.Data;

namespace CALRIDEX.PRIVELIX.Desktop.ViewModels.ZtView
{
    public class PzViewModel : ViewModelBase
    {
        public string pzh;
        public string pzrq;
        public string pzxh;

        #region PzxxList
        /// <summary>
        /// The PzxxList setter raises the change notification but does not store the value. This
        /// field is therefore filled directly, and assigning PzxxList afterwards only sends the
        /// notification.
        /// </summary>
        ObservableCollection<Pzxx> pzxxlist = null;
        /// <summary>
        /// 凭证列表
        /// </summary>
        public ObservableCollection<Pzxx> PzxxList
        {
            get
            {
                return pzxxlist;
            }

            set
            {
                RaisePropertyChanged("PzxxList");
            }
        }
        #endregion

        #region Pzh
        /// <summary>
        /// 凭证号
        /// </summary>
        public string Pzh
        {
            get
            {
                return pzh;
            }
            set
            {
                pzh = value;
                RaisePropertyChanged("Pzh");
            }
        }
        #endregion
        #region Pzrq
        public string Pzrq
        {
            get
            {
                return pzrq;
            }
            set
            {
                pzrq = value;
                RaisePropertyChanged("Pzrq");
            }
        }
        #endregion
        public override void Init()
        {
            base.Init();

            // Expects a Hashtable with "pzh" and "pzfsrq" entries, the keys that
            // MxzViewModel.Click supplies; a missing entry makes ToString throw.
            Hashtable hs = this.ParamsData as Hashtable;

            Pzh = hs["pzh"].ToString();
            Pzrq = hs["pzfsrq"].ToString();
            pzxxlist = new ObservableCollection<Pzxx>();
            QueryPzxx();
        }

        private void QueryPzxx()
        {
            Hashtable hs = new Hashtable();
            hs.Add("PZH", pzh);
            hs.Add("PZFSRQ", pzrq);
            decimal jfzj = 0;//借方总计
            decimal dfzj = 0;//贷方总计
            // Entries are matched on voucher number and date together. Debit and credit are summed
            // as decimals; for example, rows of 100/0 and 0/100 give totals of 100 and 100.
            DataTable dt = ZtViewMgr.GetPzxx(hs);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                Pzxx pzxx = new Pzxx();
                pzxx.Zy = dt.Rows[i]["zy"].ToString();
                pzxx.KmMc = dt.Rows[i]["KM_MC"].ToString();
                pzxx.Jfje = Convert.ToDecimal(dt.Rows[i]["JFJE"]);
                pzxx.Dfje = Convert.ToDecimal(dt.Rows[i]["DFJE"]);
                // The second argument selects the side, with 0 passed for the debit amount and 1
                // for the credit amount.
                pzxx.ConvertDecToStr(pzxx.Jfje, 0);
                pzxx.ConvertDecToStr(pzxx.Dfje, 1);
                pzxxlist.Add(pzxx);

                jfzj += pzxx.Jfje;
                dfzj += pzxx.Dfje;

            }

            // The total row labelled "合计：" is appended last, so the list holds one more item than
            // the query returned, even when it found no entries.
            Pzxx hjpzxx = new Pzxx();
            hjpzxx.KmMc = "合计：";
            hjpzxx.Jfje = jfzj;
            hjpzxx.Dfje = dfzj;
            hjpzxx.ConvertDecToStr(jfzj, 0);
            hjpzxx.ConvertDecToStr(dfzj, 1);
            pzxxlist.Add(hjpzxx);
            this.PzxxList = pzxxlist;
        }

        /// <summary>
        /// Walks backwards and collects the trailing run of digits, stopping at the first
        /// non-digit. For example, "记-015" gives "015", and text ending in a letter gives an empty
        /// string.
        /// </summary>
        string GetPzh(string strpzh)
        {
            StringBuilder sbrel = new StringBuilder();
            char[] pzh = strpzh.ToCharArray();
            for (int i = pzh.Length - 1; i >= 0; i--)
            {
                if (char.IsNumber(pzh[i]))
                    sbrel.Insert(0, pzh[i]);
                else
                    break;
            }
            return sbrel.ToString();
        }
    }
}
