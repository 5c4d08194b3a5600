/*
 * Base for every selectable piece of equipment. It tracks a stock of up to four units, a
 * production progress coefficient, and pause and low-energy flags packed into one short; seen and
 * used bits per equipment kind are stored through SaveManager. Each instance owns an EquipmentFSM
 * whose states drive it: Initialize picks the first state from level and stock, InProductionState
 * calls OnBeginProduction and OnStopProduction and writes ProductionCoef, and OnUseEquipment
 * spends a unit and returns to UnavailableState or InInventoryState. Production registers the
 * object as a consumer with the shared InGameState's energy system, and pausing, stopping,
 * immediate production or Release unregister it. The *Updated flags are raised on change and stay
 * set until false is written through their public setters.
 */
using UnityEngine;
using JalbeVio;

public abstract class Equipment : XKObject, IFSMOwner<Equipment>, IEnergyConsumer
{
    /// <summary>
    /// Bit flags stored in m_BoolsMask through IsBool and SetBool; values can be combined, as
    /// Release and ChangeProductionPausedState do to change several bits at once.
    /// </summary>
    [System.Flags()]
    protected enum EBools : short
    {
        None                        = 0,
        ProductionCoefUpdated       = 1,    //!< Production coef changed since last read
        ProductionPaused            = 2,    //!< ProductionPaused
        ProductionJustPaused        = 4,    //!< Just been paused (FSM don't have to check, but inventory)
        ProductionPausedByEnergyLow = 8,    //!< Is it paused because of Energy is down?
        /// <summary>
        /// Raised by the AvailablesCount setter on any real change and cleared only when false is
        /// written through AvailablesCountUpdated.
        /// </summary>
        AvailablesCountUpdated      = 0x10,

        Count                       = 0x11, //!< For assert
    }

    public enum EInputType : byte
    {
        Tap,
        Slide,
        Count
    }

    public enum EEquipmentType : byte
    {
        Laser,
        Weapon,
        FieldItem,

        /// <summary>
        /// EquipmentsCount (3) comes right after the three real equipment kinds so it can size
        /// per-kind arrays, as SlotFactory does; Energy follows it and so is left out of that
        /// count.
        /// </summary>
        EquipmentsCount,

        Energy,

        Count
    }

    /// <summary>
    /// Copied in from the Upgrades data by ReloadEquipmentDatas; EnergyNeeds is the total energy
    /// one production run consumes, and EnergyCostPerSeconds is the rate reported as
    /// EnergyRequirementPerSecond.
    /// </summary>
    public struct SEquipmentData
    {
        public float    EnergyCostPerSeconds;
        public short    EnergyNeeds;

        public byte     CurrentLevel;
        public byte     LevelMax;
    }

#region Fields
    /// <summary>
    /// Stock cap: IncreaseAvailablesCount clamps to it and IsFullStock compares against it.
    /// </summary>
    protected      const    int             c_MaxStock = 4;
    private               byte                m_AvailablesCount = 0;

    /// <summary>
    /// Filled by the InGame accessor on first use and shared by every equipment instance.
    /// </summary>
    private          static InGameState     s_InGameState = null;

    protected             SEquipmentData      m_EquipmentData;

    protected readonly    EquipmentFSM        m_FSM;

    private                 EInputType          m_InputType;
    private     readonly    EEquipmentType      m_EquipmentType;
    private     readonly    byte                m_EquipmentIdxForType;

    /// <summary>
    /// Set by ReceiveEnergy to the per-second cost scaled by the received coefficient;
    /// InProductionState pauses production when it is 0.5 or less.
    /// </summary>
    private               float               m_CurrentUseOfEnergy;

    /// <summary>
    /// Production progress from 0 to 1; InProductionState writes it every frame, InInventoryState
    /// sets it to 1 and UnavailableState sets it to 0.
    /// </summary>
    private               float               m_ProductionCoef;

    protected             short               m_BoolsMask = (short)EBools.None;

