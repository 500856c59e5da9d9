/*
 * Checks what the provider does to the database when it starts. A fresh file gets its tables and
 * the current SchemaVersion, and a matching version makes a later start change nothing. A stored
 * version that differs from the build moves rows from the old permission tables into the new one
 * once, and only once. Schema state is read straight from sqlite_master and sf_SecVariables
 * through Host.Sql.
 */
using System;
using Mono.Data.Sqlite;
using Telerik.Security.Data;
using Xunit;

namespace Telerik.Security.Tests
{
    public class InitializeTests
    {
        /// <summary>
        /// The provider records its assembly's build number as SchemaVersion, so this is the value
        /// expected after a create or an upgrade.
        /// </summary>
        private static readonly string Build = typeof(DefaultSecurityProvider).Assembly.GetName().Version.Build.ToString();

        private static long Count(string connectionStringName, string sql)
        {
            // SQLite returns count(*) as a 64-bit integer, so the boxed result unboxes only to
            // long.
            return (long)Host.Sql(connectionStringName, sql);
        }

        [Fact]
        public void FreshDatabaseIsCreatedAndASecondStartDoesNotUpgrade()
        {
            DefaultSecurityProvider provider = Host.Fresh("Security");

            Assert.Equal(3, Count("Security", "select count(*) from sqlite_master where name in ('sf_SecPerms', 'sf_ActionsTracker', 'sf_SecVariables')"));
            Assert.Equal(Build, provider.GetVariable("SchemaVersion", true));

            // Dropping a table and restarting shows whether start-up upgrades. With SchemaVersion
            // equal to the build, the table stays missing.
            Host.Sql("Security", "drop table sf_ActionsTracker");
            Host.Start("Security", null);
            Assert.Equal(0, Count("Security", "select count(*) from sqlite_master where name = 'sf_ActionsTracker'"));
        }

        [Fact]
        public void OldPermissionTablesAreMigratedOnceFromAnOldSchemaOnly()
        {
            Guid objectId = Guid.NewGuid(), pageId = Guid.NewGuid();
            string oldRows = "insert into sf_SecPermission values ('/', 'Editors', 'Host.Item', '" + objectId + "', 1, 2);"
                + "insert into sf_PagePermissions values ('Editors', '" + pageId + "', 3, 4);"
                + "insert into sf_GlobalPermissions values ('/', 'Admins', 5, 6);";
            Host.Fresh("SecurityUpgrade");
            // Clearing the variables removes SchemaVersion, and the old tables, each holding one
            // row, make the database look like the old schema.
            Host.Sql("SecurityUpgrade", "delete from sf_SecVariables;"
                + "create table sf_SecPermission (Application, Role, ItemType, ObjectID, [Grant], [Deny]);"
                + "create table sf_PagePermissions (Role, PageID, [Grant], [Deny]);"
                + "create table sf_GlobalPermissions (Application, Role, [Grant], [Deny]);" + oldRows);
            const string oldCount = "select (select count(*) from sf_SecPermission) + (select count(*) from sf_PagePermissions) + (select count(*) from sf_GlobalPermissions)";

            // Without a SchemaVersion the database is new: upgraded, but nothing is migrated.
            Host.Start("SecurityUpgrade", null).SetVariable("SchemaVersion", "1616", true);
            Assert.Equal(3, Count("SecurityUpgrade", oldCount));

            // A failed migration is reported and runs again on the next start.
            Assert.Throws<SqliteException>(() => Host.Start("SecurityUpgrade", null));
            Assert.Equal("1616", Host.Sql("SecurityUpgrade", "select Value from sf_SecVariables where Name = 'SchemaVersion'"));
            Host.Sql("SecurityUpgrade", "create table sf_CmsVariables (Application, [Name], [Value])");

            DefaultSecurityProvider provider = Host.Start("SecurityUpgrade", null);
            Guid root = new Guid((string)Host.Sql("SecurityUpgrade", "select Value from sf_CmsVariables where Name = 'SecurityRootID'"));
            // Migrated rows keep their Grant and Deny and get the AppRoles role provider and a
            // lower-cased role. Page rows take the page object type, and global rows take the
            // SecurityRootID stored in sf_CmsVariables.
            Assert.Equal(2, provider.GetPermission(new TypedItem { ObjectType = "Host.Item", ID = objectId }, "AppRoles", "editors").Deny);
            Assert.Equal(4, provider.GetPermission(new TypedItem { ObjectType = "Telerik.Cms.ICmsPage", ID = pageId }, "AppRoles", "editors").Deny);
            Assert.Equal(6, provider.GetPermission(new TypedItem { ObjectType = "Telerik.Cms.Security.GlobalPermissions", ID = root }, "AppRoles", "admins").Deny);
            Assert.Equal(0, Count("SecurityUpgrade", oldCount));
            Assert.Equal(Build, provider.GetVariable("SchemaVersion", true));

            // Old rows inserted once SchemaVersion equals the build are left in place by the next
            // start.
            Host.Sql("SecurityUpgrade", oldRows);
            Host.Start("SecurityUpgrade", null);
            Assert.Equal(3, Count("SecurityUpgrade", oldCount));
        }
    }
}
