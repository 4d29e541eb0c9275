/*
 * Lets the user pick files and folders from a tree and then either download them from the remote
 * side or upload them to it, depending on the "windowType" parameter. Init reads the parameters
 * and fetches and saves the server list on a background worker. When that finishes, InitFileTree
 * builds the tree table dtcy and exposes its top-level rows through Root. Checked copies a
 * folder's selection to its descendants. The button command calls Download or Upload, which run
 * one task per selected row, post each message to MsgList on the UI thread, and remove finished
 * rows from dtcy once every task has completed.
 */
using CALRIDEX.PRIRORIO.Core;
using CALRIDEX.PRIRORIO.Core.Logging;
using CALRIDEX.PRIRORIO.WPF.MVVM;
using CALRIDEX.PRIVELIX.Application.BLL.FileManager;
using CALRIDEX.PRIVELIX.Application.Entity.FileMgr;
using CALRIDEX.PRIVELIX.Seedwork.Utility;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Interactivity.InteractionRequest;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using CALRIDEX.PRIVELIX.Desktop.ViewModels.MyCommands;

namespace CALRIDEX.PRIVELIX.Desktop.ViewModels.FileManager
{
    public class FileUpAndDownViewModel : ViewModelBase
    {
        #region 属性,变量

        /// <summary>
        /// Set in Init with backslashes turned into "/", and each row's PATH is appended to it
        /// directly. For example, "C:/data" plus "/a/b.txt" gives "C:/data/a/b.txt".
        /// </summary>
        private string localpath;  // 本地文件夹
        
        private string remotepath;  // 远程文件夹

        private FtpHelper ftphelper;  // ftp操作类

        // 成员表和文件夹 数据  
        private DataSet dscy;
        /// <summary>
        /// Tree rows read by every method here: ID and FATHER link rows, PATH is the "/"-separated
        /// path, TYPE "0" marks a directory, JC "1" marks a top-level row, and IsSelected holds the
        /// check state.
        /// </summary>
        private DataTable dtcy;

        private char char_kg = ' ';  // 空格 分割符
        /// <summary>
        /// Init replaces this with remSeparator in localpath, so every path built or split below
        /// uses "/".
        /// </summary>
        private string locSeparator = @"\";  
        private string remSeparator = @"/";  

        private DataSet ds_remotedir;


        private FtpServer ftpServer = null;

        /// <summary>
        /// Only "download" selects downloading; any other value makes the button upload, though the
        /// button text is set only for "download" and "upload".
        /// </summary>
        private string windowType = string.Empty;

        private DataView root;
        /// <summary>
        /// Bound to top-level rows only; child rows are reached through the "Parents" relation
        /// added in InitFileTree.
        /// </summary>
        public DataView Root
        {
            get { return root; }
            private set
            {
                root = value;
                RaisePropertyChanged("Root");
            }
        }

        /// <summary>
        /// Task continuations add to this field directly on the UI thread, so the collection's own
        /// change events update the view.
        /// </summary>
        private ObservableCollection<string> mlist = new ObservableCollection<string>();
        /// <summary>
        /// MsgList
        /// </summary>
        ///  
        public ObservableCollection<string> MsgList
        {
            get
            {
                return mlist;
            }
            set
            {
                value.Reverse();
                mlist = value;
                this.RaisePropertyChanged("MsgList");
            }

        }


        private string btnContent;  // 按钮名称

        public string BtnContent
        {
            get { return btnContent; }
            set
            {
                btnContent = value;
                RaisePropertyChanged("BtnContent");
            }
        }


        private ICommand upOrDownloadCommand;
        public ICommand UpOrDownloadCommand
        {
            // Builds a new DelegateCommand on every read, unlike CheckedCommand, which is created
            // once.
            get
            {
                upOrDownloadCommand = new DelegateCommand(upOrDownloadFun);
                return upOrDownloadCommand;
            }
        }

        private MyDelegateCommand checkedCommand;
        public MyDelegateCommand CheckedCommand
        {
            get
            {
                // Created on first read; its ExecuteAction is Checked, which expects the parameter
                // to be a row ID string.
                if (checkedCommand == null)
                {
                    checkedCommand = new MyDelegateCommand();
                    checkedCommand.ExecuteAction = Checked;
                }
                return checkedCommand;
            }
        }

