/*
 * Backs a WPF file-manager screen that keeps a chosen local root folder, mirrors that folder's
 * contents into a stored database listing, and lets the user browse, open, delete, photograph into
 * and sync those files. The root path is saved through DzzlMgr: Init loads it, ChangeDir saves it,
 * and both then call Flush. Flush walks the folder tree into a DataTable, rewrites the stored
 * listing on a background worker and rebuilds the Root tree view from it. Browsing works on
 * TxtDirectory, the current folder, separately from localroot; ClickDIR, BackFun and DoubleClick
 * change it and rebuild LvDatas through MyFileHelper.GetListViewItem, which reads folders and
 * files along with their shell icons. Stored paths are relative to localroot and use forward
 * slashes, so the code converts between local and stored forms by swapping separators and adding
 * or stripping the root prefix.
 */
using CALRIDEX.PRIRORIO.WPF.MVVM;
using CALRIDEX.PRIVELIX.Application;
using AppContext = CALRIDEX.PRIVELIX.Application.AppContext;
using CALRIDEX.PRIVELIX.Application.BLL.FileManager;
using static CALRIDEX.PRIVELIX.Application.Common.DB;
using CALRIDEX.PRIVELIX.Application.Entity.FileMgr;
using CALRIDEX.PRIVELIX.Desktop.ViewModels.MyCommands;
using CALRIDEX.PRIVELIX.Desktop.WinForm;
using Microsoft.Practices.Prism.Commands;
using Microsoft.VisualBasic.FileIO;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Input;

namespace CALRIDEX.PRIVELIX.Desktop.ViewModels.FileManager
{
    public class FileMgrViewModel : ViewModelBase
    {

        /// <summary>
        /// Local paths use backslashes, while stored and remote paths use forward slashes;
        /// conversions swap one for the other, so "\\a\\b.jpg" becomes "/a/b.jpg".
        /// </summary>
        const string locSeparator = "\\";
        const string remSeparator = "/";
        /// <summary>
        /// Shown by Flush, UpFun and DownFun when localroot is empty.
        /// </summary>
        const string missDirMsg = "请选择电子资料目录";
        #region 字段
        private ICommand choiceCommand;//选择本地目录路径
        private ICommand changeDirCommand;//更改电子资料目录
        private ICommand flushCommand;//刷新本地电子资料文件
        private ICommand doubleClickCommand;//listview双击单元格事件
        private ICommand collectCommand;//采集图片，调用相机
        private ICommand backCommand;//返回按钮

        private ICommand upCommand;//将本地文件资料与服务器同步
        private ICommand downCommand;//将服务器文件资料与本地文件同步
        private ICommand deleteCommand;//删除本地/远程文件与文件夹
        /// <summary>
        /// txtDirectory is the folder now shown in the list and can sit anywhere below localroot.
        /// localroot is the saved root that every stored path is made relative to. When localroot
        /// is empty there is no usable root, and refresh and sync refuse to run.
        /// </summary>
        private string txtDirectory;
        private string localroot;
        /// <summary>
        /// A filtered view over the stored listing, replaced by each InitTree call.
        /// </summary>
        private DataView root;

        //本地目录
        private MyDelegateCommand textBlockCommand;

        //显示本地文件清单的列表
        private List<LVData> lvDatas;

        /// <summary>
        /// Rows of the saved work path. Only the first row is read, and ChangeDir uses whether that
        /// row exists to choose between updating and inserting the path.
        /// </summary>
        private DataTable dt_workpath;
        /// <summary>
        /// A running counter for the ID column during a Flush scan. It is reset to 0 before each
        /// scan, so IDs start at 1.
        /// </summary>
        private int itemID = 0;
        #endregion

        #region 属性
        public string TxtDirectory
        {
            get
            {
                return txtDirectory;
            }
            set
            {
                txtDirectory = value;
                this.RaisePropertyChanged("TxtDirectory");
            }
        }

