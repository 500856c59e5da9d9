/*
 * Maps one row of the sf_ActionsTracker table, whose primary key is made of all three columns
 * ItemID, Action and Identity, so a row only records that a given action happened for an item and
 * identity. Each column is held twice: the _fld__ field is the working value and the _org__ field
 * is the baseline from the last load or commit. Loading fills both from the serialization info,
 * saving hands both back, and leaving a transaction either restores the baseline (undo) or
 * promotes the working values to it (commit). OdbClassHelper receives the nn_ state fields by
 * reference and updates them during load, create, attach, delete and transaction join or leave.
 */
using System;
using Nolics.ORMapper.Base;
using Nolics.ORMapper.DataProviders;

namespace Telerik.Security.Data{

[Nolics.ORMapper.Base.DataSourceAttribute]
[NObjectAttribute(TableName="sf_ActionsTracker")]
  public class ActionsTracker: IOdbClass, IOdbView, System.ComponentModel.INotifyPropertyChanged {

    #region precompiled query support
    /// <summary>
    /// Provider, cache, transaction and object state are changed only through OdbClassHelper calls
    /// that take them by ref, and are read back through the explicit interface properties below.
    /// </summary>
    private OdbDataProvider nn_provider;
    private ObDataCache nn_cache;
    private Transaction nn_transaction;
    private OdbObjectStates nn_state;
    
    OdbDataProvider Nolics.ORMapper.Base.IOdbView.Provider { get { return nn_provider; } }
    ObDataCache Nolics.ORMapper.Base.IOdbView.Cache { get { return nn_cache; } }
    Nolics.ORMapper.Base.OdbObjectStates Nolics.ORMapper.Base.IOdbClass.CurrentState { get { return nn_state; } }
    Nolics.ORMapper.Base.Transaction Nolics.ORMapper.Base.IOdbClass.CurrentTransaction { get { return nn_transaction; } }
    #endregion
    #region Constructor
    public ActionsTracker(){
      OdbClassHelper.ContructClass(this);
    }

    #endregion
    
    #region Object content
    
    /// <summary>
    /// The _fld__/_org__ pair per column lets nn_undo copy _org__ into _fld__ and nn_committed copy
    /// _fld__ into _org__; the pairs for Action and Identity work the same way.
    /// </summary>
    Guid _fld__ItemID;
    Guid _org__ItemID;
    

    string _fld__Action;
    string _org__Action;
    

    string _fld__Identity;
    string _org__Identity;
    
    [GuidValue]
    [Nolics.ORMapper.Base.NControlProperty(Nolics.ORMapper.Base.NControlPropertyTypes.PrimaryKey)]
    public virtual Guid ItemID {
      get { return _fld__ItemID; }
      // The helper gets the old and new value before the field is overwritten, and PropertyChanged
      // is raised only after the assignment; the other two key setters follow the same order.
      set { OdbClassHelper.CheckCPAssign(this, "ItemID", _fld__ItemID, value); _fld__ItemID = value; FirePropertyChanged("ItemID"); }
    }

    /// <summary>
    /// The length of 50 here is the same limit that nn_verifyData enforces with LengthException;
    /// Identity pairs 250 with its own check.
    /// </summary>
    [StringValue(Length=50)]
    [Nolics.ORMapper.Base.NControlProperty(Nolics.ORMapper.Base.NControlPropertyTypes.PrimaryKey, Ordinal = 1)]
    public virtual string Action {
      get { return _fld__Action; }
      set { OdbClassHelper.CheckCPAssign(this, "Action", _fld__Action, value); _fld__Action = value; FirePropertyChanged("Action"); }
    }

    [StringValue(Length=250)]
    [Nolics.ORMapper.Base.NControlProperty(Nolics.ORMapper.Base.NControlPropertyTypes.PrimaryKey, Ordinal = 2)]
    public virtual string Identity {
      get { return _fld__Identity; }
      set { OdbClassHelper.CheckCPAssign(this, "Identity", _fld__Identity, value); _fld__Identity = value; FirePropertyChanged("Identity"); }
    }
    
    #endregion
    #region Property changed events
    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    public virtual void FirePropertyChanged(string propertyName) {
      OdbClassHelper.PropertyChanged(PropertyChanged, this, propertyName);
    }
    #endregion

