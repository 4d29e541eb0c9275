/*
 * Represents one supplementary voucher line for binding: year, period, date, voucher type and
 * number fields, a summary, an account code and name, an amount, auxiliary category and item ids,
 * a list of auxiliary items and a selection flag. Most properties share one setter pattern: store
 * only when the value differs, raise a change notification named after the property, then have the
 * inherited Validator re-check it. The constructor first creates an empty auxiliary item
 * collection and then registers required rules for Pzh, KmDm and Pzzl. Id, YFzxm, YPeriod, FzflMc
 * and FzxmMc are plain auto-properties that raise no notification.
 */
using CALRIDEX.PRIRORIO.Core.Domain;
using MvvmValidation;
using System;
using System.Collections.ObjectModel;
using System.Linq.Expressions;
using System.Windows.Threading;

namespace CALRIDEX.PRIVELIX.Application.Entity.Sjzl
{
    /// <summary>
    /// 补充第三方科目凭证
    /// </summary>
    public class Bcpz : CALRIDEX.PRIRORIO.Core.Domain.Entity
    {
        public Bcpz() {
            // Starting with an empty collection means callers can add items without a null check.
            // The collection can still be replaced, or set to null, through the FzxmList setter.
            this.fzxmList = new ObservableCollection<Fzxm>();
            this.ConfigureValidationRules();
        }

        /// <summary>
        /// This is a plain auto-property, so setting Id raises no change notification and triggers
        /// no validation.
        /// </summary>
        public string Id { get; set; }

        private string nd;

        /// <summary>
        /// 年度,必须为4位数
        /// </summary>
        public string Nd
        {
            get { return this.nd; }
            set
            {
                // String comparison is ordinal, so a value that differs only in case or by a
                // trailing space counts as a change and is re-validated.
                if (this.nd != value)
                {
                    this.nd = value;
                    this.RaisePropertyChanged("Nd");
                    this.Validator.Validate(() => this.Nd);
                }
            }
        }

        private string kjqj;

        /// <summary>
        /// 会计期间
        /// </summary>
        public string Kjqj
        {
            get { return this.kjqj; }
            set
            {
                if (this.kjqj != value)
                {
                    this.kjqj = value;
                    this.RaisePropertyChanged("Kjqj");
                    this.Validator.Validate(() => this.Kjqj);
                }
            }
        }

        private string pzfsrq;

        /// <summary>
        /// 凭证发生日期
        /// </summary>
        public string Pzfsrq
        {
            get { return this.pzfsrq; }
            set
            {
                if (this.pzfsrq != value)
                {
                    this.pzfsrq = value;
                    this.RaisePropertyChanged("Pzfsrq");
                    this.Validator.Validate(() => this.Pzfsrq);
                }
            }
        }

        private string pzzl;

        /// <summary>
        /// 凭证种类
        /// </summary>
        public string Pzzl
        {
            get { return this.pzzl; }
            set
            {
                if (this.pzzl != value)
                {
                    this.pzzl = value;
                    this.RaisePropertyChanged("Pzzl");
                    this.Validator.Validate(() => this.Pzzl);
                }
            }
        }

        private string pzz;

        /// <summary>
        /// 凭证字
        /// </summary>
        public string Pzz
        {
            get { return this.pzz; }
            set
            {
                if (this.pzz != value)
                {
                    this.pzz = value;
                    this.RaisePropertyChanged("Pzz");
                    this.Validator.Validate(() => this.Pzz);
                }
            }
        }

        private string pzh;

        /// <summary>
        /// 凭证号
        /// </summary>
        public string Pzh
        {
            get { return this.pzh; }
            set
            {
                if (this.pzh != value)
                {
                    this.pzh = value;
                    this.RaisePropertyChanged("Pzh");
                    // Pzh has a required rule, so setting it to null makes this call report it as
                    // missing.
                    this.Validator.Validate(() => this.Pzh);
                }
            }
        }

        private string zy;

