// Stand-in for DevExpress XAF system controllers (SystemModule, ConditionalAppearance, ViewVariantsModule): not served by any registry here.
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.ExpressApp.Actions;
using DevExpress.Persistent.Validation;

namespace DevExpress.ExpressApp.SystemModule {
    public enum NewObjectActionItemListMode { Default, ExcludeBaseType, LastUsedItems }

    /// <summary>
    /// In a list view, the new object goes straight into the collection source, and in a detail
    /// view it replaces the current object. XAF's controller shows the new object in a detail view
    /// instead.
    /// </summary>
    public class NewObjectViewController : ViewController<ObjectView> {
        public NewObjectViewController() {
            NewObjectAction = new SingleChoiceAction(this, "New", "ObjectsCreation") { ItemType = SingleChoiceActionItemType.ItemIsOperation };
            NewObjectAction.Execute += (s, e) => {
                var type = e.SelectedChoiceActionItem?.Data as Type ?? View.ObjectTypeInfo.Type;
                var obj = View.ObjectSpace.CreateObject(type);
                if (View is ListView lv) lv.CollectionSource.Add(obj);
                else if (View is DetailView dv) dv.CurrentObject = obj;
            };
        }
        public SingleChoiceAction NewObjectAction { get; }
        public NewObjectActionItemListMode NewObjectActionItemListMode { get; set; }
        protected override void OnViewControllersActivated() { base.OnViewControllersActivated(); UpdateItems(); }
        void UpdateItems() {
            NewObjectAction.Items.Clear();
            var baseType = View?.ObjectTypeInfo;
            if (baseType == null) return;
            var types = new[] { baseType }.Concat(baseType.Descendants).Where(t => !t.IsAbstract && !t.IsInterface && t.IsPersistent);
            if (NewObjectActionItemListMode == NewObjectActionItemListMode.ExcludeBaseType && baseType.Descendants.Any()) types = types.Where(t => t.Type != baseType.Type);
            foreach (var t in types.Distinct()) NewObjectAction.Items.Add(new ChoiceActionItem(t.FullName, t.Name, t.Type));
        }
    }

    /// <summary>
    /// Only Save is provided. XAF's ModificationsController also offers SaveAndClose, SaveAndNew
    /// and Cancel actions.
    /// </summary>
    public class ModificationsController : ViewController<ObjectView> {
        public ModificationsController() {
            SaveAction = new SimpleAction(this, "Save", "Save");
            SaveAction.Execute += (s, e) => {
                Validator.RuleSet.ValidateAll(ObjectSpace, ObjectSpace.ModifiedObjects.Cast<object>().Where(o => !ObjectSpace.IsDeletedObject(o)).ToList(), DefaultContexts.Save);
                ObjectSpace.CommitChanges();
            };
        }
        public SimpleAction SaveAction { get; }
    }

    public class DeleteObjectsViewController : ViewController<ObjectView> {
        public DeleteObjectsViewController() {
            // Objects are deleted without a confirmation prompt, unlike XAF, where the Delete
            // action asks the user to confirm first.
            DeleteAction = new SimpleAction(this, "Delete", "Edit") { SelectionDependencyType = SelectionDependencyType.RequireMultipleObjects };
            DeleteAction.Execute += (s, e) => {
                Validator.RuleSet.ValidateAll(ObjectSpace, e.SelectedObjects, DefaultContexts.Delete);
                foreach (var o in e.SelectedObjects.Cast<object>().ToList()) ObjectSpace.Delete(o);
                if (View is ListView || View.IsRoot) ObjectSpace.CommitChanges();
            };
        }
        public SimpleAction DeleteAction { get; }
    }

    public class ObjectMethodActionsViewController : ViewController<ObjectView> {
        readonly List<SimpleAction> created = new List<SimpleAction>();
        protected override void OnActivated() {
            base.OnActivated();
            var type = View.ObjectTypeInfo?.Type;
            if (type == null) return;
            foreach (var m in type.GetMethods().Where(x => !x.IsStatic && x.GetParameters().Length == 0)) {
                var a = (DevExpress.Persistent.Base.ActionAttribute)Attribute.GetCustomAttribute(m, typeof(DevExpress.Persistent.Base.ActionAttribute));
                if (a == null) continue;
                var action = new SimpleAction(this, type.Name + "." + m.Name, "RecordEdit") {
                    Caption = a.Caption ?? m.Name, ToolTip = a.ToolTip, ImageName = a.ImageName, TargetObjectsCriteria = a.TargetObjectsCriteria,
                    SelectionDependencyType = a.SelectionDependencyType == DevExpress.Persistent.Base.MethodActionSelectionDependencyType.RequireSingleObject ? SelectionDependencyType.RequireSingleObject : SelectionDependencyType.RequireMultipleObjects
                };
                action.Execute += (s, e) => {
                    foreach (var o in e.SelectedObjects.Cast<object>().ToList()) m.Invoke(o, null);
                    if (a.AutoCommit) ObjectSpace.CommitChanges();
                };
                created.Add(action);
            }
        }
        protected override void OnDeactivated() {
            foreach (var a in created) { Actions.Remove(a); a.Dispose(); }
            created.Clear();
            base.OnDeactivated();
        }
    }