        public DataView Root
        {
            get { return root; }
            set { root = value; this.RaisePropertyChanged("Root"); }
        }

        /// <summary>
        /// Each refresh assigns a new list instead of changing the old one. List&lt;T&gt; raises no
        /// change notice of its own, so this property change is what makes the view reload.
        /// </summary>
        public List<LVData> LvDatas
        {
            get { return lvDatas; }
            set
            {
                lvDatas = value;
                this.RaisePropertyChanged("LvDatas");
            }
        }

        /// <summary>
        /// Read by DoubleClick and DeleteFun, both of which do nothing when it is null. Setting it
        /// raises no change notice.
        /// </summary>
        public LVData SelLVData { get; set; }
        #endregion

        #region 命令及事件触发方法

        /// <summary>
        /// Each command property builds its command on first read and then keeps returning that
        /// same instance.
        /// </summary>
        public ICommand ChangeDirCommand
        {
            get
            {
                if (changeDirCommand == null)
                    changeDirCommand = new DelegateCommand(this.ChangeDir);
                return changeDirCommand;
            }
        }

        public ICommand ChoiceCommand
        {
            get
            {
                if (choiceCommand == null)
                    choiceCommand = new DelegateCommand(this.Choice);
                return choiceCommand;
            }
        }

        public ICommand BackCommand
        {
            get
            {
                if (backCommand == null)
                    backCommand = new DelegateCommand(this.BackFun);
                return backCommand;
            }
        }

        /// <summary>
        /// Unlike the other commands, this one passes its parameter to ClickDIR. That parameter may
        /// be a full local path or a root-relative path that uses forward slashes.
        /// </summary>
        public MyDelegateCommand TextBlockCommand { get { if (textBlockCommand == null) { textBlockCommand = new MyDelegateCommand(); textBlockCommand.ExecuteAction = new Action<object>(ClickDIR); }; return textBlockCommand; } }

        public ICommand DoubleClickCommand
        {
            get
            {
                if (doubleClickCommand == null)
                    doubleClickCommand = new DelegateCommand(this.DoubleClick);
                return doubleClickCommand;
            }
        }

        public ICommand CollectCommand
        {
            get
            {
                if (collectCommand == null)
                    collectCommand = new DelegateCommand(this.Collect);
                return collectCommand;
            }
        }

        public ICommand UpCommand
        {
            get
            {
                if (upCommand == null)
                    upCommand = new DelegateCommand(this.UpFun);
                return upCommand;
            }
        }

        public ICommand DownCommand
        {
            get
            {
                if (downCommand == null)
                    downCommand = new DelegateCommand(this.DownFun);
                return downCommand;
            }
        }

        public ICommand DeleteCommand
        {
            get
            {
                if (deleteCommand == null)
                    deleteCommand = new DelegateCommand(this.DeleteFun);
                return deleteCommand;
            }
        }

        #endregion
        public override void Init()
        {
            base.Init();
            this.lvDatas = new List<LVData>();
            // Only the first row's PATH is used. If that folder no longer exists, localroot is
            // cleared, so Flush, UpFun and DownFun show the missing-folder message until a new
            // root is chosen.
            dt_workpath = DzzlMgr.GetWorkPath();
            if (dt_workpath != null && dt_workpath.Rows.Count > 0)
            {
                localroot = dt_workpath.Rows[0]["PATH"].ToString();
                if (Directory.Exists(localroot))
                {
                    TxtDirectory = localroot;
                    // Rebuilds the stored listing and the tree first, then fills the list with the
                    // root's own contents.
                    Flush();
                    ClickDIR(TxtDirectory);
                }
                else
                    localroot = string.Empty;
            }
        }

