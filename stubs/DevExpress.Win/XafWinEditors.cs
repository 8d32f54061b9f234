// Stand-in for DevExpress XAF for WinForms editors (DevExpress.ExpressApp.Win.Editors): not served by any registry here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using DevExpress.Data.Filtering;
using DevExpress.Data;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Model;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Mask;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;

namespace DevExpress.ExpressApp.Win.Editors {
    public class RepositoryItemStringEdit : RepositoryItemTextEdit {
        protected override BaseEdit CreateEditorCore() => new StringEdit();
    }
    public class RepositoryItemDecimalEdit : RepositoryItemTextEdit {
        public RepositoryItemDecimalEdit() { Mask.MaskType = MaskType.Numeric; }
    }
    public class RepositoryItemIntegerEdit : RepositoryItemTextEdit {
        public RepositoryItemIntegerEdit() { Mask.MaskType = MaskType.Numeric; }
    }
    public class StringEdit : TextEdit {
        public new RepositoryItemStringEdit Properties => (RepositoryItemStringEdit)base.Properties;
        protected override RepositoryItem CreateProperties() => new RepositoryItemStringEdit();
    }

    public abstract class DXPropertyEditor : PropertyEditor {
        bool reading;
        protected DXPropertyEditor(Type objectType, IModelMemberViewItem model) : base(objectType, model) { }
        public new BaseEdit Control => base.Control as BaseEdit;
        protected override object CreateControlCore() {
            return CreateItem()?.CreateEditor();
        }
        protected virtual RepositoryItem CreateRepositoryItem() => null;
        internal RepositoryItem CreateItem() { var item = CreateRepositoryItem(); if (item != null) SetupRepositoryItem(item); return item; }
        protected virtual void SetupRepositoryItem(RepositoryItem item) {
            item.ReadOnly = !AllowEdit || (Model != null && !Model.AllowEdit);
            if (!string.IsNullOrEmpty(DisplayFormat)) item.DisplayFormat.FormatString = DisplayFormat;
            if (item is RepositoryItemTextEdit text && !string.IsNullOrEmpty(EditMask)) {
                text.Mask.EditMask = EditMask;
                if (text.Mask.MaskType == MaskType.None) text.Mask.MaskType = DefaultMaskType;
            }
        }
        protected virtual MaskType DefaultMaskType => MaskType.Simple;
        protected override void OnControlCreated() {
            if (Control != null) {
                Control.EditValueChanged += (s, e) => { if (!reading) OnControlValueChanged(); };
                if (!string.IsNullOrEmpty(Model?.ToolTip)) Control.ToolTip = Model.ToolTip;
            }
            base.OnControlCreated();
        }
        protected override void ReadValueCore() {
            if (Control == null) return;
            reading = true;
            try { Control.EditValue = PropertyValue; } finally { reading = false; }
        }
    }

    [PropertyEditor(typeof(string), EditorAliases.StringPropertyEditor, true)]
    public class StringPropertyEditor : DXPropertyEditor {
        public StringPropertyEditor(Type objectType, IModelMemberViewItem model) : base(objectType, model) { }
        protected override MaskType DefaultMaskType => MaskType.RegEx;
        protected override RepositoryItem CreateRepositoryItem() {
            var values = Model?.GetValue<string>("PredefinedValues");
            return string.IsNullOrEmpty(values) ? new RepositoryItemStringEdit() : (RepositoryItem)new RepositoryItemLookUpEdit { DataSource = values.Split(';').ToList() };
        }
    }
    [PropertyEditor(typeof(DateTime), EditorAliases.DateTimePropertyEditor, true)]
    public class DatePropertyEditor : DXPropertyEditor {
        public DatePropertyEditor(Type objectType, IModelMemberViewItem model) : base(objectType, model) { }
        protected override MaskType DefaultMaskType => MaskType.DateTime;
        protected override RepositoryItem CreateRepositoryItem() => new RepositoryItemDateEdit();
    }
    [PropertyEditor(typeof(decimal), EditorAliases.DecimalPropertyEditor, true)]
    public class DecimalPropertyEditor : DXPropertyEditor {
        public DecimalPropertyEditor(Type objectType, IModelMemberViewItem model) : base(objectType, model) { }
        protected override MaskType DefaultMaskType => MaskType.Numeric;
        protected override RepositoryItem CreateRepositoryItem() => new RepositoryItemDecimalEdit();
    }
    [PropertyEditor(typeof(int), EditorAliases.IntegerPropertyEditor, true)]
    public class IntegerPropertyEditor : DXPropertyEditor {
        public IntegerPropertyEditor(Type objectType, IModelMemberViewItem model) : base(objectType, model) { }
        protected override MaskType DefaultMaskType => MaskType.Numeric;
        protected override RepositoryItem CreateRepositoryItem() => new RepositoryItemIntegerEdit();
    }
    [PropertyEditor(typeof(bool), EditorAliases.BooleanPropertyEditor, true)]
    public class BooleanPropertyEditor : DXPropertyEditor {
        public BooleanPropertyEditor(Type objectType, IModelMemberViewItem model) : base(objectType, model) { }
        protected override RepositoryItem CreateRepositoryItem() => new RepositoryItemCheckEdit();
    }

