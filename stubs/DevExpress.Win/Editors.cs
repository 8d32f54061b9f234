// Stand-in for DevExpress WinForms editors (DevExpress.XtraEditors) and layout (DevExpress.XtraLayout): not served by any registry here.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Mask;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraEditors.Mask {
    public enum MaskType { None, DateTime, DateTimeAdvancingCaret, Numeric, RegEx, Regular, Simple, Custom }
    public class MaskProperties {
        public MaskType MaskType { get; set; }
        public string EditMask { get; set; } = "";
    }
}

namespace DevExpress.XtraEditors.Controls {
    public class ConvertEditValueEventArgs : EventArgs {
        public ConvertEditValueEventArgs(object value) { Value = value; }
        public object Value { get; set; }
        public bool Handled { get; set; }
    }
    public delegate void ConvertEditValueEventHandler(object sender, ConvertEditValueEventArgs e);
}

namespace DevExpress.XtraEditors.Container {
    public class EditorContainer : UserControl {
        public ToolTipController ToolTipController { get; set; }
    }
}

namespace DevExpress.XtraEditors.Repository {
    public class RepositoryItem : Component {
        public bool ReadOnly { get; set; }
        public string NullText { get; set; }
        public FormatInfo DisplayFormat { get; } = new FormatInfo();
        public event ConvertEditValueEventHandler ParseEditValue;
        public object DoParseEditValue(object value) {
            var e = new ConvertEditValueEventArgs(value);
            ParseEditValue?.Invoke(this, e);
            return e.Handled ? e.Value : value;
        }
        public virtual string GetDisplayText(object value) => value == null ? (NullText ?? "") : DisplayFormat.GetDisplayText(value);
        protected virtual BaseEdit CreateEditorCore() => new BaseEdit();
        public BaseEdit CreateEditor() { var edit = CreateEditorCore(); edit.SetProperties(this); return edit; }
    }

    public class RepositoryItemTextEdit : RepositoryItem {
        public MaskProperties Mask { get; } = new MaskProperties();
        public string EditMask { get => Mask.EditMask; set => Mask.EditMask = value; }
        protected override BaseEdit CreateEditorCore() => new TextEdit();
    }

    public class RepositoryItemDateEdit : RepositoryItemTextEdit {
    }

    public class RepositoryItemCheckEdit : RepositoryItem {
    }

    /// <summary>
    /// This stub has no display or value member. GetDisplayText formats the edit value itself
    /// instead of finding the matching record in DataSource, as the real lookup editor does.
    /// </summary>
    public class RepositoryItemLookUpEdit : RepositoryItemTextEdit {
        public object DataSource { get; set; }
        protected override BaseEdit CreateEditorCore() => new LookUpEdit();
    }
}

namespace DevExpress.XtraEditors {
    public class BaseEdit : Control, IToolTipControlClient {
        RepositoryItem properties;
        object editValue;
        bool syncing;
        public RepositoryItem Properties => properties ?? (properties = CreateProperties());
        protected virtual RepositoryItem CreateProperties() => new RepositoryItem();
        internal void SetProperties(RepositoryItem item) { properties = item; }
        public ToolTipController ToolTipController { get; set; }
        public string ToolTip { get; set; }
        public bool ReadOnly { get => Properties.ReadOnly; set => Properties.ReadOnly = value; }
        public event EventHandler EditValueChanged;
        public object EditValue {
            get => editValue;
            set {
                if (Equals(editValue, value)) return;
                editValue = value;
                syncing = true;
                try { base.Text = Properties.GetDisplayText(value); } finally { syncing = false; }
                EditValueChanged?.Invoke(this, EventArgs.Empty);
            }
        }
        public override string Text {
            get => base.Text;
            set { base.Text = value; if (!syncing) EditValue = Properties.DoParseEditValue(value); }
        }
        public bool PressKey(Keys keyData) {
            var e = new KeyEventArgs(keyData);
            OnKeyDown(e);
            return e.Handled;
        }
        ToolTipControlInfo IToolTipControlClient.GetObjectInfo(Point point) => string.IsNullOrEmpty(ToolTip) ? null : new ToolTipControlInfo(this, ToolTip);
    }

    internal static class EditValueConverter {
        public static object To(object value, Type type) {
            if (value == null || type == null || type.IsInstanceOfType(value)) return value;
            var t = Nullable.GetUnderlyingType(type) ?? type;
            var op = t.GetMethods().FirstOrDefault(m => m.IsStatic && (m.Name == "op_Implicit" || m.Name == "op_Explicit") && m.ReturnType == t && m.GetParameters()[0].ParameterType.IsInstanceOfType(value));
            if (op != null) return op.Invoke(null, new[] { value });
            if (value is string s) {
                if (s.Length == 0) return t.IsValueType && t == type ? Activator.CreateInstance(t) : null;
                var conv = TypeDescriptor.GetConverter(t);
                if (conv.CanConvertFrom(typeof(string))) return conv.ConvertFromString(null, CultureInfo.CurrentCulture, s);
            }
            return value is IConvertible && typeof(IConvertible).IsAssignableFrom(t) ? Convert.ChangeType(value, t, CultureInfo.CurrentCulture) : value;
        }
    }

    public class TextEdit : BaseEdit {
        public new RepositoryItemTextEdit Properties => (RepositoryItemTextEdit)base.Properties;
        protected override RepositoryItem CreateProperties() => new RepositoryItemTextEdit();
    }
    public class LookUpEdit : TextEdit {
        public new RepositoryItemLookUpEdit Properties => (RepositoryItemLookUpEdit)base.Properties;
        protected override RepositoryItem CreateProperties() => new RepositoryItemLookUpEdit();
    }

    public static class XtraMessageBox {
        /// <summary>
        /// Unlike DevExpress, which shows a modal dialog and returns the button the user pressed,
        /// this stub writes the caption and text to standard error and always returns OK, whatever
        /// buttons were asked for.
        /// </summary>
        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon) {
            Console.Error.WriteLine(caption + ": " + text);
            return DialogResult.OK;
        }
    }
}

namespace DevExpress.XtraLayout {
    public class LayoutControl : UserControl {
        public ToolTipController ToolTipController { get; set; }
    }
}
