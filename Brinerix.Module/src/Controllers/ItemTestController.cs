/*
 * Adds three view actions to ItemTest views, and each one runs a single method on every selected
 * test and then commits the view's object space. The three constructor blocks differ only in id,
 * image and handler, and the three handlers share one pattern: change all selected tests first,
 * then save once.
 */
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.Persistent.Base;
using DevExpress.Xpo;
using Brinerix.Module.Items;

namespace Brinerix.Module.Controllers {
    /// <summary>
    /// Actions are enabled only when every selected test has IsTemplate = false, so templates are
    /// never recalculated or changed here.
    /// </summary>
    public class ItemTestController : ObjectViewController<ObjectView, ItemTest> {
        private SimpleAction importMissingItemProperties;
        private SimpleAction recalculateItemTest;
        private SimpleAction resetTolerances;

        public ItemTestController() {
            importMissingItemProperties = new SimpleAction(this, "ImportMissingItemProperties", PredefinedCategory.View) {
                TargetObjectsCriteria = "IsTemplate = false",
                TargetObjectsCriteriaMode = TargetObjectsCriteriaMode.TrueForAll
            };
            importMissingItemProperties.Execute += new SimpleActionExecuteEventHandler(ImportMissingItemProperties_Execute);

            recalculateItemTest = new SimpleAction(this, "RecalculateItemTest", PredefinedCategory.View) {
                TargetObjectsCriteria = "IsTemplate = false",
                TargetObjectsCriteriaMode = TargetObjectsCriteriaMode.TrueForAll,
                ImageName = "Spiral"
            };
            recalculateItemTest.Execute += new SimpleActionExecuteEventHandler(recalculateItemTest_Execute);

            resetTolerances = new SimpleAction(this, "ResetTolerances", PredefinedCategory.View) {
                TargetObjectsCriteria = "IsTemplate = false",
                TargetObjectsCriteriaMode = TargetObjectsCriteriaMode.TrueForAll,
                ImageName = "TemplatesV2Images.Action_Fullscreen"
            };
            resetTolerances.Execute += new SimpleActionExecuteEventHandler(resetTolerances_Execute);
        }

        /// <summary>
        /// All selected tests are changed first and then saved in a single CommitChanges. With an
        /// empty selection the commit has nothing to save.
        /// </summary>
        private void ImportMissingItemProperties_Execute(object sender, SimpleActionExecuteEventArgs e) {
            // The foreach casts each selected object to ItemTest, which holds because the
            // controller is typed to ItemTest views.
            foreach (ItemTest itemTest in e.SelectedObjects) {
                itemTest.PopulateItemProperties();
            }
            View.ObjectSpace.CommitChanges();
        }

        /// <summary>
        /// Recalculate runs on each selected test before the single commit, so an exception inside
        /// the loop skips the commit and leaves earlier tests changed but unsaved in the object
        /// space.
        /// </summary>
        private void recalculateItemTest_Execute(object sender, SimpleActionExecuteEventArgs e) {
            foreach (ItemTest itemTest in e.SelectedObjects) {
                itemTest.Recalculate();
            }
            View.ObjectSpace.CommitChanges();
        }

        /// <summary>
        /// Only the tolerances are recomputed here, through RecalculateTolerances, and all selected
        /// tests are saved together by the commit after the loop.
        /// </summary>
        private void resetTolerances_Execute(object sender, SimpleActionExecuteEventArgs e) {
            foreach (ItemTest itemTest in e.SelectedObjects) {
                itemTest.RecalculateTolerances();
            }
            // The view's own object space is committed, so any other unsaved edits in that view
            // are saved along with the tolerance changes.
            View.ObjectSpace.CommitChanges();
        }
    }
}
