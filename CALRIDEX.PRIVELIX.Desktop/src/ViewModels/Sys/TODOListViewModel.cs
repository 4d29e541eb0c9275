/*
 * Shows a paged list of to-do projects and opens a chosen project in its own window. Each server
 * call runs on a BackgroundWorker between a progress-bar show and close request, and its
 * completion handler fills bound properties and shared AppContext fields. Opening a project starts
 * a customer lookup first, then a second worker that waits on a ManualResetEvent for that lookup
 * before generating the project databases and asking for the ProjectMainView window. When
 * AppContext.UrlArg is set, the constructor looks up that project code and opens the project
 * straight away. Init loads page one, and the refresh and page commands reload a page.
 */
#pragma warning disable 108
#pragma warning disable 114
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using CALRIDEX.PRIRORIO.Core;
using CALRIDEX.PRIRORIO.WPF.MVVM;
using CALRIDEX.PRIVELIX.Application.BLL.Sys;
using CALRIDEX.PRIVELIX.Application.Common;
using Microsoft.Practices.Prism.Commands;
using AppContext = CALRIDEX.PRIVELIX.Application.AppContext;

namespace CALRIDEX.PRIVELIX.Desktop.ViewModels.Sys
{
    /// <summary>
    ///     项目待办列表视图模型
    /// </summary>
    public class TODOListViewModel : ViewModelBase
    {
        #region 私有变量

        private ICommand refreshCommand;
        private ICommand doubleClickCommand;
        private ICommand pageChangedCommand;
        /// <summary>
        /// Sent to the server as PACKGESIZE on every page load; the default is 20 rows per page.
        /// </summary>
        private uint pageSize = 20;
        private DataRowView selectedItem;
        private DataRowView currentKHXX;
        private DataView todolist;
        /// <summary>
        /// LoadTODList has a parameter of the same name that hides this field, so the page number
        /// sent to the server comes from that parameter, not from here.
        /// </summary>
        private uint pageIndex;
        private uint totalPage;
        private uint totalRecords;
        /// <summary>
        /// Starts signaled so that a wait with no customer lookup running passes at once.
        /// GetKHXXByKHBM resets it, and each path of its completion handler sets it again before
        /// any exception or dialog.
        /// </summary>
        private readonly ManualResetEvent khxxLoaded = new ManualResetEvent(true);

        #endregion

        #region 属性

        /// <summary>
        ///     选中项目
        /// </summary>
        public DataRowView SelectedItem
        {
            get { return selectedItem; }
            set
            {
                selectedItem = value;
                RaisePropertyChanged("SelectedItem");
            }
        }

        /// <summary>
        ///     当前客户信息
        /// </summary>
        public DataRowView CurrentKHXX
        {
            get { return currentKHXX; }
            set
            {
                currentKHXX = value;
                RaisePropertyChanged("CurrentKHXX");
            }
        }

        /// <summary>
        ///     页索引
        /// </summary>
        public uint PageIndex
        {
            get { return pageIndex; }
            set
            {
                // The value is compared first, so assigning an unchanged value raises no
                // PropertyChanged. The other paging setters below work the same way.
                if (value != pageIndex)
                {
                    pageIndex = value;
                    RaisePropertyChanged("PageIndex");
                }
            }
        }

        /// <summary>
        ///     页大小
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
        ///     总页数
        /// </summary>
        public uint TotalPage
        {
            get { return totalPage; }
            set
            {
                if (value != totalPage)
                {
                    totalPage = value;
                    RaisePropertyChanged("TotalPage");
                }
            }
        }

        /// <summary>
        ///     总记录数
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
        ///     代办项目列表
        /// </summary>
        public DataView TODOList
        {
            get { return todolist; }
            // Only the load completion handler replaces the view; each new page gives a new
            // DataView instead of changing the old one.
            private set
            {
                todolist = value;
                RaisePropertyChanged("TODOList");
            }
        }

        #endregion

        #region ICommand

        /// <summary>
        /// 刷新操作命令
        /// </summary>
        public ICommand RefreshCommand
        {
            get
            {
                // The command is created on first access and cached. It calls LoadTODList with no
                // argument, so refresh always reloads page 1, not the current page.
                return refreshCommand ?? (refreshCommand = new DelegateCommand(() => LoadTODList()));
            }
        }

        /// <summary>
        /// DataGrid双击命令
        /// </summary>
        public ICommand DoubleClickCommand
        {
            get
            {
                // Only records the row; the project itself is opened by Bd_MouseLeftButtonUp.
                return doubleClickCommand ?? (doubleClickCommand = new DelegateCommand<DataRowView>(DoubleClick));
            }
        }

        /// <summary>
        /// 切换页命令
        /// </summary>
        public ICommand PageChangedCommand
        {
            get
            {
                // A null page number from the view falls back to page 1.
                return pageChangedCommand ??
                       (pageChangedCommand = new DelegateCommand<uint?>((newPage) => LoadTODList(newPage ?? 1u)));
            }
        }

        #endregion

