/*
 * Fills a summary grid with one table fetched for the current project, plus one extra read-only
 * column per other enterprise. Init loads the enterprise list from HzxmData.GetOtherEnterpises,
 * then a BackgroundWorker sends the "PRIVELIX_HZXMQS_01" packet with the project's XMBM. On
 * completion, the worker sets Table and calls AddColumns. The grid and cell style arrive through
 * the public _grid and _cell fields, which must be set before the worker completes for the columns
 * to appear.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.ComponentModel;
using System.Data;
using System.Windows;
using System.Windows.Data;
using CALRIDEX.PRIRORIO.Core;
using CALRIDEX.PRIRORIO.WPF.Controls;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Interactivity.InteractionRequest;
using CALRIDEX.PRIRORIO.WPF.MVVM;
using CALRIDEX.PRIVELIX.Application;
using AppContext = CALRIDEX.PRIVELIX.Application.AppContext;
using CALRIDEX.PRIVELIX.Application.Entity.Zwtz;
using CALRIDEX.PRIVELIX.Application.Common;
using CALRIDEX.PRIVELIX.Application.BLL.ZtView;
using CALRIDEX.PRIVELIX.Application.BLL.ZtManager;
using System.Windows.Controls;

namespace CALRIDEX.PRIVELIX.Desktop.ViewModels.Zwtz
{
    public class HzxmSjhzViewModel : ViewModelBase
    {
        public override void Init()
        {
            base.Init();
           
            InitializeList();
           
        }
        public DataTable Table
        {
            get { return table; }
            set
            {
                table = value;
                RaisePropertyChanged("Table");
            }
        }

        /// <summary>
        /// Its order fixes the column mapping: the enterprise at index i - 1 is shown from data
        /// column FZi.
        /// </summary>
        private List<EnterpriseInfo> _companylist = new List<EnterpriseInfo>();
       /// <summary>
       /// The constructor sets LevelList to "1" and "2", LevelSelected to "2" and IsNonZero to
       /// false; these auto properties raise no change notification.
       /// </summary>
       public List<string> LevelList { get; set; } 
        public string LevelSelected { get; set; } 

        public bool IsNonZero { get; set; } 

        private void InitializeList()
        {
            _companylist = HzxmData.GetOtherEnterpises();
            ShowProgressBarRequest.Raise(null);
            System.ComponentModel.BackgroundWorker worker = new System.ComponentModel.BackgroundWorker();
            worker.DoWork += new System.ComponentModel.DoWorkEventHandler(
                delegate(object sender, System.ComponentModel.DoWorkEventArgs e)
                {
                    Hashtable hs = new Hashtable();
                    //优化掉对Xmbm的空判断
                    hs.Add("XMBM", AppContext.CurrentTODO["XMBM"]);

                    // XMBM is read from AppContext.CurrentTODO and sent as the only parameter.
                    e.Result = Utils.SendPacket<DataTable>("PRIVELIX_HZXMQS_01", hs, null);
                });

            worker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(
                delegate(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
                {
                    if (e.Error != null)
                    {
                        CloseProgressBarRequest.Raise(null);
                        throw e.Error;//通知业务
                    }

                    // Table is replaced only when the returned value reports Success; AddColumns
                    // runs either way, and the progress bar then closes.
                    ReturnValue<DataTable> Result = e.Result as ReturnValue<DataTable>;
                    if (Result.Success)
                    {
                        Table = Result.Data;
                    }
                  
                    AddColumns();
                    CloseProgressBarRequest.Raise(null);
                });
            worker.RunWorkerAsync();
        }

        public ObservableCollection<HzxmData> SubjectList { get; set; }

        public HzxmSjhzViewModel()
        {
            SubjectList = new ObservableCollection<HzxmData>();
            LevelList = new List<string> { "1", "2"};
            //设置为1或者2；切换到某个页签上时始终显示这个页签上的二级科目的数据，不需要向一级和明细转换，设置为渲染2级
            LevelSelected = "2";
            IsNonZero = false;
        }

        /// <summary>
        /// Set from outside this class; while _grid is null, AddColumns adds nothing.
        /// </summary>
        public NSDataGrid _grid;       
        public Style _cell;
        private DataTable table;
        public void AddColumns()
        {
            if (_grid == null)
            {
                return ;
            }
            for (int i=1;i<=_companylist.Count;i++)
            {
                EnterpriseInfo info = _companylist[i - 1];

                // The "n2" format shows two decimals with group separators; for three enterprises,
                // the bound columns are FZ1, FZ2 and FZ3.
                var binding = new Binding("FZ" + i) { StringFormat = "n2" };
                var column = new DataGridTextColumn
                {
                    Header = info.CompanyName,
                    Binding = binding,
                    IsReadOnly = true,
                    ElementStyle = _cell
                };
                //科目汇总修改资产管理公式之后，可能会出现再次打开，新添加的列出现两次的问题。
                if (!_grid.Columns.Any(x => x.SortMemberPath == ("FZ" + i)))
                {
                    // WPF fills SortMemberPath from the binding path, so the check above finds a
                    // column already bound to this FZ name and skips adding it again.
                    _grid.Columns.Add(column);
                }

            }
        }
    }
}
