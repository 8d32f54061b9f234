// Stand-in for DevExpress XAF security (DevExpress.ExpressApp.Security, .Security.Strategy): not served by any registry here.
using System;
using System.ComponentModel;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp.Security;
using DevExpress.ExpressApp.Security.Strategy;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Xpo;

namespace DevExpress.ExpressApp {
    public static class SecuritySystem {
        public static ISecurityStrategyBase Instance { get; internal set; }
        public static object CurrentUser => Instance?.User;
        public static object CurrentUserId => Instance?.UserId;
    }
}

namespace DevExpress.ExpressApp.Security {
    public interface ISecurityStrategyBase {
        object User { get; }
        object UserId { get; }
        void Logon(IObjectSpace objectSpace);
    }
    public interface IAuthenticationStandardUser {
        bool ComparePassword(string password);
        void SetPassword(string password);
    }
    public class AuthenticationStandardLogonParameters {
        public string UserName { get; set; }
        public string Password { get; set; }
    }
    public abstract class AuthenticationBase {
        public Type UserType { get; set; }
        public abstract object LogonParameters { get; }
        public abstract object Authenticate(IObjectSpace objectSpace);
    }
    public class AuthenticationStandard : AuthenticationBase {
        readonly AuthenticationStandardLogonParameters parameters = new AuthenticationStandardLogonParameters();
        public override object LogonParameters => parameters;
        public override object Authenticate(IObjectSpace objectSpace) {
            string name = parameters.UserName;
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("The user name must not be empty.");
            var user = objectSpace.FindObject(UserType, new BinaryOperator("UserName", name)) as IAuthenticationStandardUser;
            if (user == null || !user.ComparePassword(parameters.Password ?? "") || (user is SecuritySystemUser u && !u.IsActive))
                throw new UserFriendlyException($"Login failed for '{name}'. Make sure your user name is correct and retype the password in the correct case.");
            return user;
        }
    }
    /// <summary>
    /// XAF assigns SecuritySystem.Instance when the application's security is set up. In this stub,
    /// Instance is assigned only by Logon, so CurrentUser and CurrentUserId stay null until then.
    /// </summary>
    public abstract class SecurityStrategy : ISecurityStrategyBase {
        protected SecurityStrategy(Type userType, AuthenticationBase authentication) {
            Authentication = authentication;
            if (authentication.UserType == null) authentication.UserType = userType;
        }
        public AuthenticationBase Authentication { get; set; }
        public object User { get; private set; }
        public object UserId { get; private set; }
        public virtual void Logon(IObjectSpace objectSpace) {
            User = Authentication.Authenticate(objectSpace);
            UserId = objectSpace.GetKeyValue(User);
            SecuritySystem.Instance = this;
        }
        public virtual void Logoff() { User = null; UserId = null; }
    }
    public class SecurityStrategyComplex : SecurityStrategy {
        /// <summary>
        /// The roleType argument is ignored here, while XAF's SecurityStrategyComplex keeps it in
        /// its RoleType property.
        /// </summary>
        public SecurityStrategyComplex(Type userType, Type roleType, AuthenticationBase authentication) : base(userType, authentication) { }
    }
}

namespace DevExpress.ExpressApp.Security.Strategy {
    public enum SecuritySystemModifier { Allow, Deny }

