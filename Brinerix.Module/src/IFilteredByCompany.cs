/*
 * Exposes an object's owning Company; FilterByCompanyController targets list views of such types
 * and adds the current user's company criteria.
 */
using DevExpress.Xpo;
using DevExpress.ExpressApp;
using DevExpress.Data.Filtering;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.Base.General;
using DevExpress.ExpressApp.Model;
using DevExpress.Persistent.BaseImpl.PermissionPolicy;
using DevExpress.Persistent.Validation;
using DevExpress.ExpressApp.DC;

namespace Brinerix.Module
{
    public interface IFilteredByCompany
    {
        Company Company { get; }
    }
}
