// Stand-in for MvvmValidation's RuleResult: the outcome of one validation rule.
using System.Collections.Generic;

namespace MvvmValidation
{
    /// <summary>
    /// Outcome of one rule: valid, or a list of error messages.
    /// </summary>
    public class RuleResult
    {
        private readonly List<string> errors = new List<string>();

        /// <summary>
        /// A result without errors; <see cref="AddError"/> turns it invalid.
        /// </summary>
        public RuleResult()
        {
        }

        /// <summary>
        /// True while no error was added.
        /// </summary>
        public bool IsValid
        {
            get { return errors.Count == 0; }
        }

        /// <summary>
        /// The error messages, in the order they were added.
        /// </summary>
        public IEnumerable<string> Errors
        {
            get { return errors; }
        }

        /// <summary>
        /// Adds an error message.
        /// </summary>
        public void AddError(string error)
        {
            errors.Add(error);
        }

        /// <summary>
        /// A valid result.
        /// </summary>
        public static RuleResult Valid()
        {
            return new RuleResult();
        }

        /// <summary>
        /// An invalid result with one message.
        /// </summary>
        public static RuleResult Invalid(string error)
        {
            RuleResult result = new RuleResult();
            result.AddError(error);
            return result;
        }

        /// <summary>
        /// Valid when the condition holds, otherwise invalid with the message.
        /// </summary>
        public static RuleResult Assert(bool condition, string errorMessage)
        {
            return condition ? Valid() : Invalid(errorMessage);
        }
    }
}
