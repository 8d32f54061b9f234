/*
 * A role type that MapInheritance stores in its base role table, adding no members of its own.
 */
using DevExpress.Xpo;
using Xafari.Security.Xpo;

namespace Brinerix.Module.Security {
    [MapInheritance(MapInheritanceType.ParentTable)]
    public class BrinerixRole : XafariSecuritySystemRole {
        public BrinerixRole(Session session) : base(session) { }
    }
}
