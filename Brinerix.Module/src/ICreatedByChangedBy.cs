/*
 * Declares who created and last changed an object and when, as Employee and DateTime properties;
 * the attributes hide all four from list and detail views, so they stay in the data without being
 * displayed there.
 */
using DevExpress.Xpo;
using DevExpress.ExpressApp;
using DevExpress.Persistent.Base;
using System;
using Brinerix.Module.Security;

namespace Brinerix.Module
{
    public interface ICreatedByChangedBy
    {
        [VisibleInListView(false)]
        [VisibleInDetailView(false)]
        DateTime CreatedOn { get; set; }

        [VisibleInListView(false)]
        [VisibleInDetailView(false)]
        Employee CreatedBy { get; set; }

        [VisibleInListView(false)]
        [VisibleInDetailView(false)]
        DateTime ChangedOn { get; set; }

        [VisibleInListView(false)]
        [VisibleInDetailView(false)]
        Employee ChangedBy { get; set; }
    }
}
