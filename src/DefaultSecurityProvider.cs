/*
 * Security provider that keeps named variables, role permissions and tracked user actions in a
 * database through the ORM provider set up in Initialize. Variables are scoped to the current
 * application, or to the shared "_" application when global is true. Permission rows are keyed by
 * application, role provider, role, item type and object ID; SetPermissions and ResetPermissions
 * update them inside one transaction and push the bit changes down to child objects found by
 * reflection through SetChildPermissions. Initialize compares the stored SchemaVersion variable
 * with the assembly build, upgrades the schema when they differ, and moves permission rows from
 * older tables before recording the new version.
 */
using System;

using Nolics.ORMapper.Base;
using Nolics.ORMapper.DataProviders;

using Telerik.Security.Permissions;
using System.Collections;

namespace Telerik.Security.Data
{
    public class DefaultSecurityProvider : SecurityProvider
    {
        /// <summary>
        /// Both fields are assigned only in Initialize, which must run before any other member uses
        /// them.
        /// </summary>
        private string app;
        private OdbDataProvider odbProvider;

        public override string Application
        {
            get { return this.app; }
        }

        public override void SetVariable(string name, string value)
        {
            this.SetVariable(name, value, false);
        }

        /// <summary>
        /// Upsert: a Variable with only Application and Name set is loaded by primary key; if
        /// absent it is created in the transaction, otherwise joined, and either way Value is
        /// assigned and committed.
        /// </summary>
        public override void SetVariable(string name, string value, bool global)
        {
            Transaction tran = new Transaction();
            Variable variable = new Variable();
            variable.Application = global ? "_" : this.app;
            variable.Name = name;

            Variable dbVariable = (Variable)OdbClass.LoadByPrimaryKey(variable, this.odbProvider, ObDataCache.Current);
            if (dbVariable == null)
            {
                dbVariable = variable;
                tran.Create(dbVariable, this.odbProvider);
            }
            else
            {
                tran.Join(dbVariable);
            }

            dbVariable.Value = value;

            tran.Commit();
        }

        public override string GetVariable(string name)
        {
            return this.GetVariable(name, false);
        }

