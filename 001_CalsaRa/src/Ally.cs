/*
 * Base for allied units. It adds a blinker on Awake and reads its life and radius from the
 * equipment data of its IAllyGroup. On release it notifies InGame and hands itself back to that
 * group. Each instance gets a slightly different depth from a shared static counter.
 */
using JalbeVio;

public abstract class Ally : AI, IAttackableAlly
{
	#region Enum

	[System.FlagsAttribute]
	public enum EAllyBools : short
	{
		None	        = 0x00,

		ParentCount     = 0x800,

		Count,
	}

	#endregion //Enum

	#region Fields

	#region Static

	public const float c_ZOrderInterval = 1.0f / 27;

	/// <summary>
	/// Grows by 1/27 on every Awake, and nothing in this class resets it, so depths keep rising
	/// across instances.
	/// </summary>
	private static float			s_CurrentZOrderInterval = 0;

	#endregion //Static

	protected IAllyGroup			m_AllyGroup				= null;


	#endregion //Fields

	#region Abstract Methods	
	#endregion //Abstract Methods

	#region Unity API

	protected Ally() : base() {}

	public override void			PrepareReleaseEntity()
	{
		base.PrepareReleaseEntity();

		InGame.OnAllyReleased(this);
	}

	public override void			ReleaseEntity()
	{
		base.ReleaseEntity();

		if (m_AllyGroup != null)
		{
			m_AllyGroup.ReleaseItem(this);
		}
	}

	protected override void			Awake() 
	{
		base.Awake();

		this.AddBlinker();
	}

	/// <summary>
	/// Spawn reads this value, so m_AllyGroup must be assigned before the ally spawns.
	/// </summary>
	protected override short		HealthMax				{ get { return m_AllyGroup.Equip.ItemDatas.Life; } }
	#endregion //Unity API

	/// <summary>
	/// Example with the default PosZ of 19: the first ally to wake gets about 19.037 and the second
	/// about 19.074. Twenty-seven allies together span 1.0.
	/// </summary>
	protected override void ComputeFinalPosZ()
	{
		s_CurrentZOrderInterval += c_ZOrderInterval;
		m_FinalPosZ = this.PosZ + s_CurrentZOrderInterval;
	}

	public float			InteressantRadius	{ get { return m_AllyGroup.Equip.ItemDatas.Radius; } }
	public float			RespiteTime         { get; set; }
	public bool			    IsFree              { get; set; }
    public IAllyGroup       AllyGroup           { get { return m_AllyGroup; } set { m_AllyGroup = value; } }

    UnityEngine.Vector3 IAttackableAlly.Position { get { return this.Position; } }
	#region Methods
	#endregion //Methods
}
