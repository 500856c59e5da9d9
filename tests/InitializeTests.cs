using System;
using Telerik.Security.Data;
using Xunit;

namespace Telerik.Security.Tests
{
    public class InitializeTests
    {
        private static readonly string Build = typeof(DefaultSecurityProvider).Assembly.GetName().Version.Build.ToString();

        private static long Count(string connectionStringName, string sql)
        {
            return (long)Host.Sql(connectionStringName, sql);
        }

        [Fact]
        public void FreshDatabaseIsCreatedAndASecondStartDoesNotUpgrade()
        {
            DefaultSecurityProvider provider = Host.Fresh("Security");

            Assert.Equal(3, Count("Security", "select count(*) from sqlite_master where name in ('sf_SecPerms', 'sf_ActionsTracker', 'sf_SecVariables')"));
            Assert.Equal(Build, provider.GetVariable("SchemaVersion", true));

            Host.Sql("Security", "drop table sf_ActionsTracker");
            Host.Start("Security", null);
            Assert.Equal(0, Count("Security", "select count(*) from sqlite_master where name = 'sf_ActionsTracker'"));
        }
    }
}
