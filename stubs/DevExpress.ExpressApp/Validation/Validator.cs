// Stand-in for DevExpress XAF validation (DevExpress.Persistent.Validation rule checking): not served by any registry here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using DevExpress.ExpressApp;
using DevExpress.Persistent.Base;

namespace DevExpress.Persistent.Validation {
    public enum ValidationState { Valid, Invalid, Skipped }

    public class RuleSetValidationResultItem {
        public RuleSetValidationResultItem(RuleBaseAttribute rule, ValidationState state, string errorMessage) {
            Rule = rule; State = state; ErrorMessage = errorMessage;
        }
        public RuleBaseAttribute Rule { get; }
        public ValidationResultType ResultType => Rule.ResultType;
        public ValidationState State { get; }
        public string ErrorMessage { get; }
    }

    public class RuleSetValidationResult {
        public List<RuleSetValidationResultItem> Results { get; } = new List<RuleSetValidationResultItem>();
        IEnumerable<RuleSetValidationResultItem> Invalid => Results.Where(r => r.State == ValidationState.Invalid);
        public ValidationState State => Invalid.Any(r => r.ResultType == ValidationResultType.Error) ? ValidationState.Invalid : ValidationState.Valid;
        public string GetFormattedErrorMessage() => string.Join(Environment.NewLine, Invalid.Select(r => r.ErrorMessage));
    }

    public class ValidationException : Exception {
        public ValidationException(RuleSetValidationResult result) : base(result.GetFormattedErrorMessage()) { }
    }

    public static class Validator {
        public static RuleSet RuleSet { get; } = new RuleSet();
    }

    // Rules come from the Rule*Attribute declarations of the target's class and properties.
    public class RuleSet {
        public bool ValidateAll(IObjectSpace objectSpace, IEnumerable targets, DefaultContexts context) {
            var result = new RuleSetValidationResult();
            foreach (object target in targets)
                if (target != null)
                    foreach (var (rule, declaring, property) in RulesOf(target.GetType()))
                        if (rule.TargetContexts == context)
                            result.Results.Add(Check(objectSpace, target, rule, declaring, property));
            if (result.State == ValidationState.Invalid) throw new ValidationException(result);
            return true;
        }

        static IEnumerable<(RuleBaseAttribute, Type, PropertyInfo)> RulesOf(Type type) {
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                foreach (RuleBaseAttribute a in t.GetCustomAttributes(typeof(RuleBaseAttribute), false)) yield return (a, t, null);
            foreach (var p in type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.GetIndexParameters().Length == 0))
                foreach (RuleBaseAttribute a in p.GetCustomAttributes(typeof(RuleBaseAttribute), true)) yield return (a, p.DeclaringType, p);
        }

        static object Value(object obj, string path) {
            foreach (string name in path.Split('.')) {
                if (obj == null) return null;
                PropertyInfo p = obj.GetType().GetProperty(name.Trim(), BindingFlags.Public | BindingFlags.Instance);
                if (p == null) return null;
                obj = p.GetValue(obj);
            }
            return obj;
        }

        static bool IsEmpty(object value) =>
            value == null || value is string s && s.Trim().Length == 0 || value is IEmptyCheckable e && e.IsEmpty
            || value is DateTime d && d == DateTime.MinValue;

        static IEnumerable<object> Others(IObjectSpace objectSpace, Type type, object target) =>
            objectSpace.GetObjects(type).Cast<object>().Concat(objectSpace.ModifiedObjects.Cast<object>().Where(type.IsInstanceOfType))
                .Distinct().Where(o => !ReferenceEquals(o, target) && !objectSpace.IsDeletedObject(o));

        static RuleSetValidationResultItem Check(IObjectSpace objectSpace, object target, RuleBaseAttribute rule, Type declaring, PropertyInfo property) {
            object value = property?.GetValue(target);
            string name = property?.Name;
            bool? valid; string message;
            switch (rule) {
                case RuleRequiredFieldAttribute _:
                    valid = !IsEmpty(value); message = $"\"{name}\" must not be empty."; break;
                case RuleFromBoolPropertyAttribute _:
                    valid = value is bool b && b; message = $"\"{name}\" must be true."; break;
                case RuleUniqueValueAttribute _:
                    valid = rule.SkipNullOrEmptyValues && IsEmpty(value) ? (bool?)null
                        : !Others(objectSpace, declaring, target).Any(o => Equals(property.GetValue(o), value));
                    message = $"\"{name}\" must be unique."; break;
                case RuleRegularExpressionAttribute r:
                    valid = rule.SkipNullOrEmptyValues && IsEmpty(value) ? (bool?)null
                        : Regex.IsMatch(Convert.ToString(value) ?? "", "^(?:" + r.Pattern + ")$");
                    message = $"\"{name}\" must match the pattern \"{r.Pattern}\"."; break;
                case RuleCombinationOfPropertiesIsUniqueAttribute c: {
                    string[] names = c.TargetProperties.Split(',', ';').Select(n => n.Trim()).Where(n => n.Length > 0).ToArray();
                    object[] values = names.Select(n => Value(target, n)).ToArray();
                    valid = rule.SkipNullOrEmptyValues && values.Any(IsEmpty) ? (bool?)null
                        : !Others(objectSpace, declaring, target).Any(o => names.Select((n, i) => Equals(Value(o, n), values[i])).All(x => x));
                    message = $"The combination of {string.Join(", ", names)} must be unique."; break;
                }
                case RuleIsReferencedAttribute r:
                    valid = objectSpace.GetObjects(r.LooksFor).Cast<object>().Concat(objectSpace.ModifiedObjects.Cast<object>().Where(r.LooksFor.IsInstanceOfType))
                        .Distinct().Any(o => !objectSpace.IsDeletedObject(o) && ReferenceEquals(Value(o, r.ReferencePropertyName), target));
                    message = r.MessageTemplateMustBeReferenced ?? $"The object must be referenced by {r.LooksFor.Name}.{r.ReferencePropertyName}."; break;
                // Any rule attribute other than the five handled above makes this stub throw,
                // whereas XAF evaluates its other rule types.
                default: throw new NotSupportedException(rule.GetType().Name);
            }
            if (valid.HasValue && rule.InvertResult) valid = !valid;
            var state = valid == null ? ValidationState.Skipped : valid.Value ? ValidationState.Valid : ValidationState.Invalid;
            // A custom message template is returned exactly as written, whereas XAF fills in the
            // placeholders in message templates.
            return new RuleSetValidationResultItem(rule, state, rule.CustomMessageTemplate ?? message);
        }
    }
}