    /// <summary>
    /// Start and end of the current touch, written by OnFirstTouch and ProcessTouchEquipment and
    /// compared by WasInputSlideValid.
    /// </summary>
    protected             Vector3             m_FirstTouchPos = Vector3.zero;
    protected             Vector3             m_LastTouchPos = Vector3.zero;
#endregion

    protected Equipment(EInputType inputType, EEquipmentType equipType, byte equipIdx)
    {
        m_FSM = new EquipmentFSM(this);

        m_InputType = inputType;

        m_EquipmentType = equipType;
        m_EquipmentIdxForType = equipIdx;
    }

    /// <summary>
    /// Converts a name into its index within the enum of the given equipment kind, for example a
    /// Weapon.EWeaponType name for EEquipmentType.Weapon.
    /// </summary>
    public static byte GetEquipmentSpecificIdx(EEquipmentType equipType, string name)
    {
        switch( equipType )
        {
            case EEquipmentType.Laser:
                return (byte)Misc.ParseEnum<Laser.ELaserType>(name, Laser.ELaserType.None);

            case EEquipmentType.Weapon:
                return (byte)Misc.ParseEnum<Weapon.EWeaponType>(name, Weapon.EWeaponType.Count);

            case EEquipmentType.FieldItem:
                return (byte)Misc.ParseEnum<FieldItem.EFieldItemType>(name, FieldItem.EFieldItemType.Count);

            case EEquipmentType.Energy:
                return (byte)Misc.ParseEnum<EnergySystem.EEnergyValueType>(name, EnergySystem.EEnergyValueType.Count);
        }

        // Reached for EquipmentsCount and Count; the returned 0 is also the first valid index, so
        // the log is the only sign of the failure.
        XKLog.Log("Error", string.Format("Equipment :: GetEquipmentSpecificIdx -> Cannot find the EquipmentType for {0}", name));
        return 0;
    }

    /// <summary>
    /// Reverse of GetEquipmentSpecificIdx: casts the index to the kind's enum and returns that
    /// member's name; an index with no matching member gives its number as text, as enum ToString
    /// does.
    /// </summary>
    public static string GetEquipmentName(EEquipmentType equipType, int idx)
    {
        switch (equipType)
        {
            case EEquipmentType.Laser:
                return ((Laser.ELaserType)idx).ToString();

            case EEquipmentType.Weapon:
                return ((Weapon.EWeaponType)idx).ToString();

            case EEquipmentType.FieldItem:
                return ((FieldItem.EFieldItemType)idx).ToString();

            case EEquipmentType.Energy:
                return ((EnergySystem.EEnergyValueType)idx).ToString();
        }

        // Reached for EquipmentsCount and Count; callers get null.
        XKLog.Log("Error", string.Format("Equipment :: GetEquipmentName -> Cannot find the EquipmentType {0}", equipType));
        return null;
    }

    // Accessors
    public      SEquipmentData      Datas                   { get { return m_EquipmentData; } }
    public      EInputType          InputType               { get { return m_InputType; } protected set { m_InputType = value; } }
    public      EEquipmentType      EquipmentType           { get { return m_EquipmentType; } }
    public      int                 EquipmentIdxForType     { get { return m_EquipmentIdxForType; } }
    public      float               CurrentUseOfEnergy      { get { return m_CurrentUseOfEnergy; } }

