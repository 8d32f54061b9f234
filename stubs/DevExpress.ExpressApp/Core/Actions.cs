// Stand-in for DevExpress XAF actions (DevExpress.ExpressApp.Actions): not served by any registry here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp.Templates;

namespace DevExpress.ExpressApp.Utils {
    /// <summary>
    /// An action runs only while every key in its Active and Enabled BoolLists is true, and a key
    /// never set reads as true. ActionBase.UpdateState sets the TargetObjectType,
    /// SelectionDependency and TargetObjectsCriteria keys. ExecuteCore calls UpdateState again
    /// first and returns silently if any key is false, so Execute handlers never run.
    /// ActionList.Add ties an action to its controller and copies the controller's activation into
    /// the "Controller active" key. State is recomputed only on execute, on add, or when the
    /// criteria text is assigned, not when the selection changes.
    /// </summary>
    public class BoolList {
        readonly Dictionary<string, bool> items = new Dictionary<string, bool>();
        public event EventHandler<EventArgs> Changed;
        public bool this[string key] {
            get => !items.TryGetValue(key, out var v) || v;
            set { if (items.TryGetValue(key, out var old) && old == value) return; bool before = ResultValue; items[key] = value; if (before != ResultValue) Changed?.Invoke(this, EventArgs.Empty); }
        }
        public bool ResultValue => items.Values.All(v => v);
        public static implicit operator bool(BoolList list) => list.ResultValue;
    }
}

namespace DevExpress.ExpressApp.Templates {
    public enum ActionItemPaintStyle { Default, Caption, Image, CaptionAndImage }
    public enum TemplateContext { Undefined, ApplicationWindow, View, PopupWindow, LookupWindow, NestedFrame, LookupControl }
}

namespace DevExpress.ExpressApp.Actions {
    using DevExpress.ExpressApp.Utils;
    public enum SelectionDependencyType { Independent, RequireSingleObject, RequireMultipleObjects }
    public enum DefaultItemMode { FirstActiveItem, LastExecutedItem }
    public enum ImageMode { UseActionImage, UseItemImage }
    public enum SingleChoiceActionItemType { ItemIsMode, ItemIsOperation }
    public enum TargetObjectsCriteriaMode { TrueAtLeastOnce, TrueForAll }

    public class ActionBaseEventArgs : EventArgs {
        public ActionBaseEventArgs(ActionBase action) { Action = action; }
        public ActionBase Action { get; }
    }
    public class SimpleActionExecuteEventArgs : ActionBaseEventArgs {
        public SimpleActionExecuteEventArgs(ActionBase action, IList selectedObjects) : base(action) { SelectedObjects = selectedObjects ?? new object[0]; }
        public IList SelectedObjects { get; }
        object current;
        public object CurrentObject { get => current ?? (SelectedObjects.Count > 0 ? SelectedObjects[0] : null); set => current = value; }
    }
    public class SingleChoiceActionExecuteEventArgs : SimpleActionExecuteEventArgs {
        public SingleChoiceActionExecuteEventArgs(ActionBase action, IList selectedObjects, ChoiceActionItem item) : base(action, selectedObjects) { SelectedChoiceActionItem = item; }
        public ChoiceActionItem SelectedChoiceActionItem { get; }
    }
    public delegate void SimpleActionExecuteEventHandler(object sender, SimpleActionExecuteEventArgs e);
    public delegate void SingleChoiceActionExecuteEventHandler(object sender, SingleChoiceActionExecuteEventArgs e);

    public abstract class ActionBase : Component {
        string criteria;
        protected ActionBase(IContainer container) { container?.Add(this); }
        protected ActionBase(Controller owner, string id, string category) {
            Id = id; Caption = id; Category = category;
            owner?.Actions.Add(this);
        }
        public string Id { get; set; }
        public string Caption { get; set; }
        public string Category { get; set; }
        public string ToolTip { get; set; }
        /// <summary>
        /// The message is stored but never shown: execution here goes straight to the handlers,
        /// whereas XAF first asks the user to confirm.
        /// </summary>
        public string ConfirmationMessage { get; set; }
        public string ImageName { get; set; }
        public ActionItemPaintStyle PaintStyle { get; set; }
        public Type TargetObjectType { get; set; }
        public string TargetObjectsCriteria { get => criteria; set { criteria = value; UpdateState(); } }
        public TargetObjectsCriteriaMode TargetObjectsCriteriaMode { get; set; }
        public SelectionDependencyType SelectionDependencyType { get; set; }
        public BoolList Active { get; } = new BoolList();
        public BoolList Enabled { get; } = new BoolList();
        public Controller Controller { get; internal set; }
        public event EventHandler<ActionBaseEventArgs> Executed;
        protected object CurrentObject => (Controller as ViewController)?.View?.CurrentObject;
        public IList SelectionContextObjects => (Controller as ViewController)?.View?.SelectedObjects ?? new object[0];

