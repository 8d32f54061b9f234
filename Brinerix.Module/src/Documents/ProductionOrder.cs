/*
 * Concrete production order stored in its own table alongside the Order base columns. It adds
 * planned start and end times, actual start and end times, a finished date, a blocked flag and an
 * assigned employee. Deletion is refused while any ItemTest still references the order through its
 * ProductionOrder property.
 */
using System;
using DevExpress.Xpo;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Xpo;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Validation;
using DevExpress.Xpo.Metadata;

using DevExpress.Persistent.Base;
using DevExpress.Persistent.Validation;

using Brinerix.Module.Security;
using Brinerix.Module.Items;

namespace Brinerix.Module.Documents
{
    [NavigationItem("Brinerix")]
    [ImageName("ProductionOrder")]
    [MapInheritance(MapInheritanceType.OwnTable)]
    [RuleIsReferenced("ProductionOrder.Delete_LinkedItemTest", DefaultContexts.Delete, typeof(ItemTest), "ProductionOrder", InvertResult = true, MessageTemplateMustBeReferenced = "This Production Order has Item Test.")]
    [VisibleInReports(true)]
    public class ProductionOrder : Order
    {
        /// <summary>
        /// The planned times (StartingDateTime, EndingDateTime) and actual times
        /// (RealStartDateTime, RealEndDateTime) are independent persisted values with no rules
        /// tying them together in this class.
        /// </summary>
        DateTime startingDateTime;
        DateTime endingDateTime;
        DateTime realStartDateTime;
        DateTime realEndDateTime;
        DateTime finishedDate;
        /// <summary>
        /// Blocked starts as false on a new object because nothing in AfterConstruction sets it.
        /// </summary>
        bool blocked;
        /// <summary>
        /// AssignedTo is stored as a reference to an Employee record, separate from the inherited
        /// CreatedBy and ChangedBy audit members.
        /// </summary>
        Employee assignedTo;

        public DateTime StartingDateTime
        {
            get { return startingDateTime; }
            set { SetPropertyValue("StartingDateTime", ref startingDateTime, value); }
        }

        public DateTime EndingDateTime
        {
            get { return endingDateTime; }
            set { SetPropertyValue("EndingDateTime", ref endingDateTime, value); }
        }

        public DateTime RealStartDateTime
        {
            get { return realStartDateTime; }
            set { SetPropertyValue("RealStartDateTime", ref realStartDateTime, value); }
        }

        public DateTime RealEndDateTime
        {
            get { return realEndDateTime; }
            set { SetPropertyValue("RealEndDateTime", ref realEndDateTime, value); }
        }

        public DateTime FinishedDate
        {
            get { return finishedDate; }
            set { SetPropertyValue("FinishedDate", ref finishedDate, value); }
        }

        public bool Blocked
        {
            get { return blocked; }
            set { SetPropertyValue("Blocked", ref blocked, value); }
        }

        public Employee AssignedTo
        {
            get { return assignedTo; }
            set { SetPropertyValue("AssignedTo", ref assignedTo, value); }
        }
        public ProductionOrder(Session session) : base(session) { }
        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }
    }
}