        //选择电子资料路径
        public void Choice()
        {
            System.Windows.Forms.FolderBrowserDialog m = new System.Windows.Forms.FolderBrowserDialog();
            // Cancel leaves the current root untouched. Any other result sets both the root and
            // the shown folder to the picked path before ChangeDir saves it.
            if (m.ShowDialog() == System.Windows.Forms.DialogResult.Cancel)
                return;
            else
            {
                this.localroot = m.SelectedPath;
                this.TxtDirectory = this.localroot;
                ChangeDir();
            }
        }

        public ICommand FlushCommand
        {
            get
            {
                if (flushCommand == null)
                    flushCommand = new DelegateCommand(this.Flush);
                return flushCommand;
            }
        }

        #region 命令执行方法
        private void ChangeDir()
        {
            // Choice sets TxtDirectory to the picked folder just before calling this, so at this
            // point both fields name the same path.
            this.localroot = TxtDirectory;//更改电子资料的根目录

            // Besides the path, the saved record carries the current user's enterprise name and
            // the current task's XMBM value.
            Hashtable parm = new Hashtable();
            parm.Add("QYMC", AppContext.CurrentUser.EnterpriseName);
            parm.Add("XMBM", AppContext.CurrentTODO["XMBM"]);
            parm.Add("PATH", localroot);

            // The first row of dt_workpath decides between update and insert. dt_workpath is
            // reloaded after each write, so it always reflects the saved path.
            if (dt_workpath != null && dt_workpath.Rows.Count > 0)
            {
                // A write happens only when the path differs from the saved one. Picking the same
                // folder again skips both the update and the listing delete.
                if (!dt_workpath.Rows[0]["PATH"].ToString().Equals(localroot))
                {
                    DzzlMgr.UpdateWorkPath(parm);
                    DBHelper.Delete("delLocalDir", null);//路径变了需要删除已经保存的本地资料表
                }
            }
            else
                DzzlMgr.InsertWorkPath(parm);
            dt_workpath = DzzlMgr.GetWorkPath();

            Flush();
            ClickDIR(TxtDirectory);
        }

        public void Flush()
        {
            // Stops with the missing-folder message when no root is set, for example after Init
            // found the saved folder gone.
            if (string.IsNullOrEmpty(localroot))
            {
                this.ShowDialogRequest.Raise(new MessageBoxNotification()
                {
                    Content = missDirMsg,
                    ParentWindow = this.Window
                });
                return;
            }

            DirectoryInfo theFolder = new DirectoryInfo(localroot);

            // The scan runs on the calling thread and fills dt_new before the worker starts, so
            // the worker only writes and reloads. Resetting itemID gives the root's direct
            // children FATHER 0, which is the value InitTree filters on.
            DataTable dt_new = DzzlMgr.GetLocalEmptyTable();
            itemID = 0;
            AddItem(theFolder, dt_new, ref itemID);

            this.ShowProgressBarRequest.Raise(null);
            BackgroundWorker bgk = new BackgroundWorker();
            // InitTree reads back what was just saved, so Root reflects the stored rows rather
            // than dt_new itself.
            bgk.DoWork += delegate
            {
                //清空本地电子资料清单，重新写入
                DBHelper.Delete("delLocalDir", null);
                DzzlMgr.SaveLocalNewZlqd(dt_new);
                //将查询出的结果显示在树上
                InitTree();
            };
            // BackgroundWorker raises this event even when DoWork throws, so the progress bar
            // opened before the start is always closed.
            bgk.RunWorkerCompleted += delegate
            {
                this.CloseProgressBarRequest.Raise(null);
            };
            bgk.RunWorkerAsync();
        }

