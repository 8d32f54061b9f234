// Stand-in for DevExpress XAF validation (DevExpress.Persistent.Validation): not served by any registry here.
using System;

namespace DevExpress.Persistent.Validation {
    public enum DefaultContexts { Save, Delete }
    public enum ValidationResultType { Error, Warning, Information }

    public abstract class RuleBaseAttribute : Attribute {
        /// <summary>
        /// The id argument is dropped here, so this stub keeps no rule identifier, whereas the XAF
        /// rule attributes store the id they are given.
        /// </summary>
        protected RuleBaseAttribute(string id, DefaultContexts targetContexts, string messageTemplate) {
            TargetContexts = targetContexts; CustomMessageTemplate = messageTemplate;
        }
        public DefaultContexts TargetContexts { get; }
        public string CustomMessageTemplate { get; set; }
        public ValidationResultType ResultType { get; set; }
        public bool SkipNullOrEmptyValues { get; set; } = true;
        public bool InvertResult { get; set; }
        public string UsedProperties { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true, Inherited = true)]
    public class RuleRequiredFieldAttribute : RuleBaseAttribute {
        public RuleRequiredFieldAttribute(string id, DefaultContexts targetContexts) : base(id, targetContexts, null) { }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true, Inherited = true)]
    public class RuleUniqueValueAttribute : RuleBaseAttribute {
        public RuleUniqueValueAttribute(string id, DefaultContexts targetContexts) : base(id, targetContexts, null) { }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true, Inherited = true)]
    public class RuleFromBoolPropertyAttribute : RuleBaseAttribute {
        public RuleFromBoolPropertyAttribute(string id, DefaultContexts targetContexts, string messageTemplate) : base(id, targetContexts, messageTemplate) { }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true, Inherited = true)]
    public class RuleRegularExpressionAttribute : RuleBaseAttribute {
        public RuleRegularExpressionAttribute(string id, DefaultContexts targetContexts, string pattern) : base(id, targetContexts, null) { Pattern = pattern; }
        public string Pattern { get; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, AllowMultiple = true, Inherited = true)]
    public class RuleCombinationOfPropertiesIsUniqueAttribute : RuleBaseAttribute {
        public RuleCombinationOfPropertiesIsUniqueAttribute(string id, DefaultContexts targetContexts, string targetProperties) : base(id, targetContexts, null) { TargetProperties = targetProperties; }
        public RuleCombinationOfPropertiesIsUniqueAttribute(string id, DefaultContexts targetContexts, string targetProperties, string messageTemplate) : base(id, targetContexts, messageTemplate) { TargetProperties = targetProperties; }
        public string TargetProperties { get; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, AllowMultiple = true, Inherited = true)]
    public class RuleIsReferencedAttribute : RuleBaseAttribute {
        public RuleIsReferencedAttribute(string id, DefaultContexts targetContexts, Type looksFor, string referencePropertyName) : base(id, targetContexts, null) {
            LooksFor = looksFor; ReferencePropertyName = referencePropertyName;
        }
        public Type LooksFor { get; }
        public string ReferencePropertyName { get; }
        public string MessageTemplateMustBeReferenced { get; set; }
    }
}
