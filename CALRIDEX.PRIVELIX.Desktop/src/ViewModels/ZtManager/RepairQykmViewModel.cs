/*
 * Rebuilds the account hierarchy of the current year's ledger from a separator the user types into
 * FGF, then regenerates twelve monthly balance rows for each account. Jgqykm runs on a
 * BackgroundWorker. It counts and reads the accounts whose codes carry the separator, derives each
 * one's level, parent code and leaf flag, writes them back and calls ZtMgr.UpdateQYKMQC. Its
 * completion handler shows any failure or else starts JgFyyeb. JgFyyeb builds the balances in
 * memory on a second worker and, back on the UI thread, hands them to SaveKMYE to replace the
 * year's stored rows.
 */
using System;
using System.Windows.Input;
using System.ComponentModel;
using Microsoft.Practices.Prism.Commands;

using CALRIDEX.PRIRORIO.WPF.MVVM;
using CALRIDEX.PRIVELIX.Application.Common;
using CALRIDEX.PRIVELIX.Application;
using AppContext = CALRIDEX.PRIVELIX.Application.AppContext;
using CALRIDEX.PRIVELIX.Application.BLL.ZtManager;
using CALRIDEX.PRIRORIO.Core.DBHelper;
using System.Collections;
using System.Data;
using System.Collections.Generic;
using System.Linq;

namespace CALRIDEX.PRIVELIX.Desktop.ViewModels.ZtManager
{
    public class RepairQykmViewModel : ViewModelBase
    {
        private ICommand queDingCommand;
        private ICommand quXiaoCommand;

        /// <summary>
        /// Created on first read and cached, so the bound button keeps getting the same command
        /// instance.
        /// </summary>
        public ICommand QueDingCommand
        {
            get
            {

                if (queDingCommand == null)
                {
                    queDingCommand = new DelegateCommand(Jgqykm);
                }
                return queDingCommand;
            }
        }

        public ICommand QuXiaoCommand
        {
            get
            {

                if (quXiaoCommand == null)
                {
                    quXiaoCommand = new DelegateCommand(QuXiao);
                }
                return quXiaoCommand;
            }
        }

