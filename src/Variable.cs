/*
 * Maps one row of table sf_SecVariables, whose primary key is Application plus Name and which
 * carries Value as unlimited text. Each column keeps a current field and an original field.
 * Loading fills both, setters change only the current one, and leaving a transaction either copies
 * the originals back (undo) or makes the current values the new originals (commit). Saving hands
 * both sets to the mapper, so an update or delete can find the row by its original key. The nn_
 * fields hold the provider, cache, transaction and state, which OdbClassHelper writes through ref
 * parameters.
 */
using System;
using Nolics.ORMapper.Base;
using Nolics.ORMapper.DataProviders;

namespace Telerik.Security.Data{

/// <summary>
/// A named value per application; the application "_" holds the global variables.
/// </summary>
[Nolics.ORMapper.Base.DataSourceAttribute]
[NObjectAttribute(TableName="sf_SecVariables")]
  public class Variable: IOdbClass, IOdbView, System.ComponentModel.INotifyPropertyChanged {

    #region precompiled query support
    /// <summary>
    /// These are written only by OdbClassHelper calls that take them by ref. They are exposed
    /// read-only through the explicit interface members below.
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
    public Variable(){
      OdbClassHelper.ContructClass(this);
    }

    #endregion
    
    #region Object content
    
    string _fld__Application;
    /// <summary>
    /// The _org__ fields hold each value as last loaded or committed. nn_undo restores from them
    /// and nn_committed copies into them.
    /// </summary>
    string _org__Application;
    

    string _fld__Name;
    string _org__Name;
    

    string _fld__Value;
    string _org__Value;
    
    /// <summary>
    /// nn_verifyData checks the same 50-character limit at commit. Ordinal is left at 0 here and is
    /// 1 on Name, so the key order is Application, then Name, matching PrimaryKey.Keys.
    /// </summary>
    [StringValue(Length=50)]
    [Nolics.ORMapper.Base.NControlProperty(Nolics.ORMapper.Base.NControlPropertyTypes.PrimaryKey)]
    public virtual string Application {
      get { return _fld__Application; }
      // Key columns go through CheckCPAssign while Value uses CheckAssign. The event fires after
      // the field is set, so handlers read the new value.
      set { OdbClassHelper.CheckCPAssign(this, "Application", _fld__Application, value); _fld__Application = value; FirePropertyChanged("Application"); }
    }

    [StringValue(Length=250)]
    [Nolics.ORMapper.Base.NControlProperty(Nolics.ORMapper.Base.NControlPropertyTypes.PrimaryKey, Ordinal = 1)]
    public virtual string Name {
      get { return _fld__Name; }
      set { OdbClassHelper.CheckCPAssign(this, "Name", _fld__Name, value); _fld__Name = value; FirePropertyChanged("Name"); }
    }

    /// <summary>
    /// With no Length the column has no limit, and nn_verifyData does not check Value.
    /// </summary>
    [StringValue]
    public virtual string Value {
      get { return _fld__Value; }
      set { OdbClassHelper.CheckAssign(this, "Value", _fld__Value, value); _fld__Value = value; FirePropertyChanged("Value"); }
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
      public PrimaryKey(OdbDataProvider _provider, string p__Application, string p__Name): base( _provider ) {
        f__Application=p__Application;
        f__Name=p__Name;
      }
      public PrimaryKey(ObKey key): base( key ) {
        // Expects Application at index 0 and Name at index 1, each a string or null.
        object[] _keys=key.Keys();
        this.f__Application = (string)_keys[0];
        this.f__Name = (string)_keys[1];
      }
      /// <summary>
      /// The null key of an object whose key parts are not both set.
      /// </summary>
      public PrimaryKey(OdbDataProvider _provider, System.DBNull _null): base( _provider, _null) {}
      string f__Application;
      string f__Name;
      protected override bool KeysEqual(ObKey key) {
        return f__Application==((PrimaryKey)key).f__Application && f__Name==((PrimaryKey)key).f__Name;
      }
      protected override int KeysHash() {
        // Both parts must be non-null here. GetPrimaryKey builds the DBNull key instead whenever
        // either part is missing.
        return AddHash(f__Application.GetHashCode(), f__Name.GetHashCode());
      }
      public override object[] Keys() {
        object[] keys = new object[2];
        keys[0]=f__Application;
        keys[1]=f__Name;
        return keys;
      }
    }