        internal void UpdateState() {
            var view = (Controller as ViewController)?.View;
            Active["TargetObjectType"] = TargetObjectType == null || view is ObjectView ov && ov.ObjectTypeInfo != null && TargetObjectType.IsAssignableFrom(ov.ObjectTypeInfo.Type);
            var sel = SelectionContextObjects.Cast<object>().ToList();
            bool dep = SelectionDependencyType == SelectionDependencyType.Independent
                || SelectionDependencyType == SelectionDependencyType.RequireSingleObject && sel.Count == 1
                || SelectionDependencyType == SelectionDependencyType.RequireMultipleObjects && sel.Count > 0;
            Enabled["SelectionDependency"] = dep;
            var op = string.IsNullOrEmpty(TargetObjectsCriteria) ? null : CriteriaOperator.Parse(TargetObjectsCriteria);
            Enabled["TargetObjectsCriteria"] = ReferenceEquals(op, null) || (TargetObjectsCriteriaMode == TargetObjectsCriteriaMode.TrueForAll ? sel.All(o => op.Fit(o)) : sel.Any(o => op.Fit(o)));
        }
        protected void ExecuteCore(Func<IList, SimpleActionExecuteEventArgs> raise) {
            UpdateState();
            if (!Active || !Enabled) return;
            var e = raise(SelectionContextObjects);
            Executed?.Invoke(this, e);
        }
        public abstract void DoExecute();
        public override string ToString() => Id;
    }

    public class ActionList : List<ActionBase> {
        readonly Controller owner;
        public ActionList(Controller owner) { this.owner = owner; }
        public new void Add(ActionBase action) { if (action == null || Contains(action)) return; action.Controller = owner; action.Active["Controller active"] = owner.IsActivated; base.Add(action); }
        public ActionBase this[string id] => this.FirstOrDefault(a => a.Id == id);
    }

    public class SimpleAction : ActionBase {
        public SimpleAction(IContainer container) : base(container) { }
        public SimpleAction(Controller owner, string id, string category) : base(owner, id, category) { }
        public SimpleAction(Controller owner, string id, DevExpress.Persistent.Base.PredefinedCategory category) : base(owner, id, category.ToString()) { }
        public event SimpleActionExecuteEventHandler Execute;
        public override void DoExecute() => ExecuteCore(sel => { var e = new SimpleActionExecuteEventArgs(this, sel) { CurrentObject = CurrentObject }; Execute?.Invoke(this, e); return e; });
    }

    public class ChoiceActionItem {
        public ChoiceActionItem(string caption, object data) : this(caption, caption, data) { }
        public ChoiceActionItem(string id, string caption, object data) { Id = id; Caption = caption; Data = data; }
        public string Id { get; set; }
        public string Caption { get; set; }
        public object Data { get; set; }
        public ChoiceActionItemCollection Items { get; } = new ChoiceActionItemCollection();
        public override string ToString() => Caption;
    }
    public class ChoiceActionItemCollection : List<ChoiceActionItem> {
        public ChoiceActionItem FindItemByID(string id) {
            foreach (var i in this) { if (i.Id == id) return i; var c = i.Items.FindItemByID(id); if (c != null) return c; }
            return null;
        }
    }

    public class SingleChoiceAction : ActionBase {
        public SingleChoiceAction(Controller owner, string id, string category) : base(owner, id, category) { }
        public SingleChoiceAction(Controller owner, string id, DevExpress.Persistent.Base.PredefinedCategory category) : base(owner, id, category.ToString()) { }
        public ChoiceActionItemCollection Items { get; } = new ChoiceActionItemCollection();
        public ChoiceActionItem SelectedItem { get; set; }
        public DefaultItemMode DefaultItemMode { get; set; }
        public ImageMode ImageMode { get; set; }
        public SingleChoiceActionItemType ItemType { get; set; }
        public bool ShowItemsOnClick { get; set; }
        public event SingleChoiceActionExecuteEventHandler Execute;
        /// <summary>
        /// Both do nothing in this stub, whereas in XAF they suspend and then resume the action's
        /// change notifications.
        /// </summary>
        public void BeginUpdate() { }
        public void EndUpdate() { }
        public void DoExecute(ChoiceActionItem item) {
            ExecuteCore(sel => {
                if (ItemType == SingleChoiceActionItemType.ItemIsMode) SelectedItem = item;
                var e = new SingleChoiceActionExecuteEventArgs(this, sel, item) { CurrentObject = CurrentObject };
                Execute?.Invoke(this, e);
                if (ItemType == SingleChoiceActionItemType.ItemIsOperation && DefaultItemMode == DefaultItemMode.LastExecutedItem) SelectedItem = item;
                return e;
            });
        }
        public override void DoExecute() => DoExecute(SelectedItem ?? Items.FirstOrDefault());
    }
}
