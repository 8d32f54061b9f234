/*
 * Switches a nested list of a test's measurements between a cycle layout and a plain layout,
 * depending on whether any of the test's measurements have measurement cycles. The "New Cyclic
 * Measurement" action is shown only in the cycle case. The check runs when the frame's view
 * controllers are activated, when the enclosing detail view's current object changes, and after a
 * measurement is added to the tracked test's collection. Activation subscribes to the enclosing
 * detail view, to master-object changes and to the test's measurement collection, and deactivation
 * removes each of these handlers.
 */
#pragma warning disable 1591
using System;
using System.Linq;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.Xpo;
using DevExpress.ExpressApp.ViewVariantsModule;
using DevExpress.Persistent.Base;
using Brinerix.Module.Items;

namespace Brinerix.Module.Controllers
{
    public class ShowHideMeasurementColumns : ObjectViewController<ListView, Measurement>
    {
        public ShowHideMeasurementColumns()
        {
            // The parent test is the master object of the nested list, so this controller works
            // only when the list is shown inside another view.
            this.TargetViewNesting = Nesting.Nested;

            addNewCyclicMeasurement = new SimpleAction(this, "AddNewCyclicMeasurement", PredefinedCategory.Edit)
            {
                Caption = "New Cyclic Measurement"
            };
            addNewCyclicMeasurement.Executed += AddNewCyclicMeasurement_Executed;
        }

        private SimpleAction addNewCyclicMeasurement;

        private DetailView detailView;

        private Test trackedTest;

        /// <summary>
        /// Adds one new measurement to the same test for each distinct measurement that has cycles.
        /// For example, two such measurements yield two new ones.
        /// </summary>
        private void AddNewCyclicMeasurement_Executed(object sender, ActionBaseEventArgs e)
        {
            // The cast throws unless the list's collection source is a property collection whose
            // master object is a Test.
            Test test = (Test)((PropertyCollectionSource)View.CollectionSource).MasterObject;
            var lastMeasurements = test.Measurements.Where(m => m.HasMeasurementCycles).Select(m => m).Distinct().ToList();

            foreach (var m in lastMeasurements)
            {
                var newMeasurement = ObjectSpace.CreateObject<Measurement>();

                // The date is set to the current time only when the source measurement's company
                // config asks for automatic dates; otherwise it keeps the default DateTime value.
                newMeasurement.Date = m.Company.Config.AutoInsertMeasurementDate ? DateTime.Now : new DateTime();
                newMeasurement.Test = test;
            }
        }

        protected override void OnActivated()
        {
            base.OnActivated();

            AttachParentView();
            // If the master object is not known yet, collection tracking is deferred until
            // MasterObjectChanged fires; a later master (another test) is tracked instead.
            if (View.CollectionSource is PropertyCollectionSource)
            {
                var pcs = (PropertyCollectionSource)View.CollectionSource;
                if (pcs.MasterObject != null)
                {
                    AttachCollectionChanged();
                }
                pcs.MasterObjectChanged += ShowHideMeasurementColumns_MasterObjectChanged;
            }
        }

        /// <summary>
        /// Returns null when the list is not a property collection or its master is not a Test.
        /// Callers treat null as a test with no cycles.
        /// </summary>
        private Test GetParent()
        {
            if (View.CollectionSource is PropertyCollectionSource)
            {
                return ((PropertyCollectionSource)View.CollectionSource).MasterObject as Test;
            }
            return null;
        }

        private void HideShowNewCyclicMeasurement()
        {
            var test = GetParent();
            bool hasCycles = false;

            if (test != null)
            {
                hasCycles = test.Measurements.Any(m => m.HasMeasurementCycles);
            }

            // This key is one of the action's activity reasons. The action is shown only while
            // every reason is true.
            addNewCyclicMeasurement.Active["ItemHasMeasurementCycles"] = hasCycles;
        }