        private void Jgqykm()
        {
            // Splitting below uses fgf[0], so an empty separator would fail there; the method
            // stops with a prompt before any progress bar or worker starts.
            if (string.IsNullOrEmpty(fgf))
            {
                ShowDialogRequest.Raise(new MessageBoxNotification
                {
                    Content = "请先输入科目代码分隔符！",
                    ParentWindow = this.Window
                });


                return;
            }

            // The progress bar opened here is closed by the completion handler, on the failure
            // paths as well as on success.
            ShowProgressBarRequest.Raise(null);
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (sender, e) =>
            {
                int jznd = 0;
                // The ledger year is the first four characters of the QSRQ_Q text parsed as an
                // integer. With no project or no QSRQ_Q it stays 0. If those characters are not
                // digits, int.Parse throws inside DoWork and the failure reaches the completion
                // handler as e.Error.
                if (AppContext.CurrentProjectInfo != null && AppContext.CurrentProjectInfo.QSRQ_Q != null)
                {
                    jznd = int.Parse(AppContext.CurrentProjectInfo.QSRQ_Q.ToString().Substring(0,4));
                }

                Hashtable ht = new Hashtable();
                ht.Add("ND", jznd);
                ht.Add("FGF", fgf);


                // A zero count sets the not-found error in e.Result. A null result changes
                // nothing, and the completion handler still goes on to JgFyyeb.
                object a = DB.ZtDBHelper.QueryForObject("getQYKMCount", ht);
                if (a != null)
                {
                    if (int.Parse(a.ToString()) > 0)
                    {

                        DataTable dt = DB.ZtDBHelper.QueryForDataTable("getQYKMS", ht);
                        if (dt != null && dt.Rows.Count != 0)
                        {
                            List<Hashtable> htS = new List<Hashtable>();
                            foreach (DataRow dr in dt.Rows)
                            {
                                string km_dm = dr["KM_DM"].ToString();
                                Hashtable htTemp = new Hashtable();
                                htTemp["ND"] = dr["ND"];
                                htTemp["KM_DM"] = km_dm;
                                htTemp["KM_MC"] = dr["KM_MC"];
                                htTemp["KMXZ"] = dr["KMXZ"];
                                string[] fgfs = km_dm.Split(fgf[0]);
                                // With separator '.', code 1001.01.02 splits into three parts, so
                                // KMJC is 3 and the parent code is everything before the last '.',
                                // which is 1001.01. A code without the separator, such as 1001, is
                                // first level: its parent is the fixed code A0 and its full name
                                // KM_QC is its own name.
                                if (fgfs.Length > 1)
                                {
                                    htTemp["KMJC"] = fgfs.Length;
                                    htTemp["SJ_KM_DM"] = km_dm.Substring(0, km_dm.LastIndexOf(fgf[0]));
                                    htTemp["KM_QC"] = "";
                                }
                                else
                                {
                                    htTemp["KMJC"] = "1";
                                    htTemp["SJ_KM_DM"] = "A0";
                                    htTemp["KM_QC"] = dr["KM_MC"];
                                }
                                htS.Add(htTemp);
                            }
                            // The leaf check needs every account's parent code, which is why the
                            // first loop finishes before any flag is set or any row is written.
                            foreach (Hashtable item in htS)
                            {
                                // An account is a leaf (MJBZ Y) only when no collected account
                                // names it as parent; with 1001 and 1001.01 in the list, 1001 gets
                                // N and 1001.01 gets Y.
                                bool bl = htS.Where(t => t["SJ_KM_DM"].Equals(item["KM_DM"])).Any();

                                item["MJBZ"] = bl == true ? "N" : "Y";

                                IDBHelper jzDb = DB.ZtDBHelper;
                                // Each account is written in its own transaction, so updates
                                // already committed stay when a later one fails. The failure goes
                                // into e.Result, a later failure replaces it, and the loop
                                // continues with the remaining accounts.
                                try
                                {
                                    jzDb.BeginTransaction();
                                    jzDb.Update("UpdateQykms", item);
                                    jzDb.CommitTransaction();
                                }
                                catch (System.Exception ex)
                                {
                                    jzDb.RollbackTransaction();
                                    e.Result = ex;
                                }
                            }

                            // Runs once after the loop, whether or not any update failed.
                            ZtMgr.UpdateQYKMQC();


                        }

                    }
                    else
                    {
                        e.Result = new Exception("未找到以[ " + fgf + " ]为分隔符的科目，请确认您输入的分隔符是否正确！");
                    }

                }
            };

            worker.RunWorkerCompleted += (sender, e) => 
            {
                CloseProgressBarRequest.Raise(null);

                // Failures arrive through two channels. An uncaught exception in DoWork comes as
                // e.Error, while caught update failures and the not-found case come as an
                // Exception placed in e.Result. Either one shows its message and skips the balance
                // rebuild.
                if (e.Error != null || e.Result is Exception)
                {
                    Exception a = e.Error ?? e.Result as Exception;
                    ShowDialogRequest.Raise(new MessageBoxNotification
                    {
                        Content = a.Message,
                        ParentWindow = this.Window
                    });

                    return;
                }

                // JgFyyeb starts its own worker and progress bar, and it is reached only after
                // this bar has been closed.
                JgFyyeb();

               

            };

            worker.RunWorkerAsync();

        }