    public class ShowNavigationItemController : WindowController {
        public ShowNavigationItemController() {
            TargetWindowType = TargetWindowType.Main;
            ShowNavigationItemAction = new SingleChoiceAction(this, "ShowNavigationItem", "ViewsNavigation") { ItemType = SingleChoiceActionItemType.ItemIsMode };
            ShowNavigationItemAction.Execute += (s, e) => {
                if (e.SelectedChoiceActionItem?.Data is ViewShortcut shortcut) Frame.SetView(Application.ProcessShortcut(shortcut));
            };
        }
        public SingleChoiceAction ShowNavigationItemAction { get; }
        protected override void OnActivated() {
            base.OnActivated();
            ShowNavigationItemAction.Items.Clear();
            var root = Application?.Model?.NavigationItems?.Items;
            if (root != null) Fill(root, ShowNavigationItemAction.Items);
        }
        static void Fill(IEnumerable<DevExpress.ExpressApp.Model.IModelNavigationItem> nodes, ChoiceActionItemCollection items) {
            foreach (var n in nodes) {
                if (!n.Visible) continue;
                var item = new ChoiceActionItem(n.Id, n.Caption ?? n.Id, n.View == null ? null : new ViewShortcut(n.View.Id));
                items.Add(item);
                if (n.Items != null) Fill(n.Items, item.Items);
            }
        }
    }
}

namespace DevExpress.ExpressApp.ConditionalAppearance {
    // The project's handlers read nothing from these arguments, and no appearance rule is applied here.
    public class CollectAppearanceRulesEventArgs : EventArgs { }
    public class ApplyAppearanceEventArgs : EventArgs { }
    public class AppearanceController : ViewController {
        public event EventHandler<CollectAppearanceRulesEventArgs> CollectAppearanceRules;
        public event EventHandler<ApplyAppearanceEventArgs> CustomApplyAppearance;
    }
}

namespace DevExpress.ExpressApp.ViewVariantsModule {
    public class VariantInfo {
        public VariantInfo(string id, string viewId, string caption) { Id = id; ViewID = viewId; Caption = caption; }
        public string Id { get; }
        public string ViewID { get; }
        public string Caption { get; }
        public override string ToString() => Caption;
    }
    public class VariantsInfo {
        public VariantsInfo(string currentVariantId, IEnumerable<VariantInfo> items) { CurrentVariantId = currentVariantId; Items = items.ToList(); }
        public string CurrentVariantId { get; set; }
        public IList<VariantInfo> Items { get; }
        public VariantInfo FindById(string id) => Items.FirstOrDefault(v => v.Id == id);
    }
    public class FrameViewVariantsManager {
        readonly ChangeVariantController owner;
        public FrameViewVariantsManager(ChangeVariantController owner) { this.owner = owner; }
        public VariantsInfo Variants { get; set; }
        public void RefreshVariants() {
            var view = owner.View;
            var node = (view?.Model as IModelViewVariants)?.Variants;
            Variants = null;
            if (node == null || node.Count == 0) return;
            var items = node.Select(v => new VariantInfo(v.Id, v.View?.Id ?? v.Id, v.Caption ?? v.Id)).ToList();
            var current = items.FirstOrDefault(i => i.ViewID == view.Id)?.Id ?? items[0].Id;
            Variants = new VariantsInfo(current, items);
            owner.FillItems();
        }
        public void ChangeToVariant(VariantInfo variant) {
            var view = owner.View as ListView;
            var frame = owner.Frame;
            if (variant == null || view == null || Variants == null) return;
            var app = frame.Application;
            var pcs = view.CollectionSource as PropertyCollectionSource;
            var cs = pcs != null
                ? app.CreatePropertyCollectionSource(view.ObjectSpace, pcs.MasterObjectType, pcs.MasterObject, pcs.MemberInfo, variant.ViewID, pcs.IsServerMode, pcs.Mode)
                : app.CreateCollectionSource(view.ObjectSpace, view.ObjectTypeInfo.Type, variant.ViewID);
            if (pcs == null) foreach (var c in view.CollectionSource.Criteria) cs.Criteria[c.Key] = c.Value;
            bool created = view.IsControlCreated;
            Variants.CurrentVariantId = variant.Id;
            var newView = app.CreateListView(variant.ViewID, cs, view.IsRoot);
            frame.SetView(newView, true, frame);
            if (created) newView.CreateControls();
            owner.ChangeVariantAction.SelectedItem = owner.ChangeVariantAction.Items.FirstOrDefault(i => i.Data == variant);
        }
    }
    public class ChangeVariantController : ViewController<ObjectView> {
        public ChangeVariantController() {
            ChangeVariantAction = new SingleChoiceAction(this, "ChangeVariant", "View") { ItemType = SingleChoiceActionItemType.ItemIsMode };
            CurrentFrameViewVariantsManager = new FrameViewVariantsManager(this);
            ChangeVariantAction.Execute += (s, e) => CurrentFrameViewVariantsManager.ChangeToVariant(e.SelectedChoiceActionItem?.Data as VariantInfo);
        }
        public SingleChoiceAction ChangeVariantAction { get; }
        public FrameViewVariantsManager CurrentFrameViewVariantsManager { get; }
        protected override void OnActivated() {
            base.OnActivated();
            var m = CurrentFrameViewVariantsManager;
            if (m.Variants == null || !m.Variants.Items.Any(v => v.ViewID == View.Id)) m.RefreshVariants();
            FillItems();
        }
        internal void FillItems() {
            var v = CurrentFrameViewVariantsManager.Variants;
            ChangeVariantAction.Items.Clear();
            if (v != null) foreach (var i in v.Items) ChangeVariantAction.Items.Add(new ChoiceActionItem(i.Id, i.Caption, i));
            ChangeVariantAction.SelectedItem = ChangeVariantAction.Items.FirstOrDefault(i => ((VariantInfo)i.Data).Id == v?.CurrentVariantId);
            ChangeVariantAction.Active["HasVariants"] = ChangeVariantAction.Items.Count > 1;
        }
    }
}
