/*
 * Models one account row in the profit-and-loss carry-forward grid, where per-column year totals
 * and debit and credit adjustments combine into a carry-forward amount. Setting an amount runs
 * SetAmountOffset, which applies the sign rule for the row's category and, for a level-2 row,
 * rolls all siblings' figures up into their parent found in the shared All collection. Per-column
 * totals live in OrgTotals and are exposed to binding as dynamic members COL0, COL1 and so on
 * after a dynamic set of COL. Validation runs through an MvvmValidation helper surfaced via
 * IDataErrorInfo, and result changes re-raise PropertyChanged so the view refreshes its error
 * display.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Dynamic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using MvvmValidation;

namespace CALRIDEX.PRIVELIX.Application.Entity.Zwtz
{
    /// <summary>  
    /// 结转损益科目数据模板
    /// </summary>  
    public class OffsetSummaryInfo : DynamicObject, IDataErrorInfo, INotifyPropertyChanged, IValidatable
    {
        /// <summary>
        /// 等级
        /// </summary>
        public int Level { get; set; }
        /// <summary>
        /// 是否只读
        /// </summary>
        public bool IsReadOnly { get; set; }
        /// <summary>
        /// 金额方向0/1 debit/crebit  
        /// </summary>
        public string AmountDirection { get; set; }
        /// <summary>
        /// 类型0:资产1:负债2:所有者权益3:成本4:收入5:费用6:其它
        /// </summary>
        public string Category { get; set; }
        /// <summary>
        /// 科目编号
        /// </summary>
        public string Number { get; set; }
        /// <summary>
        /// 上级科目编号
        /// </summary>
        public string ParentNumber { get; set; }
        /// <summary>
        /// 科目名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Changes only when a different value arrives, so recomputing an unchanged offset raises
        /// no event.
        /// </summary>
        private double amountOffset;
        /// <summary>
        /// 结转额
        /// </summary>
        public double AmountOffset
        {
            get { return amountOffset; }
            set
            {
                if (value != amountOffset)
                {
                    amountOffset = value;
                    RaisePropertyChanged("AmountOffset");
                }
            }
        }
        private string amountOffsetDebtorStr;
        /// <summary>
        /// 结转发生额（借方）
        /// </summary>
        public string AmountOffsetDebtorStr
        {
            get { return amountOffsetDebtorStr; }
            set
            {
                if (value != amountOffsetDebtorStr)
                {
                    // Blank input means zero; text that fails to parse returns at once, leaving
                    // every field as it was and raising nothing, so the stored text stays the
                    // previous value.
                    if (string.IsNullOrWhiteSpace(value))
                        amountOffsetDebtor = 0;
                    else
                    {
                        double temp;
                        if (!double.TryParse(value, out temp))
                            return;
                        else
                            amountOffsetDebtor = temp;
                    }
                    // The parsed number went straight to the field, bypassing the
                    // AmountOffsetDebtor setter, so no AmountOffsetDebtor notification fires; the
                    // offset is recomputed here instead.
                    SetAmountOffset();
                    // Normalizes the stored text to two decimals with group separators, or empty
                    // for zero: typing 1234.5 stores 1234.5 and shows 1,234.50 in the current
                    // culture's format.
                    amountOffsetDebtorStr = amountOffsetDebtor == 0 ? "" : string.Format("{0:n2}", amountOffsetDebtor);
                    RaisePropertyChanged("AmountOffsetDebtorStr");
                }
            }
        }

        private double amountOffsetDebtor;
        /// <summary>
        /// 结转发生额（借方）
        /// </summary>
        public double AmountOffsetDebtor
        {
            get { return amountOffsetDebtor; }
            set
            {
                // Unlike the text setter this always notifies and recomputes, even for an
                // unchanged value, and leaves AmountOffsetDebtorStr untouched.
                amountOffsetDebtor = value;
                RaisePropertyChanged("AmountOffsetDebtor");
                SetAmountOffset();
            }
        }
        private string amountOffsetCreditorStr;
        /// <summary>
        /// 结转发生额（贷方）
        /// </summary>
        public string AmountOffsetCreditorStr
        {
            get { return amountOffsetCreditorStr; }
            set
            {
                if (value != amountOffsetCreditorStr)
                {
                    if (string.IsNullOrWhiteSpace(value))
                        amountOffsetCreditor = 0;
                    else
                    {
                        double temp;
                        if (!double.TryParse(value, out temp))
                            return;
                        else
                            amountOffsetCreditor = temp;
                    }
                    SetAmountOffset();
                    amountOffsetCreditorStr = amountOffsetCreditor == 0 ? "" : string.Format("{0:n2}", amountOffsetCreditor);
                    RaisePropertyChanged("AmountOffsetCreditorStr");
                }
            }
        }

        private double amountOffsetCreditor;
        /// <summary>
        /// 结转发生额（贷方）
        /// </summary>
        public double AmountOffsetCreditor
        {
            get { return amountOffsetCreditor; }
            set
            {
                amountOffsetCreditor = value;
                RaisePropertyChanged("AmountOffsetCreditor");
                SetAmountOffset();
            }
        }

        private double amountTotal;
        /// <summary>
        /// 发生额总计
        /// </summary>
        public double AmountTotal
        {
            get { return amountTotal; }
            set
            {
                // The equality check means a COL sum or parent roll-up that yields the same total
                // does not recompute the offset.
                if (value != amountTotal)
                {
                    amountTotal = value;
                    RaisePropertyChanged("AmountTotal");
                    SetAmountOffset();
                }
            }
        }
        /// <summary>
        /// 本年累计发生额
        /// </summary>
        public List<double> OrgTotals { get; set; }


        #region 设置结转额
        /// <summary>
        /// All must be assigned before an amount setter runs on a level-1 or level-2 row, since
        /// both paths below read it.
        /// </summary>
        private void SetAmountOffset()
        {
            //调整分录的时候先不计算主营业务收入的合计，等下级科目都修改完成了，算上级的主营业务收入科目
            if (Level == 1 && All.Any(y => y.ParentNumber == this.Number))
                return;

            #region 根据账簿方向，计算结转额
            // A level-1 row with children has already returned above, so its figures come only
            // from the level-2 roll-up below. Categories 1, 4 and 6 add debit and subtract credit;
            // 2, 3 and 5 do the reverse; 0 or any other code leaves AmountOffset unchanged.
            // Example: category 4, total 1000, debit 200, credit 50 gives 1000 + 200 - 50 = 1150.
            if (this.Category == "1" || this.Category == "6" || this.Category == "4")//类型0:资产1:负债2:所有者权益3:成本4:收入5:费用6:其它
            {
                this.AmountOffset = this.AmountTotal + this.AmountOffsetDebtor - this.AmountOffsetCreditor;

            }
            else if (this.Category == "2" || this.Category == "3" || this.Category == "5")
            {
                this.AmountOffset = this.AmountTotal + this.AmountOffsetCreditor - this.AmountOffsetDebtor;
            }
            #endregion

            //计算上级科目的合计
            if (Level == 2)
            {
                // SingleOrDefault throws if more than one row in All carries the parent number; a
                // missing parent just skips the roll-up.
                OffsetSummaryInfo model = All.SingleOrDefault(x => x.Number == this.ParentNumber);

                if (model != null)
                {
                    var subs = All.Where(x => x.ParentNumber == model.Number);
                    // Assigning through the parent's setters re-enters its SetAmountOffset, which
                    // returns at once because the parent is level 1 with children. The text
                    // setters receive plain sums and parse them back.
                    model.AmountOffset = subs.Select(x => x.AmountOffset).Sum();
                    model.AmountOffsetCreditorStr = subs.Select(x => x.amountOffsetCreditor).Sum().ToString();
                    model.AmountOffsetDebtorStr = subs.Select(x => x.AmountOffsetDebtor).Sum().ToString();
                    model.AmountTotal = subs.Select(x => x.AmountTotal).Sum();
                    // Each sibling's OrgTotals must have at least as many entries as the parent's,
                    // or the indexer throws.
                    var count = model.OrgTotals.Count;
                    for (int i = 0; i < count; i++)
                    {
                        model.OrgTotals[i] = subs.Select(x => x.OrgTotals[i]).Sum();
                    }
                }
            }
        }
        #endregion

        #region 动态设置 “本年累计发生数” 列
        /// <summary>
        /// Only a dynamic set of COL does anything: the assigned value is ignored, each OrgTotals
        /// entry is copied to COL0, COL1 and so on, and their sum becomes AmountTotal. Example:
        /// OrgTotals of 100 and 250 give COL0 = 100, COL1 = 250 and AmountTotal = 350. Any other
        /// name is accepted with true but stored nowhere.
        /// </summary>
        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            if (binder.Name == "COL")
            {
                double sum = 0;
                for (int i = 0; i < OrgTotals.Count; i++)
                {
                    if (!Properties.Keys.Contains(binder.Name + i))
                    {
                        Properties.Add(binder.Name + i, OrgTotals[i]);
                    }
                    else
                    {
                        Properties[binder.Name + i] = OrgTotals[i];
                    }
                    sum += OrgTotals[i];
                }
                AmountTotal = sum;
            }
            return true;
        }

        //这对于WPF绑定到属性来说是很重要的
        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            // A name never stored, such as a COL index past the last one set, returns false so the
            // dynamic read fails.
            return Properties.TryGetValue(binder.Name, out result);
        }
        #endregion

        /// <summary>
        /// Backing store for dynamic columns; keys are added on the first COL set and overwritten
        /// afterwards, and entries are never removed when OrgTotals shrinks.
        /// </summary>
        Dictionary<string, object> Properties = new Dictionary<string, object>();


        #region 验证

        /// <summary>
        /// The adapter and the notification hook both wrap Validator, so it must exist first.
        /// OrgTotals starts empty, so a COL set before it is filled gives a sum of 0.
        /// </summary>
        public OffsetSummaryInfo()
        {
            this.Validator = new ValidationHelper();
            this.dataErrorInfoAdapter = new DataErrorInfoAdapter(Validator);
            HookUpValidationNotification();
            OrgTotals = new List<double>();
            ConfigureValidationRules();

        }

        /// <summary>
        /// Shared list of all rows in the grid, set from outside; it is how a row finds its parent
        /// and siblings.
        /// </summary>
        public ObservableCollection<OffsetSummaryInfo> All;
        private DataErrorInfoAdapter dataErrorInfoAdapter;

        protected ValidationHelper Validator { get; private set; }

        public string this[string columnName]
        {
            get { return dataErrorInfoAdapter[columnName]; }
        }

        public string Error
        {
            get { return dataErrorInfoAdapter.Error; }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Explicit implementation that runs every rule asynchronously; ValidateAll below is the
        /// synchronous counterpart.
        /// </summary>
        Task<ValidationResult> IValidatable.Validate()
        {
            return this.Validator.ValidateAllAsync();
        }


        protected virtual void RaisePropertyChanged(string propertyName)
        {
            // Copying the handler to a local means a listener unsubscribing between the check and
            // the call cannot cause a null invocation.
            var handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private void ConfigureValidationRules()
        {
            // Only the debit text has a rule: non-blank text that double.TryParse rejects is an
            // error.
            this.Validator.AddRule(() => this.AmountOffsetDebtorStr,
                () =>
                {
                    MvvmValidation.RuleResult result = new MvvmValidation.RuleResult();

                    #region  验证（判断输入值是否符合设定的规则）
                    double out1;
                    if (!string.IsNullOrWhiteSpace(amountOffsetDebtorStr) && !double.TryParse(amountOffsetDebtorStr, out out1))
                    {
                        result.AddError("不能为字符类型！");
                    }
                    #endregion
                    return result;
                });
        }

        public ValidationResult ValidateAll()
        {
            return this.Validator.ValidateAll();
        }

        public void ResetValidationState()
        {
            this.Validator.Reset();
        }


        public ValidationResult GetValidationResult(Expression<Func<object>> propertyExpression)
        {
            return this.Validator.GetResult(propertyExpression);
        }

        private void HookUpValidationNotification()
        {
            // When a rule's result changes, PropertyChanged is raised for the target property so
            // the view queries the indexer again and updates its error display; a target that is
            // not a non-empty string is ignored.
            this.Validator.ResultChanged += delegate(object o, ValidationResultChangedEventArgs e)
            {
                string propertyName = e.Target as string;
                if (!string.IsNullOrEmpty(propertyName))
                {
                    RaisePropertyChanged(propertyName);
                }
            };
        }
        #endregion
    }
}
