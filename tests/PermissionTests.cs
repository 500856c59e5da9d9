/*
 * Exercises how the provider stores, reads and passes down permission rows. Each test builds Item
 * trees in memory and writes Grant and Deny bits with SetPermissions or ResetPermissions. It then
 * reads them back with GetPermission, GetPermissions or PermissionQuery, and roles come back
 * lower-cased.
 */
using System.Linq;
using Nolics.ORMapper.Base;
using Telerik.Security.Data;
using Telerik.Security.Permissions;
using Xunit;

namespace Telerik.Security.Tests
{
    public class PermissionTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test starts from a freshly created
        /// database.
        /// </summary>
        private readonly DefaultSecurityProvider provider = Host.Fresh("Security");

        private int Grant(ISecured item, string role)
        {
            IAccessPermisson permission = provider.GetPermission(item, "AppRoles", role);
            // -1 stands for no stored row, so a test can tell a missing row from a stored zero.
            return permission == null ? -1 : permission.Grant;
        }

        [Fact]
        public void SetPermissionsStoresOneLowerCaseRowPerRoleAndUpdatesIt()
        {
            Item item = new Item();
            provider.SetPermissions(item, 1, 2, "AppRoles", "Editors", "Authors");
            // The second call rewrites only the Editors row, and Authors keeps its 1 and 2.
            provider.SetPermissions(item, 4, 8, "AppRoles", "Editors");

            Assert.Equal(new[] { "authors", "editors" }, provider.GetPermissions(item, "AppRoles").Cast<Permission>().Select(p => p.Role).OrderBy(r => r));
            IAccessPermisson editors = provider.GetPermission(item, "AppRoles", "editors");
            Assert.Equal(4, editors.Grant);
            Assert.Equal(8, editors.Deny);
            Assert.Null(provider.GetPermission(item, "AppRoles", "readers"));
        }

        [Fact]
        public void SetPermissionsPassesTheChangeToInheritingChildren()
        {
            Item parent = new Item();
            Item child = new Item(parent);
            Item grandchild = new Item(child);
            Item locked = new Item(parent, false);
            Item underLocked = new Item(locked);

            provider.SetPermissions(parent, 6, 0, "AppRoles", "Editors");
            Item late = new Item(parent);
            provider.SetPermissions(child, 7, 0, "AppRoles", "Editors");
            provider.SetPermissions(parent, 8, 0, "AppRoles", "Editors");

            // The bits the child had from the old parent value (6) are replaced by the new one
            // (8); its own extra bit (1) stays.
            Assert.Equal(9, Grant(child, "editors"));
            // Worked through for the child: it holds 7 and the old parent value is 6, so 7 without
            // the bits of 6 is 1, and 1 combined with 8 is 9. The grandchild follows the child and
            // ends with the same 9.
            Assert.Equal(9, Grant(grandchild, "editors"));
            // A child without a row gets the new value and none of the old.
            Assert.Equal(8, Grant(late, "editors"));
            // Locked does not inherit, so the change stops there and nothing reaches underLocked
            // below it either.
            Assert.Equal(-1, Grant(locked, "editors"));
            Assert.Equal(-1, Grant(underLocked, "editors"));
        }

        [Fact]
        public void GetPermissionsFiltersByRoleProviderUnlessItIsEmpty()
        {
            Item item = new Item();
            provider.SetPermissions(item, 1, 0, "AppRoles", "Editors");
            provider.SetPermissions(item, 2, 0, "OtherRoles", "Editors");

            // An empty role provider name returns the rows of every role provider, here both of
            // them.
            Assert.Equal(2, provider.GetPermissions(item, "").Count);
            Assert.Equal(2, provider.GetPermissions(item, "OtherRoles").Cast<Permission>().Single().Grant);
        }

        [Fact]
        public void ResetPermissionsMergesTheParentsRowsIntoAnInheritingObject()
        {
            Item parent = new Item();
            Item child = new Item(parent, false);
            Item grandchild = new Item(child);
            Item locked = new Item(parent, false);
            provider.SetPermissions(parent, 1, 0, "AppRoles", "Editors", "Authors");
            provider.SetPermissions(child, 4, 0, "AppRoles", "Editors");
            // The child turns to inheriting only in memory, and ResetPermissions then merges the
            // parent's rows into it. Editors 4 combined with the parent's 1 gives 5, and authors,
            // which the child lacks, comes in as 1.
            child.InheritsPermissions = true;

            provider.ResetPermissions(child);
            provider.ResetPermissions(locked);

            Assert.Equal(5, Grant(child, "editors"));
            Assert.Equal(1, Grant(child, "authors"));
            // The merge passes on to the grandchild, which inherits from the child.
            Assert.Equal(5, Grant(grandchild, "editors"));
            Assert.Equal(1, Grant(grandchild, "authors"));
            // ResetPermissions on an object that does not inherit stores nothing.
            Assert.Equal(-1, Grant(locked, "editors"));
        }

        [Fact]
        public void ItemTypeIsTheObjectTypeOrElseTheFullTypeName()
        {
            Item item = new Item();
            TypedItem page = new TypedItem { ObjectType = "Host.Page" };
            provider.SetPermissions(item, 1, 0, "AppRoles", "Editors");
            provider.SetPermissions(page, 2, 0, "AppRoles", "Editors");

            // Rows of an Item without ObjectType are stored under its full CLR type name, and
            // under "/" for a provider started without an application name.
            Assert.Single(PermissionQuery.GetResults("/", "AppRoles", "editors", typeof(Item).FullName, item.ID));
            // A null role provider and a null role still find the row, so GetResults treats them
            // as no filter.
            Assert.Equal(2, PermissionQuery.GetResults("/", null, null, "Host.Page", page.ID).Single().Grant);
            Assert.Equal(2, Grant(page, "editors"));
        }

        [Fact]
        public void ARoleOverItsLengthFailsTheCommitAndWritesNothing()
        {
            Item item = new Item();

            // The 251-character role is over the Role column's length, and the Editors row from
            // the same call is not kept either.
            Assert.Throws<LengthException>(() => provider.SetPermissions(item, 1, 0, "AppRoles", "Editors", new string('r', 251)));
            Assert.Empty(provider.GetPermissions(item, ""));
        }

        [Fact]
        public void TheToolboxEntryStandsForPermissionQuery()
        {
            Assert.Equal(typeof(PermissionQuery), new PermissionQuery_TB().ActualType());
        }
    }
}
