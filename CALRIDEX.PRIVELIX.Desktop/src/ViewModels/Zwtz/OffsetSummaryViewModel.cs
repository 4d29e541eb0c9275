/*
 * Backs an offset summary screen that lists standard subjects with one amount column per
 * enterprise. Loading runs on a BackgroundWorker: the worker fetches enterprises, one shared
 * offset summary list and per-enterprise subject summaries. The completion handler then builds
 * SubjectList from the standard subjects, filtered by LevelSelected and IsNonZero. It fills in
 * offset debit and credit text and each enterprise's total, then adds grid columns. Search repeats
 * this load. Save sends a copy of SubjectList to OffsetSummaryMgr and shows the outcome in a
 * dialog.
 */
using CALRIDEX.PRIRORIO.Core;
using CALRIDEX.PRIRORIO.WPF.Controls;
using CALRIDEX.PRIRORIO.WPF.MVVM;
using CALRIDEX.PRIVELIX.Application.BLL.Sjtb;
using CALRIDEX.PRIVELIX.Application.BLL.Zwtz;
using CALRIDEX.PRIVELIX.Application.Entity.Sjzl;
using CALRIDEX.PRIVELIX.Application.Entity.Zwtz;
using Microsoft.Practices.Prism.Commands;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;

namespace CALRIDEX.PRIVELIX.Desktop.ViewModels.Zwtz
{
    public class OffsetSummaryViewModel : ViewModelBase
    {
        private ICommand saveCommand;
        private ICommand searchCommand;

        public List<string> LevelList
        {
            get;
            set;
        }
        /// <summary>
        /// Parsed as an integer when the list is built; "" fails to parse and gives level 0, which
        /// means no level filter.
        /// </summary>
        public string LevelSelected
        {
            get;
            set;
        }

        /// <summary>
        /// When true, rows whose offset, total and every enterprise amount are all zero are removed
        /// after loading.
        /// </summary>
        public bool IsNonZero
        {
            get;
            set;
        }
        /// <summary>
        /// Created on first read and reused afterwards, so bindings always get the same command
        /// instance.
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

        public ICommand SearchCommand
        {
            get
            {
                if (searchCommand == null)
                {
                    searchCommand = new DelegateCommand(Search);
                }
                return searchCommand;
            }
        }

        public ObservableCollection<OffsetSummaryInfo> SubjectList
        {
            get;
            set;
        }

        /// <summary>
        /// The grid that receives the per-enterprise columns; nothing here assigns it, and
        /// AddColumns does nothing while it is null.
        /// </summary>
        public CALRIDEX.PRIRORIO.WPF.Controls.NSDataGrid _grid;
        /// <summary>
        /// Filled by the load worker; its order fixes both the OrgTotals index and the COL column
        /// index of each enterprise.
        /// </summary>
        private List<EnterpriseInfo> _companylist = new List<EnterpriseInfo>();
        /// <summary>
        /// Applied as ElementStyle to every enterprise column.
        /// </summary>
        public System.Windows.Style _cell;

        public OffsetSummaryViewModel()
        {
            SubjectList = new ObservableCollection<OffsetSummaryInfo>();
            LevelList = new List<string>()
            {
                "","1","2"
            };
            LevelSelected = "";
            IsNonZero = false;
        }

        public override void Init()
        {
            base.Init();

            InitializeList();

        }