    /// <summary>
    /// Changes smaller than 0.001 are ignored, so writing 0.5005 over 0.5 stores nothing and raises
    /// no ProductionCoefUpdated; repeated writes of the same value, such as InInventoryState's 1 on
    /// every Enter, therefore flag nothing.
    /// </summary>
    public      float               ProductionCoef          { get { return m_ProductionCoef; } set { if( Matht.MoreOrLessEquals(m_ProductionCoef, value, 0.001f) == true) return; m_ProductionCoef = value; SetBool(EBools.ProductionCoefUpdated, true); } }
    public      bool                ProductionCoefUpdated   { get { return IsBool(EBools.ProductionCoefUpdated); } set { SetBool(EBools.ProductionCoefUpdated, value); } }
    /// <summary>
    /// Writing the current value does nothing. True leads to OnPauseProduction, which unregisters
    /// from energy and sets the paused and just-paused bits; false leads to OnBeginProduction,
    /// which registers again. The ProductionPaused bit is already changed before either call runs.
    /// </summary>
    public      bool                ProductionPaused        { get { return IsBool(EBools.ProductionPaused); } set { if( IsBool(EBools.ProductionPaused) == value ) return; SetBool(EBools.ProductionPaused, value); if(value) OnPauseProduction(); else OnBeginProduction(); } }
    public      bool                ProductionJustPaused    { get { return IsBool(EBools.ProductionJustPaused); } set { SetBool(EBools.ProductionJustPaused, value); } }
	/// <summary>
	/// Set when InProductionState pauses for lack of energy; OnBeginProduction then grants full
	/// energy once and clears it.
	/// </summary>
	public      bool                ProductionPausedByEnergyLow { get { return IsBool(EBools.ProductionPausedByEnergyLow); } set { SetBool(EBools.ProductionPausedByEnergyLow, value); } }
    
    /// <summary>
    /// Raises AvailablesCountUpdated only when the value really changes.
    /// </summary>
    public      byte                AvailablesCount         { get { return m_AvailablesCount; } protected set { if( m_AvailablesCount == value ) return; if(value < 0) value = 0; m_AvailablesCount = value; SetBool( EBools.AvailablesCountUpdated, true); } }
    public      bool                AvailablesCountUpdated  { get { return IsBool(EBools.AvailablesCountUpdated); } set { SetBool(EBools.AvailablesCountUpdated, value); } }

    /// <summary>
    /// True only at exactly c_MaxStock, which IncreaseAvailablesCount never exceeds.
    /// </summary>
    public      bool                IsFullStock             { get { return m_AvailablesCount == c_MaxStock; } }

    // Used for slides detections
    public      virtual bool        WasInputSlideValid()    { return tk2dExtension.IsInsideTk2dScreen(m_FirstTouchPos) && tk2dExtension.IsInsideTk2dScreen(m_LastTouchPos) && Matht.SquareDistXY(m_FirstTouchPos, m_LastTouchPos) >= TouchThreshold; }

    // We display a new overlay if the player has never seen this equipment
    public      bool                AlreadySaw              
    {
        // One bit per equipment index inside a byte saved per equipment kind, so Weapon index 3
        // uses bit 0x08 under key "EquipAlreadySaw_1"; only indices 0 to 7 fit in the byte.
        get                         { return (AlreadySawMask & (1 << m_EquipmentIdxForType)) != 0; } 
        set                         { if(value) AlreadySawMask |= (byte)(1 << m_EquipmentIdxForType); else AlreadySawMask &= (byte)~(1 << m_EquipmentIdxForType);  }
    }

    public      bool                AlreadyUsed         
    {
        // Same bit layout as AlreadySaw, kept under a separate save key per kind.
        get                         { return (AlreadyUsedMask & (1 << m_EquipmentIdxForType)) != 0; } 
        set                         { if(value) AlreadyUsedMask |= (byte)(1 << m_EquipmentIdxForType); else AlreadyUsedMask &= (byte)~(1 << m_EquipmentIdxForType);  }
    }

    /// <summary>
    /// Looked up from the GameManager singleton on first access and cached in s_InGameState for all
    /// later calls.
    /// </summary>
    protected static     InGameState     InGame
    { 
        get 
        {   
            if(s_InGameState == null) 
                s_InGameState = MonoBehaviourPersistantSingleton<GameManager>.Instance.GetState<InGameState>();

            return s_InGameState;
        } 
    }

    // Helper functions
    protected   void                IncreaseAvailablesCount(int productionCount)
    {
        // Adds as int and clamps before the byte cast, so 3 in stock plus 2 produced stores 4, not
        // 5.
        int newValue = m_AvailablesCount + productionCount;

        if( newValue > c_MaxStock )
            newValue = c_MaxStock;

        AvailablesCount = (byte)newValue;
    }

