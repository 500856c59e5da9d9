// Stand-in for the Nolics ORMapper (served by no registry): the mapping engine, working on SQLite.
// Mapped classes are registered by DataConnection.Initialize, their tables made by
// OdbDataProvider.Upgrade, loaded by key or query, and written by Transaction.Commit.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;

namespace Nolics.ORMapper.Base
{
    public class OdbSerializationLoad
    {
        private readonly IDictionary<string, object> row;

        internal OdbSerializationLoad(IDictionary<string, object> row, OdbDataProvider provider, ObDataCache cache)
        {
            this.row = row;
            this.Provider = provider;
            this.Cache = cache;
        }

        internal OdbDataProvider Provider { get; private set; }

        internal ObDataCache Cache { get; private set; }

        /// <summary>
        /// A loaded row's current and original values are both the stored value; null for NULL.
        /// </summary>
        public object GetValue(string column, bool original)
        {
            return this.row[column];
        }
    }

    public class OdbSerializationSave
    {
        internal readonly Dictionary<string, object> Current = new Dictionary<string, object>();
        internal readonly Dictionary<string, object> Original = new Dictionary<string, object>();

        public void SetValue(string column, object owner, object value, object original, Type type)
        {
            this.Current[column] = value;
            this.Original[column] = original;
        }
    }

    public class OdbQuerySerialization : OdbSerializationSave
    {
    }

    /// <summary>
    /// Keeps the state fields of a mapped object; the ref parameters are the object's own fields.
    /// </summary>
    public static class OdbClassHelper
    {
        public static void ContructClass(IOdbClass obj)
        {
        }

        public static void CheckCPAssign(IOdbClass obj, string property, object oldValue, object newValue)
        {
        }

        public static void CheckAssign(IOdbClass obj, string property, object oldValue, object newValue)
        {
        }

        public static void PropertyChanged(System.ComponentModel.PropertyChangedEventHandler handler, IOdbClass obj, string property)
        {
            if (handler != null)
            {
                handler(obj, new System.ComponentModel.PropertyChangedEventArgs(property));
            }
        }

        public static void BeginLoadClass(IOdbView obj, OdbSerializationLoad serInfo)
        {
        }

        public static IOdbView EndLoadClass(IOdbView obj, OdbSerializationLoad serInfo, ref OdbObjectStates state,
            ref Transaction transaction, ref OdbDataProvider provider, ref ObDataCache cache)
        {
            state = OdbObjectStates.Loaded;
            transaction = null;
            provider = serInfo.Provider;
            cache = serInfo.Cache;
            return obj;
        }

        public static void SaveClass(IOdbView obj, OdbSerializationSave serInfo)
        {
        }

        public static void CreateClass(IOdbClass obj, Transaction tran, OdbDataProvider provider, ObDataCache cache,
            ref OdbObjectStates state, ref OdbDataProvider objProvider, ref ObDataCache objCache)
        {
            state = OdbObjectStates.Created;
            objProvider = provider;
            objCache = cache;
        }

        public static void UndeleteClass(IOdbClass obj, ref OdbObjectStates state)
        {
            if (state == OdbObjectStates.Deleted)
            {
                state = OdbObjectStates.Loaded;
            }
        }

        public static void AttachProvider(IOdbView obj, OdbDataProvider provider, ObDataCache cache,
            ref OdbObjectStates state, ref OdbDataProvider objProvider, ref ObDataCache objCache)
        {
            objProvider = provider;
            objCache = cache;
        }

        public static void DeleteClass(IOdbClass obj, ref OdbObjectStates state)
        {
            state = OdbObjectStates.Deleted;
        }

        public static void VerifyClass(IOdbClass obj)
        {
        }

        public static void JoinTransaction(IOdbClass obj, Transaction tran, ref Transaction transaction, ref OdbObjectStates state)
        {
            transaction = tran;
        }

        /// <summary>
        /// After a commit a created object is stored and a deleted one gone; an undo returns both.
        /// </summary>
        public static void LeaveTransaction(IOdbClass obj, Transaction tran, bool undo, ref Transaction transaction, ref OdbObjectStates state)
        {
            transaction = null;
            if (state == OdbObjectStates.Created)
            {
                state = undo ? OdbObjectStates.New : OdbObjectStates.Loaded;
            }
            else if (state == OdbObjectStates.Deleted)
            {
                state = undo ? OdbObjectStates.Loaded : OdbObjectStates.New;
            }
        }
    }