    [PropertyEditor(typeof(DevExpress.Xpo.PersistentBase), EditorAliases.LookupPropertyEditor, true)]
    public class LookupPropertyEditor : DXPropertyEditor {
        public LookupPropertyEditor(Type objectType, IModelMemberViewItem model) : base(objectType, model) { }
        internal IObjectSpace LookupObjectSpace;
        protected override RepositoryItem CreateRepositoryItem() {
            var type = MemberInfo?.MemberType;
            var os = LookupObjectSpace ?? View?.ObjectSpace;
            // Enum members get a lookup over Enum.GetValues here, while real XAF for WinForms
            // edits enum properties with its own EnumPropertyEditor rather than the lookup editor.
            var values = type == null ? null : type.IsEnum ? Enum.GetValues(type) : os?.GetObjects(type, DataSourceCriteria());
            return new RepositoryItemLookUpEdit { DataSource = values };
        }
        // The member's DataSourceCriteria, with each '@This.X' replaced by the edited object's X.
        CriteriaOperator DataSourceCriteria() {
            var text = MemberInfo.FindAttribute<DevExpress.Persistent.Base.DataSourceCriteriaAttribute>()?.DataSourceCriteria;
            if (text == null) return null;
            var parameters = new List<object>();
            text = Regex.Replace(text, @"'@This\.([\w.]+)'", m => { parameters.Add(CurrentObject == null ? null : CriteriaOperator.Parse(m.Groups[1].Value).Evaluate(CurrentObject)); return "?"; });
            return CriteriaOperator.Parse(text, parameters.ToArray());
        }
    }

    public class RepositoryEditorsFactory {
        public RepositoryEditorsFactory(XafApplication application, IObjectSpace objectSpace) { Application = application; ObjectSpace = objectSpace; }
        public XafApplication Application { get; }
        public IObjectSpace ObjectSpace { get; }
        public static Type GetDefaultEditorType(Type memberType) {
            if (memberType == null) return null;
            var t = Nullable.GetUnderlyingType(memberType) ?? memberType;
            if (t == typeof(string)) return typeof(StringPropertyEditor);
            if (t == typeof(DateTime)) return typeof(DatePropertyEditor);
            if (t == typeof(decimal)) return typeof(DecimalPropertyEditor);
            if (t == typeof(bool)) return typeof(BooleanPropertyEditor);
            if (t == typeof(int) || t == typeof(long) || t == typeof(short) || t == typeof(uint) || t == typeof(ulong)) return typeof(IntegerPropertyEditor);
            return t.IsEnum || typeof(DevExpress.Xpo.PersistentBase).IsAssignableFrom(t) ? typeof(LookupPropertyEditor) : null;
        }
        public virtual RepositoryItem CreateRepositoryItem(bool readOnly, IModelMemberViewItem model, Type objectType) {
            var editor = Application?.CreatePropertyEditor(objectType, model) as DXPropertyEditor;
            if (editor == null) {
                var editorType = GetDefaultEditorType(model.ModelMember?.Type);
                if (editorType == null) return null;
                editor = (DXPropertyEditor)Activator.CreateInstance(editorType, objectType, model);
            }
            if (editor is LookupPropertyEditor lookup) lookup.LookupObjectSpace = ObjectSpace;
            var item = editor.CreateItem();
            if (item != null && readOnly) item.ReadOnly = true;
            return item;
        }
    }

    public class GridColumnModelSynchronizer {
        public GridColumnModelSynchronizer(IModelColumn model, ITypeInfo objectTypeInfo) { Model = model; ObjectTypeInfo = objectTypeInfo; }
        public IModelColumn Model { get; }
        public ITypeInfo ObjectTypeInfo { get; }
        public void ApplyModel(GridColumn column) {
            column.Name = Model.Id;
            column.FieldName = Model.PropertyName ?? Model.Id;
            column.Caption = Model.Caption;
            if (Model.Width > 0) column.Width = Model.Width;
            column.columnType = Model.ModelMember?.Type;
            column.OptionsColumn.AllowEdit = Model.AllowEdit;
            column.DisplayFormat.FormatString = Model.DisplayFormat ?? "";
            column.SortOrder = Model.SortIndex >= 0 ? Model.SortOrder : ColumnSortOrder.None;
            column.SortIndex = Model.SortIndex;
        }
    }

