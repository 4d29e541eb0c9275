/*
 * Models one voucher-adjustment row whose setters store the value, raise a change notification and
 * then ask the inherited Validator to check that property. The constructor registers the
 * required-field rules, so every later assignment, including one from an object initializer, is
 * checked against them. Sfcyjs and Sfzdjz only notify and are never validated.
 */
using MvvmValidation;

namespace CALRIDEX.PRIVELIX.Application.Entity.Zwtz
{
    /// <summary>
    /// 本类主要对应表PZTZ
    /// 功能：主要是凭证调整
    /// </summary>
    public class Pztz : CALRIDEX.PRIRORIO.Core.Domain.Entity
    {
        private bool isSelected;

        /// <summary>
        /// 是否选择
        /// </summary>
        public bool IsSelected
        {
            get { return isSelected; }
            // The field is assigned before Validate so the lambda reads the new value; reversing
            // the order would check the previous value instead.
            set { isSelected = value; RaisePropertyChanged("IsSelected"); Validator.Validate(() => IsSelected); }
        }

        private string xh;
        /// <summary>
        /// 序号
        /// </summary>
        public string Xh
        {
            get { return xh; }
            set
            {
                xh = value;
                RaisePropertyChanged("Xh");
                // This setter follows the same store, notify, validate order as every validated
                // setter here; only properties given a rule in ConfigureValidationRules can
                // produce an error.
                this.Validator.Validate(() => Xh);
            }
        }

        private string pzfsrq;
        /// <summary>
        /// 凭证发生日期
        /// </summary>
        public string Pzfsrq
        {
            get { return pzfsrq; }
            set
            {
                pzfsrq = value;
                RaisePropertyChanged("Pzfsrq");
                this.Validator.Validate(() => Pzfsrq);
            }
        }

        private string pzz;
        /// <summary>
        /// 凭证字
        /// </summary>
        public string Pzz
        {
            get { return pzz; }
            set
            {
                pzz = value;
                RaisePropertyChanged("Pzz");
                this.Validator.Validate(() => Pzz);
            }
        }

        private string pzh;
        /// <summary>
        /// 凭证号
        /// </summary>
        public string Pzh
        {
            get { return pzh; }
            set
            {
                pzh = value;
                RaisePropertyChanged("Pzh");
                this.Validator.Validate(() => Pzh);
            }
        }

        private string zy;
        /// <summary>
        /// 摘要
        /// </summary>
        public string Zy
        {
            get { return zy; }
            set
            {
                zy = value;
                RaisePropertyChanged("Zy");
                this.Validator.Validate(() => Zy);
            }
        }

        private string kmDm;
        /// <summary>
        /// 科目代码
        /// </summary>
        public string KmDm
        {
            get { return kmDm; }
            set
            {
                kmDm = value;
                RaisePropertyChanged("KmDm");
                // KmDm has a required rule, so setting it to an empty value makes the validator
                // report that rule's message for this property.
                this.Validator.Validate(() => KmDm);
            }
        }

        private string kmMc;
        /// <summary>
        /// 科目名称
        /// </summary>
        public string KmMc
        {
            get { return kmMc; }
            set
            {
                kmMc = value;
                RaisePropertyChanged("KmMc");
                this.Validator.Validate(() => KmMc);
            }
        }

        private string kmxz;
        /// <summary>
        /// 科目性质
        /// </summary>
        public string Kmxz
        {
            get { return kmxz; }
            set
            {
                kmxz = value;
                RaisePropertyChanged("Kmxz");
                // Kmxz is the other required property; its error text is the one registered for it
                // in ConfigureValidationRules.
                this.Validator.Validate(() => Kmxz);
            }
        }

        private decimal je;
        /// <summary>
        /// 金额
        /// </summary>
        public decimal Je { get { return je; } set { je = value; RaisePropertyChanged("Je"); this.Validator.Validate(() => Je); } }

        private string yybm;
        /// <summary>
        /// 数据年月标识，如为-1调整，则为A,B
        /// </summary>
        public string Yybm { get { return yybm; } set { yybm = value; RaisePropertyChanged("Yybm"); this.Validator.Validate(() => Yybm); } }


        private string sfcyjs;
        /// <summary>
        /// 是否参与结算
        /// </summary>
        public string Sfcyjs
        {
            get { return sfcyjs; }
            // Unlike the fields above, this setter does not call Validate, so changes here never
            // refresh validation results.
            set { sfcyjs = value; RaisePropertyChanged("Sfcyjs"); }
        }

        private string sfzdjz;
        /// <summary>
        /// 是否轧对借贷
        /// </summary>
        public string Sfzdjz
        {
            get { return sfzdjz; }
            set { sfzdjz = value; RaisePropertyChanged("Sfzdjz"); }
        }


        /// <summary>
        /// 构造函数
        /// </summary>
        public Pztz()
        {
            // Rules must exist before any property is validated; because setters validate at once,
            // registering them here puts them ahead of every assignment, object initializers
            // included.
            ConfigureValidationRules();
        }
        
        /// <summary>
        /// 配置合法性验证规则
        /// </summary>
        private void ConfigureValidationRules()
        {
            // Each rule binds a property through a lambda, and the text is the message the
            // validator reports when that value is missing.
            this.Validator.AddRequiredRule(() => KmDm, "科目名称不能为空");
            this.Validator.AddRequiredRule(() => Kmxz, "科目方向不能为空");
        }
    }
}
