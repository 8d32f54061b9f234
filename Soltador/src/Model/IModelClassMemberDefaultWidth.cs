/*
 * Adds a DefaultListViewWidth setting to model members; ModelDefaultWidthNodeUpdater applies any
 * nonzero value as the column width.
 */
using System.ComponentModel;
using DevExpress.ExpressApp.Model;

namespace Soltador.Model {
    public interface IModelClassMemberDefaultWidth {
        [Category("Behavior")]
        [Description("Default width of column in ListView")]
        int DefaultListViewWidth { get; set; }
    }
}
