/*
 * Drives a paged query screen. Init loads the year and category lookup tables through ZtViewMgr,
 * then narrows the year list to one year taken from the current project. LoadCxResult turns the
 * selected year, category, ZCMC and JE into a Hashtable of parameters, adds limit and offset from
 * PageSize and the page number, and replaces Dt_Zzxx with the result. PageChangedCommand loads a
 * given page directly. CxCommand resets PageIndex to 1 and runs the navigation command assigned
 * from outside, and CzCommand clears the filters and then runs CxCommand. The total count is
 * queried only when page 1 is loaded.
 */
using CALRIDEX.PRIRORIO.WPF.MVVM;
using Microsoft.Practices.Prism.Interactivity.InteractionRequest;
using Microsoft.Practices.Prism.Events;
using System.Windows.Input;
using Microsoft.Practices.Prism.Commands;

using System.Linq;
using System.Collections;
using System;
using System.Data;
using CALRIDEX.PRIRORIO.CELL;
using System.Collections.ObjectModel;
using System.Windows;
using CALRIDEX.PRIVELIX.Application.BLL.ZtView;

namespace CALRIDEX.PRIVELIX.Desktop.ViewModels.ZtView
{
    public class TzViewModel : ViewModelBase
    {
        #region 内部成员
        //会计年度区间A
        public ObservableCollection<int> kjqja=new ObservableCollection<int>();
        //会计年度区间B
        public ObservableCollection<int> kjqjb = new ObservableCollection<int>();
        /// <summary>
        /// 每页默认条数
        /// </summary>
        private uint pageSize = 100;
        #endregion

        #region 属性
        /// <summary>
        /// 当前页码
        /// </summary>
        public uint PageIndex
        {
            get { return pageIndex; }
            set
            {
                // The equality guard means assigning the current page again raises no change
                // notification.
                if (value != pageIndex)
                {
                    pageIndex = value;
                    RaisePropertyChanged("PageIndex");
                }
            }
        }
        private uint pageIndex;

        /// <summary>
        /// 单页数据行数
        /// </summary>
        public uint PageSize
        {
            get { return pageSize; }
            set
            {
                if (value != pageSize)
                {
                    pageSize = value;
                    RaisePropertyChanged("PageSize");
                }
            }
        }

        /// <summary>
        /// 排序，查询命令
        /// </summary>
        public ICommand NaviagePageCommand
        {
            // Write-only: the command is assigned from outside and only CxCommand reads it. While
            // it is unassigned, CxCommand just sets PageIndex to 1 and loads nothing.
            set
            {
                if (naviagePageCommand != value)
                {
                    naviagePageCommand = value;
                }
            }
        }

        /// <summary>
        /// 分页查询命令
        /// </summary>
        public ICommand PageChangedCommand
        {
            get
            {
                // A null page number from the view falls back to page 1, which also refreshes
                // TotalRecords.
                if (pageChangedCommand == null)
                    pageChangedCommand = new DelegateCommand<uint?>(newPage => { LoadCxResult(newPage ?? 1); });
                return pageChangedCommand;
            }
        }

        /// <summary>
        /// 总记录数
        /// </summary>
        public uint TotalRecords
        {
            get { return totalRecords; }
            set
            {
                if (value != totalRecords)
                {
                    totalRecords = value;
                    RaisePropertyChanged("TotalRecords");
                }
            }
        }

        /// <summary>
        /// 命令
        /// </summary>
        private ICommand naviagePageCommand;
        private ICommand pageChangedCommand;
        private uint totalRecords;

        private DataTable dt_Zzxx;

        public DataTable Dt_Zzxx
        {
            get { return dt_Zzxx; }
            set
            {
                dt_Zzxx = value;
                RaisePropertyChanged("Dt_Zzxx");
            }
        }
        private DataTable dt_zcfl;//资产分类

        public DataTable Dt_zcfl
        {
            get { return dt_zcfl; }
            set
            {
                dt_zcfl = value;
                RaisePropertyChanged("Dt_zcfl");
            }
        }

        private DataTable dt_kjnd;//会计年度

        public DataTable Dt_kjnd
        {
            get { return dt_kjnd; }
            set
            {
                dt_kjnd = value;
                RaisePropertyChanged("Dt_kjnd");
            }
        }

        /// <summary>
        /// A plain auto-property without change notification. Nothing in this class reads or writes
        /// it.
        /// </summary>
        public DataTable dt_jcxx { get; set; }

        private DataRowView selectKJND;//选中会计年度
        public DataRowView SelectKJND
        {
            get { return selectKJND; }
            set
            {
                selectKJND = value;
                RaisePropertyChanged("SelectKJND");
            }
        }

        private DataRowView selectZcfl;//选中资产分类
        public DataRowView SelectZCFL
        {
            get { return selectZcfl; }
            set
            {
                selectZcfl = value;
                RaisePropertyChanged("SelectZCFL");
            }
        }


        private string zcmc;//资产名称
        public string ZCMC
        {
            get { return zcmc; }
            set
            {
                zcmc = value;
                RaisePropertyChanged("ZCMC");
            }
        }

        private decimal je;//金额
        public decimal JE
        {
            get { return je; }
            set
            {
                je = value;
                RaisePropertyChanged("JE");
            }
        }
        #endregion

        #region Command
        private ICommand czCommand;
        public ICommand CzCommand
        {
            get
            {
                if (czCommand == null)
                    czCommand = new DelegateCommand(CzClick);
                return czCommand;
            }
        }

