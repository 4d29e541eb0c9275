/*
 * Moves one local database file between the local projects folder, a chosen folder and a server
 * share. Every path is built the same way: the application base directory, then data\projects\,
 * then AppContext.CurrentTODO["XMBM"] followed by "ZT.db" or "ZT.zip". OutData and InData copy the
 * file locally and check the copy against an MD5 hash of the source. UpData zips the file and
 * uploads it, and DwData downloads and unzips it, both on a BackgroundWorker behind a progress
 * bar. After a successful import or download, DBUpdater.Update runs and Dt_ztxx is reloaded
 * through ZtMgr.GetZtxx(1).
 */
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Interactivity.InteractionRequest;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using CALRIDEX.PRIVELIX.Desktop.AppCode;
using System.Data;
using CALRIDEX.PRIVELIX.Application.BLL.ZtManager;
using System.IO;
using System.Windows.Forms;
using CALRIDEX.PRIVELIX.Seedwork.Utility;
using CALRIDEX.PRIVELIX.Application;
using AppContext = CALRIDEX.PRIVELIX.Application.AppContext;
using CALRIDEX.PRIRORIO.Core.Utility;
using CALRIDEX.PRIVELIX.Application.Common;
using Utils = CALRIDEX.PRIVELIX.Application.Common.Utils;
using CALRIDEX.PRIRORIO.Core;
using CALRIDEX.PRIRORIO.WPF.MVVM;

namespace CALRIDEX.PRIVELIX.Desktop.ViewModels.ZtManager
{
    public class ZtShareViewModel : CALRIDEX.PRIRORIO.WPF.MVVM.ViewModelBase
    {

        #region Fields（字段）

        /// <summary>
        /// These four command fields are created lazily by their property getters and kept for
        /// reuse.
        /// </summary>
        private ICommand outCommand;
        private ICommand inCommand;
        private ICommand upCommand;
        private ICommand dwCommand;

        private string qymc;
        private string qybh;
        #endregion

        #region Properties（属性）
        /// <summary>
        /// 企业名称
        /// </summary>
        public string QYMC
        {
            get
            {
                return qymc;
            }

            set
            {
                qymc = value;
                this.RaisePropertyChanged("QYMC");
            }
        }

        /// <summary>
        /// 企业编码
        /// </summary>
        public string QYBH
        {
            get
            {
                return qybh;
            }

            set
            {
                qybh = value;
                this.RaisePropertyChanged("QYBH");
            }
        }

        /// <summary>
        /// UpData reads this bound table to decide whether a local set exists; InData and DwData
        /// reload it after they change the file.
        /// </summary>
        DataTable dt_ztxx;

        /// <summary>
        /// 本地账套信息
        /// </summary>
        public DataTable Dt_ztxx
        {
            get
            {
                return dt_ztxx;
            }
            set
            {
                dt_ztxx = value;
                this.RaisePropertyChanged("Dt_ztxx");
            }
        }


        public ICommand OutCommand
        {
            get
            {
                if (outCommand == null)
                {
                    outCommand = new DelegateCommand(OutData);
                }

                return outCommand;
            }
        }


        public ICommand InCommand
        {
            get
            {
                if (inCommand == null)
                {
                    inCommand = new DelegateCommand(InData);
                }

                return inCommand;
            }
        }

        


        public ICommand UpCommand
        {
            get
            {
                if (upCommand == null)
                {
                    upCommand = new DelegateCommand(UpData);
                }

                return upCommand;
            }
        }


        public ICommand DwCommand
        {
            get
            {
                if (dwCommand == null)
                {
                    dwCommand = new DelegateCommand(DwData);
                }

                return dwCommand;
            }
        }
        #endregion

        #region Constructors（构造函数）
        #endregion

        #region Methods（方法）

        public override void Init()
        {
            base.Init();
            // The same GetZtxx(1) query is used by OutData, InData and DwData, so all of them see
            // the same kind of listing.
            Dt_ztxx = ZtMgr.GetZtxx(1);
            QYBH = AppContext.CurrentUser.EnterpriseID;
            QYMC = AppContext.CurrentUser.EnterpriseName;
        }