        /// <summary>
        /// A missing variable gives string.Empty rather than null, which Initialize relies on to
        /// detect a first start.
        /// </summary>
        public override string GetVariable(string name, bool global)
        {
            Variable variable = new Variable();
            variable.Application = global ? "_" : this.app;
            variable.Name = name;

            variable = (Variable)OdbClass.LoadByPrimaryKey(variable, this.odbProvider, ObDataCache.Current);
            if (variable != null)
            {
                return variable.Value;
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns null when no row matches the five values. ItemType is ISecuredBase.ObjectType
        /// when available, otherwise the runtime type's full name; every method here builds it the
        /// same way.
        /// </summary>
        public override IAccessPermisson GetPermission(ISecured securedObject, string roleProvider, string role)
        {
            Permission p = new Permission();
            p.Application = Application;
            p.RoleProvider = roleProvider;
            p.Role = role;
            p.ItemType = securedObject is ISecuredBase ? ((ISecuredBase)securedObject).ObjectType : securedObject.GetType().FullName;
            p.ObjectID = securedObject.ID;

            p = (Permission)OdbClass.LoadByPrimaryKey(p, this.odbProvider, ObDataCache.Current);
            return p;
        }

        /// <summary>
        /// A null or empty roleProvider leaves that filter unset, so rows for the object from every
        /// role provider are loaded; ResetPermissions uses this with string.Empty.
        /// </summary>
        public override IList GetPermissions(ISecured securedObject, string roleProvider)
        {
            PermissionQuery q = new PermissionQuery();
            q.Provider = odbProvider;
            q.Application = Application;

            if (!string.IsNullOrEmpty(roleProvider))
            {
                q.RoleProvider = roleProvider;
            }

            q.ItemType = securedObject is ISecuredBase ? ((ISecuredBase)securedObject).ObjectType : securedObject.GetType().FullName;
            q.ObjectID = securedObject.ID;
            q.LoadAll();

            return q;
        }

        /// <summary>
        /// The lock serializes permission changes on this instance, and all roles share one
        /// transaction committed after the loop. Roles are lowercased before lookup and storage, so
        /// "Editors" and "editors" address the same row.
        /// </summary>
        public override void SetPermissions(ISecured securedObject, int grant, int deny, string roleProvider, params string[] roles)
        {
            lock (this)
            {
                Transaction tran = new Transaction();
                for (int i=0; i < roles.Length; i++)
                {
                    string role = roles[i].ToLower();
                    int oldGrant = 0,
                        oldDeny = 0;

                    Permission p = (Permission)GetPermission(securedObject, roleProvider, role);
                    if (p == null)
                    {
                        p = new Permission();
                        p.Application = app;
                        p.RoleProvider = roleProvider;
                        p.Role = role;
                        p.ItemType = securedObject is ISecuredBase ? ((ISecuredBase)securedObject).ObjectType : securedObject.GetType().FullName;
                        p.ObjectID = securedObject.ID;
                        tran.Create(p, this.odbProvider);
                    }
                    else
                    {
                        tran.Join(p);
                        // The previous bits are captured before overwrite so SetChildPermissions
                        // can strip them from children; a newly created row keeps 0, so nothing is
                        // stripped.
                        oldGrant = p.Grant;
                        oldDeny = p.Deny;
                    }

                    p.Grant = grant;
                    p.Deny = deny;

                    // p.Grant and p.Deny now equal the grant and deny arguments.
                    SetChildPermissions(tran, securedObject, roleProvider, role, p.Grant, p.Deny, oldGrant, oldDeny);
                }

                tran.Commit();
            }
        }

        /// <summary>
        /// Does nothing when the object does not inherit permissions, has no parent, or the parent
        /// has no permission rows.
        /// </summary>
        public override void ResetPermissions(ISecured securedObject)
        {
            lock (this)
            {
                if (!securedObject.InheritsPermissions)
                {
                    return;
                }

                ISecured parent = securedObject.Parent;
                if (parent != null)
                {
                    IList permissions = GetPermissions(parent, string.Empty);
                    if (permissions.Count > 0)
                    {
                        Transaction tran = new Transaction();
                        foreach (Permission p in permissions)
                        {
                            int oldGrant = 0,
                                oldDeny = 0;

                            Permission cp = (Permission)GetPermission(securedObject, p.RoleProvider, p.Role);
                            if (cp == null)
                            {
                                cp = new Permission();
                                cp.Application = app;
                                cp.RoleProvider = p.RoleProvider;
                                cp.Role = p.Role;
                                cp.ItemType = securedObject is ISecuredBase ? ((ISecuredBase)securedObject).ObjectType : securedObject.GetType().FullName;
                                cp.ObjectID = securedObject.ID;
                                tran.Create(cp, this.odbProvider);
                            }
                            else
                            {
                                tran.Join(cp);
                                oldGrant = cp.Grant;
                                oldDeny = cp.Deny;
                            }

                            // Parent bits are ORed in and never remove bits the child already has;
                            // for example child 0b0010 with parent 0b0101 becomes 0b0111.
                            cp.Grant |= p.Grant;
                            cp.Deny |= p.Deny;

                            // Descendants are updated with the child's merged bits, masked by the
                            // child's bits from before the merge.
                            SetChildPermissions(tran, securedObject, cp.RoleProvider, cp.Role, cp.Grant, cp.Deny, oldGrant, oldDeny);
                        }

                        tran.Commit();
                    }
                }
            }
        }

        /// <summary>
        /// Returns false if the action was already tracked for the identity; otherwise tracks it unless skipped.
        /// </summary>
        /// <param name="itemId"></param>
        /// <param name="action"></param>
        /// <param name="identity"></param>
        /// <param name="skipTracking"></param>
        /// <returns></returns>
        protected override bool ValidateAndTrackUserActionByIdentity(System.Guid itemId, string action, string identity, bool skipTracking)
        {
            // check database first for security purposes
            ActionsTracker at = new ActionsTracker();
            at.ItemID = itemId;
            at.Action = action;
            at.Identity = identity;

            // An existing row with the same item, action and identity ends the check with false
            // and writes nothing, whatever skipTracking is.
            IOdbClass tracker = OdbClass.LoadByPrimaryKey(at, this.odbProvider, ObDataCache.Current);
            if( tracker != null)
                return false;

            if (!skipTracking)
            {
                // need to track action
                Transaction tran = new Transaction();
                // The row is written in its own transaction; when skipTracking is true nothing is
                // stored, so the same call keeps returning true.
                tran.Create(at, this.odbProvider);
                tran.Commit();
            }

            return true;
        }

        /// <summary>
        /// Walks the public properties of the object's type that carry SecuredAttribute (inherited
        /// attributes included), and treats a property value as children only when it is a
        /// non-empty IList whose first element is ISecured.
        /// </summary>
        private void SetChildPermissions(Transaction tran, ISecured securedObject, string roleProvider, string role, int newGrant, int newDeny, int oldGrant, int oldDeny)
        {
            System.Reflection.PropertyInfo[] pinfo = securedObject.GetType().GetProperties();
            foreach (System.Reflection.PropertyInfo pi in pinfo)
            {
                if (pi.GetCustomAttributes(typeof(SecuredAttribute), true).Length > 0)
                {
                    object value = pi.GetValue(securedObject, null);
                    if (value is IList)
                    {
                        IList list = (IList)value;
                        if ((list != null) && (list.Count > 0) && list[0] is ISecured)
                        {
                            foreach (ISecured sec in list)
                            {
                                // Children that do not inherit are skipped, and their own
                                // descendants are not visited from here.
                                if (sec.InheritsPermissions)
                                {
                                    Permission p = (Permission)GetPermission(sec, roleProvider, role);
                                    if (p == null)
                                    {
                                        p = new Permission();
                                        p.Application = app;
                                        p.RoleProvider = roleProvider;
                                        p.Role = role;
                                        p.ItemType = sec is ISecuredBase ? ((ISecuredBase)sec).ObjectType : sec.GetType().FullName;
                                        p.ObjectID = sec.ID;
                                        tran.Create(p, this.odbProvider);
                                    }
                                    else
                                    {
                                        tran.Join(p);
                                    }

                                    // A child's bits that matched the old parent value are cleared
                                    // by the mask, then the new parent bits are ORed in. Example:
                                    // old 0b0110, child 0b0111, new 0b1000 gives 0b0001 | 0b1000 =
                                    // 0b1001, so only the child's own extra bit survives.
                                    p.Grant = p.Grant & ~oldGrant | newGrant;
                                    p.Deny = p.Deny & ~oldDeny | newDeny;

                                    // The same old and new bits are passed down, so every level is
                                    // masked with the values from the top-level change rather than
                                    // its own previous bits.
                                    SetChildPermissions(tran, sec, roleProvider, role, newGrant, newDeny, oldGrant, oldDeny);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A null value is sent as string.Empty instead of leaving the parameter without a value.
        /// </summary>
        private static void AddParameter(System.Data.IDbCommand cmd, string name, object value)
        {
            System.Data.IDbDataParameter parameter = cmd.CreateParameter();
            parameter.ParameterName = name;
            parameter.Value = value ?? string.Empty;
            cmd.Parameters.Add(parameter);
        }

        public override void Initialize(string name, System.Collections.Specialized.NameValueCollection config)
        {
            lock (this)
            {
                // A null or empty provider name falls back to "DefaultSecurityProvider", which is
                // also the name passed to SetConnection and to any upgrade exception.
                if (string.IsNullOrEmpty(name))
                {
                    name = "DefaultSecurityProvider";
                }

                this.app = ApplicationHelper.GetApplication(config);
                System.Reflection.Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();

                DataConnection.Initialize(false, assembly);
                // The connection string name comes from the config entry, which is removed from
                // config at the end of Initialize.
                this.odbProvider = Telerik.DataAccess.NolicsHelper.SetConnection(config["connectionStringName"], name);

                bool upgrade = false;
                int schemaBuild = 0;
                try
                {
                    // On a first start no SchemaVersion exists, GetVariable returns "", int.Parse
                    // throws, and the catch sets upgrade with schemaBuild still 0; a stored build
                    // different from the assembly's also sets upgrade.
                    schemaBuild = int.Parse(this.GetVariable("SchemaVersion", true));
                    if (schemaBuild != assembly.GetName().Version.Build)
                    {
                        upgrade = true;
                    }
                }
                catch
                {
                    upgrade = true;
                }

                if (upgrade)
                {
                    System.Security.Permissions.SecurityPermission permission =
                        new System.Security.Permissions.SecurityPermission(System.Security.Permissions.PermissionState.Unrestricted);

                    // The upgrade needs unrestricted SecurityPermission; without it Initialize
                    // stops with ProviderDatabaseUpgradeException and the connection is not
                    // upgraded.
                    if (!System.Security.SecurityManager.IsGranted(permission))
                    {
                        throw new Telerik.DataAccess.ProviderDatabaseUpgradeException(name);
                    }

                    this.odbProvider.Upgrade();

                    // Data migration runs only when a build between 1 and 1616 was recorded and
                    // the provider is a SQLDataProvider; a first start (build 0) only gets the
                    // schema upgrade.
                    if (schemaBuild != 0 && schemaBuild <= 1616)
                    {
                        if (this.odbProvider is SQLDataProvider)
                        {
                            SQLDataProvider sqlProvider = this.odbProvider as SQLDataProvider;
                            Connection conn = sqlProvider.GetConnection();
                            try
                            {
                                System.Data.IDbCommand cmd = conn.CreateCommand();
                                cmd.CommandText = "select count(*) from sf_SecPermission";
                                int count = System.Convert.ToInt32(cmd.ExecuteScalar());
                                // Rows are copied into sf_SecPerms with roles lowercased to match
                                // SetPermissions and with the default role provider's name, then
                                // the source table is emptied.
                                if (count > 0)
                                {
                                    cmd.CommandText =
@"insert into sf_SecPerms (
    Application, 
    RoleProvider, 
    Role, 
    ItemType, 
    ObjectID, 
    [Grant],
    [Deny]) 
select 
    Application, 
    @roleProvider, 
    LOWER(Role), 
    ItemType, 
    ObjectID, 
    [Grant], 
    [Deny] 
from 
    sf_SecPermission";
                                    cmd.Parameters.Clear();
                                    AddParameter(cmd, "@roleProvider", UserManager.Default.RoleProvider.Name);
                                    cmd.ExecuteNonQuery();

                                    cmd.CommandText = "delete from sf_SecPermission";
                                    cmd.ExecuteNonQuery();
                                }

                                cmd.CommandText = "select count(*) from sf_PagePermissions";
                                count = System.Convert.ToInt32(cmd.ExecuteScalar());
                                // Page rows take the current application and the fixed item type
                                // 'Telerik.Cms.ICmsPage', with PageID as ObjectID.
                                if (count > 0)
                                {
                                    cmd.CommandText =
@"insert into sf_SecPerms (
    Application, 
    RoleProvider, 
    Role, 
    ItemType, 
    ObjectID, 
    [Grant],
    [Deny]) 
select 
    @application, 
    @roleProvider, 
    LOWER(Role), 
    'Telerik.Cms.ICmsPage',
    PageID,
    [Grant],
    [Deny] 
from 
    sf_PagePermissions";
                                    cmd.Parameters.Clear();
                                    AddParameter(cmd, "@application", this.app);
                                    AddParameter(cmd, "@roleProvider", UserManager.Default.RoleProvider.Name);
                                    cmd.ExecuteNonQuery();

                                    cmd.CommandText = "delete from sf_PagePermissions";
                                    cmd.ExecuteNonQuery();
                                }

                                cmd.CommandText = "select count(*) from sf_GlobalPermissions";
                                count = System.Convert.ToInt32(cmd.ExecuteScalar());
                                if (count > 0)
                                {
                                    // move permissions
                                    Guid secRoot = Guid.NewGuid();

                                    cmd.CommandText =
@"insert into sf_CmsVariables (
    Application, 
    [Name], 
    [Value]) 
values (
    '/', 
    'SecurityRootID', 
    @securityRoot)";
                                    cmd.Parameters.Clear();
                                    AddParameter(cmd, "@securityRoot", secRoot.ToString());
                                    cmd.ExecuteNonQuery();

                                    cmd.CommandText =
@"insert into sf_SecPerms (
    Application, 
    RoleProvider, 
    Role, 
    ItemType, 
    ObjectID, 
    [Grant],
    [Deny]) 
select 
    @application, 
    @roleProvider, 
    LOWER(Role), 
    'Telerik.Cms.Security.GlobalPermissions',
    @securityRoot, 
    [Grant],
    [Deny] 
from 
    sf_GlobalPermissions
where 
    Application = '/'";
                                    cmd.Parameters.Clear();
                                    AddParameter(cmd, "@application", this.app);
                                    AddParameter(cmd, "@roleProvider", UserManager.Default.RoleProvider.Name);
                                    AddParameter(cmd, "@securityRoot", secRoot.ToString());
                                    cmd.ExecuteNonQuery();

                                    cmd.CommandText = "delete from sf_GlobalPermissions where Application = '/'";
                                    cmd.ExecuteNonQuery();
                                }
                            }
                            finally
                            {
                                // The borrowed connection is returned to the provider whether or
                                // not the migration succeeded. A failed migration's error is passed
                                // on and SchemaVersion is not recorded, so it runs again on the
                                // next start.
                                sqlProvider.ReleaseConnection(conn);
                            }
                        }
                    }

                    // The build is recorded in the shared "_" scope only after the upgrade and any
                    // migration succeed.
                    this.SetVariable("SchemaVersion", assembly.GetName().Version.Build.ToString(), true);
                }

                base.Initialize(name, config);

                // The name and connectionStringName entries are removed only after base.Initialize
                // has received the full collection.
                config.Remove("name");
                config.Remove("connectionStringName");
            }
        }
    }
}
