/*
 * Edits who prepared and who reviewed each working paper. Init loads the paper signature rows, the
 * participant list and the table catalog on a background worker. It takes each paper's display
 * name from the catalog, then hands both lists to the UI thread through Dispatcher. Picking a
 * participant writes the name into the preparer or reviewer field of the selected row, depending
 * on the selected column. Save sends a copy of the rows to UnionModifyMgr in the background and
 * reports the outcome.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using CALRIDEX.PRIRORIO.Core;
using CALRIDEX.PRIRORIO.WPF.MVVM;
using CALRIDEX.PRIVELIX.Application.BLL.HuaBiao;
using CALRIDEX.PRIVELIX.Application.BLL.UnionModification;
using CALRIDEX.PRIVELIX.Application.Entity.UnionModification;
using Microsoft.Practices.Prism.Commands;
using AppContext = CALRIDEX.PRIVELIX.Application.AppContext;

namespace CALRIDEX.PRIVELIX.Desktop.ViewModels.UnionModification
{
    /// <summary>
    /// 隔页重要资料签名ViewModel：为每张底稿填写制表人、复核人及日期。
    /// 签名表格的列依次为：表格名称、制表人、制表日期、复核人、复核日期
    /// </summary>
    public class UnionPeopleViewModel : ViewModelBase
    {
        /// <summary>
        /// 制表人列
        /// </summary>
        private const int WRITER_COLUMN = 1;
        /// <summary>
        /// 复核人列
        /// </summary>
        private const int CHECKER_COLUMN = 3;

        /// <summary>
        /// Rows bound to the signature grid; SelectPerson edits the selected row in place, and Save
        /// works on a snapshot of this collection.
        /// </summary>
        private ObservableCollection<PaperPersonInfo> paperList = new ObservableCollection<PaperPersonInfo>();
        private List<PersonInfo> personList = new List<PersonInfo>();
        private PaperPersonInfo selectedRow;
        private ICommand selectPersonCommand;
        private ICommand saveCommand;

        /// <summary>
        /// 视图的调度器，后台线程经它回到界面线程
        /// </summary>
        public Dispatcher Dispatcher { get; set; }

        /// <summary>
        /// 底稿签名列表（dgPaperList）
        /// </summary>
        public ObservableCollection<PaperPersonInfo> PaperList
        {
            get { return paperList; }
            private set
            {
                paperList = value;
                RaisePropertyChanged("PaperList");
            }
        }

        /// <summary>
        /// 项目参与人（tvCmds）
        /// </summary>
        public List<PersonInfo> PersonList
        {
            get { return personList; }
            private set
            {
                personList = value;
                RaisePropertyChanged("PersonList");
            }
        }

        /// <summary>
        /// 选中的行；ColumnIndex 为选中单元格所在列
        /// </summary>
        public PaperPersonInfo SelectedRow
        {
            get { return selectedRow; }
            set
            {
                // SelectPerson uses this row's ColumnIndex as it is at the moment of the pick.
                selectedRow = value;
                RaisePropertyChanged("SelectedRow");
            }
        }

        /// <summary>
        /// 选择参与人命令：填入选中行的制表人或复核人列，日期为空时填当天
        /// </summary>
        public ICommand SelectPersonCommand
        {
            get
            {
                if (selectPersonCommand == null)
                {
                    selectPersonCommand = new DelegateCommand<PersonInfo>(SelectPerson);
                }
                return selectPersonCommand;
            }
        }

        /// <summary>
        /// 保存命令
        /// </summary>
        public ICommand SaveCommand
        {
            get
            {
                if (saveCommand == null)
                {
                    saveCommand = new DelegateCommand(Save);
                }
                return saveCommand;
            }
        }

        public UnionPeopleViewModel()
        {
            Title = "隔页重要资料签名";
        }

        public override void Init()
        {
            base.Init();
            ShowProgressBarRequest.Raise(null);
            var worker = new BackgroundWorker();
            worker.DoWork += (sender, e) =>
            {
                // All three loads run on the worker thread; nothing here touches bound properties
                // directly.
                var papers = UnionModifyMgr.GetPaperPersions();
                var persons = UnionModifyMgr.GetPersions();
                // 表格名称取自表格目录
                var pi = AppContext.CurrentProjectInfo;
                DataTable dt = HbMgr.GetHuabiaoMenu(new Hashtable { { "FQRQ", pi.FQRQ }, { "CURRENT_DATE", pi.CURRENTDATE } });
                // Without a catalog, papers keep whatever TableName they were loaded with.
                if (dt != null)
                {
                    foreach (var paper in papers)
                    {
                        // Quotes in the type code are doubled for the filter; a code with no
                        // catalog row uses the code itself as the name.
                        var rows = dt.Select("BBZL_DM='" + paper.TypeID.Replace("'", "''") + "'");
                        paper.TableName = rows.Length == 0 ? paper.TypeID : rows[0]["TITLE"].ToString();
                    }
                }
                // Dispatcher must be set before Init runs. The bound collections are replaced on
                // the UI thread, and DoWork waits until that finishes.
                Dispatcher.Invoke(new Action(() =>
                {
                    PaperList = new ObservableCollection<PaperPersonInfo>(papers);
                    PersonList = persons;
                }));
            };
            worker.RunWorkerCompleted += (sender, e) =>
            {
                CloseProgressBarRequest.Raise(null);
                if (e.Error != null)
                {
                    // Worker failures are rethrown on the UI thread after the progress bar is
                    // closed.
                    throw e.Error;
                }
            };
            worker.RunWorkerAsync();
        }

        private void SelectPerson(PersonInfo person)
        {
            // Nothing happens unless there is both a person and a selected row.
            if (person == null || selectedRow == null)
            {
                return;
            }
            // Example: picking a person while column 1 of a row is selected sets Writer; if
            // WriteDate is empty it becomes today as yyyy-MM-dd, and an existing date is kept.
            string today = DateTime.Today.ToString("yyyy-MM-dd");
            // Picks made while any column other than 1 or 3 is selected are ignored.
            switch (selectedRow.ColumnIndex)
            {
                case WRITER_COLUMN:
                    selectedRow.Writer = person.Name;
                    if (string.IsNullOrEmpty(selectedRow.WriteDate))
                    {
                        selectedRow.WriteDate = today;
                    }
                    break;
                case CHECKER_COLUMN:
                    selectedRow.Checker = person.Name;
                    if (string.IsNullOrEmpty(selectedRow.CheckDate))
                    {
                        selectedRow.CheckDate = today;
                    }
                    break;
            }
        }

        private void Save()
        {
            // The rows are copied on the UI thread so the worker never enumerates the bound
            // collection while it might change.
            var list = paperList.ToList();
            ShowProgressBarRequest.Raise(null);
            var worker = new BackgroundWorker();
            worker.DoWork += (sender, e) =>
            {
                e.Result = UnionModifyMgr.SavePaperPersons(list);
            };
            worker.RunWorkerCompleted += (sender, e) =>
            {
                CloseProgressBarRequest.Raise(null);
                if (e.Error != null)
                {
                    throw e.Error;
                }
                // A failure that comes without a message shows a generic text instead.
                var result = e.Result as ReturnValue;
                ShowDialogRequest.Raise(new MessageBoxNotification
                {
                    Content = result.Success ? "保存成功" : (string.IsNullOrWhiteSpace(result.Message) ? "保存失败！" : result.Message),
                    Icon = result.Success ? MessageBoxImage.Information : MessageBoxImage.Error,
                    ParentWindow = Window
                });
            };
            worker.RunWorkerAsync();
        }
    }
}
