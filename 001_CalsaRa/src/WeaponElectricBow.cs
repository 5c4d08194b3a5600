using UnityEngine;
using JalbeVio.Asset;
using JalbeVio;

/// <summary>
/// Equipment item class.
/// </summary>
public sealed class WeaponElectricBow : Weapon
{
    #region enums

    #endregion

    #region structs

    #endregion

    #region fields

    /// <summary>
    /// Const timer during wich particle below the finger remain visible but unanimated.
    /// </summary>
    private const float c_UnderFingerShowingDuration = 1f;
    /// <summary>
    /// Inverse of c_UnderFingerShowingDuration.
    /// </summary>
    private const float c_UnderFingerShowingDurationReverse = 1f / c_UnderFingerShowingDuration;
    /// <summary>
    /// Const distance for display particle under finger.
    /// </summary>
    private const float c_UnderFingerDist = 10;
    /// <summary>
    /// SquareMagnitude value.
    /// </summary>
    private const float c_UnderFingerSqrDist = c_UnderFingerDist * c_UnderFingerDist;
    /// <summary>
    /// Const position Z can't be let at 0 or 5 (grid Z pos).
    /// </summary>
    private const float c_UnderFingerPosZ = 11.9f;

    /// <summary>
    /// Const prefab path.
    /// </summary>
    private const string c_ElectricBowPrefabPath = "Prefabs/Gameplay/Equipments/Behaviours/ElectricBow";

    /// <summary>
    /// Const lasers count.
    /// </summary>
    public const int c_LaserCount = 2;
    /// <summary>
    /// Const hited ennemies by laser.
    /// </summary>
    public const int c_HitedEnemiesCountByLaser = 10;

    /// <summary>
    /// The two lasers.
    /// </summary>
    private readonly LaserBow[] m_Lasers = new LaserBow[c_LaserCount];
    /// <summary>
    /// Particle below finger drawn.
    /// </summary>
    private readonly GameObject m_ElectricBow;
    /// <summary>
    /// Particle below finger drawn.
    /// </summary>
    private readonly tk2dBaseSprite m_UnderFingerSprite;
    /// <summary>
    /// Particle below finger animator.
    /// </summary>
    private readonly tk2dSpriteAnimator m_UnderFingerAnimator;
    /// <summary>
    /// Use timer.
    /// </summary>
    private float m_UseTimer;
    /// <summary>
    /// Under finger timer.
    /// </summary>
    private float m_UnderFingerTimer;

    #endregion

    #region methods

    #region initialization / shutdown

    /// <summary>
    /// Constructor, called by item children.
    /// </summary>
    public WeaponElectricBow() : base(Equipment.EInputType.Slide, Weapon.EWeaponType.Electric)
    {
        m_ElectricBow = Singleton<AssetManager>.Instance.InstantiatePrefab(c_ElectricBowPrefabPath);

        for (int i = 0; i < c_LaserCount; i++)
        {
            m_Lasers[i] = new LaserBow();
        }

        m_UnderFingerSprite = m_ElectricBow.GetComponent<tk2dBaseSprite>();
        m_UnderFingerAnimator = m_ElectricBow.GetComponent<tk2dSpriteAnimator>();

        m_UnderFingerSprite.IsValid();
        m_UnderFingerAnimator.IsValid();

        m_ElectricBow.SetActive(false);
    }

    /// <summary>
    /// Initialization method
    /// </summary>
    public override void Initialize()
    {
        base.Initialize();

        for (int i = 0; i < c_LaserCount; i++)
        { m_Lasers[i].ElectricDamages = ItemDatas.Damages; }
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

        for (int i = 0; i < m_Lasers.Length; i++)
        {
            LaserBow laser = m_Lasers[i];
            ComputeLaserDatas(laser, pos);
            laser.StartLaser();
        }
        m_UnderFingerTimer = c_UnderFingerShowingDuration;
        m_UnderFingerSprite.SetAlpha(0);
        pos.z = c_UnderFingerPosZ;
        m_UnderFingerSprite.transform.position = pos;
        m_UnderFingerAnimator.Play();
        m_ElectricBow.SetActive(true);
    }