        public void BackFun()
        {
            // Does nothing when no folder is shown. At the root it shows a message instead of
            // moving above it.
            if (string.IsNullOrEmpty(txtDirectory))
                return;
            else
            {
                if (txtDirectory.Equals(localroot))
                {
                    this.ShowDialogRequest.Raise(new MessageBoxNotification()
                    {
                        Content = "已到达根目录",
                        ParentWindow = this.Window
                    });
                    return;
                }
                else
                {
                    // Drops the last path segment, so "D:\\data\\a\\b" becomes "D:\\data\\a". The
                    // root check above stops this from climbing past localroot.
                    TxtDirectory = TxtDirectory.Substring(0, TxtDirectory.LastIndexOf(Path.DirectorySeparatorChar));

                    List<LVData> lvData = new List<LVData>();
                    lvData.Clear();
                    MyFileHelper.GetListViewItem(TxtDirectory, lvData);
                    this.LvDatas = lvData;
                }
            }
        }

        /// <summary>
        /// Walks the folder tree depth first and appends one row per file (TYPE "1") and per folder
        /// (TYPE "0") into dt. An unreadable or missing folder is skipped along with its
        /// contents.
        /// </summary>
        private void AddItem(DirectoryInfo dd, DataTable dt, ref int itemID)
        {
            FileInfo[] fileinfos;
            DirectoryInfo[] subdd;
            try
            {
                fileinfos = dd.GetFiles("*.*");
                subdd = dd.GetDirectories();
            }
            catch (UnauthorizedAccessException)
            {
                return;
            }
            catch (IOException)
            {
                return;
            }
            DataRow dr;
            // fatherid is the ID of the folder row this call is listing, or 0 for the root, so
            // every entry found here points back to it. Example: the root holds a.jpg and folder
            // d, and d holds x.jpg. a.jpg gets ID 1 and FATHER 0, d gets ID 2 and FATHER 0, and
            // the recursive call gives x.jpg ID 3 and FATHER 2.
            int fatherid = itemID;
            foreach (FileInfo info in fileinfos)
            {
                dr = dt.NewRow();
                dr["DIR"] = info.Name;
                // Removing localroot and swapping separators gives a root-relative path. With root
                // "D:\\data", the file "D:\\data\\d\\x.jpg" gives "/d/x.jpg".
                dr["PATH"] = info.FullName.ToString().Replace(localroot, "").Replace(locSeparator, remSeparator);
                dr["TYPE"] = "1";
                dr["TIME"] = info.LastWriteTime.ToString();
                // JC counts the forward slashes in PATH, which is the depth. "/d/x.jpg" has 8
                // characters and 6 without slashes, so JC is 2.
                dr["JC"] = dr["PATH"].ToString().Length - dr["PATH"].ToString().Replace(remSeparator, "").Length;
                dr["FATHER"] = fatherid;
                dr["QYBZ"] = "Y";
                dr["MD5"] = "00";
                // itemID += 1 both advances the counter and yields the new value. Because the
                // counter is passed by ref into every recursive call, IDs stay unique across the
                // whole scan.
                dr["ID"] = itemID += 1;
                dt.Rows.Add(dr);
            }
            foreach (DirectoryInfo info in subdd)
            {
                dr = dt.NewRow();
                dr["DIR"] = info.Name;
                dr["PATH"] = info.FullName.ToString().Replace(localroot, "").Replace(locSeparator, remSeparator);
                dr["TYPE"] = "0";
                dr["TIME"] = info.LastWriteTime.ToString();
                dr["JC"] = dr["PATH"].ToString().Length - dr["PATH"].ToString().Replace(remSeparator, "").Length;
                dr["FATHER"] = fatherid;
                dr["ID"] = itemID += 1;
                dr["QYBZ"] = "Y";
                dr["MD5"] = "00";
                dt.Rows.Add(dr);
                // Recursing right after adding the folder row makes IDs follow depth-first order.
                // The subfolder's call reads the ID just assigned as its fatherid.
                AddItem(info, dt, ref itemID);
            }
        }