        //计算分月余额表
        public void JgFyyeb()
        {
            // Same year derivation as in Jgqykm; jznd is captured by both worker lambdas and
            // passed on to SaveKMYE.
            int jznd = 0;
            if (AppContext.CurrentProjectInfo != null && AppContext.CurrentProjectInfo.QSRQ_Q != null)
            {
                jznd = int.Parse(AppContext.CurrentProjectInfo.QSRQ_Q.ToString().Substring(0, 4));
            }

            Hashtable ht = new Hashtable();
            ht.Add("ND", jznd);


            DataTable dt_qykm = null;
            DataTable dt_pzxx = null;
            DataTable dt_kmye = null;

            DataTable dt_kmyeNew = null;


            ShowProgressBarRequest.Raise(null);
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (sender, e) =>
            {
                //获取科目级次字典
                dt_qykm = DB.ZtDBHelper.QueryForDataTable("getNDQYKM", ht);

                //获取凭证信息
                dt_pzxx = DB.ZtDBHelper.QueryForDataTable("getNDPZXX", ht);



                //获取期初余额
                dt_kmye = DB.ZtDBHelper.QueryForDataTable("getKMYE1", ht);

                // Clone copies only the columns of the stored balance table, so the new rows have
                // the columns SaveKMYE inserts. The (PZQJ, KM_DM) key makes a second row for the
                // same month and account throw on Rows.Add, so an account code repeated in dt_qykm
                // stops the whole rebuild.
                dt_kmyeNew = dt_kmye.Clone();
                dt_kmyeNew.PrimaryKey = new DataColumn[2] { dt_kmyeNew.Columns["PZQJ"], dt_kmyeNew.Columns["KM_DM"] };

                // Accounts are processed in the order getNDQYKM returns them. A non-leaf account's
                // monthly amounts are summed from its children's rows already added to dt_kmyeNew,
                // so only children that come before their parent in this order are counted.
                for (int i = 0; i < dt_qykm.Rows.Count; i++)
                {
                    decimal jflj = 0;
                    decimal dflj = 0;
                    // Months run from 1 to 12. jflj and dflj are declared outside this loop and
                    // carry the running debit and credit totals that become the year-to-date
                    // columns BNLJJF and BNLJDF.
                    for (int k = 1; k <= 12; k++)
                    {
                        decimal Jfje = 0;
                        decimal Dfje = 0;


                        string km_dm = dt_qykm.Rows[i]["KM_DM"].ToString();

                        // The row is made from dt_kmye's schema but never added to it, so
                        // dt_kmye.Select below still sees only stored balances.
                        DataRow dtKmye_Row = dt_kmye.NewRow();

                        dtKmye_Row["ND"] = jznd;
                        dtKmye_Row["QCJDBZ"] = dt_qykm.Rows[i]["KMXZ"].ToString();
                        dtKmye_Row["QMJDBZ"] = dt_qykm.Rows[i]["KMXZ"].ToString();
                        dtKmye_Row["PZQJ"] = k.ToString();
                        dtKmye_Row["KM_DM"] = km_dm;

                        dtKmye_Row["QCJE"] = 0;
                        dtKmye_Row["QMJE"] = 0;

                        //处理期初
                        if (k == 1)
                        {
                            // January opening comes from the earliest stored period of this
                            // account; with none it stays 0. It is read as the ledger statements
                            // read it (the amount on the side QCJDBZ names, a backup's credits being
                            // negative) and turned to the account's own side, as the sums below are.
                            DataRow[] drs = dt_kmye.Select("KM_DM='" + km_dm + "'", "PZQJ");
                            if (drs.Where(t => t != null).Count() > 0)
                            {
                                bool credit = drs[0]["QCJDBZ"].ToString() == "D" || drs[0]["QCJDBZ"].ToString() == "贷";
                                dtKmye_Row["QCJE"] = Math.Abs(Convert.ToDecimal(drs[0]["QCJE"])) * (credit == (dt_qykm.Rows[i]["KMXZ"].ToString() == "J") ? -1 : 1);
                            }
                        }
                        else
                        {
                            // From February on, the opening amount is the closing amount of the
                            // same account's previous month, which this loop has already computed;
                            // with no such row it stays 0.
                            DataRow[] drs = dt_kmyeNew.Select("PZQJ='" + (k - 1) + "' and KM_DM='" + km_dm + "'");
                            if (drs != null && drs.Where(t => t != null).Count() > 0)
                            {
                                dtKmye_Row["QCJE"] = drs[0]["QMJE"];
                            }
                        }



                        //处理当期发生额
                        //明细科目
                        string mjbz = dt_qykm.Rows[i]["MJBZ"].ToString();
                        // Leaf accounts take their movements straight from the vouchers. Compute
                        // returns DBNull when no voucher line matches the month and account, and
                        // that leaves the side at 0.
                        if (mjbz == "Y")
                        {

                            Jfje = 0;
                            Dfje = 0;

                            //借方
                            object jfje_temp = dt_pzxx.Compute("Sum(JFJE)", "PZQJ='" + k + "' and KM_DM='" + km_dm + "'");
                            if (jfje_temp != DBNull.Value)
                            {
                                Jfje += decimal.Parse(jfje_temp.ToString());
                            }

                            object dfje_temp = dt_pzxx.Compute("Sum(DFJE)", "PZQJ='" + k + "' and KM_DM='" + km_dm + "'");
                            if (dfje_temp != DBNull.Value)
                            {
                                Dfje += decimal.Parse(dfje_temp.ToString());
                            }

                            dtKmye_Row["JFJE"] = Jfje;
                            dtKmye_Row["DFJE"] = Dfje;

                            jflj += Jfje;
                            dflj += Dfje;
                        }
                        else
                        {
                            Jfje = 0;
                            Dfje = 0;

                            // Other accounts add up, for the same month, the computed rows of
                            // every account whose parent code is this one. These are direct
                            // children only; deeper levels reach the parent only through those
                            // children's own totals.
                            DataRow[] drs = dt_qykm.Select("SJ_KM_DM='" + km_dm + "'");
                            if (drs != null && drs.Where(t => t != null).Count() > 0)
                            {
                                foreach (DataRow drr in drs)
                                {
                                    object jfje_temp = dt_kmyeNew.Compute("Sum(JFJE)", "PZQJ='" + k + "' and KM_DM='" + drr["KM_DM"] + "'");
                                    if (jfje_temp != DBNull.Value)
                                    {
                                        Jfje += decimal.Parse(jfje_temp.ToString());
                                    }

                                    object dfje_temp = dt_kmyeNew.Compute("Sum(DFJE)", "PZQJ='" + k + "' and KM_DM='" + drr["KM_DM"] + "'");
                                    if (dfje_temp != DBNull.Value)
                                    {
                                        Dfje += decimal.Parse(dfje_temp.ToString());
                                    }
                                }
                            }

                            dtKmye_Row["JFJE"] = Jfje;
                            dtKmye_Row["DFJE"] = Dfje;

                            jflj += Jfje;
                            dflj += Dfje;
                        }


                        // The closing balance follows the account's nature. With opening 100,
                        // debits 30 and credits 10, a debit-nature account (KMXZ J) closes at 120,
                        // and any other KMXZ gives 100 + 10 − 30 = 80.
                        string kmxz = dt_qykm.Rows[i]["KMXZ"].ToString();
                        if (kmxz == "J")
                        {
                            dtKmye_Row["QMJE"] = decimal.Parse(dtKmye_Row["QCJE"].ToString()) + Jfje - Dfje;
                        }
                        else
                        {
                            dtKmye_Row["QMJE"] = decimal.Parse(dtKmye_Row["QCJE"].ToString()) + Dfje - Jfje;
                        }

                        dtKmye_Row["BNLJJF"] = jflj;
                        dtKmye_Row["BNLJDF"] = dflj;
                        // A row created by dt_kmye cannot be added to another table, so its values
                        // are copied in through ItemArray.
                        dt_kmyeNew.Rows.Add(dtKmye_Row.ItemArray);

                    }
                }

                // ToTable returns a copy of the rows ordered by account code, which is the order
                // SaveKMYE inserts them in.
                DataView dv = dt_kmyeNew.DefaultView;
                dv.Sort = "KM_DM";

                e.Result = dv.ToTable();

            };
            // Runs on the UI thread. A worker exception is rethrown here after the bar closes,
            // which skips the save and the success message. The finally closes the bar again on
            // every path, including a failed save.
            worker.RunWorkerCompleted += (sender, e) =>
            {
                try
                {
                    if (e.Error != null)
                    {
                        CloseProgressBarRequest.Raise(null);

                        throw e.Error;
                    }

                    DataTable dt = e.Result as DataTable;

                    SaveKMYE(dt, jznd);

                    ShowDialogRequest.Raise(new MessageBoxNotification
                        {
                            Content = "科目级次及分月余额表重新生成成功！",
                            ParentWindow = Window
                        });

                }
                finally
                {
                    CloseProgressBarRequest.Raise(null);
                }
            };

            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Replaces the year's balances as one unit. The delete and every insert share a
        /// transaction, so any failure rolls back to the old rows and rethrows to the caller. Each
        /// row is passed as a Hashtable keyed by column name.
        /// </summary>
        public void SaveKMYE(DataTable dt, int jznd)
        {
            IDBHelper jzDb = DB.ZtDBHelper;
            try
            {
                jzDb.BeginTransaction();
                jzDb.Delete("delKMYE", jznd);
                foreach (DataRowView drv in dt.AsDataView())
                {
                    Hashtable htInsert = new Hashtable();
                    foreach (DataColumn dc in dt.Columns)
                    {
                        htInsert[dc.ColumnName] = drv[dc.ColumnName];
                    }
                    jzDb.Insert("InsertKMYE", htInsert);
                }

                jzDb.CommitTransaction();
            }
            catch
            {
                jzDb.RollbackTransaction();
                throw;
            }
        }

        /// <summary>
        /// Closes the dialog without saving anything.
        /// </summary>
        public void QuXiao()
        {
            this.Window.Close();
        }

        /// <summary>
        /// Init runs in the constructor, so TxtContent is set before the view binds to it.
        /// </summary>
        public RepairQykmViewModel()
        {
            Init();
        }

        private string txtContent;
        public override void Init()
        {
            base.Init();

            txtContent = "此功能用于修复因科目代码长度不标准,而导致系统无法计算科目上下级关系的账套,如果导入的企业帐套在浏览时没有问题请不要使用此功能。";
        }

        public string TxtContent
        {
            get
            {
                return txtContent;
            }
            set
            {
                txtContent = value;
                this.RaisePropertyChanged("TxtContent");
            }
        }

        private string fgf;
        public string FGF
        {
            get
            {
                return fgf;
            }
            set
            {
                fgf = value;
                this.RaisePropertyChanged("FGF");
            }
        }
    }
}
