/*
 * Drives a WPF screen for a voucher check working paper. A query panel finds vouchers by subject,
 * fiscal year, period range and text or amount filters, and an editor holds the checked vouchers
 * as rows of a paper with header fields, which it saves, deletes and exports to an Excel template.
 * Init loads the subject tree, the fiscal years, the periods and the paper tree, then fills the
 * editor according to ParamsData: a Hashtable reopens a stored paper by its code, a DataView seeds
 * rows from chosen vouchers, and anything else starts an empty grid. The query side fills Dt_Zzxx,
 * and ScCcbClickFun hands its ticked rows as a DataView to a modal PzjcView window. The shared
 * paper code bbdm, set by Init or selectDgFun, must be present before SaveFun will run.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using CALRIDEX.PRIRORIO.WPF.MVVM;
using CALRIDEX.PRIRORIO.Core;
using CALRIDEX.PRIRORIO.CELL.Controls;

using CALRIDEX.PRIVELIX.Seedwork;
using CALRIDEX.PRIVELIX.Seedwork.Utility;
using CALRIDEX.PRIVELIX.Desktop.ViewModels.MyCommands;
using CALRIDEX.PRIVELIX.Application;
using AppContext = CALRIDEX.PRIVELIX.Application.AppContext;
using CALRIDEX.PRIVELIX.Application.BLL.ZtManager;
using CALRIDEX.PRIVELIX.Application.BLL.Pzjc;
using CALRIDEX.PRIVELIX.Application.BLL.ZtView;

using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Interactivity.InteractionRequest;
using NPOI.HSSF.UserModel;
using System.Windows.Forms;
namespace CALRIDEX.PRIVELIX.Desktop.ViewModels.Pzjc
{
    /// <summary>
    /// Keeps two separate grids on one object: the editor table dt_jcpz and the query result
    /// dt_Zzxx. They share only the IsCheckAll flag and the window requests inherited from
    /// ViewModelBase.
    /// </summary>
    public class PzjcViewModel : ViewModelBase
    {
        #region 底稿需要参数

        /// <summary>
        /// Null until Init reads it from ParamsData or selectDgFun sets it. SaveFun refuses to run
        /// while it is empty, and deltRowFun sends it as BBZL_DM.
        /// </summary>
        string bbdm;//是否是点击已有底稿进入，有就加载，没有就是默认模板

        /// <summary>
        /// Backing table of the editor grid. InitDtJcpz or the loaded ITEM table replaces it
        /// wholesale, while AddRowFun, CheckFun and deltRowFun edit it in place. Its ISCHECKED and
        /// HDNR_1..HDNR_7 cells hold the strings "True"/"False" rather than booleans.
        /// </summary>
        DataTable dt_jcpz;//检查凭证
        /// <summary>
        /// Top level of the paper tree. InitDg assigns it, already filtered to the rows whose
        /// PARENT_BBZLDM is '06'.
        /// </summary>
        public DataView Root
        {
            get { return root;}
            set{root=value;RaisePropertyChanged("Root");}
        }

        /// <summary>
        /// Init first fills this from the project's start date; a reopened paper's stored header
        /// then overwrites it.
        /// </summary>
        string sssq_q;//所属时期起
        string sssq_z;//所属时期止

        string bzr; //检查人员
        string bzrq;
        string fhr; //复核人员
        string fhrq;
        string hdnrsm;
        string shjl;
        string dbfsxcl;
        
        /// <summary>
        /// Bound as a string. Init sets it to "False" when a stored paper is reopened, so the
        /// chosen paper stays fixed.
        /// </summary>
        string dgEnable;//底稿是否允许选择
        
        System.Data.DataRowView selectPz;//选中的凭证行
        
        ICommand addRowCommand;//增加底稿行命令
        ICommand saveCommand;//保存底稿命令
        ICommand dgSelectionChangedCommand;//左侧底稿树节点选择改变命令
        ICommand deltRowCommand;//删除底稿行命令
        ICommand dgxzCommand;//选择底稿命令
        ICommand checkCommand;//检查问题的底稿信息命令
        string bshdwmc;//被审计单位名称

        /// <summary>
        /// dgSelectChangeFun sets this back to 0 whenever the paper tree selection changes.
        /// </summary>
        int selDgIndex=0;//左侧底稿树选中

        string selDgmc;//选中底稿名称

        /// <summary>
        /// Starts visible. Init collapses it when the screen is opened with a DataView of vouchers
        /// instead of a stored paper.
        /// </summary>
        Visibility btnExportVisiable=Visibility.Visible; //打印导出检查底稿btn

        #endregion

        #region 构造函数

        /// <summary>
        /// Does nothing; all loading happens in Init, so the properties stay null until Init runs.
        /// </summary>
        public PzjcViewModel()
        {

        }
        #endregion


        /// <summary>
        /// 导出按钮显示
        /// </summary>
        public Visibility BtnExportVisiable
        {
            get { return btnExportVisiable; }
            set { btnExportVisiable = value; RaisePropertyChanged("BtnExportVisiable"); }
        }

        #region 属性

        /// <summary>
        /// 底稿是否允许编辑
        /// </summary>
        public string DgEnable
        {
            get
            {
                return dgEnable;
            }
            set
            {
                dgEnable = value;
                RaisePropertyChanged("DgEnable");
            }
        }

        /// <summary>
        /// 被审计单位名称
        /// </summary>
        public string BSHDWMC
        {
            get
            {
                return bshdwmc;
            }
            set
            {
                bshdwmc = value;
                RaisePropertyChanged("BSHDWMC");
            }
        }
        /// <summary>
        /// 用户选择的集合中的单行数据，在此处bind，为了保存的时候不会远程无法获取值
        /// </summary>
        public System.Data.DataRowView SelectPz
        {
            get { return selectPz; }
            set { selectPz = value; RaisePropertyChanged("SelectPz"); }
        }
        /// <summary>
        /// 审计时间
        /// </summary>
        public string SSSQ_Q
        {
            get
            {
                return sssq_q;
            }
            set
            {
                sssq_q = value;
                RaisePropertyChanged("SSSQ_Q");
            }
        }
        /// <summary>
        /// 审计时间
        /// </summary>
        public string SSSQ_Z
        {
            get
            {
                return sssq_z;
            }
            set
            {
                sssq_z = value;
                RaisePropertyChanged("SSSQ_Z");
            }
        }
        /// <summary>
        /// 编制人
        /// </summary>
        public string BZR
        {
            get
            {
                return bzr;
            }
            set
            {
                bzr = value;
                RaisePropertyChanged("BZR");
            }
        }

        /// <summary>
        /// 编制日期
        /// </summary>
        public string BZRQ
        {
            get
            {
                return bzrq;
            }
            set
            {
                bzrq = value;
                RaisePropertyChanged("BZRQ");
            }
        }

        /// <summary>
        /// 复核人
        /// </summary>
        public string FHR
        {
            get
            {
                return fhr;
            }
            set
            {
                fhr = value;
                RaisePropertyChanged("FHR");
            }
        }
        /// <summary>
        /// 复核日期
        /// </summary>
        public string FHRQ
        {
            get
            {
                return fhrq;
            }
            set
            {
                fhrq = value;
                RaisePropertyChanged("FHRQ");
            }
        }

        /// <summary>
        /// 核对内容说明
        /// </summary>
        public string HDNRSM
        {
            get
            {
                return hdnrsm;
            }
            set
            {

                hdnrsm = value;
                RaisePropertyChanged("HDNRSM");
            }
        }
        /// <summary>
        /// 审核结论
        /// </summary>
        public string SHJL
        {
            get
            {
                return shjl;
            }
            set
            {
                shjl = value;
                RaisePropertyChanged("SHJL");
            }
        }

        /// <summary>
        /// 对被审计单位查账情况处理
        /// </summary>
        public string DBFSXCL
        {
            get
            {
                return dbfsxcl;
            }
            set
            {
                dbfsxcl = value;
                RaisePropertyChanged("DBFSXCL");
            }
        }
        /// <summary>
        /// 凭证检查的数据源
        /// </summary>
        public System.Data.DataTable Dt_jcpz
        {
            get { return dt_jcpz; }
            set {
                dt_jcpz = value; 
                RaisePropertyChanged("Dt_jcpz");
            }
        }

        /// <summary>
        /// 左侧菜单选中
        /// </summary>
        public int SelDgIndex
        {
            get
            {
                return selDgIndex;
            }
            set
            {
                selDgIndex = value;
                RaisePropertyChanged("SelDgIndex");
            }
        }

        /// <summary>
        /// 选中底稿名称
        /// </summary>
        public string SelDgmc
        {
            get
            {
                return selDgmc;
            }
            set
            {
                selDgmc = value;
                RaisePropertyChanged("SelDgmc");
            }
        }
        #endregion

        #region 命令
        /// <summary>
        /// 添加一行命令,
        /// </summary>
        public ICommand AddRowCommand
        {
            get { 
                if (addRowCommand == null)
                {
                    // Created on first read and cached, so every binding to this property gets the
                    // same command instance.
                    addRowCommand = new DelegateCommand(AddRowFun);
                }
                return addRowCommand; 
            }
        }
        /// <summary>
        /// 保存命令,执行底稿保存方法
        /// </summary>
        public ICommand SaveCommand
        {
            get
            {
                if (saveCommand == null)
                {
                    saveCommand = new DelegateCommand(SaveFun);
                }
                return saveCommand;
            }
        }

        public ICommand DgSelectionChangedCommand
        {
            get
            {
                if (dgSelectionChangedCommand == null)
                {
                    dgSelectionChangedCommand = new DelegateCommand(dgSelectChangeFun);
                }
                return dgSelectionChangedCommand;
            }
        }

        /// <summary>
        /// 选择底稿命令
        /// </summary>
        public ICommand DgxzCommand
        {
            get
            {
                if (dgxzCommand == null)
                {
                    // The string parameter is the paper code that selectDgFun stores in bbdm.
                    dgxzCommand = new DelegateCommand<string>(selectDgFun);
                }
                return dgxzCommand;
            }
        }

        /// <summary>
        /// 检查命令
        /// </summary>
        public ICommand CheckCommand
        {
            get
            {
                if (checkCommand == null)
                {
                    checkCommand = new DelegateCommand(CheckFun);
                }
                return checkCommand;
            }
        }
        
        /// <summary>
        /// 检查命令事件
        /// </summary>
        private void CheckFun()
        {
            // Any value other than "True", including null before the first press, counts as
            // unticked. The first press therefore ticks every row, the second clears them, and so
            // on.
            if ("True".Equals(IsCheckAll))
            {
                foreach (DataRow dr in dt_jcpz.Rows)
                {
                    // The same IsCheckAll flag is also flipped by CheckAllFun for the query grid,
                    // so pressing one toggle changes the state the other one starts from.
                    dr["ISCHECKED"] = "False";
                }
                IsCheckAll = "False";
            }
            else
            {
                foreach (DataRow dr in dt_jcpz.Rows)
                {
                    dr["ISCHECKED"] = "True";
                }
                IsCheckAll = "True";
            }
            // Assigning the same table back raises PropertyChanged, so the bound grid refreshes
            // after the in-place edits.
            Dt_jcpz = dt_jcpz;
        }

        /// <summary>
        /// 删除底稿行命令
        /// </summary>
        public ICommand DeltRowCommand
        {
            get
            {
                if (deltRowCommand == null)
                {
                    deltRowCommand = new DelegateCommand(deltRowFun);
                }
                return deltRowCommand;
            }
        }

        #endregion
        #region 实现IActiveAware接口
        /// <summary>
        /// 初始化视图数据
        /// </summary>
        public override void Init()
        {
            // Order matters here: the lookup tables are loaded first, the empty check guards
            // everything that indexes them, and InitDg must run before the bbdm lookup that reads
            // dt_dg.
            base.Init();

            #region 已被修改，变为默认全部科目

            // A KeyNotFoundException from the first subject-tree load is retried once; a second
            // failure propagates out of Init.
            try
            {
                this.InitQykm();
            }
            catch (KeyNotFoundException knfe)
            {
                this.InitQykm();
            }
            // InitKjnd fills dt_kjnd, and InitKjqj fills the 1..12 period lists that the defaults
            // below read.
            this.InitKjnd();
            this.InitKjqj();

            // Stops before SelectKJND takes DefaultView[0], which would throw on an empty table,
            // and before the paper is filled.
            if (dt_kjnd == null || dt_kjnd.Rows.Count == 0)
            {
                ShowDialogRequest.Raise(new MessageBoxNotification()
                {
                    Content = "请先进行账套数据导入",
                    ParentWindow = this.Window
                });
                return;
            }
            // The progress bar waits only for the background GetBcPzxx call. The rest of Init
            // continues at once and does not wait for that work to finish.
            ShowProgressBarRequest.Raise(null);

                    BackgroundWorker bw = new BackgroundWorker();
                    bw.DoWork += (sender, e) =>
                    {
                        ZtMgr.GetBcPzxx();
                    };

                    bw.RunWorkerCompleted += (sender, e) =>
                    {
                        CloseProgressBarRequest.Raise(null);
                    };

                    bw.RunWorkerAsync();

            #endregion

            // kjqja is filled ascending and kjqjb descending, so the defaults are period 1 to
            // period 12, the full year.
            Selkjqja = kjqja.FirstOrDefault();
            Selkjqjb = kjqjb.FirstOrDefault();

            this.SelectKJND = dt_kjnd.DefaultView[0];
            this.InitDg();
            this.BSHDWMC = AppContext.CurrentTODO["BJZR_MC"].ToString();
            this.SSSQ_Q = AppContext.CurrentProjectInfo.QSRQ_Q.Value.Date.ToShortDateString();

            this.SSSQ_Z = AppContext.CurrentProjectInfo.QSRQ_Z.Value.Date.ToShortDateString();

            if (this.ParamsData is Hashtable)
            {
                //如果是点击进来的
                Hashtable ht = this.ParamsData as Hashtable;
                // The Hashtable carries BBZLDM, BZR, FHR, BZRQ and FHRQ, and each must be present
                // because ToString is called on it. The header values may be replaced again below
                // by the stored paper.
                bbdm = ht["BBZLDM"].ToString();
                BZR = ht["BZR"].ToString();
                FHR = ht["FHR"].ToString();
                this.BZRQ = ht["BZRQ"].ToString();
                FHRQ = ht["FHRQ"].ToString();
                BtnExportVisiable = Visibility.Visible;
            }
            else if (this.ParamsData is DataView)
            {
                //如果是凭证检查列表进来的
                BtnExportVisiable = Visibility.Collapsed;
                // The DataView branch leaves bbdm unset, so the user must pick a paper through
                // selectDgFun before SaveFun accepts the rows.
                this.InitDtJcpz(this.ParamsData as DataView);
                // Repeats the default texts because the return below skips the shared defaults at
                // the end of Init.
                if (string.IsNullOrEmpty(HDNRSM)) { HDNRSM = "1.原始凭证是否齐全；  2.记账凭证与原始凭证是否相符；  3.账务处理是否正确； 4.是否记录于恰当的会计期间； "; }
                if (string.IsNullOrEmpty(SHJL)) { SHJL = "经过查验上述凭证，未发现异常。\r\n经过查验上述凭证，除下列不符事项外未发现异常。"; }
                return;
            }

          

            

            // A Hashtable with an empty BBZLDM falls through to the empty grid just like an
            // unrecognised ParamsData.
            if (!string.IsNullOrEmpty(bbdm))//点击底稿进来的话
            {
                //默认选中的底稿
                DataRow[] drs = dt_dg.Select("BBZL_DM='"+bbdm+"'");
                // The code is placed inside quotes in the filter expression and must exist in
                // dt_dg; with no match, drs is empty and [0] throws.
                SelDgmc = drs[0]["TITLE"].ToString();
                DgEnable = "False";
                //获取已有的底稿
                ReturnValue<System.Data.DataSet> ret = PzjcMgr.GetPzjcNet(bbdm);
                // The returned DataSet is read by table name: BB_DATA carries the header and ITEM
                // carries the voucher rows.
                if (ret.Success)
                {
                    System.Data.DataTable tb1 = ret.Data.Tables["BB_DATA"];
                    System.Data.DataTable tb2 = ret.Data.Tables["ITEM"];

                    if (tb1 != null)
                    {
                        // Only the first header row is read, and it must exist. A stored header
                        // replaces the signer names taken from ParamsData.
                        this.BSHDWMC = tb1.Rows[0]["BSHDWMC"].ToString();
                        this.SSSQ_Q = tb1.Rows[0]["SSSQ_Q"].ToString();
                        this.SSSQ_Z = tb1.Rows[0]["SSSQ_Z"].ToString();
                        this.BZR = tb1.Rows[0]["BZR"].ToString();
                        this.BZRQ = tb1.Rows[0]["BZRQ"].ToString();
                        this.FHR = tb1.Rows[0]["FHR"].ToString();
                        this.FHRQ = tb1.Rows[0]["FHRQ"].ToString();
                        this.HDNRSM = tb1.Rows[0]["HDNRSM"].ToString();
                        this.SHJL = tb1.Rows[0]["SHJL"].ToString();
                        this.DBFSXCL = tb1.Rows[0]["DBFSXCL"].ToString();
                    }
                    if (tb2 != null)
                    {
                        // Columns.Add throws DuplicateNameException if the column already exists,
                        // so the ITEM table is expected to arrive without ISCHECKED; every loaded
                        // row starts unticked.
                        tb2.Columns.Add("ISCHECKED", typeof(System.String));
                        for (int i = 0; i <= tb2.Rows.Count - 1; i++)
                        {
                            tb2.Rows[i]["ISCHECKED"] = "False";
                            // The DataRow indexer returns DBNull.Value, never null, so this test
                            // passes for every row. "Y" becomes "True" and anything else, "N" or
                            // DBNull, becomes "False", which is the reverse of the conversion in
                            // SaveFun.
                            if (tb2.Rows[i]["HDNR_1"] != null)
                            {
                                if ("Y".Equals(tb2.Rows[i]["HDNR_1"]))
                                {
                                    tb2.Rows[i]["HDNR_1"] = "True";
                                }
                                else
                                {
                                    tb2.Rows[i]["HDNR_1"] = "False";
                                }
                            }
                            if (tb2.Rows[i]["HDNR_2"] != null)
                            {
                                if ("Y".Equals(tb2.Rows[i]["HDNR_2"]))
                                {
                                    tb2.Rows[i]["HDNR_2"] = "True";
                                }
                                else
                                {
                                    tb2.Rows[i]["HDNR_2"] = "False";
                                }

                            }
                            if (tb2.Rows[i]["HDNR_3"] != null)
                            {
                                if ("Y".Equals(tb2.Rows[i]["HDNR_3"]))
                                {
                                    tb2.Rows[i]["HDNR_3"] = "True";
                                }
                                else
                                {
                                    tb2.Rows[i]["HDNR_3"] = "False";
                                }
                            }
                            if (tb2.Rows[i]["HDNR_4"] != null)
                            {
                                if ("Y".Equals(tb2.Rows[i]["HDNR_4"]))
                                {
                                    tb2.Rows[i]["HDNR_4"] = "True";
                                }
                                else
                                {
                                    tb2.Rows[i]["HDNR_4"] = "False";
                                }
                            }
                            if (tb2.Rows[i]["HDNR_5"] != null)
                            {
                                if ("Y".Equals(tb2.Rows[i]["HDNR_5"]))
                                {
                                    tb2.Rows[i]["HDNR_5"] = "True";
                                }
                                else
                                {
                                    tb2.Rows[i]["HDNR_5"] = "False";
                                }
                            }
                            if (tb2.Rows[i]["HDNR_6"] != null)
                            {
                                if ("Y".Equals(tb2.Rows[i]["HDNR_6"]))
                                {
                                    tb2.Rows[i]["HDNR_6"] = "True";
                                }
                                else
                                {
                                    tb2.Rows[i]["HDNR_6"] = "False";
                                }
                            }
                            if (tb2.Rows[i]["HDNR_7"] != null)
                            {
                                if ("Y".Equals(tb2.Rows[i]["HDNR_7"]))
                                {
                                    tb2.Rows[i]["HDNR_7"] = "True";
                                }
                                else
                                {
                                    tb2.Rows[i]["HDNR_7"] = "False";
                                }
                            }
                        }
                        // The loaded ITEM table becomes the grid itself, with its own column set
                        // in place of the one built by InitDtJcpz.
                        Dt_jcpz = tb2;
                    }
                    else
                    {
                        // A missing ITEM table, a failed load and a missing code all end with the
                        // same empty schema, so the later add, save and delete code always finds
                        // its columns.
                        this.InitDtJcpz(null);
                    }
                    //存在之前的底稿
                }
                else
                {
                    this.InitDtJcpz(null);
                }
            }
            else
            {
                this.InitDtJcpz(null);
            }
            // The defaults fill only fields the stored paper left blank, so saved text is kept.
            if (string.IsNullOrEmpty(HDNRSM)) { HDNRSM = "1.原始凭证是否齐全；  2.记账凭证与原始凭证是否相符；  3.账务处理是否正确； 4.是否记录于恰当的会计期间； "; }
            if (string.IsNullOrEmpty(SHJL)) { SHJL = "经过查验上述凭证，未发现异常。\r\n经过查验上述凭证，除下列不符事项外未发现异常。"; }

        }
        /// <summary>
        /// Builds the fixed 20-column schema that SaveFun, AddRowFun and PrintForm expect. With a
        /// view, it copies one editor row per voucher; with null, it leaves the grid empty.
        /// </summary>
        private void InitDtJcpz(DataView dv)
        {
            dt_jcpz = new DataTable();
            dt_jcpz.Columns.Add("ISCHECKED", typeof(System.String));
            dt_jcpz.Columns.Add("XH", typeof(System.String));
            dt_jcpz.Columns.Add("RQ", typeof(System.String));
            dt_jcpz.Columns.Add("PZH", typeof(System.String));
            dt_jcpz.Columns.Add("ZY", typeof(string));
            dt_jcpz.Columns.Add("KMXZ", typeof(string));
            dt_jcpz.Columns.Add("KMMC", typeof(string));
            dt_jcpz.Columns.Add("DFKM", typeof(string));
            dt_jcpz.Columns.Add("JFJE", typeof(decimal));
            dt_jcpz.Columns.Add("DFJE", typeof(decimal));
            dt_jcpz.Columns.Add("SSJE", typeof(decimal));
            dt_jcpz.Columns.Add("NSTZJE", typeof(decimal));
            dt_jcpz.Columns.Add("HDNR_1", typeof(System.String));
            dt_jcpz.Columns.Add("HDNR_2", typeof(string));
            dt_jcpz.Columns.Add("HDNR_3", typeof(string));
            dt_jcpz.Columns.Add("HDNR_4", typeof(string));
            dt_jcpz.Columns.Add("HDNR_5", typeof(string));
            dt_jcpz.Columns.Add("HDNR_6", typeof(string));
            dt_jcpz.Columns.Add("HDNR_7", typeof(string));
            dt_jcpz.Columns.Add("BZ", typeof(string));
            if (dv != null)
            {
                // DataView.ToTable copies only the rows visible through the view's RowFilter, so
                // the IsCheck filter set in ScCcbClickFun decides which vouchers arrive here.
                DataTable dt = dv.ToTable();
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    DataRow dr = dt_jcpz.NewRow();
                    // XH starts as an empty string, so deltRowFun removes these rows only locally
                    // until a save gives them a number.
                    dr["ISCHECKED"] = "False";
                    dr["XH"] = string.Empty;
                    // Source columns map to editor names: PZFSRQ to RQ, PZZH to PZH, PZZL to KMXZ
                    // and KM_MC to KMMC. SSJE, NSTZJE and BZ stay DBNull for the user to fill in.
                    dr["RQ"] = dt.Rows[i]["PZFSRQ"];
                    dr["PZH"] = dt.Rows[i]["PZZH"];
                    dr["ZY"] = dt.Rows[i]["ZY"];
                    dr["KMXZ"] = dt.Rows[i]["PZZL"];
                    dr["KMMC"] = dt.Rows[i]["KM_MC"];
                    dr["DFKM"] = dt.Rows[i]["DFKM"];
                    dr["JFJE"] = dt.Rows[i]["JFJE"];
                    dr["DFJE"] = dt.Rows[i]["DFJE"];
                    dr["HDNR_1"] = "False";
                    dr["HDNR_2"] = "False";
                    dr["HDNR_3"] = "False";
                    dr["HDNR_4"] = "False";
                    dr["HDNR_5"] = "False";
                    dr["HDNR_6"] = "False";
                    dr["HDNR_7"] = "False";
                    dt_jcpz.Rows.Add(dr);

                }
            }
            // Going through the property raises PropertyChanged so the grid rebinds to the new
            // table.
            Dt_jcpz = dt_jcpz;
        }
        #endregion

        #region 简化View实现
        /// <summary>
        /// 右键导出命令事件,默认选择至底稿开始的全部凭证
        /// </summary>
        /// <param name="obj"></param>
        public void PrintForm(object obj)
        {
            // An empty or missing grid shows a message and produces no file.
            if (Dt_jcpz == null || Dt_jcpz.Rows.Count == 0)
            {
                ShowDialogRequest.Raise(new MessageBoxNotification()
                {
                    Content = "没有要导出的数据！",
                    ParentWindow = this.Window
                });
                return;
            }



            // Row 7 counted from one. GetRow below uses the zero-based index 6, which is the same
            // seventh worksheet row used as the row template. With 3 voucher rows, endRows is 2.
            int  startRows = 7; //数据开始行
            int  endRows = Dt_jcpz.Rows.Count - 1; //结束行
            // The template is read from an excel folder under the application base directory, not
            // from the working directory.
            string filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "excel", "PZJCTemplate.xls");

            //工作簿模板，从模板路径复制从新编辑的数据   
            HSSFWorkbook objBook = ExcelHelper.NPOIOpenExcel(filePath);

            // Works on whichever sheet the template saved as active.
            HSSFSheet sheet = (HSSFSheet)objBook.GetSheetAt(objBook.ActiveSheetIndex); //当前工作表
            HSSFRow row = (HSSFRow)sheet.GetRow(startRows - 1); //模板

            Hashtable reqParam = new Hashtable();


            reqParam.Add("BSHDWMC", BSHDWMC);
            // The two period dates are joined with 至 into one cell value, for example A至B.
            reqParam.Add("SSSQ", SSSQ_Q + "至" + SSSQ_Z);
            reqParam.Add("BZR", BZR);
            reqParam.Add("BZRQ", BZRQ);
            reqParam.Add("FHR", FHR);
            reqParam.Add("FHRQ", FHRQ);
            reqParam.Add("HDNRSM",HDNRSM);
            reqParam.Add("SHJL",SHJL);
            reqParam.Add("DBFSXCL",DBFSXCL);
            reqParam.Add("DGMC", SelDgmc);
            // The header values travel by key in reqParam, and the rows come from the field
            // dt_jcpz, which is the same table as Dt_jcpz.
            ExcelHelper.MyInsertRow(sheet, startRows, endRows, row, dt_jcpz, reqParam);
            // Uses the Windows Forms dialog. The suggested name is the selected paper title plus a
            // fixed suffix, so an empty SelDgmc leaves only the suffix.
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.FileName = selDgmc + "——凭证检查表";
            sfd.RestoreDirectory = true;
            sfd.Filter = "Excel文件|*.xls";
            
            // If the user cancels the dialog, the filled workbook is dropped with no message and
            // nothing is written.
            if (sfd.ShowDialog() == DialogResult.OK)
            {
                // The workbook is first written to memory, then its bytes are copied to the file.
                // FileMode.Create overwrites an existing file of the same name.
                using (MemoryStream ms = new MemoryStream())
                {
                    objBook.Write(ms);
                    ms.Flush();
                    ms.Position = 0;
                    using (FileStream fStream = new FileStream(sfd.FileName, FileMode.Create, FileAccess.Write))
                    {
                        byte[] bytes = ms.ToArray();
                        fStream.Write(bytes, 0, bytes.Length);
                        fStream.Flush();

                    }
                }
                ShowDialogRequest.Raise(new MessageBoxNotification()
                {
                    Content = "数据导出成功！",
                    ParentWindow = this.Window
                });
            }
        }
        #endregion

        #region 视图操作的实现方法
        /// <summary>
        /// 添加一条数据
        /// </summary>
        public void AddRowFun()
        {
            // Only the seven HDNR flags get "False". ISCHECKED and XH stay DBNull, so deltRowFun's
            // ISCHECKED='True' filter skips the new row until it is ticked, and an unsaved row has
            // no XH to send.
            DataRow dr = dt_jcpz.NewRow();
            dr["HDNR_1"] = "False";
            dr["HDNR_2"] = "False";
            dr["HDNR_3"] = "False";
            dr["HDNR_4"] = "False";
            dr["HDNR_5"] = "False";
            dr["HDNR_6"] = "False";
            dr["HDNR_7"] = "False";
                // Needs a table already built by Init; before that, the field is null and this
                // throws.
                Dt_jcpz.Rows.Add(dr);
        }

        /// <summary>
        /// 保存底稿数据
        /// </summary>
        public void SaveFun()
        {
            //未选择底稿前不允许保存，弹出相应的提示
            if (string.IsNullOrEmpty(bbdm))
            {
                // The paper code goes to the server as BBZL_DM, so nothing is saved until Init or
                // selectDgFun has set it.
                ShowDialogRequest.Raise(new MessageBoxNotification()
                {
                    Content = "请选择对应底稿",
                    ParentWindow = this.Window
                });
                return;
            }
            // An empty grid is rejected, so a paper is never saved without voucher rows.
            if (dt_jcpz == null || dt_jcpz.Rows.Count == 0)
            {
                ShowDialogRequest.Raise(new MessageBoxNotification()
                {
                    Content = "请选择或录入待检查凭证",
                    ParentWindow = this.Window
                });
                return;
            }
            //构造新增参数
            Hashtable reqParam = new Hashtable();
            reqParam.Add("USERBM", AppContext.CurrentUser.UserID);
            reqParam.Add("XMBM", AppContext.CurrentTODO["XMBM"]);
            reqParam.Add("BBZL_DM", bbdm);

            //构造底稿提交的数据
            Hashtable dg_ht = new Hashtable();
            // The header fields travel as their own Hashtable under BB_DATA, beside the row list
            // added as PZS.
            dg_ht.Add("BSHDWMC", BSHDWMC);
            dg_ht.Add("SSSQ_Q", SSSQ_Q);
            dg_ht.Add("SSSQ_Z", SSSQ_Z);
            dg_ht.Add("BZR", BZR);
            dg_ht.Add("BZRQ", BZRQ);
            dg_ht.Add("FHR", FHR);
            dg_ht.Add("FHRQ", FHRQ);
            dg_ht.Add("HDNRSM", HDNRSM);
            dg_ht.Add("SHJL", SHJL);
            dg_ht.Add("DBFSXCL", DBFSXCL);
            //底稿明细
            List<Hashtable> lst = new List<Hashtable>();
            // Every grid row is sent, ticked or not. ISCHECKED is not sent because it is only a
            // screen selection flag.
            foreach(DataRow dr in dt_jcpz.Rows)
            {
                Hashtable dg_item = new Hashtable();
                // Cell values are passed as they are, so empty cells travel as DBNull.Value.
                dg_item.Add("XH", dr["XH"]);
                dg_item.Add("RQ", dr["RQ"]);
                dg_item.Add("PZH", dr["PZH"]);
                dg_item.Add("ZY", dr["ZY"]);
                dg_item.Add("KMXZ", dr["KMXZ"]);
                dg_item.Add("KMMC", dr["KMMC"]);
                dg_item.Add("DFKM", dr["DFKM"]);
                dg_item.Add("JFJE", dr["JFJE"]);
                dg_item.Add("DFJE", dr["DFJE"]);
                dg_item.Add("SSJE", dr["SSJE"]);
                dg_item.Add("NSTZJE", dr["NSTZJE"]);

                // Because the DataRow indexer never returns null, the else branch is not reached.
                // The string "True" is sent as "Y" and every other value, including DBNull, as
                // "N"; Init turns "Y" back into "True".
                if (dr["HDNR_1"] != null)
                {
                    if ("True".Equals(dr["HDNR_1"]))
                    {
                        dg_item.Add("HDNR_1", "Y");
                    }
                    else
                    {
                        dg_item.Add("HDNR_1", "N");
                    }
                }
                else
                {
                    dg_item.Add("HDNR_1", dr["HDNR_1"]);
                }
                if (dr["HDNR_2"] != null)
                {
                    if ("True".Equals(dr["HDNR_2"]))
                    {
                        dg_item.Add("HDNR_2", "Y");
                    }
                    else
                    {
                        dg_item.Add("HDNR_2", "N");
                    }
                }
                else
                {
                    dg_item.Add("HDNR_2", dr["HDNR_2"]);
                }


                if (dr["HDNR_3"] != null)
                {
                    if ("True".Equals(dr["HDNR_3"]))
                    {
                        dg_item.Add("HDNR_3", "Y");
                    }
                    else
                    {
                        dg_item.Add("HDNR_3", "N");
                    }
                }
                else
                {
                    dg_item.Add("HDNR_3", dr["HDNR_3"]);
                }

                if (dr["HDNR_4"] != null)
                {
                    if ("True".Equals(dr["HDNR_4"]))
                    {
                        dg_item.Add("HDNR_4", "Y");
                    }
                    else
                    {
                        dg_item.Add("HDNR_4", "N");
                    }
                }
                else
                {
                    dg_item.Add("HDNR_4", dr["HDNR_4"]);
                }
                if (dr["HDNR_5"] != null)
                {
                    if ("True".Equals(dr["HDNR_5"]))
                    {
                        dg_item.Add("HDNR_5", "Y");
                    }
                    else
                    {
                        dg_item.Add("HDNR_5", "N");
                    }
                }
                else
                {
                    dg_item.Add("HDNR_5", dr["HDNR_5"]);
                }
                if (dr["HDNR_6"] != null)
                {
                    if ("True".Equals(dr["HDNR_6"]))
                    {
                        dg_item.Add("HDNR_6", "Y");
                    }
                    else
                    {
                        dg_item.Add("HDNR_6", "N");
                    }
                }
                else
                {
                    dg_item.Add("HDNR_6", dr["HDNR_6"]);
                }
                if (dr["HDNR_7"] != null)
                {
                    if ("True".Equals(dr["HDNR_7"]))
                    {
                        dg_item.Add("HDNR_7", "Y");
                    }
                    else
                    {
                        dg_item.Add("HDNR_7", "N");
                    }
                }
                else
                {
                    dg_item.Add("HDNR_7", dr["HDNR_7"]);
                }
                // BZ, the last of the 20 editor columns, is sent unchanged.
                dg_item.Add("BZ", dr["BZ"]);
                lst.Add(dg_item);
            }
            // Both keys must be added last, after the loop has built the full row list.
            dg_ht.Add("PZS", lst);
            reqParam.Add("BB_DATA", dg_ht);

            // The save call runs on the calling thread, with no progress bar, unlike delete and
            // query.
            ReturnValue ret = PzjcMgr.SavePzjcNet(reqParam);
            if (ret.Success)
            {
                ShowDialogRequest.Raise(new MessageBoxNotification()
                {
                    Content = "保存成功",
                    ParentWindow = this.Window
                });
            }
            else
            {
                // The failure text is the fixed prefix followed by the server's message.
                ShowDialogRequest.Raise(new MessageBoxNotification()
                {
                    Content = "保存失败" + ret.Message,
                    ParentWindow = this.Window
                });
            }
        }
        #endregion

        #region 底稿左侧树

        /// <summary>
        /// ds_dg holds the paper tree, and dt_dg is its single table, which selectDgFun and Init
        /// search by BBZL_DM.
        /// </summary>
        private DataSet ds_dg;
        private DataTable dt_dg;
        //绑定底稿树
        public System.Data.DataView root;

        /// <summary>
        /// Builds the paper tree. getJzzg returns the rows, a self relation links each row to its
        /// children, and Root shows only the top level.
        /// </summary>
        private void InitDg()
        {
            ds_dg = CALRIDEX.PRIVELIX.Application.BLL.Pzjc.PzjcMgr.getJzzg();
            dt_dg = ds_dg.Tables[0];
            // The relation links BBZL_DM to the children's PARENT_BBZLDM so each row can reach its
            // children through "Parents". Passing false creates no unique or foreign key
            // constraints, so codes are not checked for uniqueness.
            ds_dg.Relations.Add("Parents", dt_dg.Columns["BBZL_DM"],dt_dg.Columns["PARENT_BBZLDM"],false);
            Root = new DataView(dt_dg);
            // Only the children of code '06' are shown at the top; deeper levels are reached
            // through the relation.
            Root.RowFilter = "[PARENT_BBZLDM]='06'";
        }

        /// <summary>
        /// 左侧底稿树节点选择改变事件
        /// </summary>
        private void dgSelectChangeFun()
        {
            // Any change in the tree selection resets the bound index to the first entry.
            SelDgIndex = 0;
        }
        #endregion


        #region 选择凭证相关

        /// <summary>
        /// 选择底稿
        /// </summary>
        /// <param name="param"></param>
        public void selectDgFun(string param)
        {
            // The code is stored even when it is empty, which makes SaveFun refuse to run until a
            // real code is chosen.
            bbdm = param;
            if (!string.IsNullOrEmpty(bbdm))//点击底稿进来的话
            {
                //默认选中的底稿
                DataRow[] drs = dt_dg.Select("BBZL_DM='" + bbdm + "'");
                // The code must exist in dt_dg, or [0] on the empty result throws. An empty code
                // leaves the previous title in place.
                SelDgmc = drs[0]["TITLE"].ToString();
            }
        }


        public void deltRowFun()
        {
            //1.获取当前的选择行
            DataRow[] drDelet = Dt_jcpz.Select("ISCHECKED='True'");
            // Select returns an empty array rather than null when nothing is ticked, so the
            // message below is shown in that case.
            if (drDelet != null && drDelet.Length > 0)
            {
                //1.1构造参数
                Hashtable reqParam = new Hashtable();
                // The delete request carries the same user, project and paper keys as the save
                // request, plus the row numbers under PZS.
                reqParam.Add("USERBM", AppContext.CurrentUser.UserID);
                reqParam.Add("XMBM", AppContext.CurrentTODO["XMBM"]);
                reqParam.Add("BBZL_DM", bbdm);
                List<Hashtable> lstPZ = new List<Hashtable>();
                // drDelet is a separate array, so removing rows from the table inside the loop
                // does not disturb the enumeration.
                foreach (DataRow dr in drDelet)
                {
                    // Only rows with a non-empty XH are sent to the server. Rows without one, such
                    // as those from AddRowFun or InitDtJcpz, are just removed locally.
                    if (!string.IsNullOrEmpty(dr["XH"].ToString()))
                    {
                        Hashtable ht = new Hashtable();
                        ht.Add("XH",dr["XH"].ToString());
                        lstPZ.Add(ht);
                    }
                    // Rows leave the grid here, before the server replies, so a failed delete
                    // shows its message while the rows stay off the screen.
                    Dt_jcpz.Rows.Remove(dr);
                } 
                reqParam.Add("PZS", lstPZ);

                // If none of the ticked rows had an XH, no server call is made and no message is
                // shown.
                if (lstPZ.Count > 0)
                {
                    ShowProgressBarRequest.Raise(null);

                    BackgroundWorker bw = new BackgroundWorker();
                    bw.DoWork += (sender, e) => 
                    {
                        // The result goes through e.Result and is read in RunWorkerCompleted,
                        // which runs after DoWork has finished.
                        e.Result = PzjcMgr.DeletePzje(reqParam);
                    };

                    bw.RunWorkerCompleted += (sender, e) => 
                    {
                        // A worker exception is reported before the result is read.
                        if (e.Error != null)
                        {
                            CloseProgressBarRequest.Raise(null);
                            ShowDialogRequest.Raise(new MessageBoxNotification()
                            {
                                Content = e.Error.Message,
                                ParentWindow = this.Window
                            });
                            return;
                        }
                        // The result is cast with as; anything that is not a ReturnValue yields
                        // null.
                        ReturnValue ret = e.Result as ReturnValue;
                        if (ret.Success)
                        {
                            CloseProgressBarRequest.Raise(null);
                        }
                        else
                        {
                            CloseProgressBarRequest.Raise(null);
                            ShowDialogRequest.Raise(new MessageBoxNotification()
                            {
                                Content = ret.Message + ret.MessageCode,
                                ParentWindow = this.Window
                            });
                        }
                    };

                    // Starts the delete on a worker thread; deltRowFun returns before the server
                    // answers.
                    bw.RunWorkerAsync();
                }
            }
            else
            {
                // Nothing ticked means nothing is sent and nothing is removed.
                ShowDialogRequest.Raise(new MessageBoxNotification()
                {
                    Content = "请确保待删除的凭证已选中",
                    ParentWindow = this.Window
                });
            }
        }

        /// <summary>
        /// 获取或设置当前查看的页码
        /// </summary>
        public uint PageIndex
        {
            get { return this.pageIndex; }
            set
            {
                // Equal values are ignored, so no change notification is raised for them.
                if (value != this.pageIndex)
                {
                    this.pageIndex = value;
                    RaisePropertyChanged(() => PageIndex);
                }
            }
        }

        /// <summary>
        /// 获取或设置每个页面存放的记录数量
        /// </summary>
        public uint PageSize
        {
            get { return this.pageSize; }
            set
            {
                if (value != this.pageSize)
                {
                    this.pageSize = value;
                    RaisePropertyChanged(() => PageSize);
                }
            }
        }

        /// <summary>
        /// 当前页的总页数
        /// </summary>
        public uint TotalPage
        {
            get { return this.totalPage; }
            set
            {
                if (value != this.totalPage)
                {
                    this.totalPage = value;
                    RaisePropertyChanged(() => TotalPage);
                }
            }
        }

        /// <summary>
        /// 符合分页条件的所有记录
        /// </summary>
        public uint TotalRecords
        {
            get { return this.totalRecords; }
            set
            {
                if (value != this.totalRecords)
                {
                    this.totalRecords = value;
                    RaisePropertyChanged(() => TotalRecords);
                }
            }
        }

        /// <summary>
        /// Stored only through the setter. The view pushes in its own navigation command, and
        /// CxCommand invokes it.
        /// </summary>
        private ICommand naviagePageCommand;
        /// <summary>
        /// 前进到上一页或下一页命令
        /// </summary>
        public ICommand NaviagePageCommand
        {
            set
            {
                if (this.naviagePageCommand != value)
                {
                    this.naviagePageCommand = value;
                }
            }
        }

        private ICommand pageChangedCommand;
        public ICommand PageChangedCommand
        {
            get
            {
                if (this.pageChangedCommand == null)
                {
                    // A null page from the view is treated as page 1, which also makes
                    // LoadCxResult recount the total records.
                    this.pageChangedCommand = new DelegateCommand<uint?>(newPage =>
                    {
                        LoadCxResult(newPage ?? 1);
                    });
                }
                return this.pageChangedCommand;
            }
        }

        /// <summary>
        /// Shared by CheckFun and CheckAllFun; the values used are "True" and "False".
        /// </summary>
        string isCheckAll;//是否全选
        /// <summary>
        /// 全选绑定
        /// </summary>
        public string IsCheckAll
        {
            get
            {
                return isCheckAll;
            }
            set
            {
                isCheckAll = value;
                RaisePropertyChanged("IsCheckAll");
            }
        }
        #endregion

        #region 菜单

        /// <summary>
        /// Top level of the subject tree, filtered by InitQykm to the children of 'A0'.
        /// </summary>
        public System.Data.DataView root1;
        public System.Data.DataView Root1
        {
            get { return root1; }
            set{root1 = value;RaisePropertyChanged("Root1");}
        }

        /// <summary>
        /// The fiscal year row; both query builders read its ND column, so it must be set by Init
        /// first.
        /// </summary>
        private System.Data.DataRowView selectKJND;
        private int selkjqja;
        private int selkjqjb;
     
        /// <summary>
        /// 会计年度
        /// </summary>
        public System.Data.DataRowView SelectKJND
        {
            get { return selectKJND; }
            set { selectKJND = value; RaisePropertyChanged("SelectKJND"); }
        }
        /// <summary>
        /// 所选择的会计年度起期
        /// </summary>
        public int Selkjqja
        {
            get { return selkjqja; }
            set { selkjqja = value; RaisePropertyChanged("Selkjqja"); }
        }
        /// <summary>
        /// 所选择的会计年度止期
        /// </summary>
        public int Selkjqjb
        {
            get { return selkjqjb; }
            set { selkjqjb = value; RaisePropertyChanged("Selkjqjb"); }
        }
        /// <summary>
        /// 会计年度起
        /// </summary>
        public ObservableCollection<int> KJQJA
        {
            get { return kjqja; }
            set { kjqja = value; }
        }
        /// <summary>
        /// 会计年度止
        /// </summary>
        public ObservableCollection<int> KJQJB
        {
            get { return kjqjb; }
            set { kjqjb = value; }
        }
        /// <summary>
        /// Public fields behind KJQJA and KJQJB. Their setters raise no change notification, so the
        /// bound lists update only through the collections themselves.
        /// </summary>
        public ObservableCollection<int> kjqja = new ObservableCollection<int>();
        public ObservableCollection<int> kjqjb = new ObservableCollection<int>();

        /// <summary>
        /// The subject code used by LoadCxResult. It starts as 'A0', the same root code InitQykm
        /// filters on, and CxCommand replaces it only with a non-empty parameter.
        /// </summary>
        string kmdm = "A0";
        /// <summary>
        /// 当前选中选项，<科目对应的编码>&<几级科目，可选>
        /// </summary>
        public string CurrentOption
        {
            get { return currentOption; }
            set
            {
                // A null value is ignored, so the option keeps its last value.
                if (value != null)
                    currentOption = value;
            }
        }
        /// <summary>
        /// 凭证日期起
        /// </summary>
        public string PZRQS
        {
            get
            {
                return pzrqs;
            }
            set
            {
                pzrqs = value;
                RaisePropertyChanged("PZRQS");
            }
        }
        /// <summary>
        /// 凭证日期止
        /// </summary>
        public string PZRQE
        {
            get
            {
                return pzrqe;
            }
            set
            {
                pzrqe = value;
                RaisePropertyChanged("PZRQE");
            }
        }
        /// <summary>
        /// 凭证金额起
        /// </summary>
        public string PZJES
        {
            get
            {
                return pzjes;
            }
            set
            {
                pzjes = value;
                RaisePropertyChanged("PZJES");
            }
        }
        /// <summary>
        /// 凭证金额止
        /// </summary>
        public string PZJEE
        {
            get
            {
                return pzjee;
            }
            set
            {
                pzjee = value;
                RaisePropertyChanged("PZJEE");
            }
        }
        /// <summary>
        /// 凭证摘要
        /// </summary>
        public string TDR
        {
            get
            {
                return tdr;
            }
            set
            {
                tdr = value;
                RaisePropertyChanged("TDR");
            }
        }
        /// <summary>
        /// 所单选的凭证
        /// </summary>
        public DataRowView Drv
        {
            get;
            set;
        }
        /// <summary>
        /// 摘要
        /// </summary>
        public string ZY
        {
            get
            {
                return zy;
            }
            set
            {
                zy = value;
                RaisePropertyChanged("ZY");
            }
        }
        /// <summary>
        /// Rows per query page; LoadCxResult sends it as lmt and uses it to compute the offset.
        /// </summary>
        private uint pageSize = 100;


        /// <summary>
        /// 科目点击命令
        /// </summary>
        private MyDelegateCommand textBlockCommand;
        public MyDelegateCommand TextBlockCommand
        {
            get
            {
                if (textBlockCommand == null)
                {
                    // The command is given ClickKM as its action, so a click on a subject passes
                    // the subject code as the parameter.
                    textBlockCommand = new MyDelegateCommand();
                    textBlockCommand.ExecuteAction = ClickKM;
                }
                return textBlockCommand;
            }
        }

        
        private ICommand clickCommand;
        public ICommand ClickCommand
        {
            get
            {
                if (clickCommand == null)
                {
                    // The object parameter is a voucher number passed to Click.
                    clickCommand = new DelegateCommand<object>(Click);
                }
                return clickCommand;
            }
        }
        
        private ICommand printCommand;
        public ICommand PrintCommand {
            get { 
                if (printCommand==null)
                {
                    // The object parameter is passed to PrintForm, which ignores it.
                    printCommand = new DelegateCommand<object>(PrintForm);
                }
                return printCommand; 
            }
        }


        private ICommand czCommand;
        public ICommand CzCommand
        {
            get
            {
                if (czCommand == null)
                {
                    czCommand = new DelegateCommand(CzClick);
                }
                return czCommand;
            }
        }
        private ICommand cxCommand;
        public ICommand CxCommand
        {
            get
            {
                if (cxCommand == null)
                {
                    // Sets the subject code if one is given, resets to page 1 and fires the view's
                    // navigation command. No query runs here directly, so if the view never
                    // supplied that command, nothing is loaded.
                    cxCommand = new DelegateCommand<string>(str =>
                    {
                        if (!string.IsNullOrEmpty(str))
                        {
                            kmdm = str;
                        }
                        PageIndex = 1;
                        if (naviagePageCommand != null && naviagePageCommand.CanExecute(null))
                        {
                            naviagePageCommand.Execute(null);
                        }
                    });
                }
                return cxCommand;
            }
        }

        private ICommand scCommand;
        public ICommand ScCommand
        {
            get
            {
                if (scCommand == null)
                {
                    scCommand = new DelegateCommand(ScCcbClickFun);
                }
                return scCommand;
            }
        }
        private ICommand checkAllCommand;
        public ICommand CheckAllCommand
        {
            get
            {
                if (checkAllCommand == null)
                {
                    checkAllCommand = new DelegateCommand(CheckAllFun);
                }

                return checkAllCommand;
            }
        }

        /// <summary>
        /// The field starts at 0, but LoadCxResult has a parameter of the same name that hides it
        /// inside that method.
        /// </summary>
        uint pageIndex = 0;
        uint totalPage = 0u;
        uint totalRecords = 0u;
        /// <summary>
        /// 当前页码指针
        /// </summary>
        uint cpageIndex = 0;
        private static DoWorkEventHandler fh;
        #region 私有方法

        /// <summary>
        /// 加载科目树
        /// </summary>
        DataSet ds_qykm;//区域科目/审定表
        DataTable dt_qykm;
        /// <summary>
        /// Builds the subject tree the same way InitDg builds the paper tree: a KM_DM to SJ_KM_DM
        /// self relation, with a root view.
        /// </summary>
        private void InitQykm()
        {
            // The two arguments are fixed literals, so the tree does not follow the selected
            // fiscal year.
            ds_qykm = ZtViewMgr.GetDtQykm("2009","006");
            dt_qykm = ds_qykm.Tables[0];
            // A relation named "Parents" is added to a new DataSet on each call, so repeated calls
            // do not collide on the name.
            ds_qykm.Relations.Add("Parents", dt_qykm.Columns["KM_DM"], dt_qykm.Columns["SJ_KM_DM"], false);
            Root1 = new DataView(dt_qykm);
            Root1.RowFilter = "[SJ_KM_DM]='A0'";
        }

        /// <summary>
        /// 加载会计年度
        /// </summary>
        DataTable dt_kjnd;
        public DataTable Dt_kjnd
        {
            get {   return dt_kjnd;  }
            set { dt_kjnd = value;}
        }

        /// <summary>
        /// The fiscal year table; Init treats an empty result as "no ledger imported yet" and
        /// stops.
        /// </summary>
        private void InitKjnd()
        {
            dt_kjnd = ZtViewMgr.GetKJND();
        }
        /// <summary>
        /// 加载会计区间
        /// </summary>
        private void InitKjqj()
        {
            // Fills both lists in one loop: i=1 adds 1 to kjqja and 12 to kjqjb, and i=12 adds 12
            // and 1.
            for (int i = 1; i <= 12; i++)
            {
                kjqja.Add(i);
                kjqjb.Add(13 - i);
            }
        }

        public DataTable dt_jcxx
        {
            get;
            set;
        }

        /// <summary>
        /// Runs the same voucher query as LoadCxResult, but for the clicked subject only. It sends
        /// no lmt or oft, does not recount, and leaves kmdm unchanged.
        /// </summary>
        public void ClickKM(object parameter)
        {
            string km = parameter as string;
            Hashtable hs = new Hashtable();
            if (!string.IsNullOrEmpty(km))
            {
                hs.Add("kmdm", km);//科目编码     
            }
            // selectKJND must already be set by Init; a null row reference throws here.
            if (!string.IsNullOrEmpty(selectKJND.Row["ND"].ToString()))
            {
                hs.Add("kjnd",selectKJND.Row["ND"].ToString());//会计年度
            }

            hs.Add("kjqjq", selkjqja);
            hs.Add("kjqjz", selkjqjb);

            // DateTime.Parse uses the current culture and throws FormatException on text it cannot
            // read. Valid input is normalized to yyyy-MM-dd, and empty input is sent as an empty
            // string.
            if (!string.IsNullOrEmpty(pzrqs))
            {
                hs.Add("pzrqs", DateTime.Parse(pzrqs).ToString("yyyy-MM-dd"));
            }
            else
            {
                hs.Add("pzrqs", string.Empty);
            }
            if (!string.IsNullOrEmpty(pzrqe))
            {
                hs.Add("pzrqe", DateTime.Parse(pzrqe).ToString("yyyy-MM-dd"));
            }
            else
            {
                hs.Add("pzrqe", string.Empty);
            }
            hs.Add("pzjes", pzjes);
            hs.Add("pzjee", pzjee);
            hs.Add("tdr", tdr);
            hs.Add("zy", zy);
            ShowProgressBarRequest.Raise(null);
            BackgroundWorker bk = new BackgroundWorker();
            bk.DoWork += (sendter,e) => 
                {
                    // Dt_Zzxx is assigned on the worker thread, and its PropertyChanged is raised
                    // from there.
                    Dt_Zzxx = CALRIDEX.PRIVELIX.Application.BLL.ZtView.ZtViewMgr.GetXszJcxx(hs);
                };

            bk.RunWorkerCompleted += (sender, e) =>
            {
                CloseProgressBarRequest.Raise(null);
            };
            bk.RunWorkerAsync();
        }
        /// <summary>
        /// 详查详析
        /// </summary>
        public void Click(object parm)
        {
            // The "-1" value is a guard: such a click opens nothing.
            string pzxh = parm.ToString();
            if (pzxh==null||pzxh.Equals("-1"))
            {
                return;
            }
            // The number is placed unquoted in the filter, so it must be numeric text, and at
            // least one result row must match or [0] throws.
            DataRow dr = dt_Zzxx.Select("pzxh=" + pzxh)[0];
            string pzh = dr["PZZH"].ToString();
            string pzrq = dr["PZFSRQ"].ToString();
            // Opens the PzView window modally, passing the voucher number and date taken from the
            // matched row.
            WindowOption wo = new WindowOption()
            {
                ID = "PzView",//唯一的一个ＩＤ
                    IsModalWindow=true,
                ParentWindow = this.Window,
                Content = new Hashtable(){{"pzh",pzh},{"pzfsrq",pzrq}}
            };
            ShowWindowRequest.Raise(wo);
        }

        /// <summary>
        /// Backing table of the query grid. Its IsCheck column is toggled by CheckAllFun and
        /// filtered by ScCcbClickFun.
        /// </summary>
        DataTable dt_Zzxx;//显示在Datagrid的DataSource
        public DataTable Dt_Zzxx
        {
            get { return dt_Zzxx; }
            set { dt_Zzxx = value;
                
                RaisePropertyChanged("Dt_Zzxx");
            }
        }
        private string currentOption;
        private string pzrqs;//凭证日期起
        private string pzrqe;//凭证日期止
        private string tdr;//摘要
        private string pzjes;//凭证金额起
        private string pzjee;//凭证金额止
        private string zy;
        /// <summary>
        /// Clears only the text filters. The subject code, fiscal year and period range stay as
        /// they were.
        /// </summary>
        public void CzClick()
        {
            PZRQS = string.Empty;
            PZRQE = string.Empty;
            TDR = string.Empty;
            PZJES = string.Empty;
            PZJEE = string.Empty;
            ZY = string.Empty;
        }
        /// <summary>
        /// Opens PzjcView with the ticked query rows; without any query result it opens the window
        /// with null content.
        /// </summary>
        public void ScCcbClickFun()
        {
            if (dt_Zzxx != null)
            {
                 // Filters a copy so the query grid's own DefaultView keeps showing every row.
                 DataTable dt1=dt_Zzxx.Copy();
                // The filter compares IsCheck with the boolean True, so only ticked rows stay
                // visible in the view that is passed on.
                dt1.DefaultView.RowFilter = "IsCheck=True";
                WindowOption wo = new WindowOption()
                {
                    ID = "PzjcView",//唯一的一个ＩＤ
                    IsModalWindow = true,
                    Content =dt1.DefaultView,
                    ParentWindow = this.Window
                };
                ShowWindowRequest.Raise(wo);
            }
            else
            {
                WindowOption wo = new WindowOption()
                {
                    ID = "PzjcView",//唯一的一个ＩＤ
                    IsModalWindow = true,
                    Content = null,
                    ParentWindow = this.Window
                };
                ShowWindowRequest.Raise(wo);
            }
        }

        //是否选择检查项
        private void CheckAllFun()
        {
            // Mirrors CheckFun on the query grid's IsCheck column, flipping the shared IsCheckAll
            // flag.
            if ("True".Equals(IsCheckAll))
            {
                foreach (DataRow dr in dt_Zzxx.Rows)
                {
                    dr["IsCheck"] = "False";
                }
                IsCheckAll = "False";
            }
            else
            {
                foreach (DataRow dr in dt_Zzxx.Rows)
                {
                    dr["IsCheck"] = "True";
                }
                IsCheckAll = "True";
            }
            // Assigning the same table back raises PropertyChanged so the grid shows the new tick
            // marks.
            Dt_Zzxx = dt_Zzxx;
        }


        /// <summary>
        /// 加载查询结果
        /// </summary>
        /// <param name="pageIndex"></param>
        public void LoadCxResult(uint pageIndex = 1u)
        {
            // Without fiscal years, selectKJND is never set, so the query returns before reading
            // it.
            if (dt_kjnd == null || dt_kjnd.Rows.Count == 0)
            {
                return;
            }

            Hashtable hs = new Hashtable();
            // kmdm is 'A0' or the last code given to CxCommand, so a query is always limited to
            // one subject branch.
            if (!string.IsNullOrEmpty(kmdm))
            {
                hs.Add("kmdm", kmdm);//科目编码     
            }
            if (!string.IsNullOrEmpty(selectKJND.Row["ND"].ToString()))
            {
                hs.Add("kjnd", selectKJND.Row["ND"].ToString());//会计年度
            }

            hs.Add("kjqjq", selkjqja);
            hs.Add("kjqjz", selkjqjb);

            if (!string.IsNullOrEmpty(pzrqs))
            {
                hs.Add("pzrqs", DateTime.Parse(pzrqs).ToString("yyyy-MM-dd"));
            }
            else
            {
                hs.Add("pzrqs", string.Empty);
            }
            if (!string.IsNullOrEmpty(pzrqe))
            {
                hs.Add("pzrqe", DateTime.Parse(pzrqe).ToString("yyyy-MM-dd"));
            }
            else
            {
                hs.Add("pzrqe", string.Empty);
            }
            hs.Add("pzjes", pzjes);
            hs.Add("pzjee", pzjee);
            hs.Add("tdr", tdr);
            hs.Add("zy", zy);
            // The filters are read now, on the UI thread; only the count and the page fetch run on
            // the worker.
            ShowProgressBarRequest.Raise(null);
            BackgroundWorker bk = new BackgroundWorker();
            bk.DoWork += (send, e) =>
                {
            // The total is recounted only on page 1, so later pages reuse the count from the first
            // request.
            if (pageIndex == 1u)
            {
                //第一次会重新查询记录条数
                this.TotalRecords = Convert.ToUInt32(ZtViewMgr.GetXszJcxxCount(hs));
            }


            // For page 3 with pageSize 100, lmt is 100 and oft is 200, which skips the first two
            // pages. Callers pass 1 or more, because 0 would wrap the unsigned offset.
            hs.Add("lmt", pageSize);
            hs.Add("oft", pageSize * (pageIndex - 1));
                    Dt_Zzxx = CALRIDEX.PRIVELIX.Application.BLL.ZtView.ZtViewMgr.GetXszJcxx(hs);
                };
            // The progress bar closes when the worker ends, whether the query succeeded or threw.
            bk.RunWorkerCompleted += (sender, e) =>
                {
                    CloseProgressBarRequest.Raise(null);
                };
          
            bk.RunWorkerAsync();
        }
        #endregion 




        #endregion
    }
}
