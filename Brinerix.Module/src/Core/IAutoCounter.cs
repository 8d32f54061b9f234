/*
 * Names the property that holds an object's automatically assigned number.
 */
using DevExpress.ExpressApp;
using DevExpress.Xpo;
using DevExpress.Persistent.Base;
using DevExpress.ExpressApp.Editors;
using DevExpress.Persistent.Validation;
using DevExpress.Xpo.DB;


namespace Brinerix.Module.Core
{
    public interface IAutoCounter
    {
        string AutoNumberPropertyName { get; }
    }
}