        private void InitTree()
        {
            DataSet ds = DzzlMgr.GetLocalDzzl();
            DataTable dt = ds.Tables[0];
            // The relation links a row's ID to the FATHER of its children, so
            // DataRow.GetChildRows("Parents") returns a folder's contents. Passing false creates
            // no unique or foreign-key constraints, so rows with FATHER 0 need no parent row.
            ds.Relations.Add("Parents", dt.Columns["ID"], dt.Columns["FATHER"], false);
            Root = new DataView(dt);
            // Only the root's direct children pass this filter; deeper levels are reached through
            // the relation.
            Root.RowFilter = "[FATHER]='0'";
        }

        //显示某个文件夹下的内容
        private void ClickDIR(object parameter)
        {
            string str = parameter as string;
            //若点击的是本地根目录下的目录，则传入的参数必须在前面加上本地根目录，而根目录下的文件则需要替换反斜杠。
            if (!str.Contains(localroot))
                str = str.Replace(remSeparator, locSeparator).Insert(0, localroot);
            // By this point a relative value such as "/d/e" with root "D:\\data" has become
            // "D:\\data\\d\\e". A full local path that already contains the root is used
            // unchanged.
            TxtDirectory = str.ToString();

            // The listing goes into a new list that then replaces LvDatas, because replacing the
            // reference is what notifies the view. BackFun and DoubleClick follow the same
            // pattern.
            List<LVData> lvData = new List<LVData>();
            lvData.Clear();
            MyFileHelper.GetListViewItem(TxtDirectory, lvData);
            this.LvDatas = lvData;
        }

        private void DoubleClick()
        {
            if (SelLVData != null)
            {
                // GetListViewItem marks folders with this Dtype and files with their extension, so
                // this test tells the two apart.
                if (SelLVData.Dtype.Equals("文件夹"))
                {
                    TxtDirectory = TxtDirectory + "\\" + SelLVData.Name;
                    List<LVData> lvData = new List<LVData>();
                    lvData.Clear();
                    MyFileHelper.GetListViewItem(TxtDirectory, lvData);
                    this.LvDatas = lvData;
                }
                else
                {
                    // Files open with whatever program the shell associates with them.
                    Process.Start(TxtDirectory + "\\" + SelLVData.Name);
                }
            }
        }

        private void Collect()
        {
            var confirmation = new MessageBoxNotification
            {
                Content = "是否将影像资料保存到：" + TxtDirectory + " 目录？",
                Button = System.Windows.MessageBoxButton.OKCancel,
                Icon = System.Windows.MessageBoxImage.Question,
                ParentWindow = this.Window
            };

            this.ShowDialogRequest.Raise(confirmation);

            // The camera form opens only on OK and receives the shown folder, the same path the
            // prompt names.
            if (confirmation.Result == System.Windows.MessageBoxResult.OK)
            {
                FrmOperCamera frmCamera = new FrmOperCamera(TxtDirectory);
                frmCamera.ShowDialog();
            }
        }

        //将本地文件资料与服务器同步
        private void UpFun()
        {
            if (string.IsNullOrEmpty(localroot))
            {
                this.ShowDialogRequest.Raise(new MessageBoxNotification()
                {
                    Content = missDirMsg,
                    ParentWindow = this.Window
                });
                return;
            }

            // The worker saves file hashes for the root, passed with forward slashes. It is
            // started and left running while the transfer window opens below.
            this.ShowProgressBarRequest.Raise(null);
            var bg = new BackgroundWorker();
            bg.DoWork += delegate
            {
                DzzlMgr.SaveLocFileMd5(localroot.Replace(locSeparator, remSeparator));
            };

            bg.RunWorkerCompleted += delegate
            {
                this.CloseProgressBarRequest.Raise(null);
            };

            bg.RunWorkerAsync();


            // The window is looked up by ID and receives the local root plus a windowType of
            // "upload"; DownFun opens the same window with "download".
            var parm = new WindowOption
            {
                ID = "FileUpAndDownView",
                IsModalWindow = true,
                ParentWindow = this.Window,
                Content = new Hashtable { { "localpath", localroot }, { "windowType", "upload" } }
            };
            MVVMHelper.ShowWindow(parm);

        }

