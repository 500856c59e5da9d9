/*
 * Maps one row of the sf_SecPerms table to a permission object for the ORM base library. Each
 * column is held twice: a current value that the public properties read and write, and an original
 * value. Load fills both values from the serialization source, and save hands both back. Undo on a
 * rolled-back transaction restores the originals, while commit and Create copy the current values
 * over them. Five columns form the primary key built by the nested key class; Grant and Deny are
 * not part of it.
 */
using System;
using System.ComponentModel;
using System.Data;
using Nolics.ORMapper.Base;

namespace Telerik.Security.Data{
	///<summary>
	///Provides entity mapping for the [SecPerms] database table.
	///</summary>
	[DataSource]
	[NObject(TableName="sf_SecPerms")]
	public class Permission : Telerik.Security.Permissions.IAccessPermisson, IOdbClass, IOdbView, INotifyPropertyChanged
	{
		/// <summary>
		/// Provider, cache, transaction and state are written only by OdbClassHelper through ref
		/// parameters during load, create, attach, delete, undelete, join and leave, and are read
		/// only through the explicit interface properties below.
		/// </summary>
		private OdbDataProvider nn_provider;
		private ObDataCache nn_cache;
		private Transaction nn_transaction;
		private OdbObjectStates nn_state;

		public Permission() { OdbClassHelper.ContructClass(this); }

		OdbDataProvider IOdbView.Provider { get { return nn_provider; } }
		ObDataCache IOdbView.Cache { get { return nn_cache; } }
		OdbObjectStates IOdbClass.CurrentState { get { return nn_state; } }
		Transaction IOdbClass.CurrentTransaction { get { return nn_transaction; } }
    
		#region Property Fields
		/// <summary>
		/// Each column has a _fld__ current value and an _org__ original value: nn_undo copies
		/// original to current and nn_committed copies current to original, so a rolled-back
		/// transaction returns to the last loaded or committed values.
		/// </summary>
		private string   _fld__Application;
		private string   _org__Application;
		private string   _fld__RoleProvider;
		private string   _org__RoleProvider;
		private string   _fld__Role;
		private string   _org__Role;
		private string   _fld__ItemType;
		private string   _org__ItemType;
		private System.Guid   _fld__ObjectID;
		private System.Guid   _org__ObjectID;
		private int  _fld__Grant;
		private int  _org__Grant;
		private int  _fld__Deny;
		private int  _org__Deny;
		#endregion // Property Fields

		///<summary>
		///This property provides access to data values in the [Application] column.
		///</summary>
		[NControlProperty(NControlPropertyTypes.SourceGroupText)]
		[StringValue(Length = 50)]
		public virtual string Application
		{
			get { return _fld__Application; }
			set 
			{
				// The check runs before the field is written, so if it throws, the old value stays
				// and no change event fires; the five key columns use CheckCPAssign, the two
				// integer columns CheckAssign.
				OdbClassHelper.CheckCPAssign(this, "Application", _fld__Application, value);
				_fld__Application = value;
				FirePropertyChanged("Application");
			}
		}

		///<summary>
		///This property provides access to data values in the [RoleProvider] column.
		///</summary>
		[NControlProperty(NControlPropertyTypes.SourceGroupText, Ordinal = 1)]
		[StringValue(Length = 250)]
		public virtual string RoleProvider
		{
			get { return _fld__RoleProvider; }
			set 
			{
				OdbClassHelper.CheckCPAssign(this, "RoleProvider", _fld__RoleProvider, value);
				_fld__RoleProvider = value;
				FirePropertyChanged("RoleProvider");
			}
		}

		///<summary>
		///This property provides access to data values in the [Role] column.
		///</summary>
		[NControlProperty(NControlPropertyTypes.SourceGroupText, Ordinal = 2)]
		[StringValue(Length = 250)]
		public virtual string Role
		{
			get { return _fld__Role; }
			set 
			{
				OdbClassHelper.CheckCPAssign(this, "Role", _fld__Role, value);
				_fld__Role = value;
				FirePropertyChanged("Role");
			}
		}

		///<summary>
		///This property provides access to data values in the [ItemType] column.
		///</summary>
		[NControlProperty(NControlPropertyTypes.SourceGroupText, Ordinal = 3)]
		[StringValue(Length = 250)]
		public virtual string ItemType
		{
			get { return _fld__ItemType; }
			set 
			{
				OdbClassHelper.CheckCPAssign(this, "ItemType", _fld__ItemType, value);
				_fld__ItemType = value;
				FirePropertyChanged("ItemType");
			}
		}