    // Save
    protected    byte                AlreadySawMask     { get { return (byte)Singleton<SaveManager>.Instance.GetValue(string.Format("EquipAlreadySaw_{0}", ((byte)m_EquipmentType).ToString())); } set { Singleton<SaveManager>.Instance.SetValue(string.Format("EquipAlreadySaw_{0}",((byte)m_EquipmentType).ToString()), value);} }
    /// <summary>
    /// Like AlreadySawMask, read and written through SaveManager on every access, with the kind's
    /// numeric value in the key, for example "EquipAlreadyUsed_2" for FieldItem.
    /// </summary>
    protected    byte                AlreadyUsedMask    { get { return (byte)Singleton<SaveManager>.Instance.GetValue(string.Format("EquipAlreadyUsed_{0}", ((byte)m_EquipmentType).ToString())); } set { Singleton<SaveManager>.Instance.SetValue(string.Format("EquipAlreadyUsed_{0}", ((byte)m_EquipmentType).ToString()), value); } }

    // IFSMOwner
    public SimpleFSM<Equipment> GetFSM() { return m_FSM; }

    // IEnergyConsumer
    public      float               EnergyRequirementPerSecond  { get { return m_EquipmentData.EnergyCostPerSeconds; } }
    /// <summary>
    /// The result is what InProductionState reads as CurrentUseOfEnergy; a coefficient of 0.5 on a
    /// cost of 4 per second gives 2.
    /// </summary>
    public      virtual void        ReceiveEnergy(float amountCoef) { m_CurrentUseOfEnergy = m_EquipmentData.EnergyCostPerSeconds * amountCoef; }

    // Methods
    // Called just before the equipment is selected
    public virtual void ActivateEquipment() { AlreadySaw = true; }

    /// <summary>
    /// Picks the starting state: level 0 is Locked; otherwise lasers and anything with stock start
    /// InInventory, and the rest start Unavailable until a touch starts production.
    /// </summary>
    public override void    Initialize() 
	{
        base.Initialize();

        if( m_EquipmentData.CurrentLevel > 0 )
        {
            if(m_EquipmentType == EEquipmentType.Laser || AvailablesCount > 0)
                m_FSM.InitializeFSM<InInventoryState>();
            else
                m_FSM.InitializeFSM<UnavailableState>();
        }
        else
            m_FSM.InitializeFSM<LockedState>();

    }

    public virtual void     OnDeselectEquipment()
    {
    }

    public virtual void     Release() 
    { 
        // The consumer registration is dropped only if present, so Release also works on equipment
        // that never produced.
        m_FSM.Shutdown();

        if( InGame.Energy.IsConsumerRegistered(this) )
            InGame.Energy.UnregisterConsumer(this);

        // Remove productions flags
        SetBool(EBools.ProductionPaused | EBools.ProductionJustPaused | EBools.ProductionPausedByEnergyLow, false);
    }

    public virtual void     OnFirstTouch(Vector3 pos) 
    { 
        m_FirstTouchPos = pos;
    }

    public virtual void     ProcessTouchEquipment( Vector3 position ) 
    { 
        m_LastTouchPos = position;
    }

    public virtual bool     UseEquipment(Vector3 target)                                { return false; }
    /// <summary>
    /// Spends one unit, records the use in the save data and tells the game state before choosing
    /// the next state.
    /// </summary>
    public virtual void     OnUseEquipment()            
    {
        if( m_AvailablesCount > 0 ) --AvailablesCount;
        AlreadyUsed = true;

        InGame.OnUsedEquipment(this);

        // Equipment that needs energy waits in UnavailableState once its last unit is spent;
        // equipment with EnergyNeeds of 0 stays InInventory even with an empty stock.
        if( m_EquipmentData.EnergyNeeds != 0 && m_AvailablesCount == 0 )
            m_FSM.ChangeState<UnavailableState>();
        else
            m_FSM.ChangeState<InInventoryState>();
    }