        private void upOrDownloadFun()
        {
            // Exact, case-sensitive match, so any other value falls through to Upload.
            if (windowType.Equals("download"))
            {
                Download();
            }
            else
            {
                Upload();
            }
        }

        /// <summary>
        /// 循环选中文件列表   进行本地创建文件夹  采用ftp下载文件  
        /// </summary>
        private void Download()
        {

            // Closed either in the all-done continuation or in the empty-selection branch below.
            ShowProgressBarRequest.Raise(null);
            var ts = new List<Task<ReturnValue<DataRow>>>();
            
            // 创建一个任务工厂
            var taskScheduler = TaskScheduler.FromCurrentSynchronizationContext();  // 初始化UI线程

            // The row index is passed as task state rather than captured, because a lambda
            // capturing i would see the loop's final value.
            for (int i = 0; i < dtcy.Rows.Count; i++)
            {
                //如果该文件成员被选择
                if ("True".Equals(dtcy.Rows[i]["IsSelected"].ToString()))
                {
                    var t = new Task<ReturnValue<DataRow>>((state) =>
                    {
                        int stateInt = (int)state;
                        var result = new ReturnValue<DataRow>() { Success = true };
                        string remotefilepath = dtcy.Rows[stateInt]["PATH"].ToString();  //远程文件路径
                        string localpathx = localpath + remotefilepath;   //本地文件路径=固定本地文件路径+文件名
                        // PATH values that resolve outside localpath, such as "/../x", fail here
                        // with their row attached, so the continuation still posts the message.
                        if (!IsUnderLocalPath(localpathx))
                        {
                            result.Success = false;
                            result.Message = "文件下载失败：" + localpathx;
                            result.Data = dtcy.Rows[stateInt];
                            return result;
                        }
                        // For a directory the folder is only created; if it already exists,
                        // Message stays null and the continuation posts nothing.
                        if (dtcy.Rows[stateInt]["TYPE"].ToString().Equals("0"))
                        {
                            if (!Directory.Exists(localpathx))
                            {
                                Directory.CreateDirectory(localpathx);
                                result.Message = "目录创建成功：" + localpathx;
                            }
                        }
                        else
                        {
                            var dfilepath = string.Empty;
                            // Cuts at the last "/" to get the file's folder, e.g.
                            // "C:/data/a/b.txt" gives "C:/data/a". This works because localpath
                            // was normalized to "/".
                            dfilepath = localpathx.Substring(0, localpathx.LastIndexOf(remSeparator));

                            if (!Directory.Exists(dfilepath))
                            {
                                Directory.CreateDirectory(dfilepath);
                            }

                            var f = DzzlMgr.DownloadFile(remotefilepath, localpathx);
                            if (f.Success)
                            {
                                result.Message = "文件下载成功：" + localpathx;
                            }
                            else
                            {
                                result.Success = false;
                                result.Message = "文件下载失败：" + localpathx;
                            }
                        }

                        result.Data = dtcy.Rows[stateInt];
                        return result;

                    }, i);
                    // Runs on the captured UI scheduler, so MsgList is changed only on the UI
                    // thread. It is attached before Start, so no result is missed.
                    t.ContinueWith(c =>
                    {
                        if (!string.IsNullOrWhiteSpace(c.Result.Message))
                        {
                            mlist.Add(c.Result.Message);
                        }

                    }, taskScheduler);
                    ts.Add(t);
                    t.Start();

                }
            }

            if (ts.Count>0)
            {
                var tf = new TaskFactory(taskScheduler); // 设置线程完成后在UI线程调用的方法
                // Runs on the UI scheduler after every task has finished, so dtcy rows are removed
                // on the UI thread and not while workers still read them.
                tf.ContinueWhenAll(ts.ToArray(), completedTasks =>
                {
                    try
                    {
                        // 移除已经下载成功的父文件夹 子成员
                        var sus = completedTasks.Where(t => t.Result.Success).Select(t => t.Result.Data);
                        var sush = sus.ToList();
                        // Successful file rows leave both dtcy and sush first, so sush keeps only
                        // directories and the descendant check below sees only the rows that
                        // remain.
                        foreach (var dr in sus)
                        {
                            if (dr["TYPE"].ToString()!="0")
                            {
                                dtcy.Rows.Remove(dr);
                                sush.Remove(dr);
                            }    
                        }

                        // A successful directory is removed only when no descendant row (PATH
                        // under "dir/" with JC at least its own) is left, e.g. "/a" stays while a
                        // failed "/a/b.txt" remains. Directories are checked in selected-row order
                        // against the rows present at that moment.
                        foreach (var dr in sush)
                        {
                            //判断
                            var childDr = dtcy.Select("PATH like '" + dr["PATH"].ToString().Replace("'", "''") + "/%' and JC>= " + dr["JC"]);
                            if (childDr.Length==0)
                            {
                                dtcy.Rows.Remove(dr);
                            }      
                        }

                    
                    
                    }
                    catch (Exception e)
                    {
                        // Errors are logged only; the progress bar still closes and the completion
                        // dialog still shows.
                        LoggerFactory.Create("exception").LogError("{0}{1}{2}", e.Message, Environment.NewLine, e.StackTrace);
                    }

                    CloseProgressBarRequest.Raise(null);
                    ShowDialogRequest.Raise(new MessageBoxNotification() { Content = "文件下载完成", ParentWindow = this.Window });

                });
            }
            else
            {
                CloseProgressBarRequest.Raise(null);
                ShowDialogRequest.Raise(new MessageBoxNotification() { Content = "请选择要下载的文件", Icon = MessageBoxImage.Asterisk,
                    ParentWindow = this.Window
                });
            }


          
        }