		///<summary>
		///This property provides access to data values in the [ObjectID] column.
		///</summary>
		[NControlProperty(NControlPropertyTypes.SourceGroupText, Ordinal = 4)]
		[GuidValue()]
		public virtual System.Guid ObjectID
		{
			get { return _fld__ObjectID; }
			set 
			{
				OdbClassHelper.CheckCPAssign(this, "ObjectID", _fld__ObjectID, value);
				_fld__ObjectID = value;
				FirePropertyChanged("ObjectID");
			}
		}

		///<summary>
		///This property provides access to data values in the [Grant] column.
		///</summary>
		[IntegerValue()]
		public virtual int Grant
		{
			get { return _fld__Grant; }
			set 
			{
				// Grant and Deny are outside the primary key and use CheckAssign instead of the
				// CheckCPAssign call the key columns make.
				OdbClassHelper.CheckAssign(this, "Grant", _fld__Grant, value);
				_fld__Grant = value;
				FirePropertyChanged("Grant");
			}
		}

		///<summary>
		///This property provides access to data values in the [Deny] column.
		///</summary>
		[IntegerValue()]
		public virtual int Deny
		{
			get { return _fld__Deny; }
			set 
			{
				OdbClassHelper.CheckAssign(this, "Deny", _fld__Deny, value);
				_fld__Deny = value;
				FirePropertyChanged("Deny");
			}
		}

#region INotifyPropertyChanged Members

		public event PropertyChangedEventHandler PropertyChanged;
		public virtual void FirePropertyChanged(string propertyName)
		{
			// Every setter calls this after storing the new value, so a handler reading the
			// property sees the value just assigned.
			OdbClassHelper.PropertyChanged(PropertyChanged, this, propertyName);
		}

#endregion

#region IOdbCLass Implementation
		ObKey IOdbClass.GetPrimaryKey()
		{
			// A key is built only when every part is set; for example, an object with all four
			// strings assigned but ObjectID left at Guid.Empty gets the DBNull key. An empty
			// string is not null and counts as set.
			if(_fld__Application == null || _fld__RoleProvider == null || _fld__Role == null || _fld__ItemType == null || _fld__ObjectID == System.Guid.Empty)
			{
				return new PrimaryKey(nn_provider, DBNull.Value);
			}
			else
			{
				return new PrimaryKey(nn_provider, _fld__Application, _fld__RoleProvider, _fld__Role, _fld__ItemType, _fld__ObjectID);
			}
		}

		IOdbView IOdbView.LoadDSData(OdbSerializationLoad serInfo)
		{
			// The order matters: BeginLoadClass runs first, then the columns are read, then
			// EndLoadClass sets state, transaction, provider and cache through ref and supplies
			// the returned view.
			OdbClassHelper.BeginLoadClass(this, serInfo);
			nn_LoadDSData(serInfo);
			return OdbClassHelper.EndLoadClass(this, serInfo, ref nn_state, ref nn_transaction, ref nn_provider,
				ref nn_cache);
		}

		protected virtual void nn_LoadDSData(OdbSerializationLoad serInfo)
		{
			// Each column is read twice, with false for the current value and true for the
			// original; the Guid and int columns go through ValueFromDS to convert the raw source
			// value.
			this._fld__Application = (string)serInfo.GetValue("Application", false);
			this._org__Application = (string)serInfo.GetValue("Application", true);
			this._fld__RoleProvider = (string)serInfo.GetValue("RoleProvider", false);
			this._org__RoleProvider = (string)serInfo.GetValue("RoleProvider", true);
			this._fld__Role = (string)serInfo.GetValue("Role", false);
			this._org__Role = (string)serInfo.GetValue("Role", true);
			this._fld__ItemType = (string)serInfo.GetValue("ItemType", false);
			this._org__ItemType = (string)serInfo.GetValue("ItemType", true);
			this._fld__ObjectID = GuidValueAttribute.ValueFromDS(serInfo.GetValue("ObjectID", false));
			this._org__ObjectID = GuidValueAttribute.ValueFromDS(serInfo.GetValue("ObjectID", true));
			this._fld__Grant = IntegerValueAttribute.ValueFromDS(serInfo.GetValue("Grant", false));
			this._org__Grant = IntegerValueAttribute.ValueFromDS(serInfo.GetValue("Grant", true));
			this._fld__Deny = IntegerValueAttribute.ValueFromDS(serInfo.GetValue("Deny", false));
			this._org__Deny = IntegerValueAttribute.ValueFromDS(serInfo.GetValue("Deny", true));
		}