        private void AttachParentView()
        {
            // The nested frame's view item belongs to the enclosing view. If that view is not a
            // detail view, no handler is attached and the field stays null.
            detailView = ((NestedFrame)Frame).ViewItem.View as DetailView;
            if(detailView != null)
            {
                detailView.CurrentObjectChanged += DetailView_CurrentObjectChanged;
            }
        }

        void DetailView_CurrentObjectChanged(object sender, EventArgs e)
        {
           ShowHide();
        }

       

        /// <summary>
        /// Moves the collection subscription to the current parent test, so additions to that test
        /// trigger the layout check.
        /// </summary>
        private void AttachCollectionChanged()
        {
            // Detaching the tracked test first keeps repeated calls from subscribing twice and
            // leaves no handler on a test the view no longer shows.
            if (trackedTest != null)
            {
                trackedTest.Measurements.CollectionChanged -= Measurements_CollectionChanged;
            }
            trackedTest = GetParent();
            if (trackedTest != null)
            {
                trackedTest.Measurements.CollectionChanged += Measurements_CollectionChanged;
            }
        }

        void ShowHideMeasurementColumns_MasterObjectChanged(object sender, EventArgs e)
        {

            AttachCollectionChanged();
        }

        void Measurements_CollectionChanged(object sender, XPCollectionChangedEventArgs e)
        {
            // Only additions trigger the check. Removing the last cycle measurement leaves the
            // current layout as it is.
            if (e.CollectionChangedType == XPCollectionChangedType.AfterAdd)
            {
                ShowHide();
            }
        }

        /// <summary>
        /// This runs after every controller of the frame is active, so the variant controller can
        /// be found here.
        /// </summary>
        protected override void OnViewControllersActivated()
        {
            base.OnViewControllersActivated();
            ShowHide();
        }

        protected override void OnDeactivated()
        {
            if (View.CollectionSource is PropertyCollectionSource)
            {
                ((PropertyCollectionSource)View.CollectionSource).MasterObjectChanged -= ShowHideMeasurementColumns_MasterObjectChanged;
            }
            if (trackedTest != null)
            {
                trackedTest.Measurements.CollectionChanged -= Measurements_CollectionChanged;
                trackedTest = null;
            }
            if (detailView != null)
            {
                detailView.CurrentObjectChanged -= DetailView_CurrentObjectChanged;
            }
            base.OnDeactivated();
        }


        private void ShowHide()
        {
            var changeVariantController = Frame.GetController<ChangeVariantController>();

            if (changeVariantController != null)
            {
                // Turns off the manual variant switch under the "Measurement" key, so the layout
                // stays under this controller's control.
                changeVariantController.ChangeVariantAction.Active["Measurement"] = false;

                var test = GetParent();
                // The cycle layout is used if at least one measurement has cycles. A missing test
                // falls back to the plain layout.
                var newVariant = test != null && test.Measurements.Any(m => m.HasMeasurementCycles)
                                    ? "Test_Measurements_Cycle_ListView"
                                    : "Test_Measurements_ListView";

                // The variants are refreshed when they are not loaded yet. If they are still null
                // afterwards, no switch is made.
                if (changeVariantController.CurrentFrameViewVariantsManager.Variants == null)
                    changeVariantController.CurrentFrameViewVariantsManager.RefreshVariants();

                if (changeVariantController.CurrentFrameViewVariantsManager.Variants != null)
                {
                    // The view switches only when the wanted variant differs from the current one,
                    // so the list is not rebuilt when nothing changes.
                    if (changeVariantController.CurrentFrameViewVariantsManager.Variants.CurrentVariantId != newVariant)
                        changeVariantController.CurrentFrameViewVariantsManager.ChangeToVariant(changeVariantController.CurrentFrameViewVariantsManager.Variants.FindById(newVariant));
                }

                // The action's visibility is updated only when the variant controller exists.
                HideShowNewCyclicMeasurement();
            }
        }
    }
}