        private int selkjqja;//选中的会计区间A
        public int Selkjqja
        {
            get { return selkjqja; }
            set
            {
                selkjqja = value;
                RaisePropertyChanged("Selkjqja");
            }
        }
        private int selkjqjb;//选中的会计区间B
        public int Selkjqjb
        {
            get { return selkjqjb; }
            set
            {
                selkjqjb = value;
                RaisePropertyChanged("Selkjqjb");
            }
        }

        public ObservableCollection<int> KJQJA {
            set
            {
                kjqja = value;
            }
            get { return kjqja; }
        }
        public ObservableCollection<int> KJQJB
        {
            set
            {
                kjqjb = value; 
            }
            get { return kjqjb; }
        }

        private ICommand cxCommand;
        public ICommand CxCommand
        {
            get
            {
                if (cxCommand == null)
                    cxCommand = new DelegateCommand(() =>
                    {
                        // PageIndex is reset before navigation runs, so a new search always starts
                        // at the first page.
                        this.PageIndex = 1;
                        if (naviagePageCommand != null && naviagePageCommand.CanExecute(null))
                        {
                            naviagePageCommand.Execute(null);
                        }
                    });
                return cxCommand;
            }
        }

        #endregion

        public override void Init()
        {
            base.Init();
            InitKjnd();//初始化会计年度
            InitZCFL();//初始化资产分类
            // The check looks at the table returned by GetKJND. When it is null or empty, the
            // message is shown and the selected year and both interval selections stay unset.
            if (dt_kjnd==null||dt_kjnd.Rows.Count==0)
            {
                this.ShowDialogRequest.Raise(new MessageBoxNotification
                {
                    Content = "请先进行账套数据导入",
                    ParentWindow = this.Window
                });

                return;
            }
           // The year is the first four characters of QSRQ_Q's text. For example, a value whose
           // text starts "2021" yields 2021. Substring throws on text shorter than four
           // characters, and int.Parse throws if those characters are not digits.
           int kjqjksnd= int.Parse(CALRIDEX.PRIVELIX.Application.AppContext.CurrentProjectInfo.QSRQ_Q.ToString().Substring(0, 4));

           // The year table just loaded is replaced by a one-row table holding only that year. The
           // ND column is added without a type, so it is a string column and stores the year as
           // "2021".
           DataTable kjndks = new DataTable();
           kjndks.Columns.Add("ND");
           DataRow nddr = kjndks.NewRow();
           nddr["ND"] = kjqjksnd;
           kjndks.Rows.Add(nddr);
           Dt_kjnd = kjndks;

            // The only row of the new view is selected, so LoadCxResult sends that year as "nd".
            SelectKJND = dt_kjnd.DefaultView[0];
            // FirstOrDefault gives 0 when a collection is empty. That is their state here unless
            // the view fills them through the public fields or the KJQJA and KJQJB setters.
            Selkjqja = kjqja.FirstOrDefault();
            Selkjqjb = kjqjb.FirstOrDefault();
        }

        /// <summary>
        /// 初始化会计年度
        /// </summary>
        private void InitKjnd()
        {
                Dt_kjnd = ZtViewMgr.GetKJND();//获取会计年度
        }

        /// <summary>
        /// 初始化资产分类
        /// </summary>
        private void InitZCFL()
        {
            Dt_zcfl = ZtViewMgr.GetZCFL();//获取资产分类
        }

        /// <summary>
        /// 重置
        /// </summary>
        public void CzClick()
        {
            // Clearing the filters and then running CxCommand makes a reset also run a new search
            // from page 1. The year selection is kept. JE becomes 0, which still passes the je >=
            // 0 check, so je = 0 is sent.
            SelectZCFL = null;
            ZCMC = string.Empty;
            JE = 0;
            CxCommand.Execute(null);
        }

        /// <summary>
        /// 查询按钮点击事件，查询数据内容信息
        /// </summary>
        /// <param name="pageIndex">第几页</param>
        public void LoadCxResult(uint pageIndex = 1)
        {
            // Keys are added only for filters that are set. A null year or category, or an empty
            // ZCMC, leaves its key out.
            Hashtable hs = new Hashtable();
            if (selectKJND != null)
            {
                hs.Add("nd", selectKJND["ND"].ToString());//会计年度
            }
            if (selectZcfl!=null)
            {
                hs.Add("zcfl_dm", selectZcfl["ZCFL_DM"].ToString());//资产分类
            }

            if (!string.IsNullOrEmpty(zcmc))
            {
                hs.Add("zcmc", zcmc);//资产名称
            }
            // Only a negative amount leaves out the "je" key. The default and reset value 0 is
            // always included.
            if (je>= 0)
            {
                hs.Add("je", je);
            }

            // Example: PageSize 100 and page 3 give lmt 100 and oft 100 * (3 - 1) = 200. Page 1
            // always gives oft 0.
            hs.Add("lmt", pageSize);//每页取数个数
            hs.Add("oft", pageSize * (pageIndex - 1));//取数偏移

            // Later pages reuse the total from the most recent page-1 load. This is why CxCommand
            // and the null-page fallback both go through page 1.
            if (pageIndex == 1)
            {
                this.TotalRecords = Convert.ToUInt32(ZtViewMgr.GetTzxxCount(hs));
            }

            // The data table is replaced on every call, whatever the page, and the property setter
            // notifies the view.
            this.Dt_Zzxx = ZtViewMgr.GetTzxx(hs);
        }
    }
}
