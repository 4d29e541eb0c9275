/*
 * Lets the user pair a company's own accounting subjects (enterprise subjects) with standard
 * system subjects for one audit year, either by hand or by rule-based auto matching, and shows
 * both subject trees. Init checks that data was imported and may seed pairings from last year's
 * results or from another project's results. It then loads both trees on background workers, whose
 * completion handlers filter the data and refill the bound collections. Ticking enterprise
 * subjects runs hierarchy checks and fills QykmSelectedItemList, which MappingData sends to
 * KmdyMgr together with the chosen leaf system subject. Manual pairing, deletion and reset reload
 * both trees after a change and clear the ticked list, because a reload builds new subject
 * objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALRIDEX.PRIVELIX.Application;
using AppContext = CALRIDEX.PRIVELIX.Application.AppContext;
using CALRIDEX.PRIVELIX.Application.Common;
using static CALRIDEX.PRIVELIX.Application.Common.DB;
using CALRIDEX.PRIRORIO.Core;
using System.ComponentModel;
using System.Data;
using CALRIDEX.PRIRORIO.WPF.MVVM;
using Microsoft.Practices.Prism.Commands;
using System.Collections.ObjectModel;
using CALRIDEX.PRIVELIX.Application.BLL.Sjzl;
using System.Collections;
using CALRIDEX.PRIVELIX.Application.BLL.ZtManager;
using CALRIDEX.PRIVELIX.Application.BLL.Sjtb;
using CALRIDEX.PRIVELIX.Application.Entity.Sjzl;
using System.Windows;
using System.Windows.Input;

namespace CALRIDEX.PRIVELIX.Desktop.ViewModels.Sjzl
{
    /// <summary>
    /// 科目对应
    /// </summary>
    public class KmdyViewModel : ViewModelBase
    {
        #region 字段

		/// <summary>
        /// 所有对应规则列表
        /// </summary>
        private List<SubjectInfo> _allMapping = new List<SubjectInfo>();
        /// <summary>
        /// Rules read from Rules.txt by RuleMapping and handed to Parser. An empty list stops auto
        /// matching before anything is saved.
        /// </summary>
        private List<SubjectInfo> _ruleList = new List<SubjectInfo>();

        /// <summary>
        /// 系统科目
        /// </summary>
        private List<Kmdy_Xtkm> Xtkms = new List<Kmdy_Xtkm>();
        /// <summary>
        /// 企业科目
        /// </summary>
        private List<Kmdy_Qykm> qykms = new List<Kmdy_Qykm>();
        /// <summary>
        /// 企业选中科目
        /// </summary>
        public List<Kmdy_Qykm> QykmSelectedItemList = new List<Kmdy_Qykm>();

        /// <summary>
        /// Each command backing field is created lazily by its property getter on first read and
        /// reused afterwards, so every binding gets the same instance.
        /// </summary>
        private ICommand queryQykmCommand;
        private ICommand queryXtkmCommand;
        private ICommand xtkmDoubleClickCommand;
        private ICommand qykmDoubleClickCommand;
        private ICommand resetCommand;
        private ICommand autoMappingCommand;
        private ICommand mappingCommand;
        /// <summary>
        /// Scratch flags for SelectedQykm. The caller clears each flag, runs the matching Check
        /// method, then reads it. The flags carry no meaning between calls, because the Check
        /// methods only ever set them to true.
        /// </summary>
        private bool QykmChildMapped = false;
        private bool QykmChildSelected = false;
        private bool QykmParentMapped = false;
        private bool QykmParentSelected = false;
        private ICommand deleteDzjgByXtkmCommand;
        private ICommand deleteDzjgByQykmCommand;
        private ICommand upLoadDataCommand;
        private ICommand selectedQykmCommand;
        /// <summary>
        /// False while an enterprise reload is running and true once its completion handler has
        /// filled QykmList. The system completion handler reads it to decide whether it may close
        /// the progress bar.
        /// </summary>
        private bool qykmLoaded = false;
        /// <summary>
        /// Deepest KMJC value seen while building the enterprise tree. InitKmjc turns it into the
        /// level choices 1..N. The field is only ever raised, never reset, across reloads.
        /// </summary>
        private int _enterpriseSubjectLevel = 0;

        #endregion

        #region 属性

        /// <summary>
        /// 企业科目查询
        /// </summary>
        public ICommand SelectedQykmCommand
        {
            get
            {
                if (selectedQykmCommand == null)
                {
                    selectedQykmCommand = new DelegateCommand(SelectedQykm);
                }
                return selectedQykmCommand;
            }
        }

        /// <summary>
        /// 查找企业科目
        /// </summary>
        private void SelectedQykm()
        {
            // IsSelected is read as the new tick state. True adds the item after the checks below,
            // false removes it, and each rejection sets IsSelected back to false so the tick
            // disappears.
            if (QykmSelectedItem.IsSelected)
            {
                // A subject that already has its own pairing skips the parent and child checks. If
                // the user confirms, it goes straight to the ticked list for re-pairing; Cancel
                // unticks it.
                if (!string.IsNullOrEmpty(QykmSelectedItem.XtkmDm))
                {
                    string message = "您选择的企业科目 " + QykmSelectedItem.Kmdm + " 已经与系统科目 " + QykmSelectedItem.XtkmDm
                        + " 进行对应，\n是否取消之前的对应关系重新进行对应？";

                    MessageBoxNotification msg = new MessageBoxNotification
                                                     {
                                                         Content = message,
                                                         Button = MessageBoxButton.OKCancel,
                                                         Icon = MessageBoxImage.Question,
                                                         ParentWindow = Window
                                                     };
                    this.ShowDialogRequest.Raise(msg);

                    if (msg.Result == MessageBoxResult.Cancel)
                    {
                        QykmSelectedItem.IsSelected = false;
                        return;
                    }
                }
                else
                {
                    // Only subjects with children need the descendant checks. A pairing anywhere
                    // below, at any depth, takes priority over a tick below when choosing which
                    // message to show.
                    if (QykmSelectedItem.Items != null && QykmSelectedItem.Items.Count > 0)
                    {
                        QykmChildMapped = false;
                        CheckChildState(QykmSelectedItem);

                        QykmChildSelected = false;
                        CheckChildSelectedState(QykmSelectedItem);

                        if (QykmChildMapped)
                        {
                            QykmSelectedItem.IsSelected = false;

                            string message = "您选择的企业科目 " + QykmSelectedItem.Kmdm + " 的子级科目已经进行对应，\n如果想继续进行对应请先删除子级科目的对应关系再进行此操作！";

                            this.ShowDialogRequest.Raise(new MessageBoxNotification { Content = message, ParentWindow = Window });

                            return;
                        }
                        else if (QykmChildSelected)
                        {
                            QykmSelectedItem.IsSelected = false;

                            string message = "您选择的企业科目 " + QykmSelectedItem.Kmdm + " 的子级科目已经被选中，\n如果想继续进行选择该科目请先取消子级科目的选中再进行此操作！";

                            this.ShowDialogRequest.Raise(new MessageBoxNotification { Content = message, ParentWindow = Window });

                            return;
                        }
                    }



                    // Ancestors are checked for every unpaired subject, leaf or not. A pairing on
                    // any ancestor blocks the tick, and otherwise a tick on any ancestor blocks
                    // it.
                    QykmParentMapped = false;
                    CheckParentState(QykmSelectedItem);

                    QykmParentSelected = false;
                    CheckParentSelectedState(qykmSelectedItem);

                    if (QykmParentMapped)
                    {
                        QykmSelectedItem.IsSelected = false;

                        string message = "您选择的企业科目的父级科目已经与系统科目进行了科目对应，\n如果想继续进行对应请先删除父级科目的对应关系再进行此操作！";

                        this.ShowDialogRequest.Raise(new MessageBoxNotification { Content = message, ParentWindow = Window });

                        return;
                    }
                    else if (QykmParentSelected)
                    {
                        QykmSelectedItem.IsSelected = false;

                        string message = "您选择的企业科目的父级科目已经被选中，\n如果想继续选择该科目请先取消父级科目的选中再进行此操作！";

                        this.ShowDialogRequest.Raise(new MessageBoxNotification { Content = message, ParentWindow = Window });

                        return;
                    }
                }

                // The list holds references into the current tree in tick order. MappingData sends
                // one row per entry, so these references become stale once the tree is rebuilt.
                QykmSelectedItemList.Add(QykmSelectedItem);
            }
            else
            {
                // Removing an item that is not in the list does nothing, so unticking a rejected
                // subject is harmless.
                QykmSelectedItemList.Remove(QykmSelectedItem);
            }
        }

        /// <summary>
        /// 数据上传
        /// </summary>
        public ICommand UpLoadDataCommand
        {
            get
            {
                if (upLoadDataCommand == null)
                {
                    upLoadDataCommand = new DelegateCommand(UploadData);
                }
                return upLoadDataCommand;
            }
        }
        /// <summary>
        /// 数据上传
        /// </summary>
        private void UploadData()
        {
            // Each command first derives the year from the project start date. An empty result (no
            // project, or no start date) stops the command here, after GetJznd may already have
            // shown its own message.
            var nd = GetJznd();
            if (string.IsNullOrEmpty(nd))
                return;
            // KmdyMgr.UploadData receives only the year. On failure, Message and MessageCode are
            // shown joined with no separator.
            var retu = KmdyMgr.UploadData(nd);
            if (retu.Success)
            {
                this.ShowDialogRequest.Raise(new MessageBoxNotification { Content = "科目对应结果保存成功！", ParentWindow = Window });
                return;
            }
            this.ShowDialogRequest.Raise(new MessageBoxNotification { Content = retu.Message+retu.MessageCode, ParentWindow = Window });
        }
        /// <summary>
        /// 删除指定企业科目的对应关系
        /// </summary>
        public ICommand DeleteDzjgByQykmCommand
        {
            get
            {
                if (deleteDzjgByQykmCommand == null)
                {
                    deleteDzjgByQykmCommand = new DelegateCommand(DeleteDzjgByQykm);
                }
                return deleteDzjgByQykmCommand;
            }
        }
        /// <summary>
        /// 删除指定企业科目的对应关系
        /// </summary>
        private void DeleteDzjgByQykm()
        {
            // Only a subject with its own pairing (XtkmDm set) can have that pairing deleted. A
            // subject that is unpaired itself but sits under or above a paired one is ignored.
            if (this.qykmSelectedItem != null && !string.IsNullOrEmpty(qykmSelectedItem.XtkmDm))
            {
                var request = new MessageBoxNotification
                {
                    Content = "确定要删除该科目的对应关系？",
                    Button = MessageBoxButton.OKCancel,
                    Icon = MessageBoxImage.Question,
                    ParentWindow = Window
                };
                this.ShowDialogRequest.Raise(request);

                if (request.Result == MessageBoxResult.OK)
                {
                    var nd = GetJznd();
                    if (string.IsNullOrEmpty(nd))
                        return;
                    // Deletes by year and enterprise code. Both trees are then rebuilt and the
                    // ticked list emptied, because the reload creates new Kmdy_Qykm objects and
                    // the old references would point at discarded nodes.
                    KmdyMgr.DeleteDzjgByQykm(new Hashtable
                    {
                        {"ND",nd},
                        {"QYKM_DM",this.qykmSelectedItem.Kmdm}
                    });
                    InitQykmList();
                    InitXtkmList();
                    QykmSelectedItemList.Clear();
                }
            }
        }
        /// <summary>
        /// 删除指定系统科目的对应关系
        /// </summary>
        public ICommand DeleteDzjgByXtkmCommand
        {
            get
            {
                if (deleteDzjgByXtkmCommand == null)
                {
                    deleteDzjgByXtkmCommand = new DelegateCommand(DeleteDzjgByXtkm);
                }
                return deleteDzjgByXtkmCommand;
            }
        }
        /// <summary>
        /// 删除指定系统科目的对应关系-系统科目为末级科目的企业科目
        /// </summary>
        private void DeleteDzjgByXtkm()
        {
            // Works from the system side. The selected system subject must show an enterprise code
            // in QykmDm, and the delete is keyed on the system code rather than an enterprise
            // code.
            if (this.xtkmSelectedItem != null && !string.IsNullOrEmpty(xtkmSelectedItem.QykmDm))
            {
                var request = new MessageBoxNotification
                {
                    Content = "确定要删除该科目的对应关系？",
                    Button = MessageBoxButton.OKCancel,
                    Icon = MessageBoxImage.Question,
                    ParentWindow = Window
                };
                this.ShowDialogRequest.Raise(request);

                if (request.Result == MessageBoxResult.OK)
                {
                    var nd = GetJznd();
                    if (string.IsNullOrEmpty(nd))
                        return;
                    KmdyMgr.DeleteDzjgByXtkm(new Hashtable
                    {
                        {"ND",nd},
                        {"XTKM_DM",this.xtkmSelectedItem.XtkmDm}
                    });
                    InitQykmList();
                    InitXtkmList();
                    QykmSelectedItemList.Clear();
                }
            }
        }

        /// <summary>
        /// 手动对应
        /// </summary>
        public ICommand MappingCommand
        {
            get
            {
                if (mappingCommand == null)
                {
                    mappingCommand = new DelegateCommand(MappingData);
                }
                return mappingCommand;
            }
        }

        /// <summary>
        /// 手动对应
        /// </summary>
        private void MappingData()
        {
            // Checks run in order and each failure shows one message and stops. The order is: a
            // year, imported data, a chosen system subject, not a top-level subject, a leaf
            // subject, and at least one ticked enterprise subject.
            var nd = GetJznd();
            if (string.IsNullOrEmpty(nd))
                return;
            // ZtMgr.QykmSfdr(nd) is the import check used by every editing command and by Init.
            // When it returns false, the user is told to import data first.
            if (!ZtMgr.QykmSfdr(nd))
            {
                this.ShowDialogRequest.Raise(new MessageBoxNotification { Content = "请先进行数据导入！", ParentWindow = Window });
                return;
            }

            if (XtkmSelectedItem == null)
            {
                this.ShowDialogRequest.Raise(new MessageBoxNotification { Content = "请单击左侧表格选中要对应的系统科目!", ParentWindow = Window });

                return;
            }

            // SjXtkmDm "0" marks a top-level system subject, the same value InitXtkmList uses to
            // pick tree roots. Such subjects never take a manual pairing.
            if (XtkmSelectedItem.SjXtkmDm == "0")
            {
                string message = "您选择的系统科目 " + XtkmSelectedItem.DisplayXtkmDm + " 不允许进行对应!";

                this.ShowDialogRequest.Raise(new MessageBoxNotification { Content = message, ParentWindow = Window });

                return;
            }
            // Only leaf system subjects can be targets, so manual pairings always land on the most
            // detailed system level.
            if (xtkmSelectedItem.Items != null && xtkmSelectedItem.Items.Count > 0)
            {
                string message = "您选择的系统科目 " + XtkmSelectedItem.DisplayXtkmDm + " 存在二级科目，不能进行对应!";

                this.ShowDialogRequest.Raise(new MessageBoxNotification { Content = message, ParentWindow = Window });

                return;
            }

            if (QykmSelectedItemList == null || QykmSelectedItemList.Count == 0)
            {
                this.ShowDialogRequest.Raise(new MessageBoxNotification { Content = "请在右侧表格选中要对应的企业科目!", ParentWindow = Window });

                return;
            }

            // Builds one Hashtable per ticked enterprise subject, all pointing at the same system
            // subject. For example, ticking 1001 and 1002 against system leaf X yields two rows,
            // both with XTKM_DM X.
            List<Hashtable> hsMapPara = new List<Hashtable>();
            Hashtable hsMap = new Hashtable();

            foreach (Kmdy_Qykm km in QykmSelectedItemList)
            {
                hsMap = new Hashtable();
                hsMap.Add("ND", nd);
                // Project and enterprise identifiers come from AppContext, so every row is written
                // for the current project and the signed-in user's enterprise.
                hsMap.Add("XMBM", AppContext.CurrentTODO["XMBM"]);
                hsMap.Add("QYBM", AppContext.CurrentUser.EnterpriseID);
                hsMap.Add("XTKM_DM", XtkmSelectedItem.XtkmDm);
                hsMap.Add("QYKM_DM", km.Kmdm);
                hsMap.Add("QYKM_MC", km.Kmmc);
                // The category and the balance side are taken from the system subject, not from
                // the enterprise subject being paired.
                hsMap.Add("QYKMLB", XtkmSelectedItem.Kmlb);
                // Kmxz is reduced to a one-letter code: "借" gives "J", and any other value,
                // including an empty one, gives "D".
                hsMap.Add("KMXZ", XtkmSelectedItem.Kmxz == "借" ? "J" : "D");
                hsMap.Add("COLOR", "Transparent");
                hsMap.Add("OPACITY", 1);
                hsMapPara.Add(hsMap);
            }

            // Trees are reloaded and ticks cleared only when Mapping returns true. On false the
            // ticked list is kept unchanged, so the same selection can be sent again.
            if (KmdyMgr.Mapping(hsMapPara))
            {
                InitQykmList();
                InitXtkmList();
                QykmSelectedItemList.Clear();
            }

        }

        /// <summary>
        /// 检查是否存在子级已做科目对应，检查是否已经进行对应
        /// </summary>
        /// <param name="km"></param>
        private void CheckChildState(Kmdy_Qykm km)
        {
            // Depth-first search of the descendants. It sets QykmChildMapped at the first one with
            // a system code and then unwinds, each level returning once it sees the flag. Example:
            // A > B > C with only C paired; B fails its test, the search descends into B and finds
            // C.
            foreach (Kmdy_Qykm subKm in km.Items)
            {
                if (!string.IsNullOrEmpty(subKm.XtkmDm))
                {
                    QykmChildMapped = true;
                }
                if (!QykmChildMapped)
                {
                    CheckChildState(subKm);
                }
                else
                {
                    return;
                }
            }
        }

        /// <summary>
        /// 检查是否存在子级已选中科目可选择，只存在一级科目
        /// </summary>
        /// <param name="km"></param>
        private void CheckChildSelectedState(Kmdy_Qykm km)
        {
            // Sets QykmChildSelected when a descendant is ticked. It descends while
            // QykmChildMapped is false, which is the only case in which SelectedQykm reads this
            // flag; in that case every descendant is visited.
            foreach (Kmdy_Qykm subKm in km.Items)
            {
                if (subKm.IsSelected)
                {
                    QykmChildSelected = true;
                }
                if (!QykmChildMapped)
                {
                    CheckChildSelectedState(subKm);
                }
                else
                {
                    return;
                }
            }
        }

        /// <summary>
        /// 检查是否存在父级已做科目对应
        /// </summary>
        /// <param name="km"></param>
        private void CheckParentState(Kmdy_Qykm km)
        {
            // Climbs the Parent chain and sets QykmParentMapped at the first ancestor with a
            // system code. A root subject (Parent null) leaves the flag unchanged. Example: C
            // under B under A with only A paired; B fails its test, the walk moves on to A and
            // sets the flag.
            if (km.Parent == null)
            {
                return;
            }
            if (km.Parent != null)
            {
                if (!string.IsNullOrEmpty(km.Parent.XtkmDm))
                {
                    QykmParentMapped = true;
                }
                if (!QykmParentMapped)
                {
                    CheckParentState(km.Parent);
                }
            }
        }

        /// <summary>
        /// 检查是否存在父级已选中科目
        /// </summary>
        /// <param name="km"></param>
        private void CheckParentSelectedState(Kmdy_Qykm km)
        {
            // Sets QykmParentSelected when an ancestor is ticked, climbing while QykmParentMapped
            // is false. SelectedQykm reads this flag only in that case.
            if (km.Parent == null)
            {
                return;
            }
            if (km.Parent != null)
            {
                if (km.Parent.IsSelected)
                {
                    QykmParentSelected = true;
                }
                if (!QykmParentMapped)
                {
                    CheckParentSelectedState(km.Parent);
                }
            }
        }

        /// <summary>
        /// 自动对应
        /// </summary>
        public ICommand AutoMappingCommand
        {
            get
            {
                if (autoMappingCommand == null)
                {
                    autoMappingCommand = new DelegateCommand(AutoMapping);
                }
                return autoMappingCommand;
            }
        }
        /// <summary>
        /// 自动对应
        /// </summary>
        private void AutoMapping()
        {
            var nd = GetJznd();
            if (string.IsNullOrEmpty(nd))
                return;
            if (!ZtMgr.QykmSfdr(nd))
            {
                this.ShowDialogRequest.Raise(new MessageBoxNotification { Content = "请先进行数据导入！", ParentWindow = Window });
                return;
            }

            // Any row from the getQykm_Xtkm query means pairings already exist, so the user must
            // confirm before AutoMap runs, as the prompt warns that all results are cleared. With
            // no rows it runs without asking.
            DataTable dt = ZtDBHelper.QueryForDataTable("getQykm_Xtkm", null);
            if (dt != null && dt.Rows.Count > 0)
            {
                var request = new MessageBoxNotification
                {
                    Content = "自动对应会清空所有的对照结果，确定要进行该操作？",
                    Button = MessageBoxButton.OKCancel,
                    Icon = MessageBoxImage.Question,
                    ParentWindow = Window
                };
                this.ShowDialogRequest.Raise(request);

                if (request.Result == MessageBoxResult.OK)
                {
                    AutoMap(nd);
                }
            }
            else
            {
                AutoMap(nd);
            }
        }

        private void AutoMap(string nd)
        {
            // Builds the key table that KmdyMgr.SaveRuleMappings receives along with the results.
            // RuleMapping loads subjects using the year in selectedKjnd, while this table takes
            // the year from the argument.
            Hashtable ht = new Hashtable();
            ht.Add("XMBM", AppContext.CurrentTODO["XMBM"]);
            ht.Add("ND", nd);
            ht.Add("SWSBM", AppContext.CurrentUser.EnterpriseID);
            ht.Add("KJZD_DM", AppContext.CurrentProjectInfo.SydKjzz);
            ht.Add("USERBM", AppContext.CurrentUser.UserID);
            var success = RuleMapping(ht);
            if (success)
            {
                // After a successful save, the "KJKMS" entry (the same key Init passes to
                // SjtbMgr.Tbsj) is removed through KmdyMgr.DeleteSJTBSJC, and both trees are
                // reloaded to show the new pairings.
                KmdyMgr.DeleteSJTBSJC("KJKMS");

                InitQykmList();
                InitXtkmList();
            }
        }

        /// <summary>
        /// 重置
        /// </summary>
        public ICommand ResetCommand
        {
            get
            {
                if (resetCommand == null)
                {
                    resetCommand = new DelegateCommand(ResetDyjg);
                }
                return resetCommand;
            }
        }

        /// <summary>
        /// 重置对应结果
        /// </summary>
        private void ResetDyjg()
        {
            var nd = GetJznd();
            if (string.IsNullOrEmpty(nd))
                return;
            if (!ZtMgr.QykmSfdr(nd))
            {
                this.ShowDialogRequest.Raise(new MessageBoxNotification { Content = "请先进行数据导入！", ParentWindow = Window });
                return;
            }

            var request = new MessageBoxNotification
            {
                Content = "重置后会清空所有的对照结果，确定要进行该操作？",
                Button = MessageBoxButton.OKCancel,
                Icon = MessageBoxImage.Question,
                ParentWindow = Window
            };
            this.ShowDialogRequest.Raise(request);

            if (request.Result == MessageBoxResult.OK)
            {
                // ResetDyjg returns a count. Only a positive count triggers the reload, the
                // success message and the KJKMS removal. The ticked list is cleared after any
                // confirmed reset, even one that affected nothing.
                var rs = KmdyMgr.ResetDyjg(new Hashtable { { "ND", nd } });
                if (rs > 0)
                {
                    InitQykmList();
                    InitXtkmList();
                    this.ShowDialogRequest.Raise(new MessageBoxNotification { Content = "科目对照结果重置成功！", ParentWindow = Window });

                    KmdyMgr.DeleteSJTBSJC("KJKMS");
                }
                QykmSelectedItemList.Clear();
            }

        }

        /// <summary>
        /// 查看企业科目对应系统科目具体信息
        /// </summary>
        public ICommand QykmDoubleClickCommand
        {
            get
            {
                if (qykmDoubleClickCommand == null)
                {
                    qykmDoubleClickCommand = new DelegateCommand(QykmDoubleClick);
                }
                return qykmDoubleClickCommand;
            }
        }

        private void QykmDoubleClick()
        {
            // Only a subject with its own pairing opens the detail window. The modal
            // QyKmdyDetailView receives the enterprise name, code and year in a Hashtable.
            if (qykmSelectedItem == null) return;
            var dm = qykmSelectedItem.XtkmDm;
            if (string.IsNullOrEmpty(dm)) return;
            var mc = qykmSelectedItem.Kmmc;
            var nd = GetJznd();
            if (string.IsNullOrEmpty(nd))
                return;
            var para=new Hashtable();
            para.Add("QYKM_MC",mc);
            para.Add("QYKM_DM",qykmSelectedItem.Kmdm);
            para.Add("ND", nd);
            WindowOption winOption = new WindowOption
            {
                ID = "QyKmdyDetailView",
                IsModalWindow = true,
                ParentWindow = this.Window,
                Content = para
            };

            this.ShowWindowRequest.Raise(winOption);
        }
        /// <summary>
        ///  查看系统科目对应企业科目具体信息
        /// </summary>
         public ICommand XtkmDoubleClickCommand
        {
            get
            {
                if (xtkmDoubleClickCommand == null)
                {
                    xtkmDoubleClickCommand = new DelegateCommand(XtkmDoubleClick);
                }
                return xtkmDoubleClickCommand;
            }
        }

        private void XtkmDoubleClick()
        {
            // Mirrors QykmDoubleClick from the system side. It requires QykmDm to be set and
            // passes the system name, system code and year to XtKmdyDetailView.
            if (xtkmSelectedItem == null) return;
            var dm = xtkmSelectedItem.QykmDm;
            if (string.IsNullOrEmpty(dm)) return;
            var mc = xtkmSelectedItem.XtkmMc;
            var nd = GetJznd();
            if (string.IsNullOrEmpty(nd))
                return;
            var para = new Hashtable();
            para.Add("XTKM_MC", mc);
            para.Add("XTKM_DM", xtkmSelectedItem.XtkmDm);
            para.Add("ND", nd);
            WindowOption winOption = new WindowOption
            {
                ID = "XtKmdyDetailView",
                IsModalWindow = true,
                ParentWindow = this.Window,
                Content = para
            };

            this.ShowWindowRequest.Raise(winOption);
        }

        /// <summary>
        /// 对应
        /// </summary>
        /// <param name="item">标准列表</param>
        /// <param name="entrepriseList">企业列表</param>
        private void Mapping(SubjectInfo item, List<SubjectInfo> entrepriseList)
        {
            // Exact matching for one standard leaf. An enterprise subject qualifies when its name
            // equals either the standard name or the keyword and the levels are equal. Each match
            // adds its own clone to _allMapping, so a standard subject matched by two enterprise
            // subjects yields two result rows.
            if (entrepriseList == null) return;

            var mappings = entrepriseList.Where(x => (x.Name == item.Name || x.Name == item.KeyWord) && x.Level == item.Level);
            if (mappings == null) return;

            foreach (SubjectInfo map in mappings)
            {
                item.IsMapping = true;

                var clone = item.Clone();
                // Both the standard subject and the enterprise subject are flagged IsMapping. The
                // clone carries the enterprise number, name and type, with a transparent
                // background at full opacity.
                clone.IsMapping = map.IsMapping = true;
                clone.Mappings.Add(map);
                clone.NumberEnterprise = map.Number;
                clone.NameEnterprise = map.Name;
                clone.TypeEnterprise = map.Type;
                clone.Color = "Transparent";
                clone.Opacity = 1;
                _allMapping.Add(clone);
            }
        }

        /// <summary>
        /// 对标
        /// </summary>
        /// <param name="root">节点</param>
        /// <param name="list">标准科目是引用类型，存储在list中，树节点中的科目都是引用</param>
        /// <param name="entrepriseList">企业列表</param>
        private void HndleRecursion(SubjectInfo root, List<SubjectInfo> list, List<SubjectInfo> entrepriseList)
        {
            // Turns the flat standard list into a tree. Each child gets its Parent link, and
            // children are found by scanning the whole list for ParentNumber equal to the node's
            // Number, once per node. Example: 1001, with rows 100101 and 100102 pointing at it,
            // gets those two as Items; those two are exact-matched, not 1001.
            foreach (var item in root.Items)
            {
                item.Parent = root;
                var itemsTmp = list.Where(x => x.ParentNumber == item.Number).ToList();
                if (itemsTmp.Count > 0)
                {
                    item.Items = itemsTmp;
                    HndleRecursion(item, list, entrepriseList);
                }

                if (itemsTmp.Count <= 0)
                {
                    Mapping(item, entrepriseList);
                }
            }
        }

        /// <summary>
        /// 规则匹对
        /// </summary>
        /// <param name="root">科目节点</param>
        /// <param name="parser">分析器</param>
        /// <param name="entrepriseList">企业科目列表</param>
        private void MappingRecursion(SubjectInfo root, Parser parser, List<SubjectInfo> entrepriseList)
        {
            // Rule matching applies to standard leaves that have a non-blank name and whose parent
            // is not flagged as mapped. The nameless synthetic root from RuleMapping serves only
            // as a starting point. The walk always continues into Items, whatever the outcome for
            // this node.
            if (!string.IsNullOrWhiteSpace(root.Name) && root.Parent != null && !root.Parent.IsMapping)
            {
                if (root.Items.Count == 0 && parser != null)
                {
                    // Analyze decides whether the rules apply to this subject. GetMappingSubjects
                    // is read immediately afterwards to get the enterprise subjects that Analyze
                    // chose.
                    var result = parser.Analyze(root, entrepriseList);
                    if (result)
                    {
                        var maps = parser.GetMappingSubjects();

                        foreach (SubjectInfo map in maps)
                        {
                            // Single throws unless exactly one enterprise subject has that number,
                            // so enterprise numbers must be unique within the loaded list.
                            var item = entrepriseList.Single(x => x.Number == map.Number);

                            // A chosen subject is skipped if it is already in this node's Mappings
                            // or was already claimed by exact matching or by an earlier rule.
                            // Within the rule pass, each enterprise subject therefore goes to at
                            // most one standard subject.
                            if (!root.Mappings.Any(x => x.Number == map.Number) && !item.IsMapping)
                            {
                                root.Mappings.Add(map);

                                // The node's enterprise fields are overwritten for each accepted
                                // match, and a clone is taken right away. If E1 and then E2 are
                                // accepted, _allMapping gets one entry carrying E1's number and
                                // one carrying E2's, and the node itself ends up holding E2's.
                                root.NumberEnterprise = map.Number;
                                root.NameEnterprise = map.Name;
                                root.TypeEnterprise = map.Type;
                                root.Color = map.Color;
                                root.Opacity = map.Opacity;

                                item.IsMapping = true;

                                _allMapping.Add(root.Clone());
                            }
                        }

                        // The node counts as mapped only when at least one match was accepted.
                        if (root.Mappings.Count > 0)
                        {
                            root.IsMapping = true;
                        }
                    }
                }
            }

            foreach (var item in root.Items)
            {
                MappingRecursion(item, parser, entrepriseList);
            }
        }

        private bool RuleMapping(Hashtable hsSaved)
        {
            // _allMapping is cleared first so that results from an earlier run are not saved
            // again.
            _allMapping.Clear();

            bool success = false;
            Hashtable ht = new Hashtable();
            // Standard and enterprise subjects are loaded for the year in selectedKjnd and the
            // project's SydKjzz value, the same keys the tree loaders use.
            ht.Add("ND", selectedKjnd.Key);
            ht.Add("KJZD_DM", AppContext.CurrentProjectInfo.SydKjzz);
            var list = KmdyMgr.LoadStandardSubjects(ht);
            var entrepriseList = KmdyMgr.LoadEnterpriseSubjects(ht);
            _ruleList = KmdyMgr.LoadRules("Rules.txt");

            // With no rules, nothing is matched or saved and false is returned, so AutoMap neither
            // removes KJKMS nor reloads.
            if (_ruleList.Count == 0)
            {
                return success;
            }
            // A nameless root holding the subjects whose ParentNumber is "0" gives both recursions
            // a single entry point. Exact matching runs over the whole tree before rule matching,
            // so the rules see the IsMapping flags it has already set.
            var root = new SubjectInfo { Items = list.Where(x => x.ParentNumber == "0").ToList() };
            HndleRecursion(root, list, entrepriseList);

            Parser parser = new Parser(_ruleList);
            MappingRecursion(root, parser, entrepriseList);

            // Only the save result is returned. A run where nothing matched still passes its empty
            // list to SaveRuleMappings.
            success = KmdyMgr.SaveRuleMappings(hsSaved, _allMapping);

            return success;
        }

        /// <summary>
        /// 颜色
        /// </summary>
        private void ShowColors()
        {
            // Takes one entry per enterprise number from _allMapping, the first in insertion
            // order, and copies its colour and opacity onto the matching row of QykmList. Numbers
            // not on screen are skipped, and SingleOrDefault throws if two rows share a code.
            var tmp = _allMapping.GroupBy(p => new { p.NumberEnterprise }).Select(g => g.First());
            foreach (SubjectInfo item in tmp)
            {
                string code = item.NumberEnterprise;
                string color = item.Color;
                double opacity = item.Opacity;
                Kmdy_Qykm km = QykmList.SingleOrDefault(x => x.Kmdm == code);
                if (km != null)
                {
                    km.BGColor = color;
                    km.Opacity = opacity;
                }
            }
        }
        #region 查询系统科目
        public ICommand QueryXtkmCommand
        {
            get
            {
                if (queryXtkmCommand == null)
                {
                    // The command parameter carries the search text typed by the user, which
                    // QueryXtkm stores before reloading.
                    queryXtkmCommand = new DelegateCommand<string>(QueryXtkm);
                }
                return queryXtkmCommand;
            }
        }

        /// <summary>
        /// 查询系统科目
        /// </summary>
        /// <param name="txtXtkmMc">系统科目名称</param>
        private void QueryXtkm(string txtXtkmMc)
        {
            var nd = GetJznd();
            if (string.IsNullOrEmpty(nd))
                return;
            // The system search checks for imported data before storing the text and reloading.
            if (!ZtMgr.QykmSfdr(nd))
            {
                this.ShowDialogRequest.Raise(new MessageBoxNotification { Content = "请先进行数据导入！", ParentWindow = Window });
                return;
            }
            this.TxtXtkm = txtXtkmMc;
            InitXtkmList();
        }

        private void InitXtkmList()
        {
            // DoWork rebuilds the full tree off the UI thread into Xtkms. The completion handler,
            // raised on the thread that started the worker, applies the dropdown filters and
            // refills XtkmList.
            this.ShowProgressBarRequest.Raise(null);
            BackgroundWorker bgWorker = new BackgroundWorker();
            bgWorker.DoWork += (sender, e) =>
            {
                Hashtable ht = new Hashtable();
                ht.Add("ND", selectedKjnd.Key);
                ht.Add("KJZD_DM", AppContext.CurrentProjectInfo.SydKjzz);
                var xtkmTable = KmdyMgr.GetXtkm(ht);
                DataView dv = xtkmTable.DefaultView;
                // Rows with SJ_XTKM_DM '0' are the roots. BuildXtkmData attaches their descendants
                // and also adds each one to Xtkms, so Xtkms ends up as a flat list of every node.
                dv.RowFilter = "SJ_XTKM_DM='0' ";

                Xtkms.Clear();
                foreach (DataRowView row in dv)
                {
                    Kmdy_Xtkm kmModel = new Kmdy_Xtkm();
                    // Roots are always shown in red; font colours for child nodes come from the
                    // FontColor column.
                    kmModel.FontColor = "RED";
                    kmModel.DisplayXtkmDm = row["DISPLAY_XTKM_DM"].ToString();
                    kmModel.XtkmDm = row["XTKM_DM"].ToString();
                    kmModel.XtkmMc = row["XTKM_MC"].ToString();
                    kmModel.SjXtkmDm = row["SJ_XTKM_DM"].ToString();
                    kmModel.Kmxz = row["KMXZ"].ToString();
                    kmModel.Kmlb = row["KMLB_DM"].ToString();
                    int kmjc;
                    // An unreadable level becomes 0, which passes every level filter because 0 is
                    // below any chosen level.
                    if (int.TryParse(row["KMJC"].ToString(), out kmjc))
                    {
                        kmModel.Kmjc = kmjc;
                    }
                    else
                    {
                        kmModel.Kmjc = 0;
                    }
                    kmModel.Sfdy = row["SFDY"].ToString();
                    kmModel.QykmDm = row["QYKM_DM"].ToString();
                    kmModel.CZ = row["CZ"].ToString();
                    BuildXtkmData(kmModel, dv);
                    Xtkms.Add(kmModel);
                }
            };
            bgWorker.RunWorkerCompleted += (sender, e) =>
            {
                // A worker exception closes the progress bar and is rethrown from the completion
                // handler.
                if (e.Error != null)
                {
                    this.CloseProgressBarRequest.Raise(null);
                    throw e.Error;
                }
                XtkmList.Clear();
                IEnumerable<Kmdy_Xtkm> xtkms = Xtkms;

                // Filters stack in order: level, category, pairing state, then name substring.
                // Each is skipped when its key is empty, which is the "--" choice. For example,
                // level choice "2" keeps levels 0, 1 and 2.
                if (!string.IsNullOrEmpty(selectedXtKmjc.Key))
                {
                    xtkms = xtkms.Where(p => p.Kmjc <= int.Parse(selectedXtKmjc.Key));
                }
                if (!string.IsNullOrEmpty(selectedKmlb.Kmlb_DM))
                {
                    xtkms = xtkms.Where(p => p.Kmlb == selectedKmlb.Kmlb_DM);
                }
                if (!string.IsNullOrEmpty(selectedSfdy.Key))
                {
                    // Key "0" keeps paired system subjects (QykmDm not empty), and any other key
                    // keeps unpaired ones.
                    if (selectedSfdy.Key == "0")
                    {
                        xtkms = xtkms.Where(p => p.QykmDm != "");
                    }
                    else
                    {
                        xtkms = xtkms.Where(p => p.QykmDm == "");
                    }
                }

                if (!string.IsNullOrEmpty(txtXtkm))
                {
                    xtkms = xtkms.Where(p => p.XtkmMc.Contains(txtXtkm));
                }
                // Sorting by code places a child after its parent when the child's code extends
                // the parent's; for example, 1002, 1001, 100101 become 1001, 100101, 1002. Xtkms
                // is then replaced by the filtered list, and the next load clears and rebuilds it.
                this.Xtkms = xtkms.OrderBy(i => i.XtkmDm).ToList();//排序
                foreach (var km in Xtkms)
                {
                    XtkmList.Add(km);
                }

                // Closes the bar only if the enterprise load has finished; otherwise the
                // enterprise completion handler closes it later.
                if (qykmLoaded)
                {
                    this.CloseProgressBarRequest.Raise(null);
                }
            };
            bgWorker.RunWorkerAsync();
        }



        /// <summary>
        /// 递归构建系统科目数据
        /// </summary>
        /// <param name="parent">父系统科目</param>
        /// <param name="dv">数据行</param>
        private void BuildXtkmData(Kmdy_Xtkm parent, DataView dv)
        {
            // Narrows the shared view to the parent's direct children and builds one node per row,
            // linking Parent and Items in both directions before recursing.
            dv.RowFilter = "SJ_XTKM_DM='" + parent.XtkmDm + "'";
            if (dv.Count > 0)
            {
                foreach (DataRowView subRow in dv)
                {
                    var kmModel = new Kmdy_Xtkm();
                    kmModel.DisplayXtkmDm = subRow["DISPLAY_XTKM_DM"].ToString();
                    kmModel.FontColor = subRow["FontColor"].ToString();
                    kmModel.XtkmDm = subRow["XTKM_DM"].ToString();
                    kmModel.XtkmMc = subRow["XTKM_MC"].ToString();
                    kmModel.SjXtkmDm = subRow["SJ_XTKM_DM"].ToString();
                    kmModel.Kmxz = subRow["KMXZ"].ToString();
                    kmModel.Kmlb = subRow["KMLB_DM"].ToString();
                    int kmjc;
                    if (int.TryParse(subRow["KMJC"].ToString(), out kmjc))
                    {
                        kmModel.Kmjc = kmjc;
                    }
                    else
                    {
                        kmModel.Kmjc = 0;
                    }
                    kmModel.Sfdy = subRow["SFDY"].ToString();
                    kmModel.QykmDm = subRow["QYKM_DM"].ToString();
                    kmModel.CZ = subRow["CZ"].ToString();
                    kmModel.Parent = parent;
                    parent.Items.Add(kmModel);
                    // The child lookup uses XtkmDm as the parent code, matching the filter
                    // above.
                    var subDv = dv.Table.Select("SJ_XTKM_DM='" + kmModel.XtkmDm + "'");
                    if (subDv.Length > 0)
                    {
                        BuildXtkmData(kmModel, dv);
                    }
                    // Each child is added to Xtkms after its own descendants, so the flat list is
                    // in post-order until the completion handler sorts it.
                    Xtkms.Add(kmModel);
                }
            }
        }

        #endregion

        #region 查询企业科目

        public ICommand QueryQykmCommand
        {
            get
            {
                if (queryQykmCommand == null)
                {
                    queryQykmCommand = new DelegateCommand<string>(QueryQykm);
                }
                return queryQykmCommand;
            }
        }

        /// <summary>
        /// 查询企业科目
        /// </summary>
        private void QueryQykm(string txtQykmMc)
        {
            // Stores the name filter and reloads. The completion handler matches the text as a
            // substring of Kmmc.
            this.TxtQykm = txtQykmMc;
            InitQykmList();
        }

        private void InitQykmList()
        {
            // qykmLoaded is cleared before the worker starts, so a system reload that finishes in
            // the meantime leaves the progress bar open.
            qykmLoaded = false;
            this.ShowProgressBarRequest.Raise(null);
            BackgroundWorker bgWorker = new BackgroundWorker();
            // gl does the loading off the UI thread; the lambda below filters the result and fills
            // QykmList.
            bgWorker.DoWork += gl;

            bgWorker.RunWorkerCompleted += ((sender, e) =>
            {
                if (e.Error != null)
                {
                    this.CloseProgressBarRequest.Raise(null);
                    throw e.Error;
                }
                QykmList.Clear();
                IEnumerable<Kmdy_Qykm> qykms = this.qykms;

                // Level filter. For example, choice "2" keeps subjects at levels 0 to 2.
                if (!string.IsNullOrEmpty(selectedKmjc.Key))
                {
                    qykms = qykms.Where(p => p.Kmjc <= int.Parse(selectedKmjc.Key));
                }
                if (!string.IsNullOrEmpty(selectedQykmSfdy.Key))
                {
                    if (selectedQykmSfdy.Key == "0")
                    {
                        // "Paired" means paired directly, or having ZjSfqbdy set by the builders.
                        // "Unpaired" requires no own pairing, no paired ancestor (SjSfdy false)
                        // and ZjSfqbdy false.
                        qykms = qykms.Where(p => p.XtkmDm != "" || p.ZjSfqbdy == true);
                    }
                    else
                    {
                        qykms = qykms.Where(p => p.XtkmDm == "" && p.SjSfdy == false && p.ZjSfqbdy == false);
                    }
                }
                if (!string.IsNullOrEmpty(selectedPblz.Key))
                {
                    // Key "0" shows only subjects whose four amounts are all zero. Any other key,
                    // including the default "1", shows the rest.
                    if (selectedPblz.Key == "0")
                    {
                        qykms = qykms.Where(p => p.SFLZ == true);
                    }
                    else
                    {
                        qykms = qykms.Where(p => p.SFLZ != true);
                    }
                }

                if (!string.IsNullOrEmpty(txtQykm))
                {
                    qykms = qykms.Where(p => p.Kmmc.Contains(txtQykm));
                }
                // The sorted, filtered list is stored back into qykms. QykmList entries are these
                // same objects, which the ticked list and ShowColors then refer to.
                this.qykms= qykms.OrderBy(i => i.Kmdm).ToList();
                foreach (var km in this.qykms)
                {
                    QykmList.Add(km);
                }
                this.CloseProgressBarRequest.Raise(null);
                qykmLoaded = true;
                // InitKmjc(true) fills the enterprise level dropdown once _enterpriseSubjectLevel
                // is known. Its guard turns later calls into no-ops once real levels exist.
                InitKmjc(true);
            });
            bgWorker.RunWorkerAsync();
        }

        /// <summary>
        /// 递归构建企业科目数据
        /// </summary>
        /// <param name="parent">父系统科目</param>
        /// <param name="dv">数据行</param>
        private void BuildQykmData(Kmdy_Qykm parent, DataView dv)
        {
            // Same pattern as BuildXtkmData, applied to enterprise rows: narrow the shared view to
            // SJ_KM_DM equal to the parent code, build a node per row and recurse. Besides copying
            // columns, it derives the SFLZ, SjSfdy and ZjSfqbdy flags that the filters use.
            dv.RowFilter = "SJ_KM_DM='" + parent.Kmdm + "'";
            if (dv.Count > 0)
            {
                foreach (DataRowView subRow in dv)
                {
                    Kmdy_Qykm kmModel = new Kmdy_Qykm();
                    kmModel.IsSelected = false;
                    kmModel.Parent = parent;
                    kmModel.FontColor = subRow["FontColor"].ToString();
                    kmModel.Kmdm = subRow["KM_DM"].ToString();
                    kmModel.Kmmc = subRow["KM_MC"].ToString();
                    kmModel.Sjkmdm = subRow["SJ_KM_DM"].ToString();
                    kmModel.Kmlb = subRow["KMLB"].ToString();
                    kmModel.XtkmDm = subRow["XTKM_DM"].ToString();
                    kmModel.Sfdy = subRow["SFDY"].ToString();
                    kmModel.BGColor = subRow["Color"].ToString();
                    double opacity;
                    // When Opacity is not a number, the row is drawn plain: opacity 1 and a
                    // Transparent background, overriding the Color column.
                    if (!double.TryParse(subRow["Opacity"].ToString(), out opacity))
                    {
                        opacity = 1;
                        kmModel.BGColor = "Transparent";
                    }
                    kmModel.Opacity = opacity;

                    int kmjc;
                    if (int.TryParse(subRow["KMJC"].ToString(), out kmjc))
                    {
                        kmModel.Kmjc = kmjc;
                    }
                    else
                    {
                        kmModel.Kmjc = 0;
                    }
                    // Tracks the deepest enterprise level so the level dropdown can offer 1 up to
                    // that level.
                    if (_enterpriseSubjectLevel < kmModel.Kmjc)
                    {
                        _enterpriseSubjectLevel = kmModel.Kmjc;
                    }
                    decimal qcje = 0;
                    decimal bqjf = 0;
                    decimal bqdf = 0;
                    decimal qmje = 0;
                    kmModel.CZ = subRow["CZ"].ToString();
                    // TryParse leaves 0 on failure, so an unreadable amount counts as zero.
                    decimal.TryParse(subRow["QCJE"].ToString(), out qcje);
                    kmModel.Qcje = qcje;
                    decimal.TryParse(subRow["JFJE"].ToString(), out bqjf);
                    kmModel.Bqjf = bqjf;
                    decimal.TryParse(subRow["DFJE"].ToString(), out bqdf);
                    kmModel.Bqdf = bqdf;
                    decimal.TryParse(subRow["QMJE"].ToString(), out qmje);
                    kmModel.Qmje = qmje;
                    // SFLZ is true when the opening, debit, credit and closing amounts are all
                    // zero. A child with any amount clears only its parent's and grandparent's
                    // flags. Example: A > B > C > D where only D has an amount; C and B become
                    // non-zero, while A keeps its own zero state.
                    if (kmModel.Qcje == 0 && kmModel.Bqjf == 0 && kmModel.Bqdf == 0 && kmModel.Qmje == 0)
                    {
                        kmModel.SFLZ = true;
                    }
                    else
                    {
                        kmModel.SFLZ = false;
                        kmModel.Parent.SFLZ = false;
                        if (kmModel.Parent.Parent != null)
                        {
                            kmModel.Parent.Parent.SFLZ = false;
                        }
                    }
                    //SjSfdy子级状态
                    //当父级科目的sfdy为空并且父级科目的SjSfdy为true的时候或者当父级科目的sfdy不为空的时候，该子级科目的SjSfdy位为true
                    if (string.IsNullOrEmpty(parent.Sfdy))
                    {
                        // Example: A is paired and B under A is not, with C under B. B gets true
                        // because A's Sfdy is set, and C gets true because B's SjSfdy is true.
                        if (parent.SjSfdy == false)
                        {
                            kmModel.SjSfdy = false;
                        }
                        else
                        {
                            kmModel.SjSfdy = true;
                        }
                    }
                    else
                    {
                        kmModel.SjSfdy = true;
                    }
                    parent.Items.Add(kmModel);
                    var subDv = dv.Table.Select("SJ_KM_DM='" + kmModel.Kmdm + "'");
                    if (subDv.Length > 0)
                    {
                        // ZjSfqbdy starts true for a subject with children and is cleared during
                        // the recursion when a child is unpaired. If it ends false, that result is
                        // passed on to this subject's parent.
                        kmModel.ZjSfqbdy = true;

                        BuildQykmData(kmModel, dv);

                        if (kmModel.ZjSfqbdy == false)
                        {
                            kmModel.Parent.ZjSfqbdy = false;
                        }
                    }
                    else
                    {
                        // For a leaf, ZjSfqbdy is its own pairing state. An unpaired leaf clears
                        // its parent's flag only when it has amounts and the parent is not paired
                        // itself. Example: paired C1 plus zero-value unpaired C2 leave the parent
                        // true; give C2 an amount and the parent becomes false.
                        kmModel.ZjSfqbdy = string.IsNullOrEmpty(kmModel.Sfdy) ? false : true;
                        if (string.IsNullOrEmpty(kmModel.Sfdy) && !kmModel.SFLZ && string.IsNullOrEmpty(kmModel.Parent.Sfdy))
                        {
                            kmModel.Parent.ZjSfqbdy = false;
                        }
                    }
                    // Every node goes into the flat qykms list, each child after its own
                    // descendants.
                    qykms.Add(kmModel);
                }
            }
        }

        #endregion

        #region 下拉数据源

        /// <summary>
        /// 系统科目
        /// </summary>
        public ObservableCollection<Kmdy_Xtkm> XtkmList { get; set; }

        /// <summary>
        /// 企业科目
        /// </summary>
        public ObservableCollection<Kmdy_Qykm> QykmList { get; set; }

        /// <summary>
        /// 科目类别
        /// </summary>
        public ObservableCollection<Kmlb> KmlbList { get; set; }

        /// <summary>
        /// An empty Kmlb_DM, which is the "--" entry, disables the category filter in the system
        /// completion handler.
        /// </summary>
        private Kmlb selectedKmlb;
        /// <summary>
        /// 选中科目类别
        /// </summary>
        public Kmlb SelectedKmlb
        {
            get { return selectedKmlb; }
            set
            {
                selectedKmlb = value;
                RaisePropertyChanged("SelectedKmlb");
            }
        }

        /// <summary>
        /// 对应状态
        /// </summary>
        public Dictionary<string, string> DicSfdy { get; set; }

        private KeyValuePair<string, string> selectedSfdy;
        /// <summary>
        /// 选中对应状态
        /// </summary>
        public KeyValuePair<string, string> SelectedSfdy
        {
            get { return selectedSfdy; }
            set
            {
                selectedSfdy = value;
                RaisePropertyChanged("SelectedSfdy");
            }
        }

        /// <summary>
        /// 科目级次
        /// </summary>
        public ObservableCollection<KeyValuePair<string, string>> DicKmjc { get; set; }

        private KeyValuePair<string, string> selectedKmjc;
        /// <summary>
        /// 选中科目级次
        /// </summary>
        public KeyValuePair<string, string> SelectedKmjc
        {
            get { return selectedKmjc; }
            set
            {
                selectedKmjc = value;
                RaisePropertyChanged("SelectedKmjc");
            }
        }

        /// <summary>
        /// 系统科目级次
        /// </summary>
        public Dictionary<string, string> DicXtKmjc { get; set; }

        private KeyValuePair<string, string> selectedXtKmjc;
        /// <summary>
        /// 选中系统科目级次
        /// </summary>
        public KeyValuePair<string, string> SelectedXtKmjc
        {
            get { return selectedXtKmjc; }
            set
            {
                selectedXtKmjc = value;
                RaisePropertyChanged("SelectedXtKmjc");
            }
        }

        /// <summary>
        /// 发生值
        /// </summary>
        public Dictionary<string, string> DicPblz { get; set; }

        private KeyValuePair<string, string> selectedPblz;
        /// <summary>
        /// 选中发生值
        /// </summary>
        public KeyValuePair<string, string> SelectedPblz
        {
            get { return selectedPblz; }
            set
            {
                selectedPblz = value;
                RaisePropertyChanged("SelectedPblz");
            }
        }

        /// <summary>
        /// 企业科目对应状态
        /// </summary>
        public Dictionary<string, string> DicQykmSfdy { get; set; }
        private KeyValuePair<string, string> selectedQykmSfdy;
        /// <summary>
        /// 选择企业科目对应状态
        /// </summary>
        public KeyValuePair<string, string> SelectedQykmSfdy
        {
            get { return selectedQykmSfdy; }
            set
            {
                selectedQykmSfdy = value;
                RaisePropertyChanged("SelectedQykmSfdy");
            }
        }

        /// <summary>
        /// 会计年度
        /// </summary>
        public Dictionary<string, string> DicKjnd { get; set; }
        /// <summary>
        /// Its Key is the year string read as ND by both tree loaders and by RuleMapping, while the
        /// commands use GetJznd. Both come from the first four characters of QSRQ_Q.
        /// </summary>
        private KeyValuePair<string, string> selectedKjnd;
        /// <summary>
        /// 选择会计年度
        /// </summary>
        public KeyValuePair<string, string> SelectedKjnd
        {
            get { return selectedKjnd; }
            set
            {
                selectedKjnd = value;
                RaisePropertyChanged("SelectedKjnd");
            }
        }


        #endregion

        private string txtQykm;
        /// <summary>
        /// 输入的企业科目名称
        /// </summary>
        public string TxtQykm
        {
            get { return txtQykm; }
            set
            {
                txtQykm = value;
                RaisePropertyChanged("TxtQykm");
            }
        }

        private string txtXtkm;
        /// <summary>
        /// 输入的系统科目名称
        /// </summary>
        public string TxtXtkm
        {
            get { return txtXtkm; }
            set
            {
                txtXtkm = value;
                RaisePropertyChanged("TxtXtkm");
            }
        }

        /// <summary>
        /// The system subject that MappingData, DeleteDzjgByXtkm and XtkmDoubleClick act on; each
        /// of them checks it for null first.
        /// </summary>
        private Kmdy_Xtkm xtkmSelectedItem;
        /// <summary>
        /// 选中的系统科目
        /// </summary>
        public Kmdy_Xtkm XtkmSelectedItem
        {
            get { return xtkmSelectedItem; }
            set
            {
                xtkmSelectedItem = value;
                RaisePropertyChanged("XtkmSelectedItem");
            }
        }

        /// <summary>
        /// The enterprise row that SelectedQykm, DeleteDzjgByQykm and QykmDoubleClick act on.
        /// SelectedQykm reads it without a null check, so it must be set before that command runs.
        /// </summary>
        private Kmdy_Qykm qykmSelectedItem;
        /// <summary>
        /// 选中的企业科目
        /// </summary>
        public Kmdy_Qykm QykmSelectedItem
        {
            get { return qykmSelectedItem; }
            set
            {
                qykmSelectedItem = value;
                RaisePropertyChanged("QykmSelectedItem");
            }
        }
        #endregion
        #region 构造方法

        /// <summary>
        /// 构造方法
        /// </summary>
        public KmdyViewModel()
        {
            // Dropdowns are filled first. InitKmlb reads AppContext.CurrentProjectInfo without a
            // null check, so a project must be set. The bound lists are created last, before Init
            // starts any loading.
            InitPblz();
            InitKmlb();
            InitSfdy();
            InitQykmSfdy();
            // Without setItems, the enterprise level list gets only "--"; the first completed
            // enterprise load adds the real levels.
            InitKmjc();
            InitKjnd();
            QykmList = new ObservableCollection<Kmdy_Qykm>();
            XtkmList = new ObservableCollection<Kmdy_Xtkm>();
        }

        #endregion
        public override void Init()
        {
            base.Init();
            var nd = GetJznd();
            if (string.IsNullOrEmpty(nd))
                return;
            // Without imported data, nothing is loaded and only the prompt is shown.
            if (ZtMgr.QykmSfdr(nd))
            {
                SjtbMgr.Tbsj("KJKMS");
                // Seeding order: when ShiFouDuiYing reports false, last year's results for this
                // client are offered. If it still reports false afterwards (declined, or no rows),
                // another project's results are offered.
                if (!KmdyMgr.ShiFouDuiYing())
                {
                    GetSynKmdy();
                    if (!KmdyMgr.ShiFouDuiYing())
                    {
                        GetOtherEnterpiseMapping();
                    }
                }
                // System list first, then enterprise. InitQykmList clears qykmLoaded when it
                // starts, so the progress bar stays open until the enterprise tree is in.
                InitXtkmList();
                InitQykmList();
            }
            else
            {
                this.ShowDialogRequest.Raise(new MessageBoxNotification { Content = "请先进行数据导入！", ParentWindow = Window });
                return;
            }

        }

        /// <summary>
        /// 读取同事务所下其他企业科目对应关系
        /// </summary>
        private void GetOtherEnterpiseMapping()
        {
            // Offers pairings from other projects. A failed call or a null table stops the method
            // quietly, with no message.
            var result = KmdyMgr.GetOtherEnterpriseMapping();
            if (!result.Success) return;
            var dt = result.Data;
            if (dt == null) return;
            // ToTable(true, "XMBM") keeps distinct values only; for example, rows for P1, P1 and
            // P2 give two choices in the modal window.
            var dtxmbm = dt.DefaultView.ToTable(true, "XMBM").Rows;
            if (dtxmbm.Count == 0) return;
            var xms = new List<string>();
            foreach (DataRow dr in dtxmbm)
            {
                xms.Add(dr["XMBM"].ToString());
            }
            var para = new WindowOption
            {
                ID = "SelectEnterpriseView",
                IsModalWindow = true,
                Content = xms
            };
            MVVMHelper.ShowWindow(para);
            // A missing window result, a blank choice, or a value not in the offered list stops
            // the method without saving.
            if (para.WindowResult == null) return;
            var selectXm = para.WindowResult.ToString();
            if (string.IsNullOrWhiteSpace(selectXm) || !xms.Contains(selectXm)) return;//若用户选择了无效的项目，则不进行任何操作
            var dr1 = dt.DefaultView;
            // The view is narrowed to the chosen project's rows, and only those rows are saved for
            // the current year.
            dr1.RowFilter = string.Format("XMBM='{0}'", selectXm);
            var nd = GetJznd();//获取当前鉴证年度
            KmdyMgr.BaoCunDuiZhaoGuanXi(dr1.ToTable(), nd);
        }

        /// <summary>
        /// 获取同步科目对应关系
        /// </summary>
        public void GetSynKmdy()
        {
            Hashtable request = new Hashtable();
            request.Add("BJZR_KHBM", AppContext.CurrentTODO["BJZR_KHBM"]);//客户唯一标识
            request.Add("SWSBM", AppContext.CurrentUser.EnterpriseID);//税务登记证号
            var nd = GetJznd();
            if (string.IsNullOrEmpty(nd))
                return;
            // The previous year is requested, so a year string Y is sent as the integer Y − 1.
            // int.Parse throws if the year text is not numeric.
            request.Add("ND", int.Parse(nd) - 1);//财务年度
            var retu = KmdyMgr.GetQynKmdy(request);
            DataTable data = null;
            if (retu.Success)
            {
                data = retu.Data;
                if (data != null && data.Rows.Count > 0)
                {
                    var msg = new MessageBoxNotification
                    {
                        Content = "是否使用该企业上一年的科目对照结果？",
                        ParentWindow = Window,
                        Button = MessageBoxButton.OKCancel,
                        Icon = MessageBoxImage.Question
                    };
                    this.ShowDialogRequest.Raise(msg);
                    // Only OK saves last year's rows for the current year. Cancel leaves the
                    // pairings unchanged, so Init may go on to offer another project's results.
                    if (msg.Result == MessageBoxResult.OK)
                    {
                        KmdyMgr.BaoCunDuiZhaoGuanXi(data, nd);
                    }
                }
                
            }
        }
        /// <summary>
        /// 下载对应关系
        /// </summary>
        private void DownLoadKmdygx()
        {
            this.ShowProgressBarRequest.Raise(null);
            var backgroundWorker = new BackgroundWorker();
            backgroundWorker.DoWork += (sender, e) =>
            {
                // The request carries user, project, enterprise and year. Without a year, the
                // worker returns and leaves e.Result unset.
                var paras = new Hashtable();
                paras.Add("USERBM", AppContext.CurrentUser.UserID);
                paras.Add("XMBM", AppContext.CurrentTODO["XMBM"]);
                paras.Add("SWSBM", AppContext.CurrentUser.EnterpriseID);
                var nd = GetJznd();
                if (string.IsNullOrEmpty(nd))
                    return;
                paras.Add("ND", nd);
                e.Result = KmdyMgr.GetKmdyData(paras);
            };
            backgroundWorker.RunWorkerCompleted += (sender, e) =>
            {
                if (e.Error != null)
                {
                    this.CloseProgressBarRequest.Raise(null);
                    throw e.Error;
                }
                var retu = e.Result as ReturnValue<DataTable>;
                if (retu.Success)
                {
                    var data = retu.Data;
                return;
                }
                else
                {
                    // On a false result, the progress bar is closed and MessageCode followed by
                    // Message is shown.
                    this.CloseProgressBarRequest.Raise(null);
                    this.ShowDialogRequest.Raise(new MessageBoxNotification { Content = retu.MessageCode + retu.Message, ParentWindow = Window });
                }
               
            };
            backgroundWorker.RunWorkerAsync();
        }

        #region 初始化下拉
        /// <summary>
        /// 初始化会计年度
        /// </summary>
        private void InitKjnd()
        {
            string qsksnd = "";
            string zzksnd = "";
            // The year list is taken from the first four characters of the project start date.
            // When either date is missing, the user is told and no year is selected, so the
            // loaders see a null selectedKjnd.Key.
            if (AppContext.CurrentProjectInfo != null)
            {
                if (AppContext.CurrentProjectInfo.QSRQ_Q.HasValue && AppContext.CurrentProjectInfo.QSRQ_Z.HasValue)
                {
                    qsksnd = AppContext.CurrentProjectInfo.QSRQ_Q.ToString().Substring(0, 4);
                    zzksnd = AppContext.CurrentProjectInfo.QSRQ_Q.ToString().Substring(0, 4);
                }
                else { this.ShowDialogRequest.Raise(new MessageBoxNotification { Content = "项目基本信息中未设置鉴证年度！", ParentWindow = Window }); return; }
            }
            if (!string.IsNullOrEmpty(qsksnd.ToString()) && !string.IsNullOrEmpty(zzksnd.ToString()))
            {
                for (var i = int.Parse(qsksnd); i <= int.Parse(zzksnd); i++)
                {
                    DicKjnd = new Dictionary<string, string>();
                    DicKjnd.Add(i.ToString(), i.ToString() + "年");
                }

                SelectedKjnd = new KeyValuePair<string, string>(qsksnd.ToString(), qsksnd.ToString() + "年");
            }
        }
        /// <summary>
        /// 初始化科目级次
        /// </summary>
        private void InitKmjc(bool setItems = false)
        {
            if (DicKmjc != null && DicKmjc.Count > 1)//等于1是表示只加载了“--”项；设置该判断后，查询二次加载时阻止再加载，防止多次synctask和加载
            {
                return;
            }
            DicKmjc = new ObservableCollection<KeyValuePair<string, string>>();
            DicKmjc.Add(new KeyValuePair<string, string>("", "--"));
            // Example: with _enterpriseSubjectLevel at 3, the list becomes "--", 1, 2, 3. While it
            // is still 0, only "--" is added and the guard lets the next load try again.
            if (setItems)
            {
                for (int i = 1; i <= _enterpriseSubjectLevel; i++)
                {
                    DicKmjc.Add(new KeyValuePair<string, string>(i.ToString(), i.ToString()));
                }

                RaisePropertyChanged("DicKmjc");//属性更改后进行通知刷新界面
            }
            // Every run that gets past the guard also resets both level selections and rebuilds
            // the fixed system level list of "--", 1 and 2.
            SelectedKmjc = new KeyValuePair<string, string>("", "--");

            DicXtKmjc = new Dictionary<string, string>();
            DicXtKmjc.Add("", "--");
            DicXtKmjc.Add("1", "1");
            DicXtKmjc.Add("2", "2");
            SelectedXtKmjc = new KeyValuePair<string, string>("", "--");
        }

        /// <summary>
        /// 初始化发生值下拉
        /// </summary>
        private void InitPblz()
        {
            DicPblz = new Dictionary<string, string>();
            DicPblz.Add("", "--");
            DicPblz.Add("0", "显示0值科目");
            DicPblz.Add("1", "显示非0值科目");
            // Key "1" is preselected, so subjects whose amounts are all zero are hidden on first
            // load.
            SelectedPblz = new KeyValuePair<string, string>("1", "显示非0值科目");
        }

        /// <summary>
        /// 初始化对应状态
        /// </summary>
        private void InitSfdy()
        {
            DicSfdy = new Dictionary<string, string>();
            DicSfdy.Add("", "--");
            DicSfdy.Add("0", "已对应");
            DicSfdy.Add("1", "未对应");
            SelectedSfdy = new KeyValuePair<string, string>("", "--");
        }

        /// <summary>
        /// 初始化企业科目对应状态
        /// </summary>
        private void InitQykmSfdy()
        {
            DicQykmSfdy = new Dictionary<string, string>();
            DicQykmSfdy.Add("", "--");
            DicQykmSfdy.Add("0", "已对应");
            DicQykmSfdy.Add("1", "未对应");
            SelectedQykmSfdy = new KeyValuePair<string, string>("", "--");
        }
        /// <summary>
        /// 初始化科目类别
        /// </summary>
        private void InitKmlb()
        {
            KmlbList = new ObservableCollection<Kmlb>();
            // Categories are read for the project's SydKjzz. With no rows, the list stays empty
            // and SelectedKmlb is not set.
            string kjzd_dm = AppContext.CurrentProjectInfo.SydKjzz;
            var kmlb = KmdyMgr.GetKmlb(kjzd_dm);
            if (kmlb != null && kmlb.Rows.Count > 0)
            {
                Kmlb tmplb = new Kmlb();
                tmplb.Kmlb_DM = "";
                tmplb.Kmlb_MC = "--";
                KmlbList.Add(tmplb);
                foreach (DataRow row in kmlb.Rows)
                {
                    var code = new Kmlb();
                    code.Kmlb_DM = row["Kmlb_DM"].ToString();
                    code.Kmlb_MC = row["Kmlb_MC"].ToString();
                    KmlbList.Add(code);
                }
                SelectedKmlb = new Kmlb();
                SelectedKmlb.Kmlb_DM = "";
                SelectedKmlb.Kmlb_MC = "--";
            }

        }

        /// <summary>
        /// Returns the year as the first four characters of QSRQ_Q's string form, which relies on
        /// that form starting with the four-digit year. It returns "" with a message when the date
        /// is missing, and "" silently when there is no project.
        /// </summary>
        private string GetJznd()
        {
            string nd = "";
            if (AppContext.CurrentProjectInfo != null)
            {
                if (AppContext.CurrentProjectInfo.QSRQ_Q!=null)
                {
                    nd = AppContext.CurrentProjectInfo.QSRQ_Q.ToString().Substring(0, 4);
                }
                else { this.ShowDialogRequest.Raise(new MessageBoxNotification { Content = "项目基本信息中未设置鉴证年度！", ParentWindow = Window }); }
            }
            return nd;
        }

        #endregion

        /// <summary>
        /// DoWork handler for the enterprise tree. It loads subjects with their pairings for the
        /// selected year and makes KM_DM the primary key, which throws if codes repeat. It then
        /// builds roots from rows whose SJ_KM_DM is 'A0' and hands their children to BuildQykmData.
        /// </summary>
        private void gl(object sender, DoWorkEventArgs e)
        {
            Hashtable ht = new Hashtable();
            ht.Add("ND", selectedKjnd.Key);
            ht.Add("KJZD_DM", AppContext.CurrentProjectInfo.SydKjzz);
            var qykmTable = KmdyMgr.GetQykm(ht);//同时加载了对应关系
            qykmTable.PrimaryKey = new[] { qykmTable.Columns["KM_DM"] };
            DataView dv = qykmTable.DefaultView;
            dv.RowFilter = "SJ_KM_DM='A0'";

            // qykms is cleared here, on the worker, and rebuilt as a flat list; the completion
            // handler later replaces it with the filtered, sorted list.
            qykms.Clear();
            foreach (DataRowView row in dv)
            {
                Kmdy_Qykm kmModel = new Kmdy_Qykm();
                kmModel.IsSelected = false;
                kmModel.FontColor = row["FontColor"].ToString();
                kmModel.Kmdm = row["KM_DM"].ToString();
                kmModel.Kmmc = row["KM_MC"].ToString();
                kmModel.Sjkmdm = row["SJ_KM_DM"].ToString();
                kmModel.Kmlb = row["KMLB"].ToString();
                kmModel.XtkmDm = row["XTKM_DM"].ToString();
                kmModel.Sfdy = row["SFDY"].ToString();
                kmModel.BGColor = row["Color"].ToString();
                double opacity;
                // An unreadable Opacity gives the same plain look as in BuildQykmData: opacity 1
                // and a Transparent background.
                if (!double.TryParse(row["Opacity"].ToString(), out opacity))
                {
                    opacity = 1;
                    kmModel.BGColor = "Transparent";
                }
                kmModel.Opacity = opacity;
                int kmjc;
                if (int.TryParse(row["KMJC"].ToString(), out kmjc))
                {
                    kmModel.Kmjc = kmjc;
                }
                else
                {
                    kmModel.Kmjc = 0;
                }
                if (_enterpriseSubjectLevel < kmModel.Kmjc)
                {
                    _enterpriseSubjectLevel = kmModel.Kmjc;
                }
                decimal qcje = 0;
                decimal bqjf = 0;
                decimal bqdf = 0;
                decimal qmje = 0;
                kmModel.CZ = row["CZ"].ToString();
                decimal.TryParse(row["QCJE"].ToString(), out qcje);
                kmModel.Qcje = qcje;
                decimal.TryParse(row["JFJE"].ToString(), out bqjf);
                kmModel.Bqjf = bqjf;
                decimal.TryParse(row["DFJE"].ToString(), out bqdf);
                kmModel.Bqdf = bqdf;
                decimal.TryParse(row["QMJE"].ToString(), out qmje);
                kmModel.Qmje = qmje;
                // A root's SFLZ is set from its own amounts before its children are built, so a
                // child with an amount can still clear it.
                if (kmModel.Qcje == 0 && kmModel.Bqjf == 0 && kmModel.Bqdf == 0 && kmModel.Qmje == 0)
                {
                    kmModel.SFLZ = true;
                }
                else
                {
                    kmModel.SFLZ = false;
                }

                // Table.Select searches the whole table regardless of the view's current filter.
                // When children exist, ZjSfqbdy starts true and BuildQykmData may clear it;
                // otherwise the flag is the root's own pairing state.
                if (dv.Table.Select("SJ_KM_DM='" + kmModel.Kmdm + "'").Length > 0)
                {
                    kmModel.ZjSfqbdy = true;

                    BuildQykmData(kmModel, dv);
                }
                else
                {
                    kmModel.ZjSfqbdy = string.IsNullOrEmpty(kmModel.Sfdy) ? false : true;
                }


                qykms.Add(kmModel);
            }
        }
    }

}