        #region 构造函数
        /// <summary>
        /// Runs before Init. The lookup is started on a background worker, so construction does not
        /// wait for it to finish.
        /// </summary>
        public TODOListViewModel()
        {
            //外部URL打开项目
            if (!string.IsNullOrEmpty(AppContext.UrlArg))
            {
                GetXMXX(AppContext.UrlArg);
            }
        }

        #endregion

        #region 初始化加载

        /// <summary>
        /// base.Init runs first, then the first page is requested.
        /// </summary>
        public override void Init()
        {
            base.Init();
            // 打开时显示第一页
            LoadTODList();
        }

        #endregion

        #region 私有方法

        /// <summary>
        ///     根据项目编码查询项目信息
        /// </summary>
        /// <param name="xmbm"></param>
        private void GetXMXX(string xmbm)
        {
            // Queries one project by the current user's ID and the given project code. An empty
            // ITEM table is reported as having no permission to view the project.
            ShowProgressBarRequest.Raise(null);
            var worker = new BackgroundWorker();
            worker.DoWork += (sender, e) =>
            {
                var param = new Hashtable
                {
                    {"USERBM", AppContext.CurrentUser.UserID},
                    {"XMBM", xmbm},
                };
                e.Result = TODOListMgr.GetXMXXByXMBM(param);
            };

            worker.RunWorkerCompleted += (sender, e) =>
            {
                if (e.Error != null)
                {
                    CloseProgressBarRequest.Raise(null);
                    // Rethrows the worker's exception in the completion handler, after the
                    // progress bar has been closed.
                    throw e.Error;
                }
                // Becomes null if the worker returned anything other than a ReturnValue<DataSet>.
                var result = e.Result as ReturnValue<DataSet>;
                if (result != null && result.Success)
                {
                    var dt = result.Data.Tables["ITEM"];
                    if (dt == null || dt.Rows.Count == 0)
                    {
                        ShowDialogRequest.Raise(new MessageBoxNotification()
                        {
                            Content = "没有此项目的查看权限！",
                            ParentWindow = Window
                        });
                    }
                    else
                    {
                        // Sets the field directly, so no SelectedItem change notification is
                        // raised. OpenProject reads this same field.
                        selectedItem = dt.DefaultView[0];
                        DoubleClick(selectedItem);
                        OpenProject();
                    }
                    CloseProgressBarRequest.Raise(null);
                }
                else
                {
                    CloseProgressBarRequest.Raise(null);
                    ShowDialogRequest.Raise(new MessageBoxNotification
                    {
                        Content = result.Message,
                        ParentWindow = Window
                    });
                }
            };
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// 分页加载待办项目列表
        /// </summary>
        /// <param name="pageIndex"></param>
        private void LoadTODList(uint pageIndex = 1u)
        {
            // Sends the user ID, the page number and the page size as strings. For example,
            // pageIndex 3 with the default size sends PACKGENO "3" and PACKGESIZE "20".
            ShowProgressBarRequest.Raise(null);
            var worker = new BackgroundWorker();
            worker.DoWork += (sender, e) =>
            {
                var param = new Hashtable
                {
                    {"USERBM", AppContext.CurrentUser.UserID},
                    {"PACKGENO", pageIndex.ToString()},
                    {"PACKGESIZE", pageSize.ToString()},
                };
                e.Result = TODOListMgr.GetTODOList(param);
            };

            worker.RunWorkerCompleted += (sender, e) =>
            {
                if (e.Error != null)
                {
                    CloseProgressBarRequest.Raise(null);
                    throw e.Error;
                }
                var result = e.Result as ReturnValue<DataSet>;
                if (result != null && result.Success)
                {
                    if (result.Data.Tables["ITEM"] != null)
                    {
                        // A DataTable can belong to only one DataSet. The copy detaches it from
                        // result.Data so that it can be added to the new DataSet below.
                        var dt = result.Data.Tables["ITEM"].Copy();
                        // AppContext receives the whole table, child rows included, while the
                        // bound view filters them out.
                        AppContext.TODOList = dt;
                        var ds = new DataSet();
                        ds.Tables.Add(dt);
                        // Links each row's KHDZXMBM to a parent row's XMBM under the name
                        // "Parents". Passing false creates no foreign-key constraint, so a child
                        // whose parent code is missing from this page still loads.
                        ds.Relations.Add("Parents", dt.Columns["XMBM"], dt.Columns["KHDZXMBM"], false);
                        TODOList = new DataView(dt);
                        // Only top-level rows are shown: rows whose KHDZXMBM is an empty string.
                        // Child rows stay in the table and can be reached through the "Parents"
                        // relation.
                        TODOList.RowFilter = "KHDZXMBM=''";
                        // The total count comes from the first row of the AttachMsg table.
                        // uint.Parse throws if that value is negative or not a number.
                        TotalRecords = uint.Parse(result.Data.Tables["AttachMsg"].Rows[0]["TOTALCOUNT"].ToString());
                    }
                    else
                    {
                        ShowDialogRequest.Raise(new MessageBoxNotification()
                        {
                            Content = "未查到项目数据",
                            ParentWindow = Window
                        });
                    }
                    CloseProgressBarRequest.Raise(null);
                }
                else
                {
                    CloseProgressBarRequest.Raise(null);
                    ShowDialogRequest.Raise(new MessageBoxNotification
                    {
                        Content = result.Message,
                        ParentWindow = Window
                    });
                }
            };
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// DataGrid双击
        /// </summary>
        /// <param name="item"></param>
        private void DoubleClick(DataRowView item)
        {
            selectedItem = item;
        }

        /// <summary>
        /// 鼠标双击打开项目
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void Bd_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // ClickCount is 2 on the second click of a double click, and that opens the row
            // already stored in selectedItem.
            if (e.ClickCount == 2)
            {
                OpenProject();
            }
        }

        /// <summary>
        ///     打开项目
        /// </summary>
        private void OpenProject()
        {
            // The row is captured here, so the window title below uses this row even if the
            // selection changes while the workers run.
            var dr = selectedItem;
            if (dr != null)
            {
                // This call must come before the worker below starts. It resets khxxLoaded at once
                // on this thread, so the WaitOne below waits for this lookup and does not pass on
                // the event's earlier signaled state.
                GetKHXXByKHBM(dr["BJZR_KHBM"].ToString());
                ShowProgressBarRequest.Raise(null);
                // Set before the project databases are generated, so that AppContext already holds
                // the chosen row while DB runs.
                AppContext.CurrentTODO = dr;
                var worker = new BackgroundWorker();
                worker.DoWork += (sender1, e1) =>
                {
                    // Wait until the customer lookup has finished updating AppContext.
                    khxxLoaded.WaitOne();
                    var result = DB.GenProjectDB();
                    // The second generation step runs only if the first one succeeds. The result
                    // passed on is whichever step ran last, so a first-step failure reaches the
                    // dialog below.
                    if (result.Success)
                    {
                        result = DB.GenProjectZTDB();
                    }
                    e1.Result = result;
                };
                worker.RunWorkerCompleted += (sender1, e1) =>
                {
                    // The progress bar is closed before the error check, so it is also closed when
                    // the worker threw.
                    CloseProgressBarRequest.Raise(null);
                    if (e1.Error != null)
                    {
                        throw e1.Error;
                    }
                    var result = e1.Result as ReturnValue;
                    if (result.Success)
                    {
                        // The title joins three columns of the row. For example, BJZR_MC "A", WTYW
                        // "B" and XMLX_FLMC "C" give "A-B(C)".
                        ShowWindowRequest.Raise(new WindowOption
                        {
                            ID = "ProjectMainView",
                            Title = dr["BJZR_MC"].ToString() + "-" + dr["WTYW"].ToString() + "(" + dr["XMLX_FLMC"].ToString() + ")",
                            ParentWindow = Window,
                        });
                    }
                    else
                    {
                        ShowDialogRequest.Raise(new MessageBoxNotification()
                        {
                            Content = result.Message,
                            ParentWindow = Window
                        });
                    }
                };
                worker.RunWorkerAsync();
            }
        }

        /// <summary>
        ///     根据客户编码查询客户信息
        /// </summary>
        /// <param name="khbm"></param>
        private void GetKHXXByKHBM(string khbm)
        {
            // Reset runs at once on the calling thread, before the worker is queued, which
            // OpenProject relies on.
            khxxLoaded.Reset();
            ShowProgressBarRequest.Raise(null);
            var worker = new BackgroundWorker();
            worker.DoWork += (sender, e) =>
            {
                var param = new Hashtable
                {
                    {"KHBM", khbm}
                };
                // Looks up the customer by customer code only; unlike the project queries, no user
                // ID is sent.
                e.Result = TODOListMgr.GetKHXXByKHBM(param);
            };
            worker.RunWorkerCompleted += (sender, e) =>
            {
                if (e.Error != null)
                {
                    CloseProgressBarRequest.Raise(null);
                    khxxLoaded.Set();
                    throw e.Error;
                }
                var result = e.Result as ReturnValue<DataSet>;
                if (result != null && result.Success)
                {
                    var dt = result.Data.Tables["KHXX"];
                    // When KHXX has no rows, CurrentKHXX and AppContext.CurrentKHXX keep their
                    // previous values, and the event is still set below.
                    if (dt != null && dt.Rows.Count != 0)
                    {
                        CurrentKHXX = dt.DefaultView[0];
                        AppContext.CurrentKHXX = currentKHXX;
                    }
                    khxxLoaded.Set();
                    CloseProgressBarRequest.Raise(null);
                }
                else
                {
                    CloseProgressBarRequest.Raise(null);
                    khxxLoaded.Set();
                    ShowDialogRequest.Raise(new MessageBoxNotification()
                    {
                        Content = result.Message,
                        ParentWindow = Window
                    });
                }
            };
            worker.RunWorkerAsync();
        }

        #endregion
    }
}
