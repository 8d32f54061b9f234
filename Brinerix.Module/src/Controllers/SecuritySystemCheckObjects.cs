/*
 * Adds an Edit action to role detail views that deletes the role's type permissions whose target
 * type is null and reports how many were removed.
 */
using System.Linq;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Security.Strategy;
using System.Windows.Forms;

namespace Brinerix.Module.Controllers
{
    public class SecuritySystemCheckObjects : ViewController<DetailView>
    {
        private SimpleAction checkObjects;
        public SecuritySystemCheckObjects()
        {
            TargetObjectType = typeof(SecuritySystemRole);
            checkObjects = new SimpleAction(this, "RemoveInvalidSecurityObjects", DevExpress.Persistent.Base.PredefinedCategory.Edit);
            checkObjects.Execute += new SimpleActionExecuteEventHandler(CheckObjects_Execute);
        }

        private void CheckObjects_Execute(object sender, SimpleActionExecuteEventArgs e)
        {
            int invalidObjectsCount = 0;
            SecuritySystemRole selectedRole = (SecuritySystemRole)e.CurrentObject;
            // ToList copies the permissions first, since deleting one can remove it from
            // TypePermissions while the loop runs.
            foreach (SecuritySystemTypePermissionObject permission in selectedRole.TypePermissions.ToList())
            {
                if (permission.TargetType == null)
                {
                    invalidObjectsCount++;
                    ObjectSpace.Delete(permission);
                }
            }
            // With zero invalid permissions nothing is saved and no message appears.
            if (invalidObjectsCount > 0)
            {
                ObjectSpace.CommitChanges();
                // The count reaches the user through a UserFriendlyException, raised only after
                // CommitChanges so the deletions are already saved.
                throw new UserFriendlyException(string.Format("Deleted {0} invalid references.", invalidObjectsCount));
            }
        }
    }
}