    #region Primary key
    public class PrimaryKey: ObKey {
      /// <summary>
      /// Parts are stored in key ordinal order: ItemID (0), Action (1), Identity (2), the same
      /// order Keys() returns them.
      /// </summary>
      public PrimaryKey(OdbDataProvider _provider, Guid p__ItemID, string p__Action, string p__Identity): base( _provider ) {
        f__ItemID=p__ItemID;
        f__Action=p__Action;
        f__Identity=p__Identity;
      }
      /// <summary>
      /// Copies the parts by position from another key's Keys() array, so the source must use this
      /// same three-part layout; a non-Guid at index 0 fails the cast with InvalidCastException.
      /// </summary>
      public PrimaryKey(ObKey key): base( key ) {
        object[] _keys=key.Keys();
        this.f__ItemID = (System.Guid)_keys[0];
        this.f__Action = (string)_keys[1];
        this.f__Identity = (string)_keys[2];
      }
      public PrimaryKey(OdbDataProvider _provider, System.DBNull _null): base( _provider, _null) {}
      Guid f__ItemID;
      string f__Action;
      string f__Identity;
      /// <summary>
      /// The argument is cast to PrimaryKey, and the strings are compared with == (ordinal,
      /// case-sensitive), so keys with Action "Edit" and "edit" are unequal.
      /// </summary>
      protected override bool KeysEqual(ObKey key) {
        return f__ItemID==((PrimaryKey)key).f__ItemID && f__Action==((PrimaryKey)key).f__Action && f__Identity==((PrimaryKey)key).f__Identity;
      }
      /// <summary>
      /// Hashes the three parts in ordinal order, matching the fields compared in KeysEqual.
      /// </summary>
      protected override int KeysHash() {
        return AddHash(
          AddHash(f__ItemID.GetHashCode(), f__Action.GetHashCode()),
          f__Identity.GetHashCode());
      }
      public override object[] Keys() {
        object[] keys = new object[3];
        keys[0]=f__ItemID;
        keys[1]=f__Action;
        keys[2]=f__Identity;
        return keys;
      }
    }

  /// <summary>
  /// Any unset part yields the DBNull key; for example ItemID Guid.Empty with both strings filled
  /// still returns the DBNull form, not a partial key.
  /// </summary>
  ObKey Nolics.ORMapper.Base.IOdbClass.GetPrimaryKey() {
    if((_fld__ItemID==default(System.Guid)) || (_fld__Action==null) || (_fld__Identity==null))
      return new PrimaryKey(nn_provider, DBNull.Value);
    return new PrimaryKey(nn_provider, _fld__ItemID, _fld__Action, _fld__Identity);
  }

    #endregion
    #region Serialization handling
    /// <summary>
    /// BeginLoadClass runs before the fields are read and EndLoadClass after, and only EndLoadClass
    /// updates the state, transaction, provider and cache fields.
    /// </summary>
    IOdbView Nolics.ORMapper.Base.IOdbView.LoadDSData(OdbSerializationLoad serInfo) {
      OdbClassHelper.BeginLoadClass(this, serInfo);
      nn_LoadDSData( serInfo );
      return OdbClassHelper.EndLoadClass(this, serInfo, ref this.nn_state, ref this.nn_transaction, ref this.nn_provider, ref this.nn_cache);
    }

    protected virtual void nn_LoadDSData( OdbSerializationLoad serInfo ) {
      
      // Each column is read twice: the false flag gives the working value, the true flag gives the
      // original, which later drives nn_undo.
      _fld__ItemID = GuidValueAttribute.ValueFromDS(serInfo.GetValue("ItemID", false));
      _org__ItemID = GuidValueAttribute.ValueFromDS(serInfo.GetValue("ItemID", true));
      
      _fld__Action = (string)serInfo.GetValue("Action", false);
      _org__Action = (string)serInfo.GetValue("Action", true);
      
      _fld__Identity = (string)serInfo.GetValue("Identity", false);
      _org__Identity = (string)serInfo.GetValue("Identity", true);
      
    }
    void Nolics.ORMapper.Base.IOdbView.LoadedDSData(Nolics.ORMapper.Base.GroupLoader loader) {
      nn_LoadedDSData( loader );
    }