    // Counts as a PermissionPolicyUser, so controllers aimed at users reach its descendants.
    public class SecuritySystemUser : DevExpress.Persistent.BaseImpl.PermissionPolicy.PermissionPolicyUser, IAuthenticationStandardUser {
        string storedPassword;
        public SecuritySystemUser(Session session) : base(session) { }
        [Browsable(false), Size(256)]
        public string StoredPassword { get => storedPassword; set => SetPropertyValue(nameof(StoredPassword), ref storedPassword, value); }
        [Association("Users-Roles")]
        public XPCollection<SecuritySystemRole> Roles => GetCollection<SecuritySystemRole>(nameof(Roles));
        /// <summary>
        /// Passwords are hashed as plain SHA-256 in Base64, not in the salted format of XAF's
        /// PasswordCryptographer, so a hash written by the real library won't compare equal here.
        /// </summary>
        static string Hash(string p) => Convert.ToBase64String(SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(p ?? "")));
        public void SetPassword(string password) { StoredPassword = Hash(password); }
        public bool ComparePassword(string password) => (StoredPassword ?? Hash("")) == Hash(password);
    }

    public abstract class SecuritySystemTypePermissionsObjectOwner : BaseObject {
        protected SecuritySystemTypePermissionsObjectOwner(Session session) : base(session) { }
        [Association("Owner-TypePermissions"), Aggregated]
        public XPCollection<SecuritySystemTypePermissionObject> TypePermissions => GetCollection<SecuritySystemTypePermissionObject>(nameof(TypePermissions));
    }

    public class SecuritySystemRole : SecuritySystemTypePermissionsObjectOwner {
        string name;
        bool isAdministrative;
        public SecuritySystemRole(Session session) : base(session) { }
        public string Name { get => name; set => SetPropertyValue(nameof(Name), ref name, value); }
        public bool IsAdministrative { get => isAdministrative; set => SetPropertyValue(nameof(IsAdministrative), ref isAdministrative, value); }
        [Association("Users-Roles")]
        public XPCollection<SecuritySystemUser> Users => GetCollection<SecuritySystemUser>(nameof(Users));
        public SecuritySystemTypePermissionObject SetTypePermissionsRecursively<T>(string operations, SecuritySystemModifier modifier) {
            var p = TypePermissions.FirstOrDefault(x => x.TargetType == typeof(T));
            if (p == null) { p = new SecuritySystemTypePermissionObject(Session) { TargetType = typeof(T) }; TypePermissions.Add(p); }
            bool allow = modifier == SecuritySystemModifier.Allow;
            foreach (var op in (operations ?? "").Split(';').Select(s => s.Trim())) {
                switch (op) {
                    case "Read": p.AllowRead = allow; break;
                    case "Write": p.AllowWrite = allow; break;
                    case "Create": p.AllowCreate = allow; break;
                    case "Delete": p.AllowDelete = allow; break;
                    case "Navigate": p.AllowNavigate = allow; break;
                }
            }
            return p;
        }
        public override string ToString() => Name;
    }

    public abstract class SecuritySystemTypePermissionsObjectBase : BaseObject {
        string targetTypeName;
        bool allowRead, allowWrite, allowCreate, allowDelete, allowNavigate;
        protected SecuritySystemTypePermissionsObjectBase(Session session) : base(session) { }
        [Size(512), Browsable(false)]
        public string TargetTypeFullName { get => targetTypeName; set => SetPropertyValue(nameof(TargetTypeFullName), ref targetTypeName, value); }
        [NonPersistent]
        public Type TargetType {
            get => string.IsNullOrEmpty(TargetTypeFullName) ? null : DevExpress.ExpressApp.DC.XafTypesInfo.Instance.FindTypeInfo(TargetTypeFullName)?.Type;
            set => TargetTypeFullName = value?.FullName;
        }
        public bool AllowRead { get => allowRead; set => SetPropertyValue(nameof(AllowRead), ref allowRead, value); }
        public bool AllowWrite { get => allowWrite; set => SetPropertyValue(nameof(AllowWrite), ref allowWrite, value); }
        public bool AllowCreate { get => allowCreate; set => SetPropertyValue(nameof(AllowCreate), ref allowCreate, value); }
        public bool AllowDelete { get => allowDelete; set => SetPropertyValue(nameof(AllowDelete), ref allowDelete, value); }
        public bool AllowNavigate { get => allowNavigate; set => SetPropertyValue(nameof(AllowNavigate), ref allowNavigate, value); }
    }

    public class SecuritySystemTypePermissionObject : SecuritySystemTypePermissionsObjectBase {
        SecuritySystemTypePermissionsObjectOwner owner;
        public SecuritySystemTypePermissionObject(Session session) : base(session) { }
        [Association("Owner-TypePermissions")]
        public SecuritySystemTypePermissionsObjectOwner Owner { get => owner; set => SetPropertyValue(nameof(Owner), ref owner, value); }
    }
}