        /// <summary>
        /// 本地导出
        /// </summary>
        public void OutData()
        {
            // Queries afresh instead of reading Dt_ztxx, so the warning reflects the data now on
            // disk.
            DataTable dt_dc = ZtMgr.GetZtxx(1);
            if (dt_dc == null || dt_dc.Rows.Count == 0)
            {
                MessageBoxNotification n = new MessageBoxNotification()
                {
                    Content = "您本地并没有导入过账套，导出的文件中不含有账套数据，是否继续导出？",
                    Button = MessageBoxButton.OKCancel,
                    Icon = MessageBoxImage.Question,
                    ParentWindow = this.Window
                };
                this.ShowDialogRequest.Raise(n);
                // Any result other than OK stops the export.
                if (n.Result != MessageBoxResult.OK)
                {
                    return;
                }
            }

            FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog();
            // The dialog result is ignored; a cancelled dialog is detected by the empty
            // SelectedPath checked below.
            folderBrowserDialog.ShowDialog();
            string filepath = folderBrowserDialog.SelectedPath;//获取文件夹

            if (string.IsNullOrEmpty(filepath))
            {
                return;
            }
            // The source hash is taken before copying so the copy can be verified against it; for
            // example, an XMBM of P01 gives data\projects\P01ZT.db under the base directory.
            string md5 = MD5Helper.GetMd5Hash(AppDomain.CurrentDomain.BaseDirectory + @"data\projects\" + AppContext.CurrentTODO["XMBM"] + "ZT.db");
            // The true argument overwrites any file with the same name already in the chosen
            // folder.
            File.Copy(AppDomain.CurrentDomain.BaseDirectory + @"data\projects\" + AppContext.CurrentTODO["XMBM"] + "ZT.db", filepath + @"\" + AppContext.CurrentTODO["XMBM"] + "ZT.db", true);
            if (MD5Helper.CompareFileMd5(filepath + @"\" + AppContext.CurrentTODO["XMBM"] + "ZT.db", md5))
            {
                this.ShowDialogRequest.Raise(new MessageBoxNotification() { Content = "数据导出成功：" + AppContext.CurrentTODO["XMBM"] + "ZT.db", ParentWindow = this.Window });
            }
            else
            {
                this.ShowDialogRequest.Raise(new MessageBoxNotification() { Content = "数据导出失败，请再试一次", ParentWindow = this.Window });
            }
        }

        /// <summary>
        /// 打开文件替换如果数据合法就替换掉，不合法就不替换
        /// </summary>
        public void InData()
        {
            OpenFileDialog fileDialog = new OpenFileDialog();
            fileDialog.ShowDialog();
            // FileName stays empty when the dialog is cancelled, which the next check catches.
            string filepath = fileDialog.FileName;//获取文件名
            if (string.IsNullOrEmpty(filepath))
            {
                return;
            }
            // Only a file whose name equals XMBM plus "ZT.db" exactly is accepted (P01ZT.db for
            // P01). If there is no separator, LastIndexOf returns -1, so the whole string is
            // compared.
            if (filepath.Substring(filepath.LastIndexOf(Path.DirectorySeparatorChar) + 1).Equals(AppContext.CurrentTODO["XMBM"] + "ZT.db"))
            {
                MessageBoxNotification n = new MessageBoxNotification()
                {
                    Content = "您确定要替换本地账套吗？",
                    Button = MessageBoxButton.OKCancel,
                    Icon = MessageBoxImage.Question,
                    ParentWindow = this.Window
                };
                this.ShowDialogRequest.Raise(n);
                if (n.Result == MessageBoxResult.OK)
                {
                    // The chosen file is hashed before it overwrites the local file, so the check
                    // below compares the local copy with the source.
                    string md5 = MD5Helper.GetMd5Hash(filepath);
                    File.Copy(filepath, AppDomain.CurrentDomain.BaseDirectory + @"data\projects\" + AppContext.CurrentTODO["XMBM"] + "ZT.db", true);
                    if (MD5Helper.CompareFileMd5(AppDomain.CurrentDomain.BaseDirectory + @"data\projects\" + AppContext.CurrentTODO["XMBM"] + "ZT.db", md5))
                    {
                        this.ShowDialogRequest.Raise(new MessageBoxNotification() { Content = "账套导入成功", ParentWindow = this.Window });
                        // DBUpdater.Update runs only after the copy's hash matched.
                        DBUpdater.Update();
                    }
                    else
                    {
                        // On a mismatch the local file is deleted, so no copy that differs from
                        // the chosen file stays in place.
                        File.Delete(AppDomain.CurrentDomain.BaseDirectory + @"data\projects\" + AppContext.CurrentTODO["XMBM"] + "ZT.db");
                        this.ShowDialogRequest.Raise(new MessageBoxNotification() { Content = "账套导入失败，请再试一次", Icon=MessageBoxImage.Hand, ParentWindow = this.Window });
                    }
                    // Reloaded after either outcome, since the local file was replaced or deleted.
                    Dt_ztxx = ZtMgr.GetZtxx(1);
                }
            }
            else
            {
                this.ShowDialogRequest.Raise(new MessageBoxNotification() { Content = "账套文件格式不正确", ParentWindow = this.Window });
            }
        }

        /// <summary>
        /// 上传文件
        /// </summary>
        public void UpData()
        {
            // Checks the bound table rather than querying again, so the check depends on the last
            // load by Init, InData or DwData.
            if (Dt_ztxx == null || Dt_ztxx.Rows.Count == 0)
            {
                this.ShowDialogRequest.Raise(new MessageBoxNotification() { Content = "您还没有导入账套，无法进行数据共享", ParentWindow = this.Window });
                return;
            }
            //查询服务器是否经已经存在共享账套
            ReturnValue<bool> upres = ZtMgr.ExistSharedZT();
            // Success false means the server query itself failed; Data true means a shared set
            // already exists.
            if (!upres.Success)
            {
                this.ShowDialogRequest.Raise(new MessageBoxNotification() { Content = "账套共享失败", ParentWindow = this.Window });
                return;
            }

            if (upres.Data)
            {
                MessageBoxNotification n = new MessageBoxNotification()
                {
                    Content = "已存在共享的账套，点击确定后原共享账套会被覆盖。\r\n确定共享吗？",
                    Button = MessageBoxButton.OKCancel,
                    Icon = MessageBoxImage.Question,
                    ParentWindow = this.Window
                };
                this.ShowDialogRequest.Raise(n);
                // Only an explicit Cancel stops the upload; any other result goes ahead and
                // overwrites the shared set.
                if (n.Result == MessageBoxResult.Cancel)
                {
                    return;
                }
            }
            //压缩文件
            //上传
            Dictionary<string, string> dic_1 = new Dictionary<string, string>() {
                { "USERBM",AppContext.CurrentUser.UserID},
                { "SWSBM",AppContext.CurrentUser.EnterpriseID},
                { "XMBM",AppContext.CurrentTODO["XMBM"].ToString()},
                { "DZZLMC",AppContext.CurrentTODO["XMBM"] + "ZT.zip"}
            };
            // The form fields above are built on the UI thread; DZZLMC names the uploaded zip.
            ShowProgressBarRequest.Raise(null);
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (sender, e) =>
            {
                // ZipFile returns a string. Only "Success" leads on to the upload, whose return
                // value then replaces e.Result; any other string stays as the result.
                e.Result = ZipHelper.ZipFile(AppDomain.CurrentDomain.BaseDirectory + @"data\projects\" + AppContext.CurrentTODO["XMBM"].ToString() + "ZT.db", AppDomain.CurrentDomain.BaseDirectory + @"data\projects\" + AppContext.CurrentTODO["XMBM"].ToString() + "ZT.zip");
                if ("Success".Equals(e.Result))
                {
                    e.Result = Utils.UploadFile("PRIVELIX_DZZL_06", AppDomain.CurrentDomain.BaseDirectory + @"data\projects\" + AppContext.CurrentTODO["XMBM"].ToString() + "ZT.zip", dic_1);
                }
            };

            worker.RunWorkerCompleted += (sender, e) =>
            {
                CloseProgressBarRequest.Raise(null);
                // An exception from DoWork is rethrown on the UI thread after the progress bar has
                // closed.
                if (e.Error != null)
                {
                    throw e.Error;
                }
                // When zipping did not return "Success", e.Result is still the zip helper's
                // string, and one that starts with "Error" is shown in full.
                if (e.Result.ToString().StartsWith("Error"))
                {
                    ShowDialogRequest.Raise(new MessageBoxNotification() { Content = "文件压缩失败：" + e.Result, Icon = MessageBoxImage.Hand, ParentWindow = this.Window });
                }
                // For a zip failure, e.Result is a string, so this cast yields null and neither
                // branch below shows a further message.
                ReturnValue<DataSet> ds = e.Result as ReturnValue<DataSet>;
                if (ds != null && ds.Success)
                {
                    ShowDialogRequest.Raise(new MessageBoxNotification() { Content = "账套共享成功，请通知组员下载。", ParentWindow = this.Window });

                }
                else if (ds != null)//返回值不空但不成功
                {
                    ShowDialogRequest.Raise(new MessageBoxNotification() { Content = "账套共享失败", Icon = MessageBoxImage.Hand, ParentWindow = this.Window });

                }
            };
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// 下载文件
        /// </summary>
        public void DwData()
        {
            // The download overwrites the local file, so it needs confirmation first; only OK
            // proceeds.
            MessageBoxNotification n = new MessageBoxNotification()
            {
                Content = "下载后会覆盖本地的账套数据。\r\n确定下载吗？",
                Button = MessageBoxButton.OKCancel,
                Icon = MessageBoxImage.Question,
                ParentWindow = this.Window
            };
            this.ShowDialogRequest.Raise(n);
            if (n.Result == MessageBoxResult.OK)
            {
                Dictionary<string, string> dic = new Dictionary<string, string> {
                    { "USERBM",AppContext.CurrentUser.UserID},
                    { "SWSBM",AppContext.CurrentUser.EnterpriseID},
                    { "XMBM",AppContext.CurrentTODO["XMBM"].ToString()}
                };
                ShowProgressBarRequest.Raise(null);
                BackgroundWorker worker = new BackgroundWorker();
                worker.DoWork += (sender, e) =>
                {
                    // The zip is saved into data\projects\, and on success it is unpacked into the
                    // same folder.
                    ReturnValue result = Utils.DownloadFile("PRIVELIX_DZZL_05", AppDomain.CurrentDomain.BaseDirectory + @"data\projects\" + AppContext.CurrentTODO["XMBM"].ToString() + "ZT.zip", dic);
                    if (result.Success)
                    {
                        ZipHelper.UnZip(AppDomain.CurrentDomain.BaseDirectory + @"data\projects\" + AppContext.CurrentTODO["XMBM"].ToString() + "ZT.zip", AppDomain.CurrentDomain.BaseDirectory + @"data\projects\", null);
                    }
                    // The result is passed on even when the download failed, so the completed
                    // handler can tell that case apart from a null result.
                    e.Result = result;
                };
                worker.RunWorkerCompleted += (sender, e) =>
                {
                    // Each branch closes the progress bar before it shows a dialog or rethrows.
                    if (e.Error != null)
                    {
                        CloseProgressBarRequest.Raise(null);
                        throw e.Error;
                    }
                    ReturnValue result = e.Result as ReturnValue;
                    if (result != null)
                    {
                        if (result.Success)
                        {
                            // Same order as InData: update the database first, then reload the
                            // bound table.
                            DBUpdater.Update();
                            Dt_ztxx = ZtMgr.GetZtxx(1);
                            CloseProgressBarRequest.Raise(null);
                            ShowDialogRequest.Raise(new MessageBoxNotification() { Content = "账套下载成功", ParentWindow = this.Window });

                        }
                        else
                        {
                            CloseProgressBarRequest.Raise(null);
                            // A non-successful download is reported to the user as nothing having
                            // been shared yet.
                            ShowDialogRequest.Raise(new MessageBoxNotification() { Content = "未共享过账套信息，请先数据共享!", Icon = MessageBoxImage.Hand, ParentWindow = this.Window });
                        }
                    }
                    else
                    {
                        // Reached when DoWork left no ReturnValue in e.Result.
                        CloseProgressBarRequest.Raise(null);
                        ShowDialogRequest.Raise(new MessageBoxNotification() { Content = "账套下载失败", Icon = MessageBoxImage.Hand, ParentWindow = this.Window });
                    }
                };
                worker.RunWorkerAsync();
            }
        }
        #endregion
    }
}
