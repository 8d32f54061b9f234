/*
 * Lists the states of a test with lowercase display names; the values are explicit, so Pending is
 * 0, Failed 1 and Passed 2, while Deleted is set apart at -100.
 */
using DevExpress.Xpo;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp;
using DevExpress.Persistent.Base;
using DevExpress.Xpo.Metadata;
using DevExpress.Xpo.Helpers;
using Brinerix.Module.Core;
using DevExpress.Persistent.Validation;
using DevExpress.ExpressApp.DC;
using System.ComponentModel;
using DevExpress.Xpo.XtraReports.Native.Data;


namespace Brinerix.Module.Items {
    public enum TestStatus {
        [DevExpress.Xpo.DisplayName("deleted")]
        Deleted = -100,
        [DevExpress.Xpo.DisplayName("pending")]
        Pending = 0,
        [DevExpress.Xpo.DisplayName("failed")]
        Failed = 1,
        [DevExpress.Xpo.DisplayName("passed")]
        Passed = 2,
    }
}