        /// <summary>
        /// The progress bar is raised first and closed at the end of the completion handler, or in
        /// the catch there if the worker failed.
        /// </summary>
        private void InitializeList()
        {
            ShowProgressBarRequest.Raise(null);

            BackgroundWorker backgroundWorker = new BackgroundWorker();

            backgroundWorker.DoWork += (sender, e) =>
            {
                // Runs before any data is read, inside the worker.
                SjtbMgr.Tbsj("OFFSET");
                _companylist = OffsetSummaryMgr.GetOtherEnterpises();

                // Fetched once and handed to every enterprise entity, so all ServerList references
                // point at the same list.
                List<OffsetSummaryInfo> listSummaryTotal = OffsetSummaryMgr.GetOffsetSummaries("");
                List<CombineEntity> listCombineEntity = new List<CombineEntity>();
                CombineEntity entity;
                foreach (EnterpriseInfo item in _companylist)
                {
                    entity = new CombineEntity();
                    entity.Company = item;
                    entity.ServerList = listSummaryTotal;
                    // One client list per enterprise, in _companylist order; that order later
                    // becomes index n in OrgTotals.
                    entity.ClientList = OffsetSummaryMgr.GetSubjectSummaries(item.NumberProject);
                    listCombineEntity.Add(entity);
                }
                e.Result = listCombineEntity;
            };

            backgroundWorker.RunWorkerCompleted += (sender, e) =>
            {
                SubjectList.Clear();
                List<CombineEntity> listCombine = new List<CombineEntity>();
                try
                {
                    // Reading Result rethrows an error raised in DoWork, so the catch closes the
                    // progress bar before the exception propagates.
                    listCombine = e.Result as List<CombineEntity>;
                }
                catch (Exception ex)
                {

                    CloseProgressBarRequest.Raise(null);

                    throw ex;
                }

                List<SubjectInfo> listStandardSubject = OffsetSummaryMgr.LoadStandardSubjects();

                // Each row gets one OrgTotals slot per enterprise. For example, 3 enterprises give
                // OrgTotals [0,0,0].
                int companyLen = listCombine.Count;

                int level = 0;
                int.TryParse(LevelSelected, out level);

                foreach (SubjectInfo item in listStandardSubject)
                {
                    // Level 0 subjects and the listed subject numbers are never shown.
                    if (item.Level == 0) continue;

                    if (item.Number == "3001" || item.Number == "3002" || item.Number == "3101" || item.Number == "3201" || item.Number == "3202") continue;

                    // For example, LevelSelected "2" keeps only level 2 subjects, while "" or "0"
                    // keeps every level.
                    if (level == 0 || level == item.Level)
                    {
                        // Typed as dynamic so OrgTotals and COL are resolved at run time.
                        dynamic target = new OffsetSummaryInfo()
                        {
                            Name = item.Name,
                            Number = item.Number,
                            AmountDirection = item.State,
                            Category = item.Category,
                            ParentNumber = item.ParentNumber,
                            Level = item.Level,
                            All = SubjectList
                        };
                        for (int i = 0; i < companyLen; i++)
                        {
                            target.OrgTotals.Add(0);
                        }
                        target.COL = "";
                        SubjectList.Add(target);
                    }
                }
                // A level 1 subject becomes read-only only when some loaded row names it as
                // parent. With the level filter set to 1, no children are loaded, so none are
                // locked.
                List<OffsetSummaryInfo> listlevel1 = SubjectList.Where(x => x.Level == 1 && SubjectList.Any(y => y.ParentNumber == x.Number)).ToList();
                listlevel1.ForEach(x => x.IsReadOnly = true);

                // Every entity shares the same ServerList, so only the first is read and the loop
                // breaks. With no enterprises, no offset amounts are set.
                foreach (CombineEntity entity in listCombine)
                {
                    foreach (OffsetSummaryInfo item in entity.ServerList)
                    {
                        OffsetSummaryInfo offsetSummaryTarget = SubjectList.SingleOrDefault(x => x.Number == item.Number);
                        OffsetSummaryInfo offsetSummaryEntity = entity.ServerList.SingleOrDefault(x => x.Number == item.Number);

                        if (offsetSummaryTarget != null && offsetSummaryEntity != null)
                        {
                            // A zero amount is shown as an empty string rather than "0".
                            offsetSummaryTarget.AmountOffsetDebtorStr = offsetSummaryEntity.AmountOffsetDebtor == 0 ? "" : offsetSummaryEntity.AmountOffsetDebtor.ToString();
                            offsetSummaryTarget.AmountOffsetCreditorStr = offsetSummaryEntity.AmountOffsetCreditor == 0 ? "" : offsetSummaryEntity.AmountOffsetCreditor.ToString();
                        }
                    }
                    break;
                }

                // n follows the enterprise order of listCombine, matching the OrgTotals slots
                // created above.
                int n = 0;
                foreach (CombineEntity entity in listCombine)
                {
                    foreach (SubjectSummaryInfo item in entity.ClientList)
                    {
                        dynamic offsetSummaryTarget = SubjectList.SingleOrDefault(x => x.Number == item.Number);
                        if (!(offsetSummaryTarget == null))
                        {
                            // Category "1" takes AmountEnding and "2" takes DataNonChecked. Any
                            // other category leaves the slot at 0.
                            if (item.Category == "1")
                            {
                                offsetSummaryTarget.OrgTotals[n] = item.AmountEnding;
                            }
                            else if (item.Category == "2")
                            {
                                offsetSummaryTarget.OrgTotals[n] = item.DataNonChecked;
                            }
                            offsetSummaryTarget.COL = "";
                        }
                    }
                    n++;
                }

                if (IsNonZero)
                {
                    // Rows where every amount is zero are collected first and removed afterwards,
                    // so SubjectList is not changed while Where is still enumerating it.
                    List<OffsetSummaryInfo> listNotZero = SubjectList.Where(x => x.AmountOffset == 0 && x.AmountOffsetCreditor == 0 && x.AmountOffsetDebtor == 0 && x.AmountTotal == 0 && x.OrgTotals.All(y => y == 0)).ToList();
                    listNotZero.ForEach(x => SubjectList.Remove(x));
                }
                // Needs _companylist, which the worker has already filled at this point.
                AddColumns();
                listCombine.Clear();


                CloseProgressBarRequest.Raise(null);
            };
            backgroundWorker.RunWorkerAsync();
            
        }

