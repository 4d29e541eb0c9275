/*
 * Loads the current project's information in the background, exposes it with two code-list option
 * sets for the form to bind, and saves edits through a command. The constructor fills both option
 * lists synchronously and puts an empty ProjectInfo in place. Init then replaces it with the
 * loaded data on the UI thread. SaveCommand validates that same bound instance, saves it on a
 * worker thread, and on success merges it into AppContext.CurrentProjectInfo. Both paths open the
 * progress bar before starting a worker and close it in the completed handler, and both rethrow
 * worker errors on the UI thread.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using CALRIDEX.PRIRORIO.Core;
using CALRIDEX.PRIRORIO.WPF.MVVM;
using CALRIDEX.PRIVELIX.Application.BLL.Project;
using CALRIDEX.PRIVELIX.Application.Entity.Project;
using Microsoft.Practices.Prism.Commands;
using AppContext = CALRIDEX.PRIVELIX.Application.AppContext;

namespace CALRIDEX.PRIVELIX.Desktop.ViewModels.Project
{
    /// <summary>
    /// 项目信息ViewModel
    /// </summary>
    public class ProjectInfoViewModel : ValidatableViewModelBase
    {
        /// <summary>
        /// The constructor writes this field directly, with no change notification. Init writes it
        /// through the property, so bindings refresh.
        /// </summary>
        private ProjectInfo projectInfo;
        /// <summary>
        /// 项目主体信息
        /// </summary>
        public ProjectInfo ProjectInfo
        {
            get { return projectInfo; }
            // Only this class can replace the instance. The setter has no equality check, so it
            // raises notification on every assignment.
            private set
            {
                projectInfo = value;
                RaisePropertyChanged("ProjectInfo");
            }
        }

        /// <summary>
        /// Filled once by the constructor from the code list keyed "SDSJNFS".
        /// </summary>
        private IList<DMCommon> sdsjnfsList;
        /// <summary>
        /// 所得税缴纳方式选项
        /// </summary>
        public IList<DMCommon> SdsjnfsList
        {
            get { return sdsjnfsList; }
            private set
            {
                sdsjnfsList = value;
                RaisePropertyChanged("SdsjnfsList");
            }
        }

        /// <summary>
        /// Filled once by the constructor from the code list keyed "SDSHSFS".
        /// </summary>
        private IList<DMCommon> sdshsfsList;
        /// <summary>
        /// 所得税汇算方式选项
        /// </summary>
        public IList<DMCommon> SdshsfsList
        {
            get { return sdshsfsList; }
            private set
            {
                sdshsfsList = value;
                RaisePropertyChanged("SdshsfsList");
            }
        }

        /// <summary>
        /// Created lazily on the first read of SaveCommand and reused after that.
        /// </summary>
        private ICommand saveCommand;

        /// <summary>
        /// 保存项目
        /// </summary>
        public ICommand SaveCommand
        {
            get
            {
                if (saveCommand == null)
                {
                    saveCommand = new DelegateCommand(() =>
                        {
                            //校验数据
                            var validate = projectInfo.ValidateAll();
                            // When validation fails, the command returns before the progress bar
                            // is shown, so no worker starts.
                            if (!validate.IsValid)
                                return;

                            // The completed handler closes this bar as its first step, so it
                            // closes after an error, a failure or a success alike.
                            ShowProgressBarRequest.Raise(null);
                            var worker = new BackgroundWorker();
                            // Saving runs on a worker thread. The same ProjectInfo instance bound
                            // to the form is passed in.
                            worker.DoWork += (sender, e) => { e.Result = ProjectInfoMgr.SaveProjectInfo(projectInfo); };
                            worker.RunWorkerCompleted += (sender, e) =>
                                {
                                    //结束进度条
                                    CloseProgressBarRequest.Raise(null);

                                    if (e.Error != null)
                                    {
                                        // Rethrown on the UI thread, since the completed handler
                                        // runs there.
                                        throw e.Error;
                                    }
                                    // The "as" cast yields null when the worker's result is not a
                                    // ReturnValue.
                                    var result = e.Result as ReturnValue;
                                    // Anything other than a successful ReturnValue shows the
                                    // server message instead of the success text.
                                    if (result != null && result.Success)
                                    {
                                        // 保存的项目信息并入当前项目信息，后续各功能读取新的期间
                                        AppContext.CurrentProjectInfo = ProjectMainViewModel.MergeProjectInfo(projectInfo);
                                        // This dialog appears only after the current project info
                                        // has been updated.
                                        ShowDialogRequest.Raise(new MessageBoxNotification
                                            {
                                                Content = "保存成功",
                                                ParentWindow = Window
                                            });
                                    }
                                    else
                                    {
                                        ShowDialogRequest.Raise(new MessageBoxNotification
                                            {
                                                Content = result.Message,
                                                ParentWindow = Window
                                            });
                                    }
                                };
                            worker.RunWorkerAsync();
                        });
                }
                return saveCommand;
            }
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        public ProjectInfoViewModel()
        {
            //下拉列表加载
            sdsjnfsList = DMMgr.GetCommonList("SDSJNFS");
            // Both lists load on the constructing thread, before Init starts the background load.
            sdshsfsList = DMMgr.GetCommonList("SDSHSFS");

            // An empty ProjectInfo keeps the bindings and SaveCommand's validation non-null until
            // Init replaces it with the loaded data.
            projectInfo = new ProjectInfo();
        }

        /// <summary>
        /// 初始化
        /// </summary>
        public override void Init()
        {
            base.Init();

            // Each branch of the completed handler closes this bar, and none leaves it open.
            ShowProgressBarRequest.Raise(null);
            var worker = new BackgroundWorker();
            // The project is loaded in the background. The project to load is chosen inside
            // ProjectInfoMgr, not passed from here.
            worker.DoWork += (sender, e) =>
                {
                    e.Result = ProjectInfoMgr.GetProjectInfo();
                };
            worker.RunWorkerCompleted += (sender, e) =>
                {
                    if (e.Error != null)
                    {
                        // The bar is closed before rethrowing, so an exception in the load does
                        // not leave the progress bar showing.
                        CloseProgressBarRequest.Raise(null);

                        throw e.Error;
                    }
                    var result = e.Result as ReturnValue<ProjectInfo>;
                    if (result != null && result.Success)
                    {
                        // Assigning through the property raises change notification, so the form
                        // rebinds to the loaded data.
                        ProjectInfo = result.Data;

                        CloseProgressBarRequest.Raise(null);
                    }
                    else
                    {
                        // On failure ProjectInfo is not replaced, so the form keeps showing the
                        // empty or previous instance under the error message.
                        CloseProgressBarRequest.Raise(null);
                        ShowDialogRequest.Raise(new MessageBoxNotification
                            {
                                Content = result.Message,
                                ParentWindow = Window
                            });
                    }

                };
            // This call returns at once. Until the completed handler assigns the loaded data, the
            // form is bound to the empty ProjectInfo from the constructor.
            worker.RunWorkerAsync();
        }
    }
}