    /// <summary>
    /// Base values that subclasses override; ProductionCount is how many units OnStopProduction
    /// adds per finished run.
    /// </summary>
    public virtual int      TimerFrameBase              { get { return 0; } }
    public virtual int      CurrentTimerFrame           { get { return 0; } }
    public virtual int      ProductionCount             { get { return 1; } }

	/// <summary>
	/// Compared with the squared XY distance in WasInputSlideValid, so an override must return a
	/// squared length; the base 0 accepts any two on-screen points.
	/// </summary>
	protected virtual float TouchThreshold          	{ get { return 0.0f; } }

    // Virtual implementations
    public void     OnBeginProduction()
    {
        // Runs both on the first entry into production and on every resume through the
        // ProductionPaused setter.
        InGame.Energy.RegisterConsumer(this);

        // After a low-energy pause the last stored use was at or below the 0.5 threshold; granting
        // full energy here lets the next InProductionState update spend energy instead of pausing
        // again at once.
        if (ProductionPausedByEnergyLow)
        {
            ReceiveEnergy(1.0f);
            SetBool(EBools.ProductionPausedByEnergyLow, false);
        }
    }

    /// <summary>
    /// Ends a finished run: leaves the energy system, clears the paused and just-paused bits, and
    /// adds ProductionCount units capped at c_MaxStock.
    /// </summary>
    public void     OnStopProduction()
    {
        if( InGame.Energy.IsConsumerRegistered(this) )
            InGame.Energy.UnregisterConsumer(this);

        ChangeProductionPausedState(false);
        IncreaseAvailablesCount(ProductionCount);
    }

    public void     ProduceImmediately()
    {
        // Locked equipment cannot receive stock this way.
        if( m_FSM.IsInState<LockedState>() ) return;

        // Shows the run as complete and drops any energy registration as a finished run would,
        // then adds exactly one unit regardless of ProductionCount.
        ProductionCoef = 1.0f;
        SetBool(EBools.ProductionPausedByEnergyLow, false);

        if( InGame.Energy.IsConsumerRegistered(this) )
            InGame.Energy.UnregisterConsumer(this);

        IncreaseAvailablesCount(1);
        m_FSM.ChangeState<InInventoryState>();
    }

    public void     UpdateFSM()
    {
        m_FSM.UpdateFSM();
    }

    public virtual void     ReloadEquipmentDatas()
    {
        // Loads level and energy values for this kind and index; FieldItem overrides this and then
        // overwrites the energy fields with its own data.
        m_EquipmentData = MonoBehaviourPersistantSingleton<GameManager>.Instance.Upgrades.GetEquipmentDataOf(m_EquipmentType, m_EquipmentIdxForType);
    }

    private void    OnPauseProduction()
    {
        if( InGame.Energy.IsConsumerRegistered(this) )
            InGame.Energy.UnregisterConsumer(this);

        ChangeProductionPausedState(true);
    }

    private void    ChangeProductionPausedState(bool state)
    {
        // Sets or clears both bits together in one mask operation.
        SetBool(EBools.ProductionPaused | EBools.ProductionJustPaused, state);
    }

	// Work on bools
	protected    bool    IsBool(EBools value)                                { return (m_BoolsMask & (short)value) == (short)value;  }
    /// <summary>
    /// With combined flags all bits change together, and IsBool likewise needs every bit of its
    /// argument set to return true.
    /// </summary>
    protected    void    SetBool(EBools refEnum, bool value)                 { if(value) m_BoolsMask |= (short)refEnum;  else m_BoolsMask &= (short)(~(short)refEnum); }

    // Return the shift that corresponds to the number of ParentEnums
    protected    static int      GetParentShift(int parentEnumCount)
    {
        int shiftCount = 0;

        // Counts the right shifts that bring count minus one to zero, which is the number of bits
        // needed for values 0 to count-1: 17 gives 16, 8, 4, 2, 1, so 5; 16 gives 4; 1 gives 0.
        for(int shift = parentEnumCount - 1; shift != 0 ; shift >>= 1)
        {
            ++shiftCount;
        }

        return shiftCount;
    }
}