    /// <summary>
    /// Manage system behaviour.
    /// </summary>
    /// <param name="position">Touched position.</param>
    public override void ProcessTouchEquipment(Vector3 position)
    {
        base.ProcessTouchEquipment(position);

        float dt = Time.deltaTime;

        for (int i = 0; i < m_Lasers.Length; i++)
        {
            LaserBow laser = m_Lasers[i];
            ComputeLaserDatas(laser, position);
            laser.Update();
        }

        if (Matht.SquareDistXY(position, m_UnderFingerSprite.transform.position) > c_UnderFingerSqrDist)
        {
            m_UnderFingerTimer = c_UnderFingerShowingDuration;
        }
        position.z = c_UnderFingerPosZ;
        m_UnderFingerSprite.transform.position = position;

        if (m_UnderFingerTimer > 0)
        {
            m_UnderFingerTimer -= dt;
            if (m_UnderFingerTimer < 0)
            {
                m_UnderFingerSprite.SetAlpha(1f);
            }
            else
            {
                m_UnderFingerSprite.SetAlpha((1f - m_UnderFingerTimer) * c_UnderFingerShowingDurationReverse);
            }
        }

        m_UseTimer += dt;
        if (m_UseTimer >= ItemDatas.SpecialEffect)
        {
            UseEquipment(position);
            OnUseEquipment();
            InGame.Layout.Inventory.SelectItem(null);
        }
    }

    /// <summary>
    /// Use equipment.
    /// </summary>
    /// <param name="target">Target position if for one button use only.</param>
    public override bool UseEquipment(Vector3 target)
    {
        base.UseEquipment(target);
        Stop();
        return m_UseTimer >= ItemDatas.SpecialEffect;
    }

    /// <summary>
    /// End equipment behaviour.
    /// </summary>
    public override void OnUseEquipment()
    {
		base.OnUseEquipment();
		Stop();
		m_UseTimer = 0f;
	}

    /// <summary>
    /// End equipment behaviour.
    /// </summary>
    public override void OnDeselectEquipment()
    {
        base.OnDeselectEquipment();
        Stop();
    }

    /// <summary>
    /// Release item.
    /// </summary>
    public override void Release()
    {
        base.Release();
        Stop();
        m_UseTimer = 0;
    }

    #endregion

    #region enabling

    #endregion

    /// <summary>
    /// Gets timer click frame base.
    /// </summary>
    public override int TimerFrameBase
    {
        get { return Mathf.CeilToInt(ItemDatas.SpecialEffect); }
    }

    /// <summary>
    /// Current frame index for the current timer frame.
    /// </summary>
    public override int CurrentTimerFrame
    {
        get { return Mathf.CeilToInt(ItemDatas.SpecialEffect - m_UseTimer); }
    }

    /// <summary>
    /// Input is always valid, slide on first touch.
    /// </summary>
    /// <returns>True if the first input touch must directly call UseEquipment.</returns>
    public override bool WasInputSlideValid()
    {
        return true;
    }

    /// <summary>
    /// Gets animation.
    /// </summary>
    public override string ToolTipAnimationName
    {
        get { return "FingerItemSlide"; }
    }

    #region privates

    /// <summary>
    /// Stops equipment behaviour.
    /// </summary>
    private void Stop()
    {
        for (int i = 0; i < m_Lasers.Length; i++)
        {
            m_Lasers[i].StopLaser();
        }
        m_ElectricBow.SetActive(false);
        m_UnderFingerAnimator.Stop();
    }

    /// <summary>
    /// Update laser datas.
    /// </summary>
    private static void ComputeLaserDatas(LaserBow laser, Vector3 endPos)
    {
        Vector2 vecStart = (Vector2)endPos.SubstractXY(c_StartPosition);
        laser.StartPos = c_StartPosition;
        laser.Length = vecStart.magnitude;
        laser.Direction = vecStart.normalized;
    }

    /// <summary>
    /// Const start pos of the two lasers.
    /// </summary>
    private static readonly Vector3 c_StartPosition = new Vector3(1024f, 0, 12);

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
