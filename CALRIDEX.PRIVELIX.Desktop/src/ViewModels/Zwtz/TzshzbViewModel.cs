/*
 * Builds a tree of rows carrying JFJE and DFJE amounts for the current project and shows it in
 * TzshzbList. initTzshzbList is run by Init and by CxCommand, and it queries TzshzbMgr on a
 * BackgroundWorker. The completion handler expands each root row through the recursive BuildData,
 * which gathers all descendants into the shared list field. That list is then filtered by SelKMJC
 * and XsChecked, sorted by KmDm and copied into TzshzbList.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Interactivity.InteractionRequest;
using System.Collections.ObjectModel;
using CALRIDEX.PRIVELIX.Application.Entity.Zwtz;
using CALRIDEX.PRIVELIX.Application.BLL.Sjtb;
using System.ComponentModel;
using System.Collections;
using CALRIDEX.PRIVELIX.Application.BLL.Zwtz;
using System.Data;
using CALRIDEX.PRIRORIO.WPF.MVVM;
using CALRIDEX.PRIVELIX.Application;
using AppContext = CALRIDEX.PRIVELIX.Application.AppContext;

namespace CALRIDEX.PRIVELIX.Desktop.ViewModels.Zwtz
{
    public class TzshzbViewModel : ViewModelBase
    {
        ICommand cxCommand;

        /// <summary>
        /// Created on first access and then reused; executing it reloads the list using the current
        /// SelKMJC and XsChecked.
        /// </summary>
        public ICommand CxCommand
        {
            get
            {
                if (cxCommand == null)
                {
                    cxCommand = new DelegateCommand(initTzshzbList);
                }
                return cxCommand;
            }
        }

        //@Summary{通用列表定义,绑定到视图层,grid控件引用} 
        public ObservableCollection<Tzshzb> TzshzbList
        {
            get;
            set;
        }

        /// <summary>
        /// Level choices for the drop-down; the constructor fills it with 1 and 2.
        /// </summary>
        public ObservableCollection<Int32> KmjcJhItems = new ObservableCollection<Int32>();
        public ObservableCollection<Int32> KMJCJH
        {
            get
            {
                return KmjcJhItems;
            }
            set
            {
                KmjcJhItems = value;
            }
        }

        private Int32 selkmjc;
        /// <summary>
        /// Deepest Kmjc kept in TzshzbList: with the default 2, level-1 and level-2 nodes are shown
        /// and deeper ones are dropped.
        /// </summary>
        public Int32 SelKMJC
        {
            get
            {
                return selkmjc;
            }
            set
            {
                selkmjc = value;
                RaisePropertyChanged("SelKMJC");
            }
        }

        private String xsChecked;
        /// <summary>
        /// Held as text; only a value equal to "true", ignoring case, turns on the non-zero filter.
        /// </summary>
        public String XsChecked
        {
            get
            {
                return xsChecked;
            }
            set
            {
                xsChecked = value;
                RaisePropertyChanged("XsChecked");
            }
        }

        private void InitKmjcJh()
        {
            KMJCJH.Add(1);
            KMJCJH.Add(2);
        }

        public TzshzbViewModel()
        {
            SelKMJC = 2;

            //调用方法绑定科目级次到下拉框

            InitKmjcJh();

            XsChecked = "false";

            //初始一个列表,供UI引用
            TzshzbList = new ObservableCollection<Tzshzb>();
        }

        /// <summary>
        /// 初始化方法
        /// </summary>
        public override void Init()
        {
            base.Init();
            initTzshzbList();
        }

        /// <summary>
        /// Flat store of every node built in a run, filled by BuildData and by the completion
        /// handler, and cleared at the start of each run.
        /// </summary>
        List<Tzshzb> list = new List<Tzshzb>();
        private void initTzshzbList()
        {
            String nd = "";
            // With no project, nd stays empty and no KJZD_DM is sent; a project without QSRQ_Q
            // stops the load with a message before the progress bar appears.
            if (AppContext.CurrentProjectInfo != null)
            {
                if (AppContext.CurrentProjectInfo.QSRQ_Q != null)
                {
                    nd = AppContext.CurrentProjectInfo.QSRQ_Q.ToString().Substring(0, 4);
                }
                else
                {
                    this.ShowDialogRequest.Raise(new MessageBoxNotification()
                    {
                        Content = "项目基本信息中未设置鉴证年度！",
                        ParentWindow = this.Window,
                    });

                    return;
                }
            }

            ShowProgressBarRequest.Raise(null);

            var project = AppContext.CurrentProjectInfo;

            list.Clear();
            TzshzbList.Clear();

            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += (sender, e) =>
            {
                SjtbMgr.Tbsj("PZTZS");

                Hashtable ht = new Hashtable();
                ht.Add("ND", nd);
                if (project != null)
                {
                    ht.Add("KJZD_DM", project.SydKjzz);
                }
                DataTable dt = TzshzbMgr.GetTzshzb(ht);

                DataView dv = dt.DefaultView;
                // Keep only root rows, those whose SJ_XTKM_DM is '0'.
                dv.RowFilter = "SJ_XTKM_DM='0' ";
                e.Result = dv;
            };
            // Raised on the synchronization context of the thread that called RunWorkerAsync, so
            // TzshzbList is filled there; on error the progress bar is closed and the worker's
            // exception is rethrown.
            bw.RunWorkerCompleted += (sender, e) =>
            {
                if (e.Error != null)
                {
                    CloseProgressBarRequest.Raise(null);
                    throw e.Error;
                }
                try
                {
                    DataView dv = e.Result as DataView;

                    foreach (DataRowView drv in dv)
                    {
                        Tzshzb tzshzb = new Tzshzb();
                        tzshzb.DisplayKmDm = drv["DISPLAY_XTKM_DM"].ToString();
                        tzshzb.KmDm = drv["XTKM_DM"].ToString();
                        tzshzb.KmMc = drv["XTKM_MC"].ToString();
                        // Root amounts start as null and stay null unless BuildData adds children
                        // into them, which happens only for Kmjc 1.
                        tzshzb.Kmxz = "";
                        tzshzb.Jfje = null;
                        tzshzb.Dfje = null;
                        tzshzb.Kmjc = Int32.Parse(drv["KMJC"].ToString());


                        BuildData(tzshzb, dv);
                        list.Add(tzshzb);
                    }

                    var query = list.Where(p => p.Kmjc <= SelKMJC);

                    if (XsChecked.ToLower() == "true")
                    {
                        // Root nodes always have an empty Kmxz, so this filter drops them; null
                        // amounts count as non-zero here.
                        query = query.Where(p => (p.Dfje != 0 || p.Jfje != 0) && p.Kmxz != "");
                    }

                    // Nodes were added children-first, so this string sort by KmDm sets the
                    // display order.
                    query = query.OrderBy(p => p.KmDm);
                    foreach (Tzshzb data in query)
                    {
                        TzshzbList.Add(data);
                    }
                }
                finally
                {
                    CloseProgressBarRequest.Raise(null);
                }
            };
            bw.RunWorkerAsync();

        }

        /// <summary>
        /// Depth-first walk: selects rows whose SJ_XTKM_DM matches the parent's DisplayKmDm, builds
        /// a node for each row, links it to the parent, recurses, then adds it to list.
        /// </summary>
        private void BuildData(Tzshzb parent, DataView dv)
        {
            dv.RowFilter = "SJ_XTKM_DM='" + parent.DisplayKmDm + "'";
            if (dv.Count > 0)
            {
                foreach (DataRowView drv in dv)
                {
                    Tzshzb tzshzb = new Tzshzb();
                    tzshzb.DisplayKmDm = drv["DISPLAY_XTKM_DM"].ToString();
                    tzshzb.KmDm = drv["XTKM_DM"].ToString();
                    tzshzb.KmMc = drv["XTKM_MC"].ToString();
                    tzshzb.Kmxz = drv["KMXZ"].ToString();
                    // Empty or non-numeric amounts make decimal.Parse throw; the handler's finally
                    // block still closes the progress bar.
                    tzshzb.Jfje = decimal.Parse(drv["JFJE"].ToString());
                    tzshzb.Dfje = decimal.Parse(drv["DFJE"].ToString());
                    tzshzb.Kmjc = Int32.Parse(drv["KMJC"].ToString());

                    // Only level-1 parents total their direct children: children with JFJE 100 and
                    // 50 give the parent a Jfje of 150, while deeper parents keep their own row
                    // amounts.
                    if (parent.Kmjc == 1)
                    {
                        parent.Jfje = (parent.Jfje ?? 0) + decimal.Parse(drv["JFJE"].ToString());
                        parent.Dfje = (parent.Dfje ?? 0) + decimal.Parse(drv["DFJE"].ToString());
                    }

                    tzshzb.parent = parent;

                    BuildData(tzshzb, dv);
                    list.Add(tzshzb);
                }
            }

        }
    }
}
