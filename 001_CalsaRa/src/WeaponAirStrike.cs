using UnityEngine;
using JalbeVio;

/// <summary>
/// Equipment item class.
/// </summary>
public sealed class WeaponAirStrike : Weapon
{
    #region fields

    /// <summary>
    /// Const touch threshold used to just considere an input as directional.
    /// </summary>
    private const float c_TouchThreshold = 100f;
    /// <summary>
    /// Const touch threshold used to just considere an input as directional.
    /// </summary>
    private const float c_TouchThresholdSqr = c_TouchThreshold * c_TouchThreshold;

    /// <summary>
    /// Air plane factory.
    /// </summary>
    private static FactoryBase<AirPlaneBehaviour> s_AirPlaneFactory = null;
    /// <summary>
    /// Bombs cloud factory.
    /// </summary>
    private static FactoryBase<BombsCloudBehaviour> s_BombsCloudFactory = null;

    /// <summary>
    /// Air base behaviour.
    /// </summary>
    private AirBaseBehaviour m_AirBaseBehaviour;

    #endregion

    #region methods

    #region initialization / shutdown

    /// <summary>
    /// Constructor, called by item children.
    /// </summary>
    public WeaponAirStrike() : base(Equipment.EInputType.Slide, Weapon.EWeaponType.AirStrike)
    {
        if (s_AirPlaneFactory == null)
        {
            BehaviourFactory fact = MonoBehaviourPersistantSingleton<GameManager>.Instance.EquipBehFact;
            s_AirPlaneFactory = fact.GetFactoryOfType<AirPlaneBehaviour>();
            s_BombsCloudFactory = fact.GetFactoryOfType<BombsCloudBehaviour>();
        }
    }

    #endregion

    #region usage

    #region state change

    /// <summary>
    /// Called on input has been pressed.
    /// </summary>
    /// <param name="pos">Touched position.</param>
    public override void OnFirstTouch(Vector3 pos)
    {
        base.OnFirstTouch(pos);

        if (m_EquipmentData.CurrentLevel > 2)
        {
            if (m_AirBaseBehaviour == null)
            { m_AirBaseBehaviour = s_BombsCloudFactory.GetElement(); }

            m_AirBaseBehaviour.InitializeBehaviour(pos);
        }
    }

    /// <summary>
    /// Manage system behaviour.
    /// </summary>
    /// <param name="position">Touched position.</param>
    public override void ProcessTouchEquipment(Vector3 position)
    {
        base.ProcessTouchEquipment(position);

        if (m_AirBaseBehaviour == null)
        { return; }

        m_AirBaseBehaviour.OnTouch(position);
    }

    /// <summary>
    /// Use equipment.
    /// </summary>
    /// <param name="target">Target position if for one button use only.</param>
    public override bool UseEquipment(Vector3 target)
    {
        base.UseEquipment(target);
        if (m_AirBaseBehaviour != null)
        {
            if (m_AirBaseBehaviour is BombsCloudBehaviour)
            { m_AirBaseBehaviour.IsStriking = true; }
            m_AirBaseBehaviour = null;

            return true;
        }

        AirPlaneBehaviour airplane = s_AirPlaneFactory.GetElement();
        if (airplane == null)
        { return false; }

        airplane.InitializeBehaviour(target, m_FirstTouchPos);
        return true;
    }

    #endregion

    /// <summary>
    /// On invalid input call.
    /// </summary>
    public override void OnInvalidInput()
    {
        base.OnInvalidInput();
        if (m_AirBaseBehaviour != null)
        { m_AirBaseBehaviour.ClearTargets(); }
    }

    #region privates

    /// <summary>
    /// Gets touch threshold used to just considere an input as directional.
    /// </summary>
    protected override float TouchThreshold
    {
        get { return c_TouchThresholdSqr; }
    }

    /// <summary>
    /// Release item.
    /// </summary>
    public override void Release()
    {
        base.Release();
        if (m_AirBaseBehaviour != null)
        {
            m_AirBaseBehaviour.Release();
            m_AirBaseBehaviour = null;
        }
	}

    #endregion

    #endregion

    #region display

    #region visual / display stuff

    /// <summary>
    /// Gets animation.
    /// </summary>
    public override string ToolTipAnimationName
    {
        get { return "FingerItemSlide"; }
    }

    #region sound

    #endregion

    #endregion

	#endregion

	#region EventHandle

	#endregion

	#endregion
}