		void IOdbView.LoadedDSData(GroupLoader loader)
		{
			nn_LoadedDSData(loader);
		}

		protected virtual void nn_LoadedDSData(GroupLoader loader)
		{
		}

		void IOdbView.SaveDSData(OdbSerializationSave serInfo)
		{
			// The helper's SaveClass runs before any column value is written.
			OdbClassHelper.SaveClass(this, serInfo);
			nn_SaveDSData(serInfo);
		}

		protected virtual void nn_SaveDSData(OdbSerializationSave serInfo)
		{
// Each column passes its current and original value together; ObjectID, Grant and Deny pass
// through ValueToDS, the mirror of the ValueFromDS conversion used on load.
serInfo.SetValue("Application", this, _fld__Application, _org__Application, typeof(string));
serInfo.SetValue("RoleProvider", this, _fld__RoleProvider, _org__RoleProvider, typeof(string));
serInfo.SetValue("Role", this, _fld__Role, _org__Role, typeof(string));
serInfo.SetValue("ItemType", this, _fld__ItemType, _org__ItemType, typeof(string));
serInfo.SetValue("ObjectID", this, GuidValueAttribute.ValueToDS(_fld__ObjectID), GuidValueAttribute.ValueToDS(_org__ObjectID), typeof(System.Guid));
serInfo.SetValue("Grant", this, IntegerValueAttribute.ValueToDS(_fld__Grant), IntegerValueAttribute.ValueToDS(_org__Grant), typeof(int));
serInfo.SetValue("Deny", this, IntegerValueAttribute.ValueToDS(_fld__Deny), IntegerValueAttribute.ValueToDS(_org__Deny), typeof(int));
		}

		public virtual void Create(Transaction tran, OdbDataProvider provider, ObDataCache cache)
		{
			// Copying current values into the originals before CreateClass means a later undo
			// returns to the values set on the new object rather than to null, Guid.Empty or zero.
			nn_committed();
			OdbClassHelper.CreateClass(this, tran, provider, cache, ref nn_state, ref nn_provider, ref nn_cache);
		}

		void IOdbClass.Undelete()
		{
			OdbClassHelper.UndeleteClass(this, ref nn_state);
		}

		void IOdbView.Attach(OdbDataProvider provider, ObDataCache cache)
		{
			OdbClassHelper.AttachProvider(this, provider, cache, ref nn_state, ref nn_provider, ref nn_cache);
		}

		public virtual void Delete()
		{
			// The subclass hook runs before the helper changes the object's state; here it does
			// nothing.
			nn_DeleteObject();
			OdbClassHelper.DeleteClass(this, ref nn_state);
		}

		protected virtual void nn_DeleteObject()
		{
		}

		void IOdbClass.BeginCommit()
		{
			// VerifyClass runs first, then the column length checks.
			OdbClassHelper.VerifyClass(this);
			nn_verifyData();
		}

		protected virtual void nn_verifyData()
		{
			// The checks stop at the first column over its limit, so later columns go unchecked;
			// for example, a 51-character Application throws LengthException("Application", 50).
			// Null values pass, and the limits match the StringValue lengths on the properties.
			if (this.Application != null && this.Application.Length > 50)
			{
				throw new LengthException("Application", 50);
			}
			if (this.RoleProvider != null && this.RoleProvider.Length > 250)
			{
				throw new LengthException("RoleProvider", 250);
			}
			if (this.Role != null && this.Role.Length > 250)
			{
				throw new LengthException("Role", 250);
			}
			if (this.ItemType != null && this.ItemType.Length > 250)
			{
				throw new LengthException("ItemType", 250);
			}
		}

		void IOdbClass.Join(Transaction tran)
		{
			OdbClassHelper.JoinTransaction(this, tran, ref nn_transaction, ref nn_state);
		}

		void IOdbClass.Leave(Transaction tran, bool undo)
		{
			// The helper updates transaction and state first; then the field values are rolled
			// back to the originals on undo or made the new originals on commit.
			OdbClassHelper.LeaveTransaction(this, tran, undo, ref nn_transaction, ref nn_state);
			if (undo)
			{
				nn_undo();
			}
			else
			{
				nn_committed();
			}
		}