    public static class OdbClass
    {
        /// <summary>
        /// Loads the stored row with obj's primary key as a new object; null when there is none.
        /// </summary>
        public static IOdbClass LoadByPrimaryKey(IOdbClass obj, OdbDataProvider provider, ObDataCache cache)
        {
            if (obj.GetPrimaryKey().IsNull)
            {
                return null;
            }

            OdbSerializationSave values = new OdbSerializationSave();
            obj.SaveDSData(values);
            List<object> args = new List<object>();
            string where = TableMap.Where(TableMap.Of(obj.GetType()).Keys, values.Current, args);
            return (IOdbClass)provider.Load(obj.GetType(), where, args, cache).FirstOrDefault();
        }
    }

    /// <summary>
    /// Writes its objects in one database transaction: new ones inserted, deleted ones removed and
    /// the others updated by their original key.
    /// </summary>
    public class Transaction
    {
        private readonly List<IOdbClass> objects = new List<IOdbClass>();

        public void Create(IOdbClass obj, OdbDataProvider provider)
        {
            MethodInfo create = obj.GetType().GetMethod("Create", new Type[] { typeof(Transaction), typeof(OdbDataProvider), typeof(ObDataCache) });
            create.Invoke(obj, new object[] { this, provider, ObDataCache.Current });
            Join(obj);
        }

        public void Join(IOdbClass obj)
        {
            if (!this.objects.Contains(obj))
            {
                obj.Join(this);
                this.objects.Add(obj);
            }
        }

        public void Commit()
        {
            if (this.objects.Count == 0)
            {
                return;
            }

            try
            {
                foreach (IOdbClass obj in this.objects)
                {
                    obj.BeginCommit();
                }

                using (IDbConnection conn = this.objects[0].Provider.Open())
                using (IDbTransaction dbTran = conn.BeginTransaction())
                {
                    foreach (IOdbClass obj in this.objects)
                    {
                        Save(obj, conn);
                    }

                    dbTran.Commit();
                }
            }
            catch
            {
                foreach (IOdbClass obj in this.objects)
                {
                    obj.Leave(this, true);
                }

                throw;
            }

            foreach (IOdbClass obj in this.objects)
            {
                obj.Leave(this, false);
            }
        }

        private static void Save(IOdbClass obj, IDbConnection conn)
        {
            TableMap map = TableMap.Of(obj.GetType());
            OdbSerializationSave values = new OdbSerializationSave();
            obj.SaveDSData(values);
            List<object> args = new List<object>();
            string sql;
            if (obj.CurrentState == OdbObjectStates.Created)
            {
                args.AddRange(values.Current.Values);
                sql = "INSERT INTO [" + map.Table + "] ([" + string.Join("], [", values.Current.Keys) + "]) VALUES ("
                    + string.Join(", ", args.Select((value, i) => "@p" + i)) + ")";
            }
            else if (obj.CurrentState == OdbObjectStates.Deleted)
            {
                sql = "DELETE FROM [" + map.Table + "]" + TableMap.Where(map.Keys, values.Original, args);
            }
            else
            {
                sql = "UPDATE [" + map.Table + "] SET " + TableMap.Conditions(values.Current.Keys, values.Current, args, ", ")
                    + TableMap.Where(map.Keys, values.Original, args);
            }

            using (IDbCommand cmd = OdbDataProvider.Command(conn, sql, args))
            {
                cmd.ExecuteNonQuery();
            }
        }
    }

    /// <summary>
    /// The loaded results of a query. SQLite has no stored procedures, so LoadAll selects from the
    /// mapped table of T with each condition that is set; null and Guid.Empty are left out.
    /// </summary>
    public class QueryProcedure<T> : List<T> where T : IOdbView
    {
        public OdbDataProvider Provider { get; set; }

        public void LoadAll()
        {
            OdbQuerySerialization values = new OdbQuerySerialization();
            nn_SaveQueryData(values);
            List<object> args = new List<object>();
            string where = TableMap.Where(values.Current.Where(c => c.Value != null && !(c.Value is DBNull)).Select(c => c.Key), values.Current, args);

            Clear();
            foreach (IOdbView view in (this.Provider ?? DataConnection.DefaultProvider).Load(typeof(T), where, args, ObDataCache.Current))
            {
                Add((T)view);
            }
        }

        protected virtual void nn_SaveQueryData(OdbQuerySerialization serInfo)
        {
        }
    }

    public static class DataConnection
    {
        internal static readonly List<Type> Types = new List<Type>();

        /// <summary>
        /// The provider that queries use when they are given none.
        /// </summary>
        public static OdbDataProvider DefaultProvider { get; set; }