  ObKey Nolics.ORMapper.Base.IOdbClass.GetPrimaryKey() {
    // For example, Application "/" with Name unset gives the null key, which the mapper treats as
    // no row to load.
    if((_fld__Application==null) || (_fld__Name==null))
      return new PrimaryKey(nn_provider, DBNull.Value);
    return new PrimaryKey(nn_provider, _fld__Application, _fld__Name);
  }

    #endregion
    #region Serialization handling
    /// <summary>
    /// EndLoadClass must run after the fields are read. It sets the state to loaded and takes the
    /// provider and cache from serInfo.
    /// </summary>
    IOdbView Nolics.ORMapper.Base.IOdbView.LoadDSData(OdbSerializationLoad serInfo) {
      OdbClassHelper.BeginLoadClass(this, serInfo);
      nn_LoadDSData( serInfo );
      return OdbClassHelper.EndLoadClass(this, serInfo, ref this.nn_state, ref this.nn_transaction, ref this.nn_provider, ref this.nn_cache);
    }

    protected virtual void nn_LoadDSData( OdbSerializationLoad serInfo ) {
      // The false flag asks for the current value and the true flag for the original.
      _fld__Application = (string)serInfo.GetValue("Application", false);
      _org__Application = (string)serInfo.GetValue("Application", true);
      _fld__Name = (string)serInfo.GetValue("Name", false);
      _org__Name = (string)serInfo.GetValue("Name", true);
      _fld__Value = (string)serInfo.GetValue("Value", false);
      _org__Value = (string)serInfo.GetValue("Value", true);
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
      // The original values go along with the current ones so that updates and deletes can locate
      // the stored row by its old key.
      serInfo.SetValue("Application", this, _fld__Application, _org__Application, typeof(string)); 
      serInfo.SetValue("Name", this, _fld__Name, _org__Name, typeof(string)); 
      serInfo.SetValue("Value", this, _fld__Value, _org__Value, typeof(string)); 
    }

      public virtual void Create(Transaction tran, OdbDataProvider provider, ObDataCache cache) {
        // The current values become the originals first, so undoing a failed create brings back
        // these values rather than nulls.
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
      // The hook runs before the object is marked deleted; it is empty here.
      nn_DeleteObject();
      OdbClassHelper.DeleteClass(this, ref this.nn_state);
    }

    protected virtual void nn_DeleteObject() {}

    void Nolics.ORMapper.Base.IOdbClass.BeginCommit() {
      // Runs before anything is written. For example, an Application of 51 characters throws
      // LengthException and stops the commit.
      OdbClassHelper.VerifyClass(this);
      nn_verifyData();
        }

    protected virtual void nn_verifyData() {
      // Null values pass the length check.
      if(Application!=null && Application.Length > 50) {
        throw new LengthException("Application", 50);
      }
      if(Name!=null && Name.Length > 250) {
        throw new LengthException("Name", 250);
      }
    }

    void Nolics.ORMapper.Base.IOdbClass.Join(Transaction tran) {
      OdbClassHelper.JoinTransaction(this, tran, ref nn_transaction, ref nn_state);
    }
    void Nolics.ORMapper.Base.IOdbClass.Leave(Transaction tran, bool undo) {
      OdbClassHelper.LeaveTransaction(this, tran, undo, ref nn_transaction, ref nn_state);
      // After a commit, later edits are measured against the committed row. After an undo, edits
      // not yet committed are lost.
      if(undo) nn_undo(); else nn_committed();
    }

    protected virtual void nn_undo() {
      _fld__Application = _org__Application;
      _fld__Name = _org__Name;
      _fld__Value = _org__Value;
    }

    protected virtual void nn_committed() {
      _org__Application = _fld__Application;
      _org__Name = _fld__Name;
      _org__Value = _fld__Value;
    }

    ObKey Nolics.ORMapper.Base.IOdbClass.GetForeignKey(int index) { return nn_GetForeignKey(index); }
    ObKey Nolics.ORMapper.Base.IOdbClass.GetForeignKey(System.Type keyType) { return nn_GetForeignKey(keyType); }
    /// <summary>
    /// The class has no foreign keys, so both overloads give null for any index or type.
    /// </summary>
    protected virtual ObKey nn_GetForeignKey(int index) { return null;}
    protected virtual ObKey nn_GetForeignKey(System.Type keyType) { return null; }
    #endregion
  }
}