        //将服务器文件资料与本地文件同步
        private void DownFun()
        {
            if (string.IsNullOrEmpty(localroot))
            {
                this.ShowDialogRequest.Raise(new MessageBoxNotification()
                {
                    Content = missDirMsg,
                    ParentWindow = this.Window
                });
                return;
            }

            this.ShowProgressBarRequest.Raise(null);
            var bg = new BackgroundWorker();
            bg.DoWork += delegate
            {
                DzzlMgr.SaveLocFileMd5(localroot.Replace(locSeparator, remSeparator));
            };

            bg.RunWorkerCompleted += delegate
            {
                this.CloseProgressBarRequest.Raise(null);
            };

            bg.RunWorkerAsync();


            var parm = new WindowOption
            {
                ID = "FileUpAndDownView",
                IsModalWindow = true,
                ParentWindow = this.Window,
                Content = new Hashtable { { "localpath", localroot }, { "windowType", "download" } }
            };
            MVVMHelper.ShowWindow(parm);

            // Once ShowWindow returns, the listing and the shown folder are rebuilt so that
            // fetched files appear.
            Flush();
            ClickDIR(TxtDirectory);

        }

        //删除本地电子资料/文件夹
        private void DeleteFun()
        {
            if (SelLVData != null)
            {
                // The full local path of the selected entry. This one string feeds the local
                // delete, the remote delete and the listing update.
                string parm = TxtDirectory + "\\" + SelLVData.Name;
                if (SelLVData.Dtype.Equals("文件夹"))
                {
                    var confirmation = new MessageBoxNotification
                    {
                        Content = "是否删除 " + SelLVData.Name + " 下所有文件？",
                        Button = System.Windows.MessageBoxButton.OKCancel,
                        Icon = System.Windows.MessageBoxImage.Question,
                        ParentWindow = this.Window
                    };

                    this.ShowDialogRequest.Raise(confirmation);

                    if (confirmation.Result == System.Windows.MessageBoxResult.OK)
                    {
                        // Entries go to the recycle bin, and the delete call shows only error
                        // dialogs. An exception at any step jumps to the catch below, so a failed
                        // local delete skips the remote prompt and the listing update.
                        try
                        {
                            //删除本地文件夹
                            FileSystem.DeleteDirectory(parm, UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin);

                            var confirm = new MessageBoxNotification
                            {
                                Content = "是否删除远程共享服务器 " + SelLVData.Name + " 下所有文件？",
                                Button = System.Windows.MessageBoxButton.OKCancel,
                                Icon = System.Windows.MessageBoxImage.Question,
                                ParentWindow = this.Window
                            };
                            //是否删除远程共享服务器的此目录
                            this.ShowDialogRequest.Raise(confirm);
                            // The remote path is the root-relative form: "D:\\data\\d" with root
                            // "D:\\data" gives "/d".
                            if (confirm.Result == System.Windows.MessageBoxResult.OK)
                                DzzlMgr.DelRemoteDir(parm.Replace(localroot, "").Replace(locSeparator, remSeparator));

                            //将此目录从电子资料清单中去除
                            DzzlMgr.DeleteSignDzzl(parm);

                            //重新加载本地文件目录
                            Flush();
                            ClickDIR(TxtDirectory);
                        }
                        catch (Exception e)
                        {
                            // The message appends the full exception text to the fixed wording.
                            this.ShowDialogRequest.Raise(new MessageBoxNotification()
                            {
                                Content = "目录或文件删除失败，请检查目录或文件是否存在并且未被使用" + e.ToString(),
                                ParentWindow = this.Window
                            });
                        }
                    }
                }
                else
                {
                    var confirmation = new MessageBoxNotification
                    {
                        Content = "是否确认删除文件 " + SelLVData.Name,
                        Button = System.Windows.MessageBoxButton.OKCancel,
                        Icon = System.Windows.MessageBoxImage.Question,
                        ParentWindow = this.Window
                    };

                    this.ShowDialogRequest.Raise(confirmation);

                    if (confirmation.Result == System.Windows.MessageBoxResult.OK)
                    {
                        try
                        {
                            // This branch repeats the folder branch step by step, using DeleteFile
                            // in place of DeleteDirectory and the same remote call on the
                            // root-relative path.
                            FileSystem.DeleteFile(parm, UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin);

                            //是否删除远程共享服务器的此文件
                            var confirm = new MessageBoxNotification
                            {
                                Content = "是否删除远程共享服务器文件 " + SelLVData.Name,
                                Button = System.Windows.MessageBoxButton.OKCancel,
                                Icon = System.Windows.MessageBoxImage.Question,
                                ParentWindow = this.Window
                            };

                            this.ShowDialogRequest.Raise(confirm);

                            if (confirm.Result == System.Windows.MessageBoxResult.OK)
                                DzzlMgr.DelRemoteDir(parm.Replace(localroot, "").Replace(locSeparator, remSeparator));

                            //将此文件从电子资料清单中去除
                            DzzlMgr.DeleteSignDzzl(parm);
                            //重新加载本地文件目录
                            Flush();
                            ClickDIR(TxtDirectory);

                        }
                        catch (Exception e)
                        {
                            this.ShowDialogRequest.Raise(new MessageBoxNotification()
                            {
                                Content = "文件删除失败，请检查文件是否存在并且未被使用" + e.ToString(),
                                ParentWindow = this.Window
                            });
                        }
                    }
                }
            }

        }
        #endregion

    }

