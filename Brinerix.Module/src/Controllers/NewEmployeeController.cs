/*
 * On object views of PermissionPolicyUser, sets the frame's New action to list only derived user
 * types, leaving out the PermissionPolicyUser base type itself.
 */
using System.Security.Principal;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Security;
using DevExpress.ExpressApp.Utils;
using DevExpress.Persistent.BaseImpl.PermissionPolicy;
using DevExpress.Persistent.Base;
using Brinerix.Module.Security;
using DevExpress.ExpressApp.SystemModule;

namespace Brinerix.Module.Controllers
{
    public class NewEmployeeController : ObjectViewController<ObjectView, PermissionPolicyUser>
    {
        protected override void OnActivated()
        {
            base.OnActivated();

            var controllerNew = Frame.GetController<NewObjectViewController>();
            // GetController can return null when that controller is absent from the frame, and
            // then the setting is skipped.
            if (controllerNew != null) controllerNew.NewObjectActionItemListMode = NewObjectActionItemListMode.ExcludeBaseType;
        }
    }
}