    protected virtual void nn_LoadedDSData( Nolics.ORMapper.Base.GroupLoader loader ) {
      
    }
    
    void Nolics.ORMapper.Base.IOdbView.SaveDSData(OdbSerializationSave serInfo) {
      OdbClassHelper.SaveClass(this, serInfo);
      nn_SaveDSData( serInfo );
    }
    protected virtual void nn_SaveDSData( OdbSerializationSave serInfo ) {
      
      // Both the working and original value are passed for every column, Guids converted with
      // GuidValueAttribute.ValueToDS as on load.
      serInfo.SetValue("ItemID", this, GuidValueAttribute.ValueToDS(_fld__ItemID), GuidValueAttribute.ValueToDS(_org__ItemID), typeof(Guid)); 
      
      serInfo.SetValue("Action", this, _fld__Action, _org__Action, typeof(string)); 
      
      serInfo.SetValue("Identity", this, _fld__Identity, _org__Identity, typeof(string)); 
      
    }

      /// <summary>
      /// nn_committed runs before creation, so the values set before Create become the baseline a
      /// later undo returns to.
      /// </summary>
      public virtual void Create(Transaction tran, OdbDataProvider provider, ObDataCache cache) {
        nn_committed();
        OdbClassHelper.CreateClass(this, tran, provider, cache, ref this.nn_state, ref this.nn_provider, ref this.nn_cache);
      }
      
      void Nolics.ORMapper.Base.IOdbClass.Undelete() {
        OdbClassHelper.UndeleteClass(this, ref this.nn_state);
      }
      void Nolics.ORMapper.Base.IOdbView.Attach(OdbDataProvider provider, ObDataCache cache) {
        OdbClassHelper.AttachProvider(this, provider, cache, ref this.nn_state, ref this.nn_provider, ref this.nn_cache);
      }

    public virtual void Delete() {
      nn_DeleteObject();
      OdbClassHelper.DeleteClass(this, ref this.nn_state);
    }

    protected virtual void nn_DeleteObject() {}

    /// <summary>
    /// Class-level verification runs first, then the column length checks in nn_verifyData.
    /// </summary>
    void Nolics.ORMapper.Base.IOdbClass.BeginCommit() {
      OdbClassHelper.VerifyClass(this);
      nn_verifyData();
        }

    /// <summary>
    /// Null strings pass this check; only non-null values longer than their column limit throw.
    /// </summary>
    protected virtual void nn_verifyData() {
      if(Action!=null && Action.Length > 50) {
        throw new LengthException("Action", 50);
      }
      if(Identity!=null && Identity.Length > 250) {
        throw new LengthException("Identity", 250);
      }
    }

    void Nolics.ORMapper.Base.IOdbClass.Join(Transaction tran) {
      OdbClassHelper.JoinTransaction(this, tran, ref nn_transaction, ref nn_state);
    }
    /// <summary>
    /// The helper leaves the transaction first; then undo resets the working values to the
    /// baseline, otherwise the working values become the new baseline.
    /// </summary>
    void Nolics.ORMapper.Base.IOdbClass.Leave(Transaction tran, bool undo) {
      OdbClassHelper.LeaveTransaction(this, tran, undo, ref nn_transaction, ref nn_state);
      if(undo) nn_undo(); else nn_committed();
    }

    protected virtual void nn_undo() {
      _fld__ItemID = _org__ItemID;
      _fld__Action = _org__Action;
      _fld__Identity = _org__Identity;
    }

    protected virtual void nn_committed() {
      _org__ItemID = _fld__ItemID;
      _org__Action = _fld__Action;
      _org__Identity = _fld__Identity;
    }

    ObKey Nolics.ORMapper.Base.IOdbClass.GetForeignKey(int index) { return nn_GetForeignKey(index); }
    ObKey Nolics.ORMapper.Base.IOdbClass.GetForeignKey(System.Type keyType) { return nn_GetForeignKey(keyType); }
    /// <summary>
    /// The type declares no foreign keys, so both overloads return null for every index or type.
    /// </summary>
    protected virtual ObKey nn_GetForeignKey(int index) { return null;}
    protected virtual ObKey nn_GetForeignKey(System.Type keyType) { return null; }
    #endregion
  }
}
