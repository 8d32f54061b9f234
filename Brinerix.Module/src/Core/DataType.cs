/*
 * Holds one reusable data type definition: a required display name, the .NET type as text, an SQL
 * type label and a default input mask. The integer key is generated on insert. Property types
 * point at a data type, read SystemType to build their mask info, and copy DefaultMask into their
 * own Mask when their data type changes. So this record controls how property values are converted
 * and edited.
 */
using System;
using DevExpress.Persistent.Base;
using DevExpress.Xpo;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Model;
using DevExpress.Persistent.Validation;
using DevExpress.ExpressApp;

namespace Brinerix.Module.Core
{
    /// <summary>
    /// Cannot be deleted while any PropertyType still references it.
    /// </summary>
    [VisibleInReports, VisibleInDashboards]
    [ImageName("BO_List")]
    [NavigationItem("Types")]
    [RuleIsReferenced("DataType.Delete_LinkedPropertyTypes", DefaultContexts.Delete, typeof(PropertyType),
    "DataType", MessageTemplateMustBeReferenced = "This Data Type is linked to Property Types.", InvertResult = true)]
    [DefaultListViewOptions(DevExpress.ExpressApp.MasterDetailMode.ListViewOnly, true, NewItemRowPosition.Bottom)]
    public class DataType : XPCustomObject
    {

        public DataType() : base() { }

        public DataType(Session session) : base(session) { }

        private int dataTypeID;
        [Key(AutoGenerate = true)] // add the Key Property Attribute to an integer property with autoincrement
        public int DataTypeID
        {
            get { return dataTypeID; }
            set { SetPropertyValue(nameof(DataTypeID), ref dataTypeID, value); }
        }
        private string netType;
        /// <summary>
        /// Type.GetType resolves this text. For example, "System.Int32" yields a Type, while a bare
        /// "Int32" or a misspelt name makes SystemType null; types outside the core library need an
        /// assembly-qualified name.
        /// </summary>
        [Size(100), ModelDefault("Caption", ".NET Type")]
        public string NETType
        {
            get
            {
                return netType;
            }
            set
            {
                SetPropertyValue(nameof(NETType), ref netType, value);
            }
        }

        private string typeName;
        /// <summary>
        /// Validation blocks saving while the name is empty.
        /// </summary>
        [RuleRequiredField("RuleRequiredField for DataType.Name", DefaultContexts.Save)]
        public string TypeName
        {
            get
            {
                return typeName;
            }
            set
            {
                SetPropertyValue(nameof(TypeName), ref typeName, value);
            }
        }
        private string sqlType;
        [Size(100), ModelDefault("Caption", "SQL Type")]
        public string SQLType
        {
            get
            {
                return sqlType;
            }
            set
            {
                SetPropertyValue(nameof(SQLType), ref sqlType, value);
            }
        }
        /// <summary>
        /// Copied into a property type's Mask only when that property type's DataType is changed,
        /// so editing this value does not update masks already set on existing property types.
        /// </summary>
        private string defaultMask;
        [ToolTip("http://www.rexegg.com/regex-quickstart.html")]
        public string DefaultMask
        {
            get
            {
                return defaultMask;
            }
            set
            {
                SetPropertyValue(nameof(DefaultMask), ref defaultMask, value);
            }
        }

        /// <summary>
        /// Resolved from the NETType text on every read; null when the text is null or Type.GetType
        /// cannot find it.
        /// </summary>
        [ModelDefault("PropertyEditorType", "DevExpress.ExpressApp.Win.Editors.StringPropertyEditor")]
        public Type SystemType
        {
            get
            {
                return NETType != null ? Type.GetType(NETType) : null;
            }
        }

        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }
    }
}
