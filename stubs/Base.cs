// Stand-in for the Nolics ORMapper (served by no registry): the attributes, interfaces and small
// types that the mapped classes use, with only the members they call.
using System;

namespace Nolics.ORMapper.Base
{
    [AttributeUsage(AttributeTargets.Class)]
    public class DataSourceAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class NObjectAttribute : Attribute
    {
        public string TableName { get; set; }
    }

    public enum NControlPropertyTypes
    {
        PrimaryKey,
        SourceGroupText
    }

    /// <summary>
    /// Marks a part of the primary key; the parts are taken in Ordinal order.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class NControlPropertyAttribute : Attribute
    {
        public NControlPropertyAttribute(NControlPropertyTypes type)
        {
        }

        public int Ordinal { get; set; }
    }

    /// <summary>
    /// A text column; a Length of 0 means no limit.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class StringValueAttribute : Attribute
    {
        public int Length { get; set; }
    }

    /// <summary>
    /// A Guid column, stored as the Guid's text form; Guid.Empty is stored as null.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class GuidValueAttribute : Attribute
    {
        public static Guid ValueFromDS(object value)
        {
            return value == null || value is DBNull ? Guid.Empty : new Guid(value.ToString());
        }

        public static object ValueToDS(Guid value)
        {
            return value == Guid.Empty ? (object)DBNull.Value : value.ToString();
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class IntegerValueAttribute : Attribute
    {
        public static int ValueFromDS(object value)
        {
            return value == null || value is DBNull ? 0 : Convert.ToInt32(value);
        }

        public static object ValueToDS(int value)
        {
            return value;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class QueryProcedureAttribute : Attribute
    {
        public QueryProcedureAttribute(string name)
        {
        }

        public string ProcedureName { get; set; }
    }

    public enum QueryCondition
    {
        Equal
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class QueryConditionAttribute : Attribute
    {
        public QueryConditionAttribute(QueryCondition condition)
        {
        }

        public bool Optional { get; set; }

        public string ConditionField { get; set; }
    }

    public enum OdbObjectStates
    {
        New,
        Created,
        Loaded,
        Deleted
    }

    public interface IOdbView
    {
        OdbDataProvider Provider { get; }
        ObDataCache Cache { get; }
        IOdbView LoadDSData(OdbSerializationLoad serInfo);
        void LoadedDSData(GroupLoader loader);
        void SaveDSData(OdbSerializationSave serInfo);
        void Attach(OdbDataProvider provider, ObDataCache cache);
    }

    public interface IOdbClass : IOdbView
    {
        OdbObjectStates CurrentState { get; }
        Transaction CurrentTransaction { get; }
        ObKey GetPrimaryKey();
        void Undelete();
        void BeginCommit();
        void Join(Transaction tran);
        void Leave(Transaction tran, bool undo);
        ObKey GetForeignKey(int index);
        ObKey GetForeignKey(Type keyType);
    }

    public class ObDataCache
    {
        private static readonly ObDataCache current = new ObDataCache();

        public static ObDataCache Current
        {
            get { return current; }
        }
    }

    public class GroupLoader
    {
    }

    public class LengthException : Exception
    {
        public LengthException(string field, int length)
            : base(field + " is longer than " + length + " characters.")
        {
        }
    }

    /// <summary>
    /// A primary key; the key made with DBNull is the null key of an incomplete object.
    /// </summary>
    public abstract class ObKey
    {
        internal readonly bool IsNull;

        protected ObKey(OdbDataProvider provider)
        {
        }

        protected ObKey(ObKey key)
        {
        }

        protected ObKey(OdbDataProvider provider, DBNull value)
        {
            this.IsNull = true;
        }

        protected abstract bool KeysEqual(ObKey key);

        protected abstract int KeysHash();

        public abstract object[] Keys();

        protected static int AddHash(int hash, int value)
        {
            return unchecked(hash * 31 + value);
        }

        public override bool Equals(object obj)
        {
            ObKey key = obj as ObKey;
            return key != null && key.GetType() == GetType() && key.IsNull == IsNull && (IsNull || KeysEqual(key));
        }

        public override int GetHashCode()
        {
            return IsNull ? 0 : KeysHash();
        }
    }
}

namespace Nolics.ORMapper.Base.Designer
{
    /// <summary>
    /// A designer toolbox entry for a query; ActualType names the query it stands for.
    /// </summary>
    public class Query
    {
        public virtual Type ActualType()
        {
            return GetType();
        }
    }

    public class QueryToolBoxItem : System.Drawing.Design.ToolboxItem
    {
    }
}
