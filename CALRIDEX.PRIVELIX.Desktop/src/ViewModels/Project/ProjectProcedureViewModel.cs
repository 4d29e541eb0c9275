/*
 * Decides which project procedure features are enabled from the project type code in the current
 * to-do item, and forwards navigation requests to the main project view model. The constructor
 * sets every flag once, as plain properties without change notification. A command parameter sent
 * through NavigateCommand is passed as an ID to the host window's item filter.
 */
using System;
using System.Windows.Input;
using CALRIDEX.PRIRORIO.WPF.MVVM;
using CALRIDEX.PRIVELIX.Application;
using AppContext = CALRIDEX.PRIVELIX.Application.AppContext;
using Microsoft.Practices.Prism.Commands;

namespace CALRIDEX.PRIVELIX.Desktop.ViewModels.Project
{
    /// <summary>
    /// 项目过程控制信息
    /// </summary>
    public class ProjectProcedureViewModel : ViewModelBase
    {
        /// <summary>
        /// 导航命令
        /// </summary>
        private ICommand navigateCommand;
        /// <summary>
        /// 导航命令
        /// </summary>
        public ICommand NavigateCommand
        {
            get
            {
                if (navigateCommand == null)
                {
                    navigateCommand = new DelegateCommand<string>((id) =>
                        {
                            // If the window's DataContext is not a ProjectMainViewModel,
                            // navigation silently does nothing.
                            var vm = Window.DataContext as ProjectMainViewModel;
                            if (vm != null)
                                vm.FilterItems(id);
                        });
                }
                return navigateCommand;
            }
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        public ProjectProcedureViewModel()
        {
            // When the XMLXFL entry is missing or not a string, the constructor returns here and
            // every flag stays false, including the common ones set after the switch.
            var xmlxfl = AppContext.CurrentTODO["XMLXFL"] as string;
            if (xmlxfl == null)
                return;
            switch (xmlxfl)
            {
                //企业所得税
                case "00":
                    // Code "00" gets only the common features set after the switch.
                    break;
                //土地增值税
                case "01":
                    {
                        IsEnableDataArrange = true;
                    }
                    break;
                //增值税
                case "02":
                //消费税
                case "03":
                //旧版本
                default:
                    // The default label also catches unknown codes, so this check limits the extra
                    // features to "02", "03" and blank codes. For example, "" enables all four
                    // flags and sets IsOld, while "05" enables none of them.
                    if (xmlxfl == "02" || xmlxfl == "03" || string.IsNullOrWhiteSpace(xmlxfl))
                    {
                        IsEnableDataImport = true;
                        IsEnableCredentialsAdded = true;
                        IsEnableAccountsBrowse = true;
                        IsEnableDataArrange = true;

                        // True only for a blank code; "02" and "03" leave it false.
                        IsOld = string.IsNullOrWhiteSpace(xmlxfl);
                    }
                    break;
            }
            //报告修改
            IsEnableReportCompare = true;
            //底稿
            IsEnableAssuranceDraft = true;
            //申报表
            IsEnableDeclarationForm = true;
            //报告
            IsEnableAssuranceReport = true;
            //表格录入
            IsEnableManualInput = true;
        }

        /// <summary>
        /// 是否旧版本
        /// </summary>
        public bool IsOld { get; set; }
        /// <summary>
        /// 是否可用–证件附件
        /// </summary>
        public bool IsEnableCredentialsAdded { get; set; }
        /// <summary>
        /// 是否可用–账簿浏览
        /// </summary>
        public bool IsEnableAccountsBrowse { get; set; }
        /// <summary>
        /// 是否可用–数据导入
        /// </summary>
        public bool IsEnableDataImport { get; set; }
        /// <summary>
        /// 是否可用–数据整理
        /// </summary>
        public bool IsEnableDataArrange { get; set; }
        /// <summary>
        /// 是否可用–报告修改
        /// </summary>
        public bool IsEnableReportCompare { get; set; }
        /// <summary>
        /// 是否可用–表格填报
        /// </summary>
        public bool IsEnableManualInput { get; set; }
        /// <summary>
        /// 是否可用–底稿
        /// </summary>
        public bool IsEnableAssuranceDraft { get; set; }
        /// <summary>
        /// 是否可用–申报表
        /// </summary>
        public bool IsEnableDeclarationForm { get; set; }
        /// <summary>
        /// 是否可用–报告
        /// </summary>
        public bool IsEnableAssuranceReport { get; set; }
    }
}