        // 将本地文件上传至服务器端
        public void Upload()
        {
            {
                ShowProgressBarRequest.Raise(null);
                // Empty copy of dtcy's schema that collects the rows whose upload succeeded; it is
                // saved once after all tasks finish.
                var dt_temp = dtcy.Clone();
                dt_temp.Clear();


                // 创建一个任务工厂
                var taskScheduler = TaskScheduler.FromCurrentSynchronizationContext();  // 初始化UI线程
                var ts = new List<Task<ReturnValue<DataRow>>>();  // 存放任务
                for (int i = 0; i < dtcy.Rows.Count; i++)
                {
                    //如果该文件成员被选择
                    if ("True".Equals(dtcy.Rows[i]["IsSelected"].ToString()))
                    {
                        var t = new Task<ReturnValue<DataRow>>((state) =>
                        {
                            int stateInt = (int)state;
                            var result = new ReturnValue<DataRow>() { Success = true };

                            string remotefilepath = dtcy.Rows[stateInt]["PATH"].ToString();  //远程文件路径
                            string localpathx = localpath + remotefilepath;   //本地文件路径=固定本地文件路径+文件名
                            if (dtcy.Rows[stateInt]["TYPE"].ToString().Equals("0")) // 判断是否是目录   
                            {
                                #region 创建目录

                                // A directory is sent only if the local folder exists; otherwise
                                // the row fails with a "本地目录不存在" message.
                                if (Directory.Exists(localpathx))
                                {
                                    var r1 = DzzlMgr.UploadDirectory(remotefilepath, localpathx);
                                    if (r1.Success)
                                    {
                                        // ImportRow is called from several worker tasks on the
                                        // same shared DataTable, so each call holds its lock.
                                        lock (dt_temp)
                                        {
                                            dt_temp.ImportRow(dtcy.Rows[stateInt]);
                                        }
                                        result.Message = "远程目录创建成功："+remotefilepath;
                                    }
                                    else
                                    {
                                        result.Success = false;
                                        result.Message = "远程目录创建失败："+remotefilepath;
                                    }
                                }
                                else
                                {
                                    result.Success = false;
                                    result.Message = "本地目录不存在：" + localpathx;
                                }

                                #endregion
                            }
                            else  //文件
                            {
                                #region upload


                                // Files are not checked locally before this call; failure is read
                                // only from the returned Success flag.
                                var r2 = DzzlMgr.UploadFile(remotefilepath, localpathx);
                                if (r2.Success)
                                {
                                    //更新MD5值, 同步会有相同文件名但不同内容的文件存在
                                    lock (dt_temp)
                                    {
                                        // The new MD5 comes from the first row of the "AttachMsg"
                                        // table in the upload result. It is written to dtcy before
                                        // ImportRow, so the saved copy carries it, and the same
                                        // lock covers both writes.
                                        dtcy.Rows[stateInt]["MD5"] = r2.Data.Tables["AttachMsg"].Rows[0]["MD5"].ToString();
                                        dt_temp.ImportRow(dtcy.Rows[stateInt]);
                                    }
                                    result.Message = "文件上传成功：" + localpathx;
                                }
                                else
                                {
                                    result.Success = false;
                                    result.Message = "文件上传失败："+remotefilepath;
                                }

                                #endregion
                            }

                            result.Data = dtcy.Rows[stateInt];
                            return result;

                        }, i);
                        t.ContinueWith(c =>
                        {
                            if (!string.IsNullOrWhiteSpace(c.Result.Message))
                            {
                                mlist.Add(c.Result.Message);
                            }

                        }, taskScheduler);
                        ts.Add(t);
                        t.Start();

                    }
                }

                if (ts.Count>0)
                {
                    var tf = new TaskFactory(taskScheduler); // 设置线程完成后在UI线程调用的方法
                    tf.ContinueWhenAll(ts.ToArray(), completedTasks =>
                    {
                        try
                        {
                            // 本地数据存入
                            DzzlMgr.SaveRemoteDir(dt_temp, 1);
                            // 移除已经上传成功的父文件夹 子成员
                            var sus = completedTasks.Where(t => t.Result.Success).Select(t => t.Result.Data);
                            var sush = sus.ToList();
                            foreach (var dr in sus)
                            {
                                if (dr["TYPE"].ToString() != "0")
                                {
                                    dtcy.Rows.Remove(dr);
                                    sush.Remove(dr);
                                }   
                            }

                            foreach (var dr in sush)
                            {
                                //判断
                                var childDr = dtcy.Select("PATH like '" + dr["PATH"].ToString().Replace("'", "''") + "/%' and JC>= " + dr["JC"]);
                                if (childDr.Length == 0)
                                {
                                    dtcy.Rows.Remove(dr);
                                }  
                            }
                        }
                        catch (Exception e)
                        {
                            LoggerFactory.Create("exception").LogError("{0}{1}{2}", e.Message, Environment.NewLine, e.StackTrace);
                        }

                        CloseProgressBarRequest.Raise(null);
                        ShowDialogRequest.Raise(new MessageBoxNotification() { Content = "文件上传完成", ParentWindow = this.Window});

                    });
                }
                else
                {
                    CloseProgressBarRequest.Raise(null);
                    ShowDialogRequest.Raise(new MessageBoxNotification()
                    {
                        Content = "请选择要上传的文件",
                        Icon = MessageBoxImage.Asterisk,
                        ParentWindow = this.Window
                    });
                }

            
            }
        }