        /// <summary>
        /// 摘要
        /// </summary>
        public string Zy
        {
            get { return this.zy; }
            set
            {
                if (this.zy != value)
                {
                    this.zy = value;
                    this.RaisePropertyChanged("Zy");
                    this.Validator.Validate(() => this.Zy);
                }
            }
        }

        private string kmdm;

        /// <summary>
        /// 科目代码
        /// </summary>
        public string KmDm
        {
            get { return this.kmdm; }
            set
            {
                if (this.kmdm != value)
                {
                    this.kmdm = value;
                    this.RaisePropertyChanged("KmDm");
                    // KmDm carries a required rule, so this call flags a null account code.
                    this.Validator.Validate(() => this.KmDm);
                }
            }
        }
        private string kmmc;

        /// <summary>
        /// 科目名称
        /// </summary>
        public string Kmmc
        {
            get { return this.kmmc; }
            set
            {
                if (this.kmmc != value)
                {
                    this.kmmc = value;
                    this.RaisePropertyChanged("Kmmc");
                    this.Validator.Validate(() => this.Kmmc);
                }
            }
        }

        private decimal je;

        /// <summary>
        /// 借方金额
        /// </summary>
        public decimal Je
        {
            get { return this.je; }
            set
            {
                // Je is a non-nullable decimal that starts at zero. Value equality means 5m and
                // 5.00m compare equal, so assigning one over the other is not re-stored.
                if (this.je != value)
                {
                    this.je = value;
                    this.RaisePropertyChanged("Je");
                    this.Validator.Validate(() => this.Je);
                }
            }
        }

        private string fzflId;
        /// <summary>
        /// Fzfl.FzflMc,Fzfl.FzxmDm
        /// </summary>
        public string FzflId
        {
            get { return this.fzflId; }
            set
            {
                if (this.fzflId != value)
                {
                    this.fzflId = value;
                    this.RaisePropertyChanged("FzflId");
                    this.Validator.Validate(() => this.FzflId);
                }
            }
        }

        private string fzxmId;
        /// <summary>
        /// Fzxm.FzxmDm
        /// </summary>
        public string FzxmId
        {
            get { return this.fzxmId; }
            set
            {
                if (this.fzxmId != value)
                {
                    this.fzxmId = value;
                    this.RaisePropertyChanged("FzxmId");
                    this.Validator.Validate(() => this.FzxmId);
                }
            }
        }
        /// <summary>
        /// YFzxm and YPeriod are plain auto-properties with no notification and no validation.
        /// </summary>
        public string YFzxm { get; set; }
        public string YPeriod { get; set; }

        private ObservableCollection<Fzxm> fzxmList;
        public ObservableCollection<Fzxm> FzxmList
        {
            get { return this.fzxmList; }
            set
            {
                // This comparison is by reference, so assigning the same collection instance does
                // nothing. Adding or removing items inside the collection never goes through this
                // setter; those changes raise only the collection's own CollectionChanged event,
                // not an FzxmList notification.
                if (this.fzxmList != value)
                {
                    this.fzxmList = value;
                    this.RaisePropertyChanged("FzxmList");
                    this.Validator.Validate(() => this.FzxmList);
                }
            }
        }

        private bool isSelected;
        public bool IsSelected
        {
            get { return this.isSelected; }
            set
            {
                // Assigning the same bool value again raises nothing.
                if (this.isSelected != value)
                {
                    this.isSelected = value;
                    this.RaisePropertyChanged("IsSelected");
                    this.Validator.Validate(() => this.IsSelected);
                }
            }
        }

        public String FzflMc { get; set; }
        public String FzxmMc { get; set; }

        private void ConfigureValidationRules()
        {
            // The three required rules registered here are the only rules this class adds. Each
            // rule has its own message, which is reported when its value is missing.
            this.Validator.AddRequiredRule(() => this.Pzh, "凭证号不能为空");
            this.Validator.AddRequiredRule(() => this.KmDm, "科目名称不能为空");
            this.Validator.AddRequiredRule(() => this.Pzzl, "科目方向不能为空");
        }
    }
}