		protected virtual void nn_undo()
		{
			// Writing the fields directly bypasses the setters, so no assignment check runs and no
			// PropertyChanged event is raised for the restored values.
			_fld__Application = _org__Application;
			_fld__RoleProvider = _org__RoleProvider;
			_fld__Role = _org__Role;
			_fld__ItemType = _org__ItemType;
			_fld__ObjectID = _org__ObjectID;
			_fld__Grant = _org__Grant;
			_fld__Deny = _org__Deny;
		}

		protected virtual void nn_committed()
		{
			_org__Application = _fld__Application;
			_org__RoleProvider = _fld__RoleProvider;
			_org__Role = _fld__Role;
			_org__ItemType = _fld__ItemType;
			_org__ObjectID = _fld__ObjectID;
			_org__Grant = _fld__Grant;
			_org__Deny = _fld__Deny;
		}

		ObKey IOdbClass.GetForeignKey(int index)
		{
			return nn_GetForeignKey(index);
		}

		ObKey IOdbClass.GetForeignKey(System.Type keyType)
		{
			return nn_GetForeignKey(keyType);
		}

		/// <summary>
		/// Permission has no foreign keys, so both overloads return null for any index or type.
		/// </summary>
		protected virtual ObKey nn_GetForeignKey(int index)
		{
			return null;
		}

		protected virtual ObKey nn_GetForeignKey(System.Type keyType)
		{
			return null;
		}

#endregion

#region PrimaryKey class
		/// <summary>
		/// Holds the five key parts in the fixed order Application, RoleProvider, Role, ItemType,
		/// ObjectID; Keys() and the copying constructor use the same order.
		/// </summary>
		public class PrimaryKey : ObKey
		{
			private string f__Application;
			private string f__RoleProvider;
			private string f__Role;
			private string f__ItemType;
			private System.Guid f__ObjectID;

			public PrimaryKey(OdbDataProvider _provider, string p__Application, string p__RoleProvider, string p__Role, string p__ItemType, System.Guid p__ObjectID)
			: base(_provider)
			{
				f__Application = p__Application;
				f__RoleProvider = p__RoleProvider;
				f__Role = p__Role;
				f__ItemType = p__ItemType;
				f__ObjectID = p__ObjectID;
			}

			public PrimaryKey(ObKey key)
			:base(key)
			{
				// The source key must return at least five entries in this order and of these
				// types; otherwise the index or cast throws.
				object[] keys = key.Keys();
				f__Application = (string)keys[0];
				f__RoleProvider = (string)keys[1];
				f__Role = (string)keys[2];
				f__ItemType = (string)keys[3];
				f__ObjectID = (System.Guid)keys[4];
			}

			/// <summary>
			/// The five part fields stay at their defaults of null and Guid.Empty.
			/// </summary>
			public PrimaryKey(OdbDataProvider _provider, DBNull _null)
				: base(_provider, _null)
			{
			}

			protected override bool KeysEqual(ObKey key)
			{
				// The argument is cast to PrimaryKey, and the string parts are compared by ordinal
				// value, so "Admin" and "admin" give different keys.
				return (this.f__Application == ((PrimaryKey)key).f__Application && this.f__RoleProvider == ((PrimaryKey)key).f__RoleProvider && this.f__Role == ((PrimaryKey)key).f__Role && this.f__ItemType == ((PrimaryKey)key).f__ItemType && this.f__ObjectID == ((PrimaryKey)key).f__ObjectID);
			}

			protected override int KeysHash()
			{
				// Hashes are folded pairwise in key order, Application with RoleProvider first,
				// then Role, ItemType and ObjectID, so two keys that compare equal produce the
				// same hash.
				return AddHash(AddHash(AddHash(AddHash(f__Application.GetHashCode(), f__RoleProvider.GetHashCode()), f__Role.GetHashCode()), f__ItemType.GetHashCode()), f__ObjectID.GetHashCode());
			}

			public override object[] Keys()
			{
				// A new array is built on every call, so a caller changing it does not alter the
				// key.
				object[] keys = new object[5];
				keys[0] = f__Application;
				keys[1] = f__RoleProvider;
				keys[2] = f__Role;
				keys[3] = f__ItemType;
				keys[4] = f__ObjectID;
				return keys;
			}
		}
#endregion
	}
}
