using System.ComponentModel;
using MvvmValidation;

namespace CALRIDEX.PRIRORIO.WPF.MVVM
{
    /// <summary>
    /// 带验证的视图模型基类: rules go into Validator; the view reads the errors through
    /// IDataErrorInfo, and a property whose errors change is announced again so the view shows them.
    /// </summary>
    public abstract class ValidatableViewModelBase : ViewModelBase, IDataErrorInfo
    {
        private readonly DataErrorInfoAdapter dataErrorInfoAdapter;

        /// <summary>
        /// 构造函数
        /// </summary>
        protected ValidatableViewModelBase()
        {
            Validator = new ValidationHelper();
            dataErrorInfoAdapter = new DataErrorInfoAdapter(Validator);
            Validator.ResultChanged += OnValidationResultChanged;
        }

        /// <summary>
        /// 验证器
        /// </summary>
        protected ValidationHelper Validator { get; private set; }

        string IDataErrorInfo.this[string columnName]
        {
            get { return dataErrorInfoAdapter[columnName]; }
        }

        string IDataErrorInfo.Error
        {
            get { return dataErrorInfoAdapter.Error; }
        }

        private void OnValidationResultChanged(object sender, ValidationResultChangedEventArgs e)
        {
            string propertyName = e.Target as string;
            if (propertyName != null)
            {
                RaisePropertyChanged(propertyName);
            }
        }
    }
}
