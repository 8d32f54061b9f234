// Stand-in for DevExpress WinForms utilities (DevExpress.Utils): not served by any registry here.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DevExpress.Utils {
    public enum DefaultBoolean { True, False, Default }

    public class FormatInfo {
        public string FormatString { get; set; } = "";
        public string GetDisplayText(object value) {
            if (value == null) return "";
            if (string.IsNullOrEmpty(FormatString)) return value.ToString();
            return FormatString.Contains("{0") ? string.Format(FormatString, value) : string.Format("{0:" + FormatString + "}", value);
        }
    }

    public class AppearanceObject {
        public Color BackColor { get; set; }
    }

    public class ToolTipControlInfo {
        public ToolTipControlInfo(object obj, string text) { Object = obj; Text = text; }
        public object Object { get; set; }
        public string Text { get; set; }
    }

    public class ToolTipControllerGetActiveObjectInfoEventArgs : EventArgs {
        public ToolTipControllerGetActiveObjectInfoEventArgs(Control control, ToolTipControlInfo info, Point controlMousePosition) {
            SelectedControl = control; Info = info; ControlMousePosition = controlMousePosition;
        }
        public Control SelectedControl { get; }
        public ToolTipControlInfo Info { get; set; }
        public Point ControlMousePosition { get; }
    }

    public class ToolTipControllerShowEventArgs : EventArgs {
        public object SelectedObject { get; set; }
        public string ToolTip { get; set; }
        public bool Show { get; set; } = true;
    }

    public delegate void ToolTipControllerGetActiveObjectInfoEventHandler(object sender, ToolTipControllerGetActiveObjectInfoEventArgs e);
    public delegate void ToolTipControllerBeforeShowEventHandler(object sender, ToolTipControllerShowEventArgs e);

    public interface IToolTipControlClient {
        ToolTipControlInfo GetObjectInfo(Point point);
    }

    public class ToolTipController : Component {
        public event ToolTipControllerGetActiveObjectInfoEventHandler GetActiveObjectInfo;
        public event ToolTipControllerBeforeShowEventHandler BeforeShow;
        public object ActiveObject { get; private set; }

        /// <summary>
        /// No hint window is ever displayed by this stub; the text that would be shown is returned
        /// instead, while the real ToolTipController draws a hint on screen.
        /// </summary>
        public string ShowHint(Control control, Point point) {
            ActiveObject = null;
            var e = new ToolTipControllerGetActiveObjectInfoEventArgs(control, (control as IToolTipControlClient)?.GetObjectInfo(point), point);
            GetActiveObjectInfo?.Invoke(this, e);
            var info = e.Info;
            if (info == null) return null;
            var show = new ToolTipControllerShowEventArgs { SelectedObject = info.Object, ToolTip = info.Text };
            BeforeShow?.Invoke(this, show);
            if (!show.Show || string.IsNullOrEmpty(show.ToolTip)) return null;
            ActiveObject = info.Object;
            return show.ToolTip;
        }
    }
}

namespace DevExpress.Utils.Menu {
    public class DXMenuItem {
        public DXMenuItem() { }
        public DXMenuItem(string caption) { Caption = caption; }
        public DXMenuItem(string caption, EventHandler click) : this(caption) { if (click != null) Click += click; }
        public string Caption { get; set; }
        public bool BeginGroup { get; set; }
        public object Tag { get; set; }
        public event EventHandler Click;
        public void PerformClick() => OnClick();
        protected virtual void OnClick() => Click?.Invoke(this, EventArgs.Empty);
    }

    public class DXMenuCheckItem : DXMenuItem {
        bool isChecked;
        public DXMenuCheckItem(string caption, bool check) : base(caption) { isChecked = check; }
        public bool Checked {
            get => isChecked;
            set { if (isChecked == value) return; isChecked = value; CheckedChanged?.Invoke(this, EventArgs.Empty); }
        }
        public event EventHandler CheckedChanged;
        protected override void OnClick() { Checked = !Checked; base.OnClick(); }
    }

    public class DXMenuItemCollection : List<DXMenuItem> {
        public DXMenuItem this[string caption] => Find(i => i.Caption == caption);
    }

    public class DXPopupMenu : DXMenuItem {
        public DXMenuItemCollection Items { get; } = new DXMenuItemCollection();
    }
}