    /// <summary>
    /// listview上显示信息的帮助类
    /// </summary>

    public static class MyFileHelper
    {
        /// <summary>
        /// Laid out to match the native structure that SHGetFileInfo fills. The fixed string sizes
        /// of 260 and 80 characters matter, because Marshal.SizeOf of this struct is passed as the
        /// buffer size.
        /// </summary>
        public struct SHFILEINFO
        {
            public IntPtr hIcon;
            public IntPtr iIcon;
            public uint dwAttributes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        };


        [DllImport("shell32.dll")]
        public static extern IntPtr SHGetFileInfo(
            string pszPath,
            uint dwFileAttribute,
            ref SHFILEINFO psfi,
            uint cbSizeFileInfo,
            uint Flags
            );

        /// <summary>
        /// Frees each icon handle that SHGetFileInfo returns, once the managed copy has been made.
        /// </summary>
        [DllImport("User32.dll")]
        public static extern int DestroyIcon(IntPtr hIcon);

        [DllImport("shell32.dll")]
        public static extern uint ExtractIconEx(
            string lpszFile,
            int nIconIndex,
            int[] phiconLarge,
            int[] phiconSmall,
            uint nIcons
            );

        /// <summary>
        /// Frees the GDI bitmap handle created in BitmapToBitmapSource.
        /// </summary>
        [DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);


        /// <summary>
        /// 获取listview上显示的内容 
        /// </summary>

