// Stand-in for MvvmValidation's ValidationResult and ValidationError: the errors of one or more targets.
using System.Collections.Generic;
using System.Linq;

namespace MvvmValidation
{
    /// <summary>
    /// One error message and the target (property name) it belongs to.
    /// </summary>
    public class ValidationError
    {
        public ValidationError(string errorText, object target)
        {
            ErrorText = errorText;
            Target = target;
        }

        public string ErrorText { get; private set; }

        public object Target { get; private set; }
    }

    /// <summary>
    /// Errors found by a validation run; valid when there are none.
    /// </summary>
    public class ValidationResult
    {
        private readonly List<ValidationError> errorList = new List<ValidationError>();

        internal ValidationResult(IEnumerable<ValidationError> errors)
        {
            errorList.AddRange(errors);
        }

        /// <summary>
        /// True when no error was found.
        /// </summary>
        public bool IsValid
        {
            get { return errorList.Count == 0; }
        }

        /// <summary>
        /// The errors of one target.
        /// </summary>
        public ValidationResult this[object target]
        {
            get { return new ValidationResult(errorList.Where(e => Equals(e.Target, target))); }
        }

        /// <summary>
        /// The messages, one a line.
        /// </summary>
        public override string ToString()
        {
            return string.Join(System.Environment.NewLine, errorList.Select(e => e.ErrorText).Distinct());
        }
    }

    /// <summary>
    /// Raised when the validation result of a target changes.
    /// </summary>
    public class ValidationResultChangedEventArgs : System.EventArgs
    {
        public ValidationResultChangedEventArgs(object target)
        {
            Target = target;
        }

        /// <summary>
        /// The target whose result changed: the property name.
        /// </summary>
        public object Target { get; private set; }
    }

    /// <summary>
    /// An object that can validate itself.
    /// </summary>
    public interface IValidatable
    {
        System.Threading.Tasks.Task<ValidationResult> Validate();
    }
}
