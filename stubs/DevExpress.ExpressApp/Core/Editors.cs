// Stand-in for DevExpress XAF editors and layout (DevExpress.ExpressApp.Editors, .Layout): not served by any registry here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.Utils;

namespace DevExpress.ExpressApp.Editors {
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class ListEditorAttribute : Attribute {
        public ListEditorAttribute(Type listElementType, bool isDefault) { ListElementType = listElementType; IsDefault = isDefault; }
        public Type ListElementType { get; }
        public bool IsDefault { get; }
    }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class PropertyEditorAttribute : Attribute {
        public PropertyEditorAttribute(Type propertyType, string alias, bool isDefaultEditor) { PropertyType = propertyType; Alias = alias; IsDefaultEditor = isDefaultEditor; }
        public Type PropertyType { get; }
        public string Alias { get; }
        public bool IsDefaultEditor { get; }
    }
    /// <summary>
    /// Only six aliases are defined in this stub, while XAF's EditorAliases holds many more, so
    /// code naming any other alias will not compile against it.
    /// </summary>
    public static class EditorAliases {
        public const string StringPropertyEditor = "StringPropertyEditor";
        public const string IntegerPropertyEditor = "IntegerPropertyEditor";
        public const string DecimalPropertyEditor = "DecimalPropertyEditor";
        public const string DateTimePropertyEditor = "DateTimePropertyEditor";
        public const string BooleanPropertyEditor = "BooleanPropertyEditor";
        public const string LookupPropertyEditor = "LookupPropertyEditor";
    }

    public abstract class ViewItem : IDisposable {
        object control;
        protected ViewItem(Type objectType, string id) { ObjectType = objectType; Id = id; }
        public string Id { get; }
        public Type ObjectType { get; }
        public View View { get; private set; }
        public XafApplication Application { get; private set; }
        public virtual object CurrentObject { get; set; }
        public object Control => control;
        public bool IsControlCreated => control != null;
        public void SetView(View view) { View = view; }
        public virtual void Setup(XafApplication application) { Application = application; }
        public void CreateControl() {
            if (control != null) BreakLinksToControl();
            control = CreateControlCore();
            OnControlCreated();
        }
        protected abstract object CreateControlCore();
        protected virtual void OnControlCreated() { }
        public virtual void BreakLinksToControl() { control = null; }
        public virtual void Dispose() { BreakLinksToControl(); }
        public override string ToString() => Id;
    }

    public abstract class PropertyEditor : ViewItem {
        object currentObject;
        protected PropertyEditor(Type objectType, IModelMemberViewItem model) : base(objectType, model?.Id) {
            Model = model;
            PropertyName = model?.PropertyName;
            MemberInfo = string.IsNullOrEmpty(PropertyName) || objectType == null ? null : XafTypesInfo.Instance.FindTypeInfo(objectType).FindMember(PropertyName);
        }
        public IModelMemberViewItem Model { get; }
        public string PropertyName { get; }
        public IMemberInfo MemberInfo { get; }
        public BoolList AllowEdit { get; } = new BoolList();
        public string DisplayFormat => Model?.DisplayFormat;
        public string EditMask => Model?.EditMask;
        public override object CurrentObject { get => currentObject; set { currentObject = value; if (IsControlCreated) ReadValue(); } }
        public object PropertyValue {
            get => currentObject == null || MemberInfo == null ? null : MemberInfo.GetValue(currentObject);
            set { if (currentObject != null && MemberInfo != null) MemberInfo.SetValue(currentObject, value); }
        }
        public void ReadValue() => ReadValueCore();
        protected virtual void ReadValueCore() { }
        protected virtual void OnControlValueChanged() { }
        protected override void OnControlCreated() { base.OnControlCreated(); ReadValue(); }
    }

