// Stand-in for MvvmValidation's ValidationHelper: rules registered per property, run on demand,
// results kept per property and reported through ResultChanged.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace MvvmValidation
{
    /// <summary>
    /// Keeps validation rules for properties (targets), runs them and remembers each target's errors.
    /// </summary>
    public class ValidationHelper
    {
        private class Rule
        {
            public object[] Targets;
            public Func<RuleResult> Validate;
        }

        private readonly List<Rule> rules = new List<Rule>();
        private readonly Dictionary<Rule, RuleResult> ruleResults = new Dictionary<Rule, RuleResult>();
        private readonly object syncRoot = new object();

        /// <summary>
        /// Raised for each target whose errors changed in a validation run or a reset.
        /// </summary>
        public event EventHandler<ValidationResultChangedEventArgs> ResultChanged;

        /// <summary>
        /// Adds a rule for one property.
        /// </summary>
        public void AddRule(Expression<Func<object>> target, Func<RuleResult> validateDelegate)
        {
            AddRuleCore(new[] { GetTarget(target) }, validateDelegate);
        }

        /// <summary>
        /// Adds a rule for two properties: validating either runs it, and its errors belong to both.
        /// </summary>
        public void AddRule(Expression<Func<object>> target1, Expression<Func<object>> target2, Func<RuleResult> validateDelegate)
        {
            AddRuleCore(new[] { GetTarget(target1), GetTarget(target2) }, validateDelegate);
        }

        /// <summary>
        /// Adds a rule that is valid when the property's value is neither null nor blank text.
        /// </summary>
        public void AddRequiredRule(Expression<Func<object>> propertyExpression, string errorMessage)
        {
            Func<object> getValue = propertyExpression.Compile();
            AddRule(propertyExpression, () =>
            {
                object value = getValue();
                bool present = value != null && !(value is string && string.IsNullOrWhiteSpace((string)value));
                return RuleResult.Assert(present, errorMessage);
            });
        }

        /// <summary>
        /// Runs the rules of one property.
        /// </summary>
        public ValidationResult Validate(Expression<Func<object>> propertyExpression)
        {
            object target = GetTarget(propertyExpression);
            List<Rule> toRun;
            lock (syncRoot)
            {
                toRun = rules.Where(r => r.Targets.Contains(target)).ToList();
            }
            Run(toRun);
            return GetResult(target);
        }

        /// <summary>
        /// Runs every rule.
        /// </summary>
        public ValidationResult ValidateAll()
        {
            List<Rule> toRun;
            lock (syncRoot)
            {
                toRun = rules.ToList();
            }
            Run(toRun);
            return GetResult();
        }

        /// <summary>
        /// Runs every rule on a worker thread.
        /// </summary>
        public Task<ValidationResult> ValidateAllAsync()
        {
            return Task.Factory.StartNew(() => ValidateAll());
        }

        /// <summary>
        /// The errors currently known for one property.
        /// </summary>
        public ValidationResult GetResult(Expression<Func<object>> propertyExpression)
        {
            return GetResult(GetTarget(propertyExpression));
        }

        /// <summary>
        /// The errors currently known for one target.
        /// </summary>
        public ValidationResult GetResult(object target)
        {
            return GetResult()[target];
        }

        /// <summary>
        /// All errors currently known.
        /// </summary>
        public ValidationResult GetResult()
        {
            lock (syncRoot)
            {
                return new ValidationResult(ruleResults.SelectMany(p => p.Value.Errors.SelectMany(e => p.Key.Targets.Select(t => new ValidationError(e, t)))).ToList());
            }
        }

        /// <summary>
        /// Forgets every result, as if nothing had been validated.
        /// </summary>
        public void Reset()
        {
            List<object> targets;
            lock (syncRoot)
            {
                targets = ruleResults.Where(p => !p.Value.IsValid).SelectMany(p => p.Key.Targets).Distinct().ToList();
                ruleResults.Clear();
            }
            foreach (object target in targets)
            {
                OnResultChanged(target);
            }
        }

        private void AddRuleCore(object[] targets, Func<RuleResult> validateDelegate)
        {
            if (validateDelegate == null)
            {
                throw new ArgumentNullException("validateDelegate");
            }
            lock (syncRoot)
            {
                rules.Add(new Rule { Targets = targets, Validate = validateDelegate });
            }
        }

        private void Run(List<Rule> toRun)
        {
            Dictionary<object, string> before = toRun.SelectMany(r => r.Targets).Distinct().ToDictionary(t => t, t => GetResult(t).ToString());
            foreach (Rule rule in toRun)
            {
                RuleResult result = rule.Validate() ?? RuleResult.Valid();
                lock (syncRoot)
                {
                    ruleResults[rule] = result;
                }
            }
            foreach (KeyValuePair<object, string> pair in before)
            {
                if (GetResult(pair.Key).ToString() != pair.Value)
                {
                    OnResultChanged(pair.Key);
                }
            }
        }

        private void OnResultChanged(object target)
        {
            EventHandler<ValidationResultChangedEventArgs> handler = ResultChanged;
            if (handler != null)
            {
                handler(this, new ValidationResultChangedEventArgs(target));
            }
        }

        /// <summary>
        /// The property name of <c>() => Name</c> or <c>() => this.Name</c>.
        /// </summary>
        private static object GetTarget(Expression<Func<object>> propertyExpression)
        {
            Expression body = propertyExpression.Body;
            UnaryExpression unary = body as UnaryExpression;
            if (unary != null && unary.NodeType == ExpressionType.Convert)
            {
                body = unary.Operand;
            }
            MemberExpression member = body as MemberExpression;
            if (member == null)
            {
                throw new ArgumentException("The expression must name a property.", "propertyExpression");
            }
            return member.Member.Name;
        }
    }
}
