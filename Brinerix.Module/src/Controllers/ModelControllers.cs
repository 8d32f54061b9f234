/*
 * Adds a ShowDetailView setting to model nodes whose default comes from the parent node:
 * ModelShowDetailViewLogic returns the parent's DefaultShowDetailViewFromListView, itself
 * defaulting to true.
 */
using DevExpress.ExpressApp.Model;
using System.ComponentModel;
using DevExpress.ExpressApp.DC;

namespace Brinerix.Module.Controllers
{
    public interface IModelShowDetailView : IModelNode
    {
        bool ShowDetailView
        {
            get;
            set;
        }
    }

    public interface IModelDefaultShowDetailView : IModelNode
    {
        [DefaultValue(true)]
        bool DefaultShowDetailViewFromListView
        {
            get;
            set;
        }
    }
    [DomainLogic(typeof(IModelShowDetailView))]
    public static class ModelShowDetailViewLogic
    {
        public static bool Get_ShowDetailView(IModelShowDetailView showDetailView)
        {
            var showDetailViewFromListView = showDetailView.Parent as IModelDefaultShowDetailView;
            // When the parent node does not implement IModelDefaultShowDetailView, the default is
            // true, matching the parent setting's own default.
            if (showDetailViewFromListView != null)
            {
                return showDetailViewFromListView.DefaultShowDetailViewFromListView;
            }
            else
            {
                return true;
            }
        }
    }
}
