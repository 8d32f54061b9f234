/*
 * Adds a record-edit action on ItemType views that gives items the item properties their type
 * defines but they lack. It picks the item types from the open detail view or from the list
 * selection, keeps only items whose type belongs to the current company, and creates the missing
 * ItemProperty objects in the view's object space before committing it. The action is disabled
 * while that object space has unsaved changes, and the controller tracks those changes between
 * activation and deactivation.
 */
using System;
using System.Linq;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Layout;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.SystemModule;
using DevExpress.ExpressApp.Templates;
using DevExpress.ExpressApp.Utils;
using DevExpress.ExpressApp.Xpo;
using DevExpress.Persistent.Base;
using DevExpress.Xpo;
using DevExpress.XtraEditors;
using Brinerix.Module.Items;
using DevExpress.Data.Filtering;

namespace Brinerix.Module.Controllers
{
    public class CopyStuffAroundController : ObjectViewController<ObjectView, ItemType>
    {
        
        /// <summary>
        /// Kept in a field so UpdateActionState can toggle its Enabled state after construction.
        /// </summary>
        private SimpleAction copyPropertyToItems;

        public CopyStuffAroundController()
        {
            // The action asks for confirmation before it runs because it commits straight to the
            // database.
            copyPropertyToItems = new SimpleAction(this, "CopyPropertyFromItemTypeToItems", PredefinedCategory.RecordEdit)
            {
                Caption = "Copy new properties",
                ToolTip = "Copy new properties to all items of this ItemType",
                ConfirmationMessage = "Are you sure?",
                ImageName = "Spiral",
                SelectionDependencyType = SelectionDependencyType.RequireMultipleObjects
            };
            copyPropertyToItems.Execute += CopyPropertyToItems_Execute;
        }

        /// <summary>
        /// Gets its result in two stages: the item filter runs as an XPO query, and the pairing
        /// with type properties runs in memory after ToList. For example, if a type defines
        /// properties A and B and an item already has A, only one ItemProperty, for B, is created
        /// for that item.
        /// </summary>
        private void CopyPropertyToItems_Execute(object sender, SimpleActionExecuteEventArgs e)
        {
            // Casts to XPObjectSpace to reach the XPO Session that XPQuery needs, so this handler
            // works only with an XPO object space.
            Session session = (ObjectSpace as XPObjectSpace).Session;
            XPQuery<Item> items = new XPQuery<Item>(session);
            ItemType[] selectedItemTypes = View.SelectedObjects.OfType<ItemType>().ToArray();
            // A detail view shows one ItemType, so CurrentObject is used there; in a list view the
            // selected ItemTypes decide which items are included.
            var filteredItems = View is DetailView ? items.Where(item => item.Type == (ItemType)View.CurrentObject) : items.Where(item => selectedItemTypes.Contains(item.Type));
            // The SelectMany yields one pair for each item and each property of its type, and the
            // Where keeps only pairs the item has no ItemProperty for. Running the action again
            // therefore adds nothing new.
            var query = filteredItems.Where(item => item.Type.Company.Oid == CurrentUserFilterHelper.CurrentCompanyID).ToList()
                 .SelectMany(item => item.Type.Properties, (Item item, ItemPropertyType p) => new {Property = p, Item = item })
                 .Where(z => !z.Item.Properties.Any(p => p.Property == z.Property));

            foreach (var z in query)
            {
                ItemProperty itemProperty = ObjectSpace.CreateObject<ItemProperty>();
                itemProperty.Property = z.Property;
                itemProperty.Item = z.Item;
            }
            // A single commit saves every new ItemProperty together.
            ObjectSpace.CommitChanges();
        }

        protected override void OnActivated()
        {
            base.OnActivated();
            // Subscribing to ModifiedChanged is what keeps the action state in step with pending
            // edits.
            ObjectSpace.ModifiedChanged += ObjectSpace_ModifiedChanged;
        }
        protected override void OnDeactivated()
        {
            ObjectSpace.ModifiedChanged -= ObjectSpace_ModifiedChanged;
            base.OnDeactivated();
        }
        void ObjectSpace_ModifiedChanged(object sender, EventArgs e)
        {
            UpdateActionState();
        }
        protected virtual void UpdateActionState()
        {
            if (View != null)
            {
                // Execute commits the whole object space, so the action is blocked while there are
                // unsaved edits to keep them from being saved with it.
                this.copyPropertyToItems.Enabled["ObjectSpaceModified"] = !View.ObjectSpace.IsModified;
            }
        }
    }
}
