/*
 * Offers a CloneTemplate choice action on ItemTest views whose items are the template ItemTests
 * visible under the current user's company filter. Picking one copies that template into every
 * selected non-template test. The item list is rebuilt on each activation, and on list views the
 * selected navigation item first decides whether templates or tests are listed.
 */
using System.Collections.Generic;
using System.ComponentModel;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.Persistent.Base;
using DevExpress.Xpo;
using DevExpress.Persistent.Validation;
using Brinerix.Module.Items;
namespace Brinerix.Module.Controllers {
    public class ItemTestTemplateController : ObjectViewController<ObjectView, ItemTest> {
        private SingleChoiceAction cloneTemplate;
        public ItemTestTemplateController() {
            // TrueForAll with "IsTemplate = false" enables the action only when every selected
            // object is a non-template, so no template becomes a clone target; LastExecutedItem
            // makes the button repeat the last chosen template.
            cloneTemplate = new SingleChoiceAction(this, "CloneTemplate", PredefinedCategory.View) {
                TargetObjectsCriteria = "IsTemplate = false",
                TargetObjectsCriteriaMode = TargetObjectsCriteriaMode.TrueForAll,
                ImageName = "AllItems",
                DefaultItemMode = DefaultItemMode.LastExecutedItem,
                ImageMode = ImageMode.UseActionImage,
                ItemType = SingleChoiceActionItemType.ItemIsOperation,
                ShowItemsOnClick = true
            };
            cloneTemplate.Execute += new SingleChoiceActionExecuteEventHandler(CloneTemplate_Execute);
        }
        void LoadTemplates()
        {
            // BeginUpdate and EndUpdate batch the clear and the adds into one refresh; Clear drops
            // the items of an earlier activation so templates are not listed twice.
            cloneTemplate.BeginUpdate();
            cloneTemplate.Items.Clear();
            CriteriaOperator filteredByCompany = CurrentUserFilterHelper.Filter(typeof(ItemTest));
            CriteriaOperator isTemplate = CriteriaOperator.Parse("IsTemplate = true");
            // CriteriaOperator.And skips null operands, so without a company filter only the
            // template condition applies.
            CriteriaOperator filter = CriteriaOperator.And(filteredByCompany, isTemplate);
            IList<ItemTest> templates = View.ObjectSpace.GetObjects<ItemTest>(filter);
            foreach (ItemTest template in templates)
            {
                // Data carries the template's Oid, which CloneTemplate_Execute hands to
                // GetObjectByKey.
                cloneTemplate.Items.Add(new ChoiceActionItem(template.Description, template.Oid));
            }
            cloneTemplate.EndUpdate();
        }
        private void CloneTemplate_Execute(object sender, SingleChoiceActionExecuteEventArgs e)
        {
            // The template is fetched into the view's object space so it and the targets belong to
            // the same space.
            ItemTest template = View.ObjectSpace.GetObjectByKey<ItemTest>(e.SelectedChoiceActionItem.Data);
            foreach (ItemTest itemTest in e.SelectedObjects)
            {
                template.CloneTo(itemTest);
            }
            // List views save at once; in a detail view the copied values stay uncommitted in the
            // object space until saved there.
            if (View is ListView)
            {
                View.ObjectSpace.CommitChanges();
            }
        }
        protected override void OnActivated()
        {
            base.OnActivated();
            // The navigation item the user opened decides whether the shared list shows templates
            // or tests. Reusing the "IsTemplate" key replaces the earlier filter instead of
            // stacking it, and other navigation items, or none, leave the criteria as they were.
            if (View is ListView)
            {
                ChoiceActionItem selectedNavigationItem = Frame.Application.MainWindow.GetController<DevExpress.ExpressApp.SystemModule.ShowNavigationItemController>().ShowNavigationItemAction.SelectedItem;
                if (selectedNavigationItem?.Id == "ItemTestTemplate")
                {
                    ((ListView)View).CollectionSource.Criteria["IsTemplate"] = new BinaryOperator("IsTemplate", true);
                }
                else if (selectedNavigationItem?.Id == "ItemTest_ListView")
                {
                    ((ListView)View).CollectionSource.Criteria["IsTemplate"] = new BinaryOperator("IsTemplate", false);
                }
            }
            // Runs after the list criteria is set, on every activation, so added or renamed
            // templates appear.
            LoadTemplates();
        }
    }
}