        public static void GetListViewItem(string path, List<LVData> lv)
        {
            // One SHFILEINFO is reused for every entry. Each call overwrites hIcon, which is
            // copied and destroyed before the next call.
            SHFILEINFO shfi = new SHFILEINFO();
            // Any exception ends the listing early and is swallowed, so lv keeps whatever was
            // already added. An unreadable folder therefore yields an empty or partial list
            // instead of an error.
            try
            {
                string[] path0 = Directory.GetDirectories(path);
                string[] path1 = Directory.GetFiles(path);



                // Folders are added before files, and a few system folder names are skipped.
                for (int i = 0; i < path0.Length; i++)
                {
                    DirectoryInfo diri = new DirectoryInfo(path0[i]);
                    if (diri.Name == "RECYCLER" ||
                        diri.Name == "RECYCLED" ||
                        diri.Name == "Recycled" ||
                        diri.Name == "System Volume Information")
                        continue;
                    SHGetFileInfo(path0[i], 0x0080, ref shfi, (uint)Marshal.SizeOf(shfi), 0x0000 | 0x100 | 0x400);
                    // The icon is cloned before the native handle is destroyed below, so the
                    // managed copy stays valid.
                    System.Drawing.Icon myIcon = (System.Drawing.Icon)System.Drawing.Icon.FromHandle(shfi.hIcon).Clone();

                    lv.Add(new LVData { Name = diri.Name, Pic = BitmapToBitmapSource(myIcon.ToBitmap()), Size = "", Dtype = "文件夹", Dtime = diri.LastWriteTime.ToString() });

                    DestroyIcon(shfi.hIcon); //记得释放内存，否则导致程序占用内存过大

                }
                FileInfo fi;
                string fileName = "", displayName;
                for (int i = 0; i < path1.Length; i++)
                {
                    fi = new FileInfo(path1[i]);
                    // Takes the text after the last dot as the extension. A name with no dot gives
                    // LastIndexOf -1, so the whole name is used: "readme" stays "readme", while
                    // "run.BAT" gives "bat" and is skipped.
                    fileName = fi.Name.Substring(fi.Name.LastIndexOf(".") + 1, fi.Name.Length - fi.Name.LastIndexOf(".") - 1);
                    displayName = fi.Name;
                    string a = fileName.ToLower();
                    switch (a)
                    {
                        case "sys":
                        case "ini":
                        case "bin":
                        case "log":
                        case "com":
                        case "bat":
                        case "db":
                            continue;
                    }

                    SHGetFileInfo(path1[i], 0x0080, ref shfi, (uint)Marshal.SizeOf(shfi), 0x0000 | 0x100 | 0x400);
                    System.Drawing.Icon myIcon = (System.Drawing.Icon)System.Drawing.Icon.FromHandle(shfi.hIcon).Clone();

                    // For files, Size is the byte length as text and Dtype is the extension with
                    // its dot. Folders instead get the fixed folder label that DoubleClick and
                    // DeleteFun test for.
                    lv.Add(new LVData { Name = fi.Name, Pic = BitmapToBitmapSource(myIcon.ToBitmap()), Size = fi.Length.ToString(), Dtype = fi.Extension.ToString(), Dtime = fi.LastWriteTime.ToString() });

                    DestroyIcon(shfi.hIcon); //记得释放内存，否则导致程序占用内存过大

                }
            }
            catch
            {
            }
        }

        private static System.Windows.Media.Imaging.BitmapImage BitmapToBitmapImage(System.Drawing.Bitmap bitmap)
        {
            System.Windows.Media.Imaging.BitmapImage image = new System.Windows.Media.Imaging.BitmapImage();
            using (MemoryStream stream = new MemoryStream())
            {
                try
                {
                    bitmap.Save(stream, bitmap.RawFormat);
                    image.BeginInit();
                    image.StreamSource = stream;
                    image.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                    image.EndInit();
                    image.Freeze();
                }
                catch (Exception)
                {
                }

            }
            return image;
        }

        private static System.Windows.Media.Imaging.BitmapSource BitmapToBitmapSource(System.Drawing.Bitmap bitmap)
        {
            // GetHbitmap creates a GDI bitmap owned by the caller. CreateBitmapSourceFromHBitmap
            // copies its pixels, so the handle can be freed right afterwards.
            IntPtr hBitmap = bitmap.GetHbitmap();
            System.Windows.Media.Imaging.BitmapSource bitmapSource = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, System.Windows.Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
            DeleteObject(hBitmap);//释放内存，否则会报错 GDI对象已经被全部使用了。。。
            return bitmapSource;
        }

    }
}
