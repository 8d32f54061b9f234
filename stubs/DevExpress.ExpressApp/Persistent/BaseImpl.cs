// Stand-in for DevExpress XAF business class library (DevExpress.Persistent.BaseImpl): not served by any registry here.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using DevExpress.Persistent.Base;
using DevExpress.Xpo;

namespace DevExpress.Persistent.BaseImpl {
    public enum OidInitializationMode { OnSaving, AfterConstruction }

    [NonPersistent]
    public abstract class BaseObject : XPCustomObject {
        public static OidInitializationMode OidInitializationMode { get; set; } = OidInitializationMode.OnSaving;
        Guid oid;
        protected BaseObject(Session session) : base(session) { }
        [Persistent("Oid"), Key(true), Browsable(false)]
        public Guid Oid { get { return oid; } set { oid = value; } }
        public override void AfterConstruction() {
            base.AfterConstruction();
            if (OidInitializationMode == OidInitializationMode.AfterConstruction) oid = Guid.NewGuid();
        }
        protected override void OnSaving() {
            base.OnSaving();
            if (oid == Guid.Empty) oid = Guid.NewGuid();
        }
    }

    public class ModelDifference : BaseObject, IModelDifference {
        string userId, contextId;
        public ModelDifference(Session session) : base(session) { }
        [Size(100)] public string UserId { get { return userId; } set { SetPropertyValue(nameof(UserId), ref userId, value); } }
        [Size(100)] public string ContextId { get { return contextId; } set { SetPropertyValue(nameof(ContextId), ref contextId, value); } }
        [Association("ModelDifference-Aspects"), Aggregated]
        public XPCollection<ModelDifferenceAspect> Aspects => GetCollection<ModelDifferenceAspect>(nameof(Aspects));
        IList<IModelDifferenceAspect> IModelDifference.Aspects => Aspects.Cast<IModelDifferenceAspect>().ToList();
    }

    public class ModelDifferenceAspect : BaseObject, IModelDifferenceAspect {
        string name, xml; ModelDifference owner;
        public ModelDifferenceAspect(Session session) : base(session) { }
        [Size(100)] public string Name { get { return name; } set { SetPropertyValue(nameof(Name), ref name, value); } }
        [Size(SizeAttribute.Unlimited)] public string Xml { get { return xml; } set { SetPropertyValue(nameof(Xml), ref xml, value); } }
        [Association("ModelDifference-Aspects")]
        public ModelDifference Owner { get { return owner; } set { SetPropertyValue(nameof(Owner), ref owner, value); } }
        IModelDifference IModelDifferenceAspect.Owner { get { return Owner; } set { Owner = (ModelDifference)value; } }
    }

    /// <summary>
    /// These classes declare only the session constructor here, with no persistent properties,
    /// unlike the XAF classes of these names, which carry their own data.
    /// </summary>
    public class AuditDataItemPersistent : BaseObject { public AuditDataItemPersistent(Session session) : base(session) { } }
    public class AuditedObjectWeakReference : BaseObject { public AuditedObjectWeakReference(Session session) : base(session) { } }
    public class Analysis : BaseObject { public Analysis(Session session) : base(session) { } }

    public class HCategory : BaseObject { public HCategory(Session session) : base(session) { } }
}

namespace DevExpress.Persistent.BaseImpl.PermissionPolicy {
    /// <summary>
    /// Only a user name and an active flag exist in this stub, whereas the XAF user class also
    /// keeps a stored password and a collection of roles.
    /// </summary>
    public class PermissionPolicyUser : BaseObject {
        string userName; bool isActive = true;
        public PermissionPolicyUser(Session session) : base(session) { }
        public string UserName { get { return userName; } set { SetPropertyValue(nameof(UserName), ref userName, value); } }
        public bool IsActive { get { return isActive; } set { SetPropertyValue(nameof(IsActive), ref isActive, value); } }
    }
}
