/*
 * Gives the tests a way to start the security provider on a SQLite database named in App.config,
 * to reset that database, and to run raw SQL on it. It also defines the secured objects that the
 * tests build into trees. Fresh deletes the database file before starting, so each caller of Fresh
 * gets an empty database that the provider then creates. Each Item constructor links the new item
 * into its parent's Children list, which builds the tree the provider walks when it passes
 * permission changes down.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using Mono.Data.Sqlite;
using Telerik.Security.Data;
using Telerik.Security.Permissions;

// The tests share database files and the mapper's default provider, so they run one at a time.
[assembly: Xunit.v3.Parallelization(Mode = Xunit.Sdk.ParallelMode.None)]

namespace Telerik.Security.Tests
{
    /// <summary>
    /// Starts the provider the way a host application does, with a connection string of App.config.
    /// </summary>
    internal static class Host
    {
        public static DefaultSecurityProvider Fresh(string connectionStringName)
        {
            // File.Delete raises no error when the file is absent, so the first run starts the
            // same way as later ones.
            File.Delete(new SqliteConnectionStringBuilder(ConnectionString(connectionStringName)).DataSource);
            return Start(connectionStringName, null);
        }

        public static DefaultSecurityProvider Start(string connectionStringName, string applicationName)
        {
            NameValueCollection config = new NameValueCollection();
            config["connectionStringName"] = connectionStringName;
            // The tests pass null for the default application, and rows written by such a provider
            // are stored under "/".
            config["applicationName"] = applicationName;
            DefaultSecurityProvider provider = new DefaultSecurityProvider();
            provider.Initialize("Security", config);
            return provider;
        }

        public static object Sql(string connectionStringName, string sql)
        {
            using (SqliteConnection conn = new SqliteConnection(ConnectionString(connectionStringName)))
            {
                conn.Open();
                using (SqliteCommand cmd = new SqliteCommand(sql, conn))
                {
                    // ExecuteScalar returns the first column of the first row, so a caller gets a
                    // count, a single value or null. Each call opens and disposes its own
                    // connection.
                    return cmd.ExecuteScalar();
                }
            }
        }

        private static string ConnectionString(string name)
        {
            return ConfigurationManager.ConnectionStrings[name].ConnectionString;
        }
    }

    /// <summary>
    /// A host application's secured object, with its secured children.
    /// </summary>
    public class Item : ISecured
    {
        public Item(Item parent = null, bool inherits = true)
        {
            ID = Guid.NewGuid();
            Parent = parent;
            InheritsPermissions = inherits;
            Children = new List<Item>();
            if (parent != null)
            {
                parent.Children.Add(this);
            }
        }

        public Guid ID { get; set; }

        public ISecured Parent { get; set; }

        public bool InheritsPermissions { get; set; }

        [Secured]
        public List<Item> Children { get; set; }
    }

    public class TypedItem : Item, ISecuredBase
    {
        public string ObjectType { get; set; }
    }
}