    public class ListPropertyEditor : PropertyEditor {
        public ListPropertyEditor(Type objectType, IModelMemberViewItem model) : base(objectType, model) { }
        public ListView ListView => Frame?.View as ListView;
        public NestedFrame Frame { get; protected set; }
        public override object CurrentObject {
            get => base.CurrentObject;
            set { base.CurrentObject = value; (ListView?.CollectionSource as PropertyCollectionSource)?.SetMasterObject(value); }
        }
        protected override object CreateControlCore() {
            if (Frame == null) Frame = Application.CreateNestedFrame(this, DevExpress.ExpressApp.Templates.TemplateContext.NestedFrame);
            var os = View.ObjectSpace;
            string viewId = Model.View?.Id ?? ObjectType.Name + "_" + PropertyName + "_ListView";
            var cs = Application.CreatePropertyCollectionSource(os, ObjectType, CurrentObject, MemberInfo, viewId, false, CollectionSourceMode.Normal);
            var listView = Application.CreateListView(viewId, cs, false);
            Frame.SetView(listView);
            listView.CreateControls();
            return listView.Control;
        }
        public override void BreakLinksToControl() { Frame?.SetView(null); base.BreakLinksToControl(); }
    }

    public class DetailPropertyEditor : PropertyEditor {
        public DetailPropertyEditor(Type objectType, IModelMemberViewItem model) : base(objectType, model) { }
        public DetailView DetailView => Frame?.View as DetailView;
        public NestedFrame Frame { get; protected set; }
        public override object CurrentObject {
            get => base.CurrentObject;
            set { base.CurrentObject = value; if (DetailView != null && DetailView.ObjectTypeInfo != null) DetailView.CurrentObject = PropertyValue; }
        }
        protected override object CreateControlCore() {
            if (Frame == null) Frame = Application.CreateNestedFrame(this, DevExpress.ExpressApp.Templates.TemplateContext.NestedFrame);
            var value = PropertyValue;
            var id = Model.View?.Id ?? Application.FindDetailViewId(value?.GetType() ?? MemberInfo?.MemberType ?? typeof(object));
            bool modelled = Application.Model?.Views?[id] is IModelDetailView;
            var detailView = Application.CreateDetailView(View.ObjectSpace, id, false, modelled ? value : null);
            Frame.SetView(detailView);
            detailView.CreateControls();
            return detailView.Control;
        }
        public override void BreakLinksToControl() { Frame?.SetView(null); base.BreakLinksToControl(); }
    }

    public abstract class ListEditor : IDisposable {
        object control, dataSource;
        protected ListEditor(IModelListView model) { Model = model; }
        public IModelListView Model { get; protected set; }
        public CollectionSourceBase CollectionSource { get; private set; }
        public XafApplication Application { get; private set; }
        public object Control => control;
        public bool AllowEdit { get; set; }
        public virtual object FocusedObject { get; set; }
        public virtual IList GetSelectedObjects() => FocusedObject == null ? new object[0] : new[] { FocusedObject };
        public event EventHandler SelectionChanged;
        public event EventHandler FocusedObjectChanged;
        public object DataSource {
            get => dataSource;
            set { dataSource = value; if (control != null) AssignDataSourceToControl(value); }
        }
        public virtual void Setup(CollectionSourceBase collectionSource, XafApplication application) { CollectionSource = collectionSource; Application = application; }
        public object CreateControls() {
            control = CreateControlsCore();
            if (dataSource != null) AssignDataSourceToControl(dataSource);
            OnControlsCreated();
            return control;
        }
        protected abstract object CreateControlsCore();
        protected virtual void AssignDataSourceToControl(object dataSource) { }
        protected virtual void OnControlsCreated() { }
        protected void OnSelectionChanged() => SelectionChanged?.Invoke(this, EventArgs.Empty);
        protected void OnFocusedObjectChanged() => FocusedObjectChanged?.Invoke(this, EventArgs.Empty);
        public virtual void BreakLinksToControls() { control = null; }
        public virtual void Dispose() { BreakLinksToControls(); }
    }
}

namespace DevExpress.ExpressApp.Layout {
    using DevExpress.ExpressApp.Editors;
    public abstract class LayoutManager : IDisposable {
        public abstract object LayoutControls(IModelNode layoutInfo, IList<ViewItem> viewItems);
        public virtual void Dispose() { }
    }
}
