// Stand-in for DevExpress XAF frames and controllers (DevExpress.ExpressApp): not served by any registry here.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Templates;
using DevExpress.ExpressApp.Utils;

namespace DevExpress.ExpressApp {
    public class Frame {
        internal readonly List<Controller> controllers = new List<Controller>();
        public Frame(XafApplication application, IEnumerable<Controller> controllers) {
            Application = application;
            foreach (var c in controllers.Distinct()) { this.controllers.Add(c); c.SetFrame(this); }
        }
        public XafApplication Application { get; }
        public View View { get; private set; }
        public event EventHandler ViewChanged;
        public T GetController<T>() where T : Controller => controllers.OfType<T>().FirstOrDefault();
        public bool SetView(View view) => SetView(view, true, null);
        /// <summary>
        /// In this stub the updateControllers and sourceFrame arguments are ignored and the result
        /// is always true, whereas XAF's Frame.SetView returns false when the current view refuses
        /// to close.
        /// </summary>
        public virtual bool SetView(View view, bool updateControllers, Frame sourceFrame) {
            var old = View;
            if (old != null) {
                if (old != view) old.BreakLinksToControls();
                old.ControlsCreated -= View_ControlsCreated;
                old.ControlsDestroying -= View_ControlsDestroying;
                foreach (var c in controllers.OfType<ViewController>()) c.SetView(null);
                if (old != view) old.Close();
            }
            View = view;
            if (view != null) {
                view.ControlsCreated += View_ControlsCreated;
                view.ControlsDestroying += View_ControlsDestroying;
                var vcs = controllers.OfType<ViewController>().ToList();
                foreach (var c in vcs) c.SetView(view);
                foreach (var c in vcs.Where(c => c.Active)) c.RaiseViewControllersActivated();
                if (view.IsControlCreated) View_ControlsCreated(view, EventArgs.Empty);
            }
            ViewChanged?.Invoke(this, EventArgs.Empty);
            return true;
        }
        void View_ControlsCreated(object sender, EventArgs e) {
            if (sender != View) return;
            foreach (var c in controllers.OfType<ViewController>().Where(c => c.Active).ToList()) c.RaiseViewControlsCreated();
        }
        void View_ControlsDestroying(object sender, EventArgs e) {
            if (sender != View) return;
            foreach (var c in controllers.OfType<ViewController>().Where(c => c.Active).ToList()) c.RaiseViewControlsDestroying();
        }
        public IEnumerable<ActionBase> Actions => controllers.SelectMany(c => c.Actions);
    }

    public class Window : Frame {
        public Window(XafApplication application, IEnumerable<Controller> controllers, bool isMain) : base(application, controllers) {
            IsMain = isMain;
            foreach (var c in this.controllers.OfType<WindowController>()) c.Activate();
        }
        public bool IsMain { get; }
        /// <summary>
        /// This stub closes unconditionally and always returns true, while a real XAF Window can
        /// have its close cancelled and then reports false.
        /// </summary>
        public virtual bool Close() { SetView(null); return true; }
    }

    public class NestedFrame : Frame {
        public NestedFrame(XafApplication application, ViewItem viewItem, IEnumerable<Controller> controllers) : base(application, controllers) { ViewItem = viewItem; }
        public ViewItem ViewItem { get; }
    }

    public class Controller : Component {
        bool activated;
        internal bool updating;
        public Controller() { Actions = new ActionList(this); Active.Changed += (s, e) => UpdateActivation(); }
        public ActionList Actions { get; }
        public BoolList Active { get; } = new BoolList();
        public Frame Frame { get; private set; }
        public XafApplication Application => Frame?.Application;
        internal void SetFrame(Frame frame) { Frame = frame; UpdateActivation(); }
        protected virtual void OnActivated() { }
        protected virtual void OnDeactivated() { }
        internal bool IsActivated => activated;
        internal void UpdateActivation() {
            if (updating) return;
            bool should = Active && Frame != null;
            if (should == activated) return;
            activated = should;
            foreach (var a in Actions) a.Active["Controller active"] = should;
            if (should) { OnActivated(); foreach (var a in Actions) a.UpdateState(); }
            else OnDeactivated();
        }
    }

    public class WindowController : Controller {
        public WindowController() { Active["Window assigned"] = false; }
        public Window Window => Frame as Window;
        public TargetWindowType TargetWindowType { get; set; }
        internal void Activate() {
            updating = true;
            Active["Window type"] = TargetWindowType == TargetWindowType.Any || (TargetWindowType == TargetWindowType.Main) == (Window?.IsMain ?? false);
            Active["Window assigned"] = true;
            updating = false;
            UpdateActivation();
        }
    }
    public enum TargetWindowType { Any, Main, Child }

    public class ViewController : Controller {
        View view;
        public ViewController() { Active["View assigned"] = false; }
        public View View => view;
        public IObjectSpace ObjectSpace => view?.ObjectSpace;
        public Type TargetObjectType { get; set; }
        public Nesting TargetViewNesting { get; set; }
        protected virtual Type RequiredViewType => typeof(View);
        /// <summary>
        /// Activation here checks only the view class, nesting and object type, whereas XAF's
        /// ViewController also filters by TargetViewType and TargetViewId, which this stub does not
        /// have.
        /// </summary>
        internal void SetView(View newView) {
            if (view != null) {
                view.SelectionChanged -= View_SelectionChanged;
                view.CurrentObjectChanged -= View_SelectionChanged;
                if (view.ObjectSpace != null) view.ObjectSpace.ObjectChanged -= View_SelectionChanged;
                if (newView != view) Active["View assigned"] = false;
            }
            updating = true;
            view = newView;
            Active["View assigned"] = view != null;
            if (view != null) {
                Active["ViewType"] = RequiredViewType.IsInstanceOfType(view);
                Active["Nesting"] = TargetViewNesting == Nesting.Any || (TargetViewNesting == Nesting.Root) == view.IsRoot;
                var t = (view as ObjectView)?.ObjectTypeInfo?.Type;
                Active["ObjectType"] = TargetObjectType == null || t != null && TargetObjectType.IsAssignableFrom(t);
                view.SelectionChanged += View_SelectionChanged;
                view.CurrentObjectChanged += View_SelectionChanged;
                if (view.ObjectSpace != null) view.ObjectSpace.ObjectChanged += View_SelectionChanged;
            }
            updating = false;
            UpdateActivation();
        }
        void View_SelectionChanged(object sender, EventArgs e) { if (IsActivated) foreach (var a in Actions) a.UpdateState(); }
        internal void RaiseViewControlsCreated() => OnViewControlsCreated();
        internal void RaiseViewControlsDestroying() => OnViewControlsDestroying();
        internal void RaiseViewControllersActivated() => OnViewControllersActivated();
        protected virtual void OnViewControlsCreated() { }
        protected virtual void OnViewControlsDestroying() { }
        protected virtual void OnViewControllersActivated() { }
    }

    public class ViewController<TView> : ViewController where TView : View {
        public new TView View => (TView)base.View;
        protected override Type RequiredViewType => typeof(TView);
    }

    public class ObjectViewController<TView, TObject> : ViewController<TView> where TView : ObjectView {
        public ObjectViewController() { TargetObjectType = typeof(TObject); }
    }
}
