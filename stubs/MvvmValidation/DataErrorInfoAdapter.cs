// Stand-in for MvvmValidation's DataErrorInfoAdapter: the IDataErrorInfo view of a ValidationHelper.
using System.ComponentModel;

namespace MvvmValidation
{
    /// <summary>
    /// Answers IDataErrorInfo from the results a ValidationHelper keeps.
    /// </summary>
    public class DataErrorInfoAdapter : IDataErrorInfo
    {
        private readonly ValidationHelper validator;

        public DataErrorInfoAdapter(ValidationHelper validator)
        {
            this.validator = validator;
        }

        /// <summary>
        /// The errors of one property, one a line; empty when it is valid.
        /// </summary>
        public string this[string columnName]
        {
            get { return validator.GetResult(columnName).ToString(); }
        }

        /// <summary>
        /// All errors, one a line; empty when everything is valid.
        /// </summary>
        public string Error
        {
            get { return validator.GetResult().ToString(); }
        }
    }
}