        // 判断路径是否位于本地文件夹之内
        private bool IsUnderLocalPath(string path)
        {
            // The trailing "/" stops a sibling such as "C:/data2" from matching base "C:/data".
            // GetFullPath resolves ".." segments before the case-insensitive prefix test, so
            // "C:/data/../x" is rejected.
            string basePath = Path.GetFullPath(localpath + remSeparator);
            string fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        private void Checked(object parameter)
        {
            // Only a directory row pushes its current IsSelected value to every row under its path
            // with JC at least its own; a file row changes nothing.
            var id = parameter as string;
            // 是否选中 子文件夹 文件自动全选
            var dr=dtcy.Select("ID='"+id+"'")[0];
            // Compares the stored object with the string "0", so this matches only when TYPE holds
            // a string.
            if (dr["TYPE"].Equals("0"))
            {
                var drChild = dtcy.Select("PATH like '" + dr["PATH"].ToString().Replace("'", "''") + "/%' and JC>= " + dr["JC"]);
                for (int i = 0; i < drChild.Count();i++)
                {
                    drChild[i]["IsSelected"] = dr["IsSelected"];
                }
        
            }

        }

        #endregion

        public override void Init()
        {
            base.Init();
            // 获取参数
            var ht = this.ParamsData as Hashtable;
            // Reads "localpath" and "windowType" from the Hashtable passed as ParamsData; a
            // missing key throws here.
            localpath = ht["localpath"].ToString().Replace(locSeparator, remSeparator);
            windowType = ht["windowType"].ToString();
            // 设置上传 下载按钮名称
            if (windowType.Equals("download"))
            {
                BtnContent = "下载";
            }
            else if (windowType.Equals("upload"))
            {
                BtnContent = "上传";
            }
            // With a windowType other than "download" or "upload", BtnContent stays unset and the
            // title is only "文件".
            this.Title = "文件" + BtnContent;
            ShowProgressBarRequest.Raise(null);
            var bgWorker = new BackgroundWorker();
            // This runs on a worker thread; the tree is built once the server list has been read and saved.
            bgWorker.DoWork += (sender, e) =>
            {
                DataTable dt_remote;
                //不知道为什么，上传前不先读取一下服务器目录列表就不能上传
                //执行以先读目录后上传就可以了。
                dt_remote = DzzlMgr.GetDzzlQd();
                //添加编辑时，libid值
                DzzlMgr.SaveRemoteDir(dt_remote, 0);
                // 此处为耗时操作
            };
            // RunWorkerCompleted is raised on the thread that called RunWorkerAsync, so the
            // progress bar closes and the tree is built on the UI thread.
            bgWorker.RunWorkerCompleted += (sender, e) =>
            {
                CloseProgressBarRequest.Raise(null);
                // 下载：读服务器列表    上传：读本地列表
                InitFileTree();
            };
            bgWorker.RunWorkerAsync();


        }

        private void InitFileTree()
        {
            DataTable dt_base;
            // Download mode pairs member set 1 with the remote list; every other mode pairs set 2
            // with the local list. The paired table supplies any missing parent rows.
            if (windowType.Equals("download"))
            {
                dscy = DzzlMgr.GetCYDirectoryxx(1);
                dt_base = DzzlMgr.GetRemoteDzzl().Tables[0];
            }
            else
            {
                dscy = DzzlMgr.GetCYDirectoryxx(2);

                dt_base = DzzlMgr.GetLocalDzzl().Tables[0];
            }
            dtcy = dscy.Tables[0];
            // 创建成员树
            XZCYTree(dt_base);
            // 创建父子关系
            dscy.Relations.Add("Parents", dtcy.Columns["ID"], dtcy.Columns["FATHER"], false);
            //添加节点  创建newchildView为了取得第一层的节点
            Root = new DataView(dtcy);
            // FATHER '0' marks top-level rows; deeper rows appear as child views through the
            // relation.
            Root.RowFilter = "[FATHER]='0'";
        }


        #region 成员树 构建

        /// <summary>
        /// Adds each missing ancestor row from dt_base. Rows.Count is re-read on every pass, so
        /// imported rows are visited too and their own parents are pulled in. For example,
        /// "/a/b/c.txt" imports "/a/b", which later imports "/a".
        /// </summary>
        private void XZCYTree(DataTable dt_base)
        {
            string filepath = string.Empty;
            DataRow[] dr;
            for (int i = 0; i < dtcy.Rows.Count; i++)
            {
                filepath = dtcy.Rows[i]["PATH"].ToString();
                // 查询上一层目录
                if (!dtcy.Rows[i]["JC"].ToString().Equals("1"))
                {
                    filepath = filepath.Substring(0, filepath.LastIndexOf(remSeparator));
                    // Single quotes are doubled because the path is placed inside a quoted literal
                    // of the filter expression.
                    dr = dtcy.Select("PATH='" + filepath.Replace("'", "''") + "'");
                    if (dr.Length == 0)
                    {
                        // Only the first match is imported; if dt_base has no row for the path,
                        // the row stays without a parent row in dtcy.
                        dr = dt_base.Select("PATH='" + filepath.Replace("'", "''") + "'");
                        if (dr.Length !=0)
                        {
                            dtcy.ImportRow(dr[0]);
                        }
                        
                    }
                }

            }
        }
        #endregion

    }
}