    public interface IRepositoryItemCreator {
        RepositoryItem CreateItem(GridColumnModelSynchronizer synchronizer);
    }
    public class RepositoryItemCreator : IRepositoryItemCreator {
        readonly RepositoryEditorsFactory factory;
        readonly bool allowEdit, readOnlyEditors;
        public RepositoryItemCreator(RepositoryEditorsFactory factory, bool allowEdit, bool readOnlyEditors) { this.factory = factory; this.allowEdit = allowEdit; this.readOnlyEditors = readOnlyEditors; }
        public RepositoryItem CreateItem(GridColumnModelSynchronizer synchronizer) =>
            factory.CreateRepositoryItem(readOnlyEditors || !allowEdit, synchronizer.Model, synchronizer.ObjectTypeInfo?.Type);
    }

    public class XafGridColumnWrapper {
        public XafGridColumnWrapper(GridColumn column) { Column = column; }
        public GridColumn Column { get; }
        public string Id => Column.Name;
        public string Caption { get => Column.Caption; set => Column.Caption = value; }
        public int VisibleIndex { get => Column.VisibleIndex; set => Column.VisibleIndex = value; }
        public bool ShowInCustomizationForm { get => Column.OptionsColumn.ShowInCustomizationForm; set => Column.OptionsColumn.ShowInCustomizationForm = value; }
        public bool AllowSortingChange { get => Column.OptionsColumn.AllowSort != DefaultBoolean.False; set => Column.OptionsColumn.AllowSort = value ? DefaultBoolean.True : DefaultBoolean.False; }
    }

    public class GridListEditor : ListEditor {
        readonly List<XafGridColumnWrapper> columns = new List<XafGridColumnWrapper>();
        public GridListEditor(IModelListView model) : base(model) { }
        public GridControl Grid { get; private set; }
        public GridView GridView { get; private set; }
        public RepositoryEditorsFactory RepositoryFactory { get; set; }
        public bool ReadOnlyEditors { get; set; }

        public override void Setup(CollectionSourceBase collectionSource, XafApplication application) {
            base.Setup(collectionSource, application);
            RepositoryFactory = new RepositoryEditorsFactory(application, collectionSource?.ObjectSpace);
        }
        protected override object CreateControlsCore() {
            Grid = new GridControl();
            GridView = new GridView();
            Grid.MainView = GridView;
            columns.Clear();
            if (Model != null) {
                AllowEdit = Model.AllowEdit;
                GridView.OptionsView.NewItemRowPosition = (NewItemRowPosition)(int)Model.NewItemRowPosition;
                GridView.OptionsView.ShowFooter = Model.IsFooterVisible;
                foreach (var c in Model.Columns.OrderBy(c => c.Index ?? int.MaxValue).ToList()) AddColumnCore(c);
            }
            GridView.OptionsBehavior.Editable = AllowEdit;
            if (CollectionSource?.ObjectSpace != null) GridView.NewRowSource = () => CollectionSource.ObjectSpace.CreateObject(CollectionSource.ObjectType);
            GridView.SelectionChanged += (s, e) => OnSelectionChanged();
            GridView.FocusedRowChanged += (s, e) => { OnFocusedObjectChanged(); OnSelectionChanged(); };
            return Grid;
        }
        protected override void AssignDataSourceToControl(object dataSource) { if (GridView != null) GridView.DataSource = dataSource; }

        protected virtual XafGridColumnWrapper AddColumnCore(IModelColumn columnInfo) {
            var column = GridView.CreateColumn();
            var synchronizer = new GridColumnModelSynchronizer(columnInfo, Model?.ModelClass?.TypeInfo);
            synchronizer.ApplyModel(column);
            GridView.Columns.Add(column);
            column.VisibleIndex = columnInfo.Index < 0 ? -1 : GridView.VisibleColumns.Count;
            if (RepositoryFactory != null)
                column.ColumnEdit = new RepositoryItemCreator(RepositoryFactory, AllowEdit, ReadOnlyEditors).CreateItem(synchronizer);
            var wrapper = new XafGridColumnWrapper(column);
            columns.Add(wrapper);
            return wrapper;
        }
        public XafGridColumnWrapper FindColumn(string id) => columns.FirstOrDefault(c => c.Id == id);
        public void RemoveColumn(XafGridColumnWrapper column) {
            if (column == null) return;
            columns.Remove(column);
            GridView?.Columns.Remove(column.Column);
            Model?.Columns[column.Id]?.Remove();
        }

        public override object FocusedObject {
            get => GridView?.GetFocusedRow();
            set { if (GridView != null) GridView.FocusedRowHandle = GridView.FindRow(value); }
        }
        public override IList GetSelectedObjects() {
            if (GridView == null) return new object[0];
            var rows = GridView.GetSelectedRows().Select(h => GridView.GetRow(h)).Where(o => o != null).ToList();
            if (rows.Count == 0 && GridView.GetFocusedRow() != null) rows.Add(GridView.GetFocusedRow());
            return rows;
        }
        public override void BreakLinksToControls() { Grid?.Dispose(); Grid = null; GridView = null; columns.Clear(); base.BreakLinksToControls(); }
    }
}
