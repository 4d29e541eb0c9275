/*
 * Lets the user tick the tables a project uses for one menu type and saves that choice. Init loads
 * the table catalogue for the project, builds it into a tree with BuildMenus, then ticks the codes
 * already saved on the server for this type. CheckCommand carries a tick down to a node's
 * descendants. Save gathers the ticked nodes from the whole tree and sends them to HbMgr.Save on a
 * background worker while a progress bar is shown. On success the gathered list becomes Result and
 * the window closes.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using CALRIDEX.PRIRORIO.Core;
using CALRIDEX.PRIRORIO.WPF.MVVM;
using CALRIDEX.PRIVELIX.Application.BLL.HuaBiao;
using CALRIDEX.PRIVELIX.Application.Common;
using CALRIDEX.PRIVELIX.Application.Entity.HuaBiao;
using Microsoft.Practices.Prism.Commands;
using AppContext = CALRIDEX.PRIVELIX.Application.AppContext;

namespace CALRIDEX.PRIVELIX.Desktop.ViewModels.HuaBiao
{
    /// <summary>
    /// 菜单选择窗口ViewModel：勾选项目使用的表格并保存。ParamsData 为菜单类型（TYPE）
    /// </summary>
    public class SelectMenuViewModel : ViewModelBase
    {
        /// <summary>
        /// Starts empty, so Menus is never null before Init. Init replaces the whole tree through
        /// the setter, which raises the change notice; SetSaved and SetChecked change the nodes in
        /// place.
        /// </summary>
        private List<HuaBiaoMenu> menus = new List<HuaBiaoMenu>();
        private ICommand checkCommand;
        private ICommand saveCommand;
        private ICommand closeCommand;

        /// <summary>
        /// 表格菜单树
        /// </summary>
        public List<HuaBiaoMenu> Menus
        {
            get { return menus; }
            private set
            {
                menus = value;
                RaisePropertyChanged("Menus");
            }
        }

        /// <summary>
        /// 勾选命令：下级随上级勾选或取消
        /// </summary>
        public ICommand CheckCommand
        {
            get
            {
                if (checkCommand == null)
                {
                    // Copies the node's current IsChecked to every descendant, so the node must
                    // already hold the wanted state when this runs; a null parameter does nothing.
                    checkCommand = new DelegateCommand<HuaBiaoMenu>(menu =>
                    {
                        if (menu != null)
                        {
                            SetChecked(menu.Items, menu.IsChecked);
                        }
                    });
                }
                return checkCommand;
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

        /// <summary>
        /// 关闭命令
        /// </summary>
        public ICommand CloseCommand
        {
            get
            {
                if (closeCommand == null)
                {
                    closeCommand = new DelegateCommand(() => Window.Close());
                }
                return closeCommand;
            }
        }

        public SelectMenuViewModel()
        {
            Title = "表格选择";
        }

        public override void Init()
        {
            base.Init();
            var pi = AppContext.CurrentProjectInfo;
            // The catalogue is filtered by the project's FQRQ and current date; a null table gives
            // an empty tree.
            DataTable dt = HbMgr.GetHuabiaoMenu(new Hashtable { { "FQRQ", pi.FQRQ }, { "CURRENT_DATE", pi.CURRENTDATE } });
            Menus = BuildMenus(dt);
            // 项目已保存的选择（PRIVELIX_MENUS_02 保存的本菜单类型的表格）勾选上
            string type = ParamsData == null ? string.Empty : ParamsData.ToString();
            var saved = Utils.SendPacket<DataTable>("PRIVELIX_MENUS_01", new Hashtable { { "XMBM", AppContext.CurrentTODO["XMBM"] } });
            // Only Data is checked, not Success: without a table, no saved choice is applied.
            if (saved.Data != null)
            {
                // For example, saved rows (TYPE 1, BBZL A) and (TYPE 2, BBZL B) with type "1" tick
                // only A and untick every other node.
                SetSaved(menus, saved.Data.Rows.Cast<DataRow>().Where(r => r["TYPE"].ToString() == type).Select(r => r["BBZL"].ToString()).ToList());
            }
        }

        /// <summary>
        /// 保存勾选的表格
        /// </summary>
        private void Save()
        {
            // Gathered on the UI thread before the worker starts, so the worker gets a fixed list
            // instead of the live tree; a ticked parent and its ticked children are all included.
            var checkedList = new List<HuaBiaoMenu>();
            CollectChecked(menus, checkedList);
            string type = ParamsData == null ? string.Empty : ParamsData.ToString();
            ShowProgressBarRequest.Raise(null);
            var worker = new BackgroundWorker();
            worker.DoWork += (sender, e) =>
            {
                e.Result = HbMgr.Save(checkedList, type);
            };
            worker.RunWorkerCompleted += (sender, e) =>
            {
                // Closed first on every path, including errors, so the progress bar never stays
                // up.
                CloseProgressBarRequest.Raise(null);
                if (e.Error != null)
                {
                    // Rethrown in the completion handler after the progress bar closes; the window
                    // stays open.
                    throw e.Error;
                }
                var result = e.Result as ReturnValue;
                if (!result.Success)
                {
                    // The window stays open with the ticks as they were; a blank message falls
                    // back to the fixed text.
                    ShowDialogRequest.Raise(new MessageBoxNotification
                    {
                        Content = string.IsNullOrWhiteSpace(result.Message) ? "保存失败！" : result.Message,
                        Icon = MessageBoxImage.Error,
                        ParentWindow = Window
                    });
                    return;
                }
                // Result is set only after a successful save, and only to the nodes gathered
                // before the save started.
                Result = checkedList;
                Window.Close();
            };
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// 由表格目录（BBZL_DM、PARENT_BBZLDM、TITLE）构建菜单树；父表种不在目录中的为根
        /// </summary>
        internal static List<HuaBiaoMenu> BuildMenus(DataTable dt)
        {
            var roots = new List<HuaBiaoMenu>();
            if (dt == null)
            {
                return roots;
            }
            var all = new Dictionary<string, HuaBiaoMenu>();
            foreach (DataRow row in dt.Rows)
            {
                var menu = new HuaBiaoMenu
                {
                    BBZL_DM = row["BBZL_DM"].ToString(),
                    ParentBbzl_dm = row["PARENT_BBZLDM"].ToString(),
                    Title = row["TITLE"].ToString()
                };
                // A duplicated BBZL_DM overwrites the earlier entry, so only the last row with
                // that code becomes a node.
                all[menu.BBZL_DM] = menu;
            }
            foreach (var menu in all.Values)
            {
                HuaBiaoMenu parent;
                // A node whose parent code equals its own, or is not in the table, becomes a root:
                // rows A (parent blank), B (parent A), C (parent C) give roots A and C, with B
                // under A.
                if (menu.ParentBbzl_dm != menu.BBZL_DM && all.TryGetValue(menu.ParentBbzl_dm, out parent))
                {
                    menu.Parent = parent;
                    parent.Items.Add(menu);
                }
                else
                {
                    roots.Add(menu);
                }
            }
            return roots;
        }

        /// <summary>
        /// 收集勾选的表格
        /// </summary>
        internal static void CollectChecked(IEnumerable<HuaBiaoMenu> list, List<HuaBiaoMenu> checkedList)
        {
            // Depth-first, so a parent comes before its children, at every depth.
            foreach (var menu in list)
            {
                if (menu.IsChecked)
                {
                    checkedList.Add(menu);
                }
                CollectChecked(menu.Items, checkedList);
            }
        }

        private static void SetSaved(IEnumerable<HuaBiaoMenu> list, List<string> saved)
        {
            foreach (var menu in list)
            {
                // Overwrites every node, so ticks not in the saved list are cleared.
                menu.IsChecked = saved.Contains(menu.BBZL_DM);
                SetSaved(menu.Items, saved);
            }
        }

        private static void SetChecked(IEnumerable<HuaBiaoMenu> list, bool isChecked)
        {
            foreach (var menu in list)
            {
                // Applied only to the list passed in and below; the node whose Items start the
                // walk is left as it is.
                menu.IsChecked = isChecked;
                SetChecked(menu.Items, isChecked);
            }
        }
    }
}
