/*
 * Builds a company restriction for the signed-in employee. Filter returns no criteria for members
 * of the Administrators role, and otherwise returns a criterion matching the user's company by
 * Oid. CurrentCompanyID exposes that same company Oid.
 */
using System.Linq;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Security;
using DevExpress.Xpo;

namespace Brinerix {
	public static class CurrentUserFilterHelper {
		public static CriteriaOperator Filter(System.Type type) {
			Brinerix.Module.Security.Employee user = (Brinerix.Module.Security.Employee)SecuritySystem.CurrentUser;
			if(user.Roles.Any(role => role.Name == "Administrators"))
				return null;
			// Company rows are matched on their own key, and every other type is matched through
			// its Company reference.
			string criteria = type == typeof(Brinerix.Module.Company) ? "Oid = ?" : "Company.Oid = ?";
			return CriteriaOperator.Parse(criteria, user.Company.Oid);
		}

		public static int CurrentCompanyID {
			get {
				Brinerix.Module.Security.Employee user = (Brinerix.Module.Security.Employee)SecuritySystem.CurrentUser;
				return user.Company.Oid;
			}
		}
	}
}