        /// <summary>
        /// Registers the assembly's mapped classes, whose tables OdbDataProvider.Upgrade makes.
        /// </summary>
        public static void Initialize(bool designMode, Assembly assembly)
        {
            lock (Types)
            {
                Types.AddRange(assembly.GetTypes().Where(t => t.IsDefined(typeof(NObjectAttribute), false) && !Types.Contains(t)));
            }
        }
    }

    public abstract class OdbDataProvider
    {
        internal abstract IDbConnection Open();

        /// <summary>
        /// Creates the tables of the registered classes where they are missing.
        /// </summary>
        public void Upgrade()
        {
            using (IDbConnection conn = Open())
            {
                foreach (Type type in DataConnection.Types.ToArray())
                {
                    using (IDbCommand cmd = Command(conn, TableMap.Of(type).CreateSql, new List<object>()))
                    {
                        cmd.ExecuteNonQuery();
                    }
                }
            }
        }

        internal static IDbCommand Command(IDbConnection conn, string sql, List<object> args)
        {
            IDbCommand cmd = conn.CreateCommand();
            cmd.CommandText = sql;
            for (int i = 0; i < args.Count; i++)
            {
                IDbDataParameter parameter = cmd.CreateParameter();
                parameter.ParameterName = "@p" + i;
                parameter.Value = args[i] ?? DBNull.Value;
                cmd.Parameters.Add(parameter);
            }

            return cmd;
        }

        internal List<IOdbView> Load(Type type, string where, List<object> args, ObDataCache cache)
        {
            List<IOdbView> views = new List<IOdbView>();
            using (IDbConnection conn = Open())
            using (IDbCommand cmd = Command(conn, "SELECT * FROM [" + TableMap.Of(type).Table + "]" + where, args))
            using (IDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    Dictionary<string, object> row = new Dictionary<string, object>();
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        row[reader.GetName(i)] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                    }

                    IOdbView view = ((IOdbView)Activator.CreateInstance(type)).LoadDSData(new OdbSerializationLoad(row, this, cache));
                    view.LoadedDSData(new GroupLoader());
                    views.Add(view);
                }
            }

            return views;
        }
    }

    /// <summary>
    /// A mapped class's table: its name, columns (from the value attributes) and key parts.
    /// </summary>
    internal class TableMap
    {
        private static readonly Dictionary<Type, TableMap> maps = new Dictionary<Type, TableMap>();

        internal string Table;
        internal string CreateSql;
        internal List<string> Keys;

        internal static TableMap Of(Type type)
        {
            lock (maps)
            {
                TableMap map;
                if (!maps.TryGetValue(type, out map))
                {
                    map = new TableMap();
                    map.Table = ((NObjectAttribute)type.GetCustomAttributes(typeof(NObjectAttribute), false)[0]).TableName;
                    PropertyInfo[] properties = type.GetProperties();
                    map.Keys = properties
                        .Select(p => new { p.Name, Key = (NControlPropertyAttribute)p.GetCustomAttributes(typeof(NControlPropertyAttribute), true).FirstOrDefault() })
                        .Where(k => k.Key != null).OrderBy(k => k.Key.Ordinal).Select(k => k.Name).ToList();
                    IEnumerable<string> columns = properties.Where(p => SqlType(p) != null).Select(p => "[" + p.Name + "] " + SqlType(p));
                    map.CreateSql = "CREATE TABLE IF NOT EXISTS [" + map.Table + "] (" + string.Join(", ", columns)
                        + ", PRIMARY KEY ([" + string.Join("], [", map.Keys) + "]))";
                    maps.Add(type, map);
                }

                return map;
            }
        }

        private static string SqlType(PropertyInfo property)
        {
            StringValueAttribute text = (StringValueAttribute)property.GetCustomAttributes(typeof(StringValueAttribute), true).FirstOrDefault();
            if (text != null)
            {
                return text.Length > 0 ? "nvarchar(" + text.Length + ")" : "ntext";
            }

            return property.IsDefined(typeof(GuidValueAttribute), true) ? "nvarchar(36)"
                : property.IsDefined(typeof(IntegerValueAttribute), true) ? "int" : null;
        }

        internal static string Conditions(IEnumerable<string> columns, IDictionary<string, object> values, List<object> args, string separator)
        {
            return string.Join(separator, columns.Select(c =>
            {
                args.Add(values[c]);
                return "[" + c + "] = @p" + (args.Count - 1);
            }).ToArray());
        }

        internal static string Where(IEnumerable<string> columns, IDictionary<string, object> values, List<object> args)
        {
            string conditions = Conditions(columns, values, args, " AND ");
            return conditions.Length == 0 ? "" : " WHERE " + conditions;
        }
    }
}
