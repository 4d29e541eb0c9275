using System;
using System.ComponentModel;
using System.Xml.Serialization;
using MvvmValidation;

namespace CALRIDEX.PRIRORIO.Core.Domain
{
    /// <summary>
    /// 领域对象基类: property change notification and validation rules kept by a ValidationHelper.
    /// The members added here are not serialised (netparam.config is written by XmlSerializer).
    /// </summary>
    public abstract class Entity : INotifyPropertyChanged, IDataErrorInfo
    {
        private readonly DataErrorInfoAdapter dataErrorInfoAdapter;

        protected Entity()
        {
            this.Validator = new ValidationHelper();
            this.dataErrorInfoAdapter = new DataErrorInfoAdapter(this.Validator);
            this.Validator.ResultChanged += (sender, e) =>
            {
                // Re-raising PropertyChanged makes bindings re-read the IDataErrorInfo indexer.
                string propertyName = e.Target as string;
                if (!string.IsNullOrEmpty(propertyName))
                {
                    RaisePropertyChanged(propertyName);
                }
            };
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// 验证规则
        /// </summary>
        protected ValidationHelper Validator { get; private set; }

        /// <summary>
        /// 某属性的错误信息
        /// </summary>
        [XmlIgnore]
        public string this[string columnName]
        {
            get { return dataErrorInfoAdapter[columnName]; }
        }

        /// <summary>
        /// 全部错误信息
        /// </summary>
        [XmlIgnore]
        public string Error
        {
            get { return dataErrorInfoAdapter.Error; }
        }

        /// <summary>
        /// 验证全部规则
        /// </summary>
        public ValidationResult ValidateAll()
        {
            return this.Validator.ValidateAll();
        }

        /// <summary>
        /// 清除验证结果
        /// </summary>
        public void ResetValidationState()
        {
            this.Validator.Reset();
        }

        protected virtual void RaisePropertyChanged(string propertyName)
        {
            var handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
