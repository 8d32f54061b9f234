/*
 * On list views of objects that implement IFilteredByCompany, adds the current user's company
 * criteria once at activation; a null criteria leaves the list unfiltered, and the fixed
 * "FilteredByCompany" key replaces rather than stacks the filter.
 */
using System;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using Brinerix.Module.Controllers;
using DevExpress.Data.Filtering;

namespace Brinerix.Module.Controllers
{
    public class FilterByCompanyController : ObjectViewController<ListView, IFilteredByCompany>
    {
        protected override void OnActivated()
        {
            base.OnActivated();
            CriteriaOperator criteria = CurrentUserFilterHelper.Filter(View.ObjectTypeInfo.Type);
            if (criteria != null)
            {
                View.CollectionSource.Criteria["FilteredByCompany"] = criteria;
            }
        }
    }
}
