/*
 * Registers a property editor for HierarchyNumber values. The detail control is a string box with
 * a regex mask that allows digits only. Grid cells use a string repository item whose mask allows
 * both digits and dots. Text becomes a HierarchyNumber through an explicit cast from string, both
 * when the control's value changes and when the grid parses an edit value.
 */
#pragma warning disable 1591
using System;
using DevExpress.ExpressApp.Editors;
using DevExpress.XtraEditors.Repository;
using DevExpress.ExpressApp.Win.Editors;
using System.Windows.Forms;
using DevExpress.ExpressApp.Model;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Mask;
using DevExpress.XtraEditors.Controls;

namespace Brinerix.Module.Editors
{
    [PropertyEditor(typeof(Brinerix.HierarchyNumbers.HierarchyNumber), "HierarchyNumberEdit", true)]
    public class HierarchyNumberEdit : DXPropertyEditor
    {
        private StringEdit editor;
        private RepositoryItemTextEdit repositoryEditor;

        public HierarchyNumberEdit(Type objectType, IModelMemberViewItem model) : base(objectType, model) { }

        protected override object CreateControlCore()
        {
            editor = new StringEdit();
            editor.Properties.Mask.MaskType = MaskType.RegEx;
            // "[0-9]*" accepts digits only, so a value such as "1.2" cannot be typed here,
            // although the grid mask accepts it.
            editor.Properties.Mask.EditMask = "[0-9]*";
            return editor;
        }

        protected override void OnControlValueChanged()
        {
            base.OnControlValueChanged();
            // The value is read from the control's text rather than its edit value, and then
            // converted with the cast.
            PropertyValue = (Brinerix.HierarchyNumbers.HierarchyNumber)editor.Text;
        }

        protected override RepositoryItem CreateRepositoryItem()
        {
            repositoryEditor = new RepositoryItemStringEdit();
            repositoryEditor.ParseEditValue += RepositoryEditor_ParseEditValue;
            return repositoryEditor;
        }

        void RepositoryEditor_ParseEditValue(object sender, ConvertEditValueEventArgs e)
        {
            // A null edit value passes a null string to the cast. Setting Handled stops default
            // parsing, so the grid keeps the converted value.
            e.Value = (Brinerix.HierarchyNumbers.HierarchyNumber)e.Value?.ToString();
            e.Handled = true;
        }

        protected override void SetupRepositoryItem(RepositoryItem item)
        {
            base.SetupRepositoryItem(item);
            // Only string repository items get the digits-and-dots mask. Other items keep the base
            // setup.
            if(item is RepositoryItemStringEdit)
            {
                var stringEdit = (RepositoryItemStringEdit)item;
                stringEdit.Mask.MaskType = MaskType.RegEx;
                stringEdit.Mask.EditMask = "[0-9.]*";
            }
        }
    }
}
