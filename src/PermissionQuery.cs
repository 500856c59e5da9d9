using System;
using System.ComponentModel;
using Nolics.ORMapper.Base;
using Nolics.ORMapper.Base.Designer;

namespace Telerik.Security.Data{
	///<summary>
	///Help user query [SecPerms] data using the PermissionQuery class.
	///</summary>
	[ToolboxItem(false)]
	[QueryProcedure("PermissionQuery", ProcedureName="sf_SecPermissions")]
	public class PermissionQuery : QueryProcedure<Permission>
	{
		public PermissionQuery()
		{
		}


    
		#region Query Fields
		/// <summary>
		/// Unlike the entity, the query keeps a single copy of each value because conditions are
		/// never undone.
		/// </summary>
		private string   _fld__Application;
		private string   _fld__RoleProvider;
		private string   _fld__Role;
		private string   _fld__ItemType;
		private System.Guid   _fld__ObjectID;
		#endregion // Query Fields

		///<summary>
		///This property provides access to query condition on the [Application] column.
		///</summary>
		[StringValue(Length = 50)]
		[QueryCondition(QueryCondition.Equal, Optional=true, ConditionField="Application")]
		public virtual string Application
		{
			get { return _fld__Application; }
			set 
			{
				_fld__Application = value;
			}
		}

		///<summary>
		///This property provides access to query condition on the [RoleProvider] column.
		///</summary>
		[StringValue(Length = 250)]
		[QueryCondition(QueryCondition.Equal, Optional=true, ConditionField="RoleProvider")]
		public virtual string RoleProvider
		{
			get { return _fld__RoleProvider; }
			set 
			{
				_fld__RoleProvider = value;
			}
		}

		///<summary>
		///This property provides access to query condition on the [Role] column.
		///</summary>
		[StringValue(Length = 250)]
		[QueryCondition(QueryCondition.Equal, Optional=true, ConditionField="Role")]
		public virtual string Role
		{
			get { return _fld__Role; }
			set 
			{
				_fld__Role = value;
			}
		}

		///<summary>
		///This property provides access to query condition on the [ItemType] column.
		///</summary>
		[StringValue(Length = 250)]
		[QueryCondition(QueryCondition.Equal, Optional=true, ConditionField="ItemType")]
		public virtual string ItemType
		{
			get { return _fld__ItemType; }
			set 
			{
				_fld__ItemType = value;
			}
		}

		///<summary>
		///This property provides access to query condition on the [ObjectID] column.
		///</summary>
		[GuidValue()]
		[QueryCondition(QueryCondition.Equal, Optional=true, ConditionField="ObjectID")]
		public virtual System.Guid ObjectID
		{
			get { return _fld__ObjectID; }
			set 
			{
				_fld__ObjectID = value;
			}
		}

		protected override void nn_SaveQueryData(OdbQuerySerialization serInfo)
		{
			base.nn_SaveQueryData(serInfo);
			// The same value is given as both current and original because the query has no
			// committed state.
			serInfo.SetValue("Application", this, _fld__Application, _fld__Application, typeof(string));
			serInfo.SetValue("RoleProvider", this, _fld__RoleProvider, _fld__RoleProvider, typeof(string));
			serInfo.SetValue("Role", this, _fld__Role, _fld__Role, typeof(string));
			serInfo.SetValue("ItemType", this, _fld__ItemType, _fld__ItemType, typeof(string));
			serInfo.SetValue("ObjectID", this, GuidValueAttribute.ValueToDS(_fld__ObjectID), GuidValueAttribute.ValueToDS(_fld__ObjectID), typeof(System.Guid));
		}

		/// <summary>
		/// All five values are set before LoadAll runs the sf_SecPermissions procedure, so the
		/// returned query already holds its results. Null strings are passed through as they are.
		/// </summary>
		public static PermissionQuery GetResults(string p__Application, string p__RoleProvider, string p__Role, string p__ItemType, System.Guid p__ObjectID)
		{
			PermissionQuery q = new PermissionQuery();
			q.Application = p__Application;
			q.RoleProvider = p__RoleProvider;
			q.Role = p__Role;
			q.ItemType = p__ItemType;
			q.ObjectID = p__ObjectID;
			q.LoadAll();
			return q;
		}
	}

	/// <summary>
	/// This type exists only for the designer toolbox. ActualType points it at PermissionQuery,
	/// which is itself hidden from the toolbox.
	/// </summary>
	[ToolboxItem(typeof(QueryToolBoxItem))]
	public class PermissionQuery_TB : Query
	{
		public override Type ActualType()
		{
			return typeof(PermissionQuery);
		}
	}
}
