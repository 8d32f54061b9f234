/*
 * Stores a company-scoped status in a tree: each status has a required name and company, an order
 * number, an optional ERP code and an optional parent. Parent and Children are the two ends of one
 * association, so setting Parent on a status also places it in that parent's Children collection.
 * The explicit ITreeNode members hand the same parent, children and name to tree views. The
 * IsValidParent rule is checked together with the required fields on each save.
 */
using System.ComponentModel;
using DevExpress.Xpo;
using DevExpress.Persistent.Base.General;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.Validation;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp;

namespace Brinerix.Module.Core
{
    /// <summary>
    /// A company-scoped status that can nest under another status and is shown as a tree.
    /// </summary>
    [NavigationItem("Types")]
    [ImageName("BO_List")]
    [DefaultProperty("Name")]
    [DefaultListViewOptions(MasterDetailMode.ListViewOnly, false, NewItemRowPosition.None)]
    public abstract class Status : XPObject, IFilteredByCompany, ITreeNode
    {
        private string name;
        [Size(100), RuleRequiredField("RuleRequiredField for Status.Name", DefaultContexts.Save)]
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                SetPropertyValue(nameof(Name), ref name, value);
            }
        }
        /// <summary>
        /// A plain int, so an unset order number is 0 rather than null, unlike the nullable order
        /// number on property types.
        /// </summary>
        private int orderNumber;
        public int OrderNumber
        {
            get
            {
                return orderNumber;
            }
            set
            {
                SetPropertyValue(nameof(OrderNumber), ref orderNumber, value);
            }
        }
        private Status _parent;
        [Association(typeof(Status))]
        public Status Parent
        {
            get
            {
                return _parent;
            }
            set
            {
                SetPropertyValue(nameof(Parent), ref _parent, value);
            }
        }

        /// <summary>
        /// Fails when the parent chain comes back to this status or reaches a status that is its
        /// own parent. Longer loops that do not pass through this status are not caught.
        /// </summary>
        [RuleFromBoolProperty("Status.IsValidParent", DefaultContexts.Save, "Cannot select yourself as parent.")]
        [NonPersistent]
        [MemberDesignTimeVisibility(false)]
        public bool IsValidParent
        {
            get
            {
                // Example: if A has parent B and B has parent A, checking A steps to B, then to A,
                // which equals this status, so the result is false. A parent whose own parent is
                // itself also stops the walk with false.
                var p = Parent;
                while (p != null)
                {
                    if (p == this || p == p.Parent) return false;
                    p = p.Parent;
                }
                return true;
            }
        }

        [Association(typeof(Status))]
        public XPCollection<Status> Children
        {
            get
            {
                // The literal name must match the association's Children property for the
                // collection to be found.
                return GetCollection<Status>("Children");
            }
        }

        private string erpStatusCode;
        [Size(100)]
        public string ERPStatusCode
        {
            get
            {
                return erpStatusCode;
            }
            set
            {
                SetPropertyValue(nameof(ERPStatusCode), ref erpStatusCode, value);
            }
        }
        private Company company;

        [VisibleInListView(false)]
        [RuleRequiredField("RuleRequiredField for Status.Company", DefaultContexts.Save)]
        public Company Company
        {
            get
            {
                return company;
            }
            set
            {
                SetPropertyValue(nameof(Company), ref company, value);
            }
        }

        IBindingList ITreeNode.Children
        {
            get { return Children; }
        }

        string ITreeNode.Name
        {
            get { return Name; }
        }

        ITreeNode ITreeNode.Parent
        {
            get { return Parent; }
        }

        /// <summary>
        /// The class is abstract, so objects are created through derived status types that pass the
        /// session here.
        /// </summary>
        public Status(Session session)
            : base(session)
        {
        }
        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }
    }
}
