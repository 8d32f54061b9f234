/*
 * Turns collection members of the listed objects into pivot columns of a DevExpress grid list
 * editor: for each pivoted collection configured in the model, it gathers the allowed key objects
 * and adds one unbound column per key and property, or one boolean existence column per key. Grid
 * cell reads and writes are routed through a per-row, per-column cache to the matching collection
 * element, which is created or removed on demand and optionally prefetched page by page through
 * XPO. Key visibility is kept in the model's VisibleKeys nodes and is changed from the column
 * header menu. When the data source changes, the cache and page flags are reset and key objects
 * are reloaded into the current object space. Events let callers restrict key objects, choose the
 * type of new elements and react to their creation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Data;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.Win.Editors;
using DevExpress.ExpressApp.Xpo;
using DevExpress.Utils;
using DevExpress.Utils.Menu;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Menu;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.BandedGrid;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.Xpo;
using Soltador.Editors;
using Soltador.Helpers;
using Soltador.Model;

namespace Soltador.Win.Editors {
    [ListEditor(typeof(ISoltadorPivot), true)]
    public partial class SoltadorPivot : GridListEditor, ISoltadorPivotEditor {
        /// <summary>
        /// Cache of the collection element behind each (row, column) cell; a null value records
        /// that no element exists, so the lookup is not repeated.
        /// </summary>
        private readonly Dictionary<ParentKey, object> columnToObject = new Dictionary<ParentKey, object>();
        /// <summary>
        /// Per generated pivot column: its property node, collection, key object and the key's
        /// persistent key value.
        /// </summary>
        private readonly Dictionary<GridColumn, ColumnInfo> column2Info = new Dictionary<GridColumn, ColumnInfo>();
        /// <summary>
        /// Per collection name, the id and display text of each key that got columns, in column
        /// order; the header menu builds its key check items from this.
        /// </summary>
        private readonly Dictionary<string, List<KeyInfo>> usableKeys = new Dictionary<string, List<KeyInfo>>();
        /// <summary>
        /// Per collection node, the member of the key object whose value is the key id, or null
        /// when the id is the key's ToString.
        /// </summary>
        private readonly Dictionary<ISoltadorPivotCollectionNode, IMemberInfo> collection2info = new Dictionary<ISoltadorPivotCollectionNode, IMemberInfo>();
        /// <summary>
        /// Per collection node, one flag per prefetch page telling whether that page of rows has
        /// already been prefetched.
        /// </summary>
        private readonly Dictionary<ISoltadorPivotCollectionNode, List<bool>> pageLoaded = new Dictionary<ISoltadorPivotCollectionNode, List<bool>>();

        private IObjectSpace objectSpace;
        private CollectionSourceBase collectionSource;

        /// <summary>
        /// Counter giving each existence column a distinct id prefix within this editor instance.
        /// </summary>
        private int columnIDGenerator;
        /// <summary>
        /// Every grid column in remembered order, hidden ones included; used to put a column back
        /// where it was when its key is shown again.
        /// </summary>
        private List<GridColumn> allColumns;

        public SoltadorPivot(IModelListView model)
            : base(model) {
        }

        /// <summary>
        /// Pivot columns are added before allColumns is captured, so the remembered order includes
        /// them.
        /// </summary>
        protected override void OnControlsCreated() {
            base.OnControlsCreated();
            // Only a list view model that carries pivot nodes gets pivot columns; the handlers
            // below are attached either way.
            ISoltadorPivotRootNode pivotModel = Model as ISoltadorPivotRootNode;
            if (pivotModel != null) {
                foreach (ISoltadorPivotCollectionNode collection in pivotModel.SoltadorPivot)
                    AddColumns(collection);
            }

            GridView.CustomUnboundColumnData += gridView_CustomUnboundColumnData;
            GridView.PopupMenuShowing += GridView_PopupMenuShowing;
            allColumns = GridView.Columns.ToList();
            GridView.ColumnPositionChanged += GridView_ColumnPositionChanged;
            GridView.DataSourceChanged += GridView_DataSourceChanged;

        }

        /// <summary>
        /// AddColumns reads objectSpace and collectionSource while the controls are created, so
        /// these fields must already be set by then.
        /// </summary>
        public override void Setup(CollectionSourceBase collectionSource, XafApplication application) {
            base.Setup(collectionSource, application);
            objectSpace = collectionSource.ObjectSpace;
            this.collectionSource = collectionSource;
        }

        /// <summary>
        /// Adds the columns of one pivoted collection: one per key and property node, or one
        /// existence column per key when the collection has no property nodes.
        /// </summary>
        void AddColumns(ISoltadorPivotCollectionNode collection) {
            // The collection must be a list member of the listed class, and its element type must
            // have the configured key property; otherwise a UserFriendlyException stops column
            // creation.
            IMemberInfo collectionMemberInfo = Model.ModelClass.TypeInfo.FindMember(collection.CollectionName);
            if (collectionMemberInfo == null || !collectionMemberInfo.IsList)
                throw new UserFriendlyException(string.Format("SoltadorPivot: kolekcija {0} ne postoji u klasi {1}", collection.CollectionName, Model.ModelClass.Name));
            ISoltadorPivotCollectionKeysNode keysNode = collection.AllowedKeys;
            IMemberInfo collectionKeyMemberInfo = collectionMemberInfo.ListElementTypeInfo.FindMember(keysNode.KeyProperty);
            if (collectionKeyMemberInfo == null)
                throw new UserFriendlyException(string.Format("SoltadorPivot: property {0} ne postoji u klasi {1}", keysNode.KeyProperty, collectionMemberInfo.ListElementType.Name));
            // Without a KeyValueSource the key id is the key object's ToString.
            IMemberInfo keyValuePropertyInfo = string.IsNullOrEmpty(keysNode.KeyValueSource)
                ? null
                : collectionKeyMemberInfo.MemberTypeInfo.FindMember(keysNode.KeyValueSource);
            // Stored so later code can turn any key object of this collection back into its key
            // id.
            collection2info[collection] = keyValuePropertyInfo;
            // A fresh page list means no prefetch page counts as loaded yet.
            pageLoaded[collection] = new List<bool>();

            // Keys in the order of their indexes (explicit key nodes first), forbidden keys left out.
            List<object> keys = GetAllowedKeys(collection, keysNode, collectionKeyMemberInfo.MemberType, keyValuePropertyInfo)
                .Where(k => !collection.ForbiddenKeys.Any(f => f.KeyValue == GetKeyID(k.Key, keyValuePropertyInfo)))
                .OrderBy(k => k.Value)
                .Select(k => k.Key)
                .ToList();
            // Display text is the key's ToString, while the id follows KeyValueSource when one is
            // set.
            usableKeys[collection.CollectionName] = keys.Select(k => new KeyInfo(GetKeyID(k, keyValuePropertyInfo), k.ToString())).ToList();

            // In a banded view, ShowInOneBand puts all keys of the collection under one band
            // captioned by BandCaption or the collection name; otherwise each key gets its own
            // band captioned by the key.
            BandedGridView bandedView = GridView as BandedGridView;
            GridBand band = null;
            if (bandedView != null && collection.ShowInOneBand)
                band = bandedView.Bands.AddBand(string.IsNullOrEmpty(collection.BandCaption) ? collection.CollectionName : collection.BandCaption);
            foreach (object key in keys) {
                string keyID = GetKeyID(key, keyValuePropertyInfo);
                // A key node is matched by comparing its KeyValue with the key id, so it only
                // applies when written in the same form GetKeyID produces.
                ISoltadorPivotCollectionKeyNode keyNode = keysNode.FirstOrDefault(k => k.KeyValue == keyID);
                // A key node's own property nodes replace those of the collection.
                IModelList<ISoltadorPivotCollectionPropertyNode> properties = keyNode != null && keyNode.Properties.Count > 0
                    ? keyNode.Properties
                    : collection.Properties;
                if (bandedView != null && !collection.ShowInOneBand)
                    band = bandedView.Bands.AddBand(key.ToString());
                // With no property nodes the key gets a single boolean column telling whether the
                // row's collection holds an element for that key.
                if (properties.Count == 0) {
                    CreateColumn(null, collection, collectionMemberInfo, collectionKeyMemberInfo, key, keyID, keyNode, band, 0);
                }
                else {
                    foreach (ISoltadorPivotCollectionPropertyNode propertyNode in properties)
                        CreateColumn(propertyNode, collection, collectionMemberInfo, collectionKeyMemberInfo, key, keyID, keyNode, band, properties.Count);
                }
            }
        }

        /// <summary>
        /// Returns each allowed key object with its ordering index. Explicit KeyValue nodes are
        /// resolved among the key objects that match both the PivotKeyCriteria result and the keys
        /// node criteria, keeping the node's Index; KeyValuesListSource nodes append the objects of
        /// a list read from the master object; with neither, every matching key object is numbered
        /// from 1 in fetch order.
        /// </summary>
        Dictionary<object, int?> GetAllowedKeys(ISoltadorPivotCollectionNode collection, ISoltadorPivotCollectionKeysNode keysNode, Type keyType, IMemberInfo keyValuePropertyInfo) {
            Dictionary<object, int?> result = new Dictionary<object, int?>();

            // A PivotKeyCriteria handler may set Criteria to narrow the key objects; without a
            // handler it stays unset.
            var onPivotKeyCriteria = OnPivotKeyCriteria(collection.CollectionName, keyType);
            CriteriaOperator collectionCriteria = onPivotKeyCriteria.Criteria;

            if (keysNode.Any(k => !string.IsNullOrEmpty(k.KeyValuesListSource) || !string.IsNullOrEmpty(k.KeyValue))) {
                // explicit key values or a keyValuesListSource make a custom key list; list source values are added last in that order
                Dictionary<string, object> allPossibleKeys =
                      objectSpace.GetObjects(keyType, CriteriaOperator.And(collectionCriteria, CriteriaOperator.Parse(keysNode.Criteria))).OfType
                          <object>()
                          .GroupBy(o => GetKeyID(o, keyValuePropertyInfo))
                          .ToDictionary(g => g.Key, g => g.FirstOrDefault());

                // A KeyValue with no matching key object makes the indexer throw
                // KeyNotFoundException, and two nodes resolving to the same object make
                // ToDictionary throw.
                result = keysNode.Where(k=> !string.IsNullOrEmpty(k.KeyValue)).ToDictionary(k => allPossibleKeys[k.KeyValue], k => k.Index);

                // List source keys are numbered after the largest explicit index: with indexes 2
                // and 5 the next keys get 6, 7 and so on. With no explicit keys Max is null, so
                // numbering starts after Count, which is 0.
                int i = result.Values.Max() ?? result.Count;
                foreach (ISoltadorPivotCollectionKeyNode node in keysNode.Where(k => !string.IsNullOrEmpty(k.KeyValuesListSource))) {
                    string listSource = node.KeyValuesListSource;

                    // List sources are only read when the view shows a property collection, whose
                    // master object is fetched into this object space; otherwise they add nothing.
                    var propCollSource = collectionSource as PropertyCollectionSource;
                    if (propCollSource != null) {
                        var persObject = objectSpace.GetObject(propCollSource.MasterObject);
                        var propertyPathHelper = new PropertyPathHelper(persObject.GetType(), listSource);
                        foreach (var key in (IList)propertyPathHelper.GetValue(persObject)) {
                            // Add throws if the same key object was already added as an explicit
                            // key.
                            result.Add(key, ++i);
                        }
                    }
                }
            }
            // Also reached when explicit nodes exist but yield no keys, so the view still falls
            // back to all matching key objects.
            if (result.Count == 0){
                var keys = objectSpace.GetObjects(keyType, CriteriaOperator.And(collectionCriteria, CriteriaOperator.Parse(keysNode.Criteria)));
                int i = 0;
                foreach (object key in keys) {
                    result.Add(key, ++i);
                }
            }
            return result;
        }

        /// <summary>
        /// Creates one pivot column and registers its ColumnInfo. A null property node gives an
        /// existence column; otherwise the property's column from the default list view of its
        /// class is cloned. Caption, cell colour, visibility and summary come from the collection,
        /// key and property nodes.
        /// </summary>
        XafGridColumnWrapper CreateColumn(ISoltadorPivotCollectionPropertyNode propertyNode, ISoltadorPivotCollectionNode collection,
            IMemberInfo collectionMemberInfo, IMemberInfo collectionKeyMemberInfo, object keyValue, string value,
            ISoltadorPivotCollectionKeyNode keyNode, GridBand band, int siblingProperties) {

            IModelColumn modelColumn = null;
            Info info = null;
            XafGridColumnWrapper wrapper;
            if (propertyNode == null) {
                wrapper = AddPivotExistanceColumn(keyValue, band);
            } else {

                // Resolves the property path against the collection's element type; the model
                // column is taken from the class that owns the last member of that path.
                info = new Info(collectionMemberInfo.ListElementType, propertyNode.PropertyName, null, keyValue, null);
                modelColumn = Model.Application.BOModel.GetClass(info.LastObjectType).DefaultListView.Columns[info.LastPropertyName];
                if (modelColumn == null)
                    throw new UserFriendlyException(string.Format("SoltadorPivot: property {0} ne postoji u klasi {1}", propertyNode.PropertyName, info.ObjectType.Name));
                wrapper = AddPivotColumn(keyValue, modelColumn, band);
            }


            // In banded views the band already shows the key, so with several properties per key
            // the caption is the property node's caption or else the model column's; with a single
            // property, or none, it is the key text.
            if (wrapper.Column is BandedGridColumn) {
                if (propertyNode != null) {
                    wrapper.Caption = siblingProperties > 1
                        ? (modelColumn != null
                            ? (string.IsNullOrEmpty(propertyNode.Caption)
                                ? modelColumn.Caption
                                : propertyNode.Caption)
                            : null)
                        : keyValue.ToString();
                    info.Caption = wrapper.Caption;
                }
                else {
                    wrapper.Caption = keyValue.ToString();
                }
            }
            else {
                // For plain grid views CaptionFormat combines {0}, the key, with {1}, the property
                // caption, and surrounding spaces are trimmed.
                wrapper.Caption =
                    string.Format(collection.CaptionFormat, keyValue, modelColumn != null ? propertyNode.Caption : null)
                        .Trim();
            }
            // The key's persistent key value is stored next to the key object so the key can be
            // reloaded from another object space when the data source changes.
            column2Info.Add(wrapper.Column, new ColumnInfo(propertyNode, collection, collectionMemberInfo, info, collectionKeyMemberInfo, keyValue, objectSpace.GetKeyValue(keyValue)));
            if (keyNode != null)
                wrapper.Column.AppearanceCell.BackColor = keyNode.BackgroundColor;

            // A key without a VisibleKeys node is shown; for property columns the property node's
            // Visible then overrides the key setting.
            ISoltadorPivotCollectionKeyVisibleNode keyVisibleNode =
                collection.VisibleKeys.FirstOrDefault(k => k.KeyValue == value);
            wrapper.Column.Visible = keyVisibleNode != null ? keyVisibleNode.Visible : true;
            if (propertyNode != null) {
                // Only a Custom summary item is added, using the model column's display format.
                if (propertyNode.Summary != SummaryType.None)
                    wrapper.Column.Summary.Add(DevExpress.Data.SummaryItemType.Custom).DisplayFormat =
                        modelColumn.DisplayFormat;
                wrapper.Column.Visible = propertyNode.Visible;
            }
            return wrapper;
        }

        /// <summary>
        /// Key id of a key object: the given member's value as text (empty when that value is
        /// null), or the key's own ToString when no member is given.
        /// </summary>
        private String GetKeyID(object key, IMemberInfo memberInfo) {
            if (memberInfo != null) {
                var value = memberInfo.GetValue(key);
                if (value == null) return string.Empty;
                return value.ToString();
            }
            return key.ToString();
        }

        /// <summary>
        /// Id is counter plus key, so the first existence column for key "A" is "0_A"; a leftover
        /// grid column for a model column with that id is removed before the node is added.
        /// </summary>
        XafGridColumnWrapper AddPivotExistanceColumn(object keyValue, GridBand band) {
            int columnID = columnIDGenerator++;
            string columnName = String.Format("{0}_{1}", columnID, keyValue);

            IModelColumn modelColumn = Model.Columns.FirstOrDefault(c => c.Id == columnName);
            if (modelColumn != null)
                RemoveColumn(FindColumn(columnName));
            modelColumn = Model.Columns.AddNode<IModelColumn>(columnName);

            XafGridColumnWrapper colWrapper = (XafGridColumnWrapper)AddColumnCore(modelColumn);
            if (colWrapper.Column is BandedGridColumn) {
                ((BandedGridColumn)colWrapper.Column).OwnerBand = band;
            }
            // Appending at the current visible count places the new column after all visible
            // columns.
            colWrapper.VisibleIndex = GridView.VisibleColumns.Count;
            colWrapper.Column.UnboundType = UnboundColumnType.Boolean;
            colWrapper.ShowInCustomizationForm = true;
            GridColumn gridColumn = colWrapper.Column;
            // The key is appended to the field name so each pivot column has its own unbound
            // field.
            gridColumn.FieldName += "_" + keyValue;

            return colWrapper;
        }
        XafGridColumnWrapper AddPivotColumn(object keyValue, IModelColumn modelColumn, GridBand band) {
            // Id is the source column's id plus the key, such as "Amount_North" for key "North"; a
            // grid column left from an earlier model column with this id is removed first.
            string columnID = string.Format("{0}_{1}", modelColumn.Id, keyValue);

            IModelColumn newModelColumn = Model.Columns.FirstOrDefault(c => c.Id == columnID);
            if (newModelColumn != null)
                RemoveColumn(FindColumn(columnID));
            
            // The clone carries over the settings of the default list view column.
            newModelColumn = (IModelColumn)Model.Columns.AddClonedNode(modelColumn,columnID);

            XafGridColumnWrapper colWrapper = (XafGridColumnWrapper)AddColumnCore(newModelColumn);
            if (colWrapper.Column is BandedGridColumn) {
                ((BandedGridColumn)colWrapper.Column).OwnerBand = band;
            }
            colWrapper.VisibleIndex = GridView.VisibleColumns.Count;
            // The unbound type follows the property type for int, decimal, bool, string and
            // DateTime; any other type is stored as Object.
            colWrapper.Column.UnboundType = modelColumn.ModelMember.Type == typeof(int) ? UnboundColumnType.Integer
                : modelColumn.ModelMember.Type == typeof(decimal) ? UnboundColumnType.Decimal
                : modelColumn.ModelMember.Type == typeof(bool) ? UnboundColumnType.Boolean
                : modelColumn.ModelMember.Type == typeof(string) ? UnboundColumnType.String
                : modelColumn.ModelMember.Type == typeof(DateTime) ? UnboundColumnType.DateTime
                : UnboundColumnType.Object;

            // Object columns sort by displayed text, since their values are not compared directly.
            colWrapper.Column.SortMode = colWrapper.Column.UnboundType == UnboundColumnType.Object ? ColumnSortMode.DisplayText : ColumnSortMode.Default;
            colWrapper.AllowSortingChange = true;
            colWrapper.ShowInCustomizationForm = true;
            GridColumn gridColumn = colWrapper.Column;

            gridColumn.FieldName += "_" + keyValue;
            colWrapper.Column.OptionsColumn.AllowSort = DefaultBoolean.True;

            // The in-place editor is built from the original model column and its member's owner
            // type, so it edits the element property rather than the listed class.
            if (RepositoryFactory != null) {
                IRepositoryItemCreator repositoryItemCreator = new RepositoryItemCreator(RepositoryFactory, AllowEdit, ReadOnlyEditors);
                GridColumnModelSynchronizer synchronizer = new GridColumnModelSynchronizer(modelColumn, modelColumn.ModelMember.MemberInfo.Owner);
                gridColumn.ColumnEdit = repositoryItemCreator.CreateItem(synchronizer);
            }

            return colWrapper;
        }
        /// <summary>
        /// Serves every read and write of a pivot cell. The element for the cell is looked up once,
        /// with a prefetch of its page, and cached; existence columns map true and false to the
        /// element's presence, and other columns read or write the configured property on that
        /// element.
        /// </summary>
        void gridView_CustomUnboundColumnData(object sender, CustomColumnDataEventArgs e) {
            var key = new ParentKey(e.Row, e.Column);
            ColumnInfo columnInfo = column2Info[e.Column];
            object collectionObject;
            if (!columnToObject.TryGetValue(key, out collectionObject)) {
                Prefetch(e, columnInfo);
                IList collection = (IList)columnInfo.Collection.GetValue(e.Row);
                var item = columnInfo.GetItem(collection);
                // Writing to a property cell with no element creates one first; reading it returns
                // null and leaves the cell uncached, so a later write still creates the element.
                if (!columnInfo.IsExistanceColumn && item == null) {
                    if (e.IsSetData) {
                        item = CreateCollectionObject(columnInfo, collection);
                    }
                    else if (e.IsGetData) {
                        e.Value = null;
                        return;
                    }
                }
                collectionObject = item;
                columnToObject.Add(key, collectionObject);
            }
            if (columnInfo.IsExistanceColumn) {
                if (e.IsGetData) {
                    e.Value = collectionObject != null;
                }
                else {
                    IList collection = (IList)columnInfo.Collection.GetValue(e.Row);
                    // Checking the box creates the element only if none exists; clearing it
                    // removes the element from the collection and caches null.
                    if ((bool)e.Value) {
                        if (collectionObject == null) {
                            columnToObject[key] = CreateCollectionObject(columnInfo, collection);
                        }
                    }
                    else {
                        if (collectionObject != null) {
                            columnInfo.RemoveItem(collection);
                            columnToObject[key] = null;
                        }
                    }
                }
            }
            else {
                if (e.IsGetData) {
                    e.Value = columnInfo.Column.GetValue(collectionObject);
                }
                else {
                    columnInfo.Column.SetValue(collectionObject, e.Value);
                }
            }
        }

        /// <summary>
        /// Loads the pivoted collection for a whole page of rows at once. With PrefetchSize 50, the
        /// row at visible index 120 is on page 2, so rows at visible indexes 100 to 149 are
        /// prefetched together, once per page.
        /// </summary>
        private void Prefetch(CustomColumnDataEventArgs e, ColumnInfo columnInfo) {
            var cfg = column2Info[e.Column].CollectionNode;
            // A PrefetchSize of 0 turns prefetching off.
            if (cfg.PrefetchSize == 0)
                return;
            int visible = GridView.GetVisibleIndex(GridView.GetRowHandle(e.ListSourceRowIndex));
            // A negative visible index means the row is not among the visible rows, so nothing is
            // prefetched.
            if (visible >= 0) {
                int page = visible/cfg.PrefetchSize;
                if (!IsPageLoaded(cfg, page)) {
                    // The page is marked before prefetching, so it is not attempted again even if
                    // this pass loads nothing.
                    PageIsLoaded(cfg, page);
                    var xpoObjectSpace = objectSpace as XPObjectSpace;
                    if (xpoObjectSpace != null) {
                       
                            var session = xpoObjectSpace.Session;
                        var objects = new List<object>();
                            // The page is cut short at the end of the data source, and rows are
                            // taken in visible order through their row handles.
                            for (int i = page*cfg.PrefetchSize;
                                 i < (page + 1)*cfg.PrefetchSize && i < ((IList) DataSource).Count;
                                 i++) {
                                objects.Add(GridView.GetRow(GridView.GetVisibleRowHandle(i)));
                            }
                            // One XPO PreFetch call loads the named collection for every collected
                            // owner object.
                            session.PreFetch(session.GetClassInfo(columnInfo.Collection.Owner.Type), objects,
                                columnInfo.Collection.Name);
                        
                    }
                }
            }
        }

        /// <summary>
        /// Grows the flag list with false entries up to the page asked for, so PageIsLoaded can
        /// index that page afterwards; with two flags and page 4, entries 2, 3 and 4 are added.
        /// </summary>
        bool IsPageLoaded(ISoltadorPivotCollectionNode collection, int page) {
            List<bool> pages = pageLoaded[collection];
            if (pages.Count > page) {
                return pages[page];
            }
            for (int i = pages.Count; i <= page; i++) {
                pages.Add(false);
            }
            return false;
        }

        /// <summary>
        /// Needs IsPageLoaded to have run for this page first, since it indexes the list without
        /// growing it.
        /// </summary>
        void PageIsLoaded(ISoltadorPivotCollectionNode collection, int page) {
            pageLoaded[collection][page] = true;
           
        }

        /// <summary>
        /// PivotRowCreating handlers may replace RowType, for example with a type derived from the
        /// element type, before the element is created in the collection; PivotRowCreated then
        /// receives the new element.
        /// </summary>
        object CreateCollectionObject(ColumnInfo columnInfo, IList collectionObject) {
            var e = OnPivotRowCreating(columnInfo.CollectionNode.CollectionName, columnInfo.Collection.ListElementType, columnInfo.KeyValue);
            
            var item = columnInfo.CreateItem(collectionObject, e.RowType, objectSpace);
            OnPivotRowCreated(item);
            return item;
        }

        /// <summary>
        /// Only column header menus are extended: a pivot column gets a "Hide group" item for its
        /// key, and every column menu lists each usable key of each collection as a check item.
        /// </summary>
        void GridView_PopupMenuShowing(object sender, PopupMenuShowingEventArgs e) {
            if (e.MenuType != GridMenuType.Column)
                return;
            GridViewColumnMenu menu = ((GridViewColumnMenu) e.Menu);
            if (menu.Column == null)
                return;
            ColumnInfo info;
            if (column2Info.TryGetValue(menu.Column, out info)) {
                var item = new DXMenuItem("Hide group " + info.KeyValue) {BeginGroup = true, Tag = info};
                item.Click += HideGroupItem_Click;
                menu.Items.Add(item);
            }
            var rootNode = Model as ISoltadorPivotRootNode;
            if (rootNode != null) {
                foreach (var collection in rootNode.SoltadorPivot) {
                    bool beginGroup = true;
                    if (usableKeys.ContainsKey(collection.CollectionName)) {
                        foreach (var key in usableKeys[collection.CollectionName]) {
                            // Finds the first column of this collection whose key has this id, so
                            // one check item stands for all property columns of that key.
                            var columnInfo =
                                column2Info.Values.FirstOrDefault(
                                    c => c.Collection.Name == collection.CollectionName
                                         && GetKeyID(c.KeyValue, collection2info[collection]) == key.Value);
                            // A key for which no column is found gets no menu item.
                            if (columnInfo.Collection != null) {
                                // Reading the checked state adds a visible VisibleKeys node to the
                                // model for a key that has none.
                                var keyItem = new DXMenuCheckItem(key.Display, false) {BeginGroup = beginGroup, Tag = columnInfo, Checked = IsCollectionKeyVisible(columnInfo)};
                                keyItem.CheckedChanged += KeyItem_CheckedChanged;
                                menu.Items.Add(keyItem);
                                // Only the first key item of each collection starts a menu group.
                                beginGroup = false;
                            }
                        }
                    }
                }
            }

        }

        void KeyItem_CheckedChanged(object sender, EventArgs e) {
            var item = (DXMenuCheckItem) sender;
            var info = (ColumnInfo) item.Tag;
            CollectionVisibility(info, item.Checked);
        }
        void HideGroupItem_Click(object sender, EventArgs e) {
            var menuItem = (DXMenuItem)sender;
            var columnInfo = (ColumnInfo)menuItem.Tag;
            CollectionVisibility(columnInfo, false);
        }
        /// <summary>
        /// Writes a property column's visibility back to its property node, then moves a visible
        /// column within allColumns so that its rank among the visible entries matches its new
        /// VisibleIndex. Example: all of A, B, C visible and C moved to index 0 gives allColumns C,
        /// A, B.
        /// </summary>
        void GridView_ColumnPositionChanged(object sender, EventArgs e) {
            // Banded columns return here at once, so neither the model nor allColumns is updated
            // for them.
            if (sender is BandedGridColumn)
                return;
            var column = (GridColumn) sender;
            ColumnInfo info;
            if (column2Info.TryGetValue(column, out info) && info.PropertyNode != null)
            {
                info.PropertyNode.Visible = column.Visible;
            }
           
            // A hidden column keeps its old place in allColumns, which is where it comes back when
            // shown again.
            if (!column.Visible) {
                return;
            }
           
            int columnIndex = allColumns.IndexOf(column);
            int visibleIndex = 0;

            for (var i = 0; i < allColumns.Count; i++) {
                if (!allColumns[i].Visible) continue;
                if (column.VisibleIndex == visibleIndex++) {
                    if (columnIndex!=i) {
                        // A column not yet in allColumns is only inserted, with nothing removed.
                        if (columnIndex != -1) {
                            allColumns.RemoveAt(columnIndex);
                        }
                        allColumns.Insert(i, column);
                    }
                    return;
                }
            }
        }

        /// <summary>
        /// Number of visible columns ahead of the column in allColumns; a column not in the list
        /// gets the count of all visible columns, which puts it last.
        /// </summary>
        int GetVisibleIndex(GridColumn column) {
            int visibleIndex = 0;
            for (int i=0;i<allColumns.Count;i++) {
                if(allColumns[i]==column)
                    break;
                if (allColumns[i].Visible)
                    visibleIndex++;
            }
            return visibleIndex;
        }

        /// <summary>
        /// Stores the key's visibility in the collection's VisibleKeys node, creating the node if
        /// needed, then shows or hides every column of that collection and key. First throws if no
        /// collection node has the column's collection name.
        /// </summary>
        void CollectionVisibility(ColumnInfo info, bool visible) {
            var topNode = Model as ISoltadorPivotRootNode;
            var collection = topNode.SoltadorPivot.First(p => p.CollectionName == info.Collection.Name);
            
            var keyID=GetKeyID(info.KeyValue, collection2info[collection]);
            var key = collection.VisibleKeys.FirstOrDefault(k => k.KeyValue == keyID);
            if (key == null) {
                key = collection.VisibleKeys.AddNode<ISoltadorPivotCollectionKeyVisibleNode>(keyID);
                key.KeyValue = keyID;
            }

            key.Visible = visible;

            foreach (var item in column2Info) {
                if (item.Value.Collection.Name == collection.CollectionName) {
                    if (GetKeyID(item.Value.KeyValue, collection2info[collection]) == keyID) {
                        if (visible) {
                            // Assigning a VisibleIndex shows the column, at the position its place
                            // in allColumns gives.
                            item.Key.VisibleIndex = GetVisibleIndex(item.Key);
                        }
                        else {
                            item.Key.Visible = false;
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Creates a visible VisibleKeys node for a key that has none yet, so the first call also
        /// changes the model.
        /// </summary>
        private bool IsCollectionKeyVisible(ColumnInfo info) {
            var topNode = Model as ISoltadorPivotRootNode;
            var collection = topNode.SoltadorPivot.First(p => p.CollectionName == info.Collection.Name);
            
            var keyID=GetKeyID(info.KeyValue,collection2info[collection]);
            var key = collection.VisibleKeys.FirstOrDefault(k => k.KeyValue == keyID);
            if (key == null) {
                key = collection.VisibleKeys.AddNode<ISoltadorPivotCollectionKeyVisibleNode>(keyID);
                key.KeyValue = keyID;
                key.Visible = true;
            }

            return key.Visible;
        }

       
        /// <summary>
        /// Cached elements and prefetch flags belong to the old rows, so both are dropped.
        /// </summary>
        void GridView_DataSourceChanged(object sender, EventArgs e)
        {
            columnToObject.Clear();
            foreach (var key in pageLoaded.Keys.ToList())
                pageLoaded[key] = new List<bool>();
            // ToList takes a copy so entries can be replaced while looping; each key object is
            // reloaded by its stored key value so it belongs to the current object space.
            foreach (var key in column2Info.ToList()) {
                var type = key.Value.CollectionKey.MemberType;
                column2Info[key.Key] = new ColumnInfo(key.Value.PropertyNode, key.Value.CollectionNode, key.Value.Collection, key.Value.Column, key.Value.CollectionKey, objectSpace.GetObjectByKey(type, key.Value.KeyID),key.Value.KeyID);
            }
        }

        #region ISoltadorPivotEditor Members

        /// <summary>
        /// Returns the element behind a cell: the cached one if present, otherwise a fresh lookup
        /// in the row's collection, which is not cached. Non-pivot columns and null rows give null.
        /// </summary>
        public object GetObject(object row, GridColumn column) {
            if (row == null)
                return null;
            var key = new ParentKey(row, column);
            object collectionObject;
            if (columnToObject.TryGetValue(key, out collectionObject)) {
                return collectionObject;
            }
            if (column2Info.ContainsKey(column)) {
                var info = column2Info[column];
                IList collection = ((IList)info.Collection.GetValue(row));
                return info.GetItem(collection);
            }
            
            return null;
        }

        /// <summary>
        /// For a pivot column reports the element type and the property name, which is null for an
        /// existence column.
        /// </summary>
        public bool GetProperty(GridColumn column, out Type type, out string propertyName)
        {
            if (column2Info.ContainsKey(column))
            {
                ColumnInfo info = column2Info[column];
                type = info.Collection.ListElementType;
                propertyName = info.PropertyNode?.PropertyName;
                return true;
            }
            type = null;
            propertyName = null;
            return false;
        }

        /// <summary>
        /// For a non-pivot column the out value is a newly constructed ColumnInfo and the result is
        /// false.
        /// </summary>
        public bool GetProperty(GridColumn column, out ColumnInfo columnInfo) {
            if (column2Info.ContainsKey(column)) {
                columnInfo= column2Info[column];
                return true;
            }
            columnInfo = new ColumnInfo();
            return false;
        }

        #endregion

        #region Events

        /// <summary>
        /// Carries the collection element that was just created for a pivot cell.
        /// </summary>
        public class PivotRowEventArgs : EventArgs {
            public PivotRowEventArgs(object item) {
                Item = item;
            }
            public object Item { get; private set; }
        }
        public event EventHandler<PivotRowEventArgs> PivotRowCreated;

        protected void OnPivotRowCreated(object item) {
            if (PivotRowCreated != null) {
                var e = new PivotRowEventArgs(item);
                PivotRowCreated(this, e);
            }
        }

        public class PivotRowCreatingEventArgs : EventArgs
        {
            /// <summary>
            /// RowType is the only settable value, so it is what handlers can change before the
            /// element is created.
            /// </summary>
            public PivotRowCreatingEventArgs(string collectionName, Type rowType, object keyValue)
            {
                CollectionName = collectionName;
                RowType = rowType;
                KeyValue = keyValue;
            }
            public string CollectionName { get; private set; }
            public Type RowType { get; set; }
            public object KeyValue { get; private set; }
        }
        public event EventHandler<PivotRowCreatingEventArgs> PivotRowCreating;

        protected PivotRowCreatingEventArgs OnPivotRowCreating(string collectionName, Type rowType, object keyValue) {
            var e = new PivotRowCreatingEventArgs(collectionName ,rowType, keyValue);
            if (PivotRowCreating != null) {
                PivotRowCreating(this, e);
            }
            return e;
        }

        /// <summary>
        /// Handlers set Criteria to limit which key objects of RowType may become pivot keys for
        /// the named collection.
        /// </summary>
        public class PivotKeyCriteriaEventArgs : EventArgs
        {
            public PivotKeyCriteriaEventArgs(string collectionName, Type rowType)
                  {
                this.RowType = rowType;
                CollectionName = collectionName;
                  }
            public string CollectionName { get; }
            public Type RowType { get; }
            public CriteriaOperator Criteria { get; set; }
        }
        public event EventHandler<PivotKeyCriteriaEventArgs> PivotKeyCriteria;

        /// <summary>
        /// The arguments are returned even without handlers, so callers always read Criteria from
        /// them.
        /// </summary>
        protected PivotKeyCriteriaEventArgs OnPivotKeyCriteria(string collectionName, Type rowType)  {
            var e = new PivotKeyCriteriaEventArgs(collectionName, rowType);
            if (PivotKeyCriteria != null) {
                PivotKeyCriteria(this, e);
            }
            return e;
        }

        #endregion


    }
}