        private void Search()
        {
            InitializeList();
        }
        private void Save()
        {
            ShowProgressBarRequest.Raise(null);

            BackgroundWorker backgroundWorker = new BackgroundWorker();
            backgroundWorker.DoWork += (sender, e) =>
            {
                // Sends a snapshot list of the current rows. The result is expected to be a
                // ReturnValue.
                e.Result = OffsetSummaryMgr.SaveSummaryList(SubjectList.ToList());
            };

            backgroundWorker.RunWorkerCompleted += (sender, e) =>
            {
                // A worker exception is reported by its message, and the result is not read.
                if (e.Error != null)
                {
                    CloseProgressBarRequest.Raise(null);

                    ShowDialogRequest.Raise(new MessageBoxNotification()
                    {
                        Content = e.Error.Message,
                        ParentWindow = Window,
                    });
                    return;
                }

                ReturnValue ret = e.Result as ReturnValue;

                // In both branches the progress bar is closed before the dialog opens. A failure
                // shows Message followed by MessageCode.
                if (ret.Success == true)
                {
                    CloseProgressBarRequest.Raise(null);

                    ShowDialogRequest.Raise(new MessageBoxNotification()
                    {
                        Content = "保存成功",
                        ParentWindow = Window,
                    });
                }
                else
                {

                    CloseProgressBarRequest.Raise(null);

                    ShowDialogRequest.Raise(new MessageBoxNotification()
                    {
                        Content = ret.Message + ret.MessageCode,
                        ParentWindow = Window,
                    });
                }

            };
            backgroundWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Adds one read-only column per enterprise, with the company name as header. Each column
        /// is bound to "COL" plus its index and formatted as n2.
        /// </summary>
        public void AddColumns()
        {
            if (_grid == null) return;

            int i = 0;

            foreach (EnterpriseInfo item in _companylist)
            {
                System.Windows.Data.Binding binding = new System.Windows.Data.Binding("COL" + i);
                binding.StringFormat = "n2";
                DataGridTextColumn dataGridTextColumn = new DataGridTextColumn()
                {
                    Header = item.CompanyName,
                    Binding = binding,
                    IsReadOnly = true,
                    ElementStyle = _cell
                };


                // A column is added only if none has SortMemberPath equal to this path. For
                // example, a second Search with two enterprises finds COL0 and COL1 and adds
                // nothing.
                if (!_grid.Columns.Any(x => x.SortMemberPath == "COL" + i)) _grid.Columns.Add(dataGridTextColumn);
                i++;
            }


        }
    }
}
