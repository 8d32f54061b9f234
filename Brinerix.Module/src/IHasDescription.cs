/*
 * Exposes a read-only Description text, so code that only needs a description can handle different
 * types through this one interface.
 */
using System;
using DevExpress.Xpo;
using DevExpress.ExpressApp;
using DevExpress.Data.Filtering;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.Base.General;
using DevExpress.ExpressApp.Model;
using DevExpress.Persistent.BaseImpl.PermissionPolicy;
using DevExpress.ExpressApp.ConditionalAppearance;
using DevExpress.ExpressApp.SystemModule;



namespace Brinerix.Module
{
    public interface IHasDescription
    {
        String Description { get; }
    }
}
