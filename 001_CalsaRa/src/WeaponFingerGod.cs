using UnityEngine;
using JalbeVio;

/// <summary>
/// Equipment item class.
/// </summary>
public sealed class WeaponFingerGod : Weapon
{
    #region fields

    /// <summary>
    /// Delimiter prefab path.
    /// </summary>
    private const string c_PathToDelimitersPrefab = "Prefabs/Interface/InGame/GodFingerGrid";

    /// <summary>
    /// Finger god factory.
    /// </summary>
    private static FactoryBase<FingerGodBehaviour> s_FingerGodFactory = null;

    /// <summary>
    /// finger god base behaviour.
    /// </summary>
    private FingerGodBehaviour m_FingerGodBaseBehaviour;

    #endregion

    #region methods

    #region initialization / shutdown

    /// <summary>
    /// Constructor, called by item children.
    /// </summary>
    public WeaponFingerGod() : base(Equipment.EInputType.Tap, Weapon.EWeaponType.FingerGod)
    {
        if (s_FingerGodFactory == null)
        {
            BehaviourFactory fact = MonoBehaviourPersistantSingleton<GameManager>.Instance.EquipBehFact;
            s_FingerGodFactory = fact.GetFactoryOfType<FingerGodBehaviour>();
        }
    }

    #endregion

    #region usage

    #region state change

    /// <summary>
    /// Activate method.
    /// </summary>
    public override void ActivateEquipment()
    {
        base.ActivateEquipment();
        if (InputType == Equipment.EInputType.Tap)
        {
            if (m_FingerGodBaseBehaviour == null)
            {
                m_FingerGodBaseBehaviour = s_FingerGodFactory.GetElement();
                if (m_FingerGodBaseBehaviour != null)
                { m_FingerGodBaseBehaviour.InitializeBehaviour(Vector3.zero); }
            }
            else
            {
                m_FingerGodBaseBehaviour.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Use equipment.
    /// </summary>
    /// <param name="target">Target position if for one button use only.</param>
    public override bool UseEquipment(Vector3 target)
    {
        base.UseEquipment(target);
        if (m_FingerGodBaseBehaviour == null)
        { return false; }
        return m_FingerGodBaseBehaviour.CrushAt(target);
    }

    /// <summary>
    /// End equipment behaviour.
    /// </summary>
    public override void OnUseEquipment()
    {
        base.OnUseEquipment();
        m_FingerGodBaseBehaviour = null;
    }

    /// <summary>
    /// Release item.
    /// </summary>
    public override void Release()
    {
        base.Release();
        if (m_FingerGodBaseBehaviour != null)
        {
            m_FingerGodBaseBehaviour.OnEquipmentReleased();
            m_FingerGodBaseBehaviour = null;
        }
    }

    /// <summary>
    /// End equipment behaviour.
    /// </summary>
    public override void OnDeselectEquipment()
    {
        base.OnDeselectEquipment();
        if (m_FingerGodBaseBehaviour != null)
        {
            m_FingerGodBaseBehaviour.gameObject.SetActive(false);
        }
    }

    #endregion

    #region enabling

    #endregion

    /// <summary>
    /// Gets timer click frame base.
    /// </summary>
    public override int TimerFrameBase
    {
        get { return ItemDatas.SpecialEffect; }
    }

    /// <summary>
    /// Current frame index for the current timer frame.
    /// </summary>
    public override int CurrentTimerFrame
    {
        get
        {
            int f = TimerFrameBase;
            if (m_FingerGodBaseBehaviour != null)
            { f = m_FingerGodBaseBehaviour.CurrentTimerFrame; }
            return f;
        }
    }

    #region privates

    /// <summary>
    /// Path for grid prefab resource.
    /// </summary>
    protected override string PathToGridPrefab
    {
        get { return c_PathToDelimitersPrefab; }
    }

    #endregion

    #endregion

    #region display

    #region visual / display stuff

    #region sound

    #endregion

    #endregion

    #endregion

    #region time events

    #endregion

    #region EventHandle

    #endregion

    #endregion
}
