/*
 * Shared behaviour for pooled enemies: spawning from a factory while facing the screen middle,
 * stepping along curve paths supplied by a swarm, taking laser damage and status effects, eating
 * the map and being sliced in two. Each OnUpdate runs in a fixed order. UpdateDamages asks the
 * game for this frame's laser and cross hits, turns them into damage, and then into modifier
 * requests through ApplyLaserEffects. Next the modifier component updates, the path step and
 * attack cooldown advance, and ResetAtEachFrame clears the hit lists, keeping the crosses as last
 * frame's. Per-type numbers come from the static stats and laser sensibility managers, which must
 * be set before Awake and Start run.
 */
using UnityEngine;
using ITowerOfBabel.IG.AI;
using JalbeVio;

public abstract class Enemy : AI, IHitable, ICompoundableEnemy
{
	#region static

	//*****************************************************************************
	private const float c_SpeedToBurn = 3f;

	/// <summary>
	/// Depth step between enemies. It stays 0 until SetZInterval runs.
	/// </summary>
	private static float s_ZOrderInterval = 0;
	/// <summary>
	/// Running total handed out by ComputeFinalPosZ. Each call adds one step, so every enemy that
	/// computes its depth gets a larger offset than the one before it, until SetZInterval resets
	/// the total.
	/// </summary>
	private static float s_CurrentZOrderInterval;
	protected static FactoryBase<ManualSprite> s_SliceFact;
	/// <summary>
	/// Set by the EnemyStatsManager constructor through EnemyStats. Awake reads it at once, so the
	/// manager has to be built before any enemy wakes.
	/// </summary>
	protected static EnemyStatsManager s_EnemyStatsManager;
	private static LaserSensibilityManager s_LaserSensibilityManager;

	/// <summary>
	/// Takes a T from its pool and spawns it at pos with no swarm. Returns false when the pool
	/// gives nothing or the spawn is refused.
	/// </summary>
	protected static bool SpawnChrysalisAt<T>(Vector3 pos) where T : Enemy, IChrysalis
	{
		FactoryBase<T> enemyFact = GameManager.Instance.AIFact.GetFactoryOfType<T>();
		T chrysalis = enemyFact.GetElement();
		if (chrysalis != null)
		{
			chrysalis.InitializeSpawnable(null);
			// Spawn takes the position by ref, so the caller's pos is passed as a copy.
			Vector3 spawnPos = pos;
			if (chrysalis.Spawn(ref spawnPos))
			{
				return true;
			}
			else
			{
				// A refused spawn hands the element straight back to its pool.
				chrysalis.ReleaseEntity();
			}
		}

		return false;
	}
	
	public static FactoryBase<ManualSprite> SliceFactory { get { return s_SliceFact; } }

	public static EnemyStatsManager EnemyStats { set { s_EnemyStatsManager = value; } }

	public static float ZInterval { get { return s_ZOrderInterval; } }

	/// <summary>
	/// Example: enemyMax 50 gives a step of 0.02. The pooled enemies then get depths of PosZ +
	/// 0.02, PosZ + 0.04 and so on, in visiting order. enemyMax 0 makes the float division yield
	/// infinity.
	/// </summary>
	public static void SetZInterval(int enemyMax)
	{
		s_ZOrderInterval = 1f / enemyMax;
		s_CurrentZOrderInterval = 0;
		// Visits every enemy type from Hornet up to EnemiesCount, in enum order.
		for (ESpriteType enemyType = ESpriteType.Hornet; enemyType < ESpriteType.EnemiesCount; ++enemyType)
		{
			ComputeFactoryFinalPosZ(enemyType);
		}
	}
	
	private static void ComputeFactoryFinalPosZ(ESpriteType spriteType)
	{
		// Types without a case here are only logged, and their pooled enemies keep their old
		// depth.
		switch (spriteType)
		{
			case ESpriteType.Hornet: ComputeFactoryFinalPosZ<Hornet>(); break;
			case ESpriteType.SimpleHornet: ComputeFactoryFinalPosZ<SimpleHornet>(); break;
			case ESpriteType.SpawnableEnemiesCount: ComputeFactoryFinalPosZ<HornetEgg>(); break;
			case ESpriteType.HornetMother: ComputeFactoryFinalPosZ<HornetMother>(); break;
			case ESpriteType.HornetMotherChrysalis: ComputeFactoryFinalPosZ<HornetMotherChrysalis>(); break;
			case ESpriteType.Cricket : ComputeFactoryFinalPosZ<Cricket>(); break;
			case ESpriteType.FishStick : ComputeFactoryFinalPosZ<FishStick>(); break;
			case ESpriteType.Rot : ComputeFactoryFinalPosZ<Rot>(); break;
			default:
				XKLog.Log("Error", string.Format("Enemy :: ComputeFactoryFinalPosZ -> {0} is not implemented yet", spriteType.ToString()));
				break;
		}
	}

	private static void ComputeFactoryFinalPosZ<T>() where T : Enemy
	{
		// Only elements that are free in the pool at this moment are processed.
		T[] enemies = GameManager.Instance.AIFact.GetFactoryOfType<T>().FreeElements;
		for (int i = 0; i < enemies.Length; ++i)
		{
			enemies[i].ComputeFinalPosZ();
		}
	}

	//*****************************************************************************
	#endregion

	#region enums

	//*****************************************************************************
	[System.Flags]
	public enum EEnemyBools
	{
		/// <summary>
		/// The flags start at bit 11 and are stored in the inherited m_BoolsMask through IsBool and
		/// SetBool.
		/// </summary>
		None			 = 0,
		ParentCount		 = 1 << 11,
		IsEating		 = 1 << 12,
		CanAttack		 = 1 << 13,
		IsPoisoned		 = 1 << 14,
		IsOnTheGround	 = 1 << 15,
		IsBeingCaught    = 1 << 16,
		Count			 = (1 << 16) + 1,
	}

	/// <summary>
	/// Result of UpdateMeal: a dish is still in progress, a dish ended but the meal goes on, or the
	/// whole meal is done.
	/// </summary>
	public enum EMealState : byte
	{
		DishNotFinishedYet	= 0b_00,
		MealNotFinishedYet	= 0b_01,
		MealFinished		= 0b_10,
	}
	
	//*****************************************************************************
	#endregion
	
	// Protected
	
	//*****************************************************************************
	protected abstract object SpawnSoundRef { get; }
	
	#region Overrided

	//*****************************************************************************
    protected override CompoundRoot CreateCompoundRoot(
        tk2dBaseSprite sprite,
        tk2dSpriteAnimator spriteAnimator,
        tk2dBaseSprite shadow,
        tk2dSpriteAnimator shadowAnimator)
    {
        return new CompoundRootEnemy(this,
                                     m_Sprite,
                                     spriteAnimator,
                                     shadow,
                                     shadowAnimator);
    }

	//*****************************************************************************
	public override void InitializeSpawnable(ISwarm swarm)
	{
		base.InitializeSpawnable(swarm);

		m_RelatedSwarm = swarm;
	}

	//*****************************************************************************
	public override bool Spawn(ref Vector3 position)
	{
		// The rest of the setup runs whether or not the base spawn succeeded; the base result is
		// only passed back.
		bool success = base.Spawn(ref position);

		if (m_RelatedSwarm != null)
		{
			// Copies the swarm's eat target but swaps in this enemy's own depth.
			m_OldTargetEat = m_RelatedSwarm.TargetSwarmToEat;
			m_OldTargetEat.z = m_FinalPosZ;
		}

		transform.position = position;
		// Points the sprite's up axis toward the screen middle.
		Vector3 oriented = Constants.SCREEN_MIDDLE - position;
		oriented = oriented.NormalizedSafe();
		
		// A unit vector has a squared length near 1, so this skips rotation when the offset could
		// not be normalized, as when the spawn point is the screen middle itself.
		if (oriented.sqrMagnitude > 0.5f)
		{
			transform.rotation = Quaternion.LookRotation(Vector3.forward, oriented);
		}

		// Restarts at the first path point. A new path is only requested for enemies that can
		// move.
		m_FlagPath = 0;
		if (m_CanMove)
		{
			ComputeCurrentPath();
		}

		m_AIFSM.InitializeFSM<LeavingVortexState>();
		
		DynamicEntity.InGame.OnEnemyPrepared(this);

		GameManager.Instance.SoundConfig.PlayEnemySound(SpawnSoundRef);

		return success;
	}

	//*****************************************************************************
	public override void Die(bool explosion)
	{
		// m_SCSlicer is only non-null between ApplyLaserEffects and ResetAtEachFrame within one
		// OnUpdate. A death in that window plays the slice death; any other death goes through the
		// base.
		if (m_SCSlicer != null)
		{
			m_AIFSM.ChangeState<SliceDeathState>();
		}
		else
		{
			base.Die(explosion);
		}
	}

	//*****************************************************************************
	public override void PrepareReleaseEntity()
	{
		base.PrepareReleaseEntity();

		DynamicEntity.InGame.OnEnemyReleased(this);
	}

    //*****************************************************************************
    public override void ReleaseEntity()
	{
		// The swarm is told which path the enemy held before that path is cleared below.
		base.ReleaseEntity();

		if (m_RelatedSwarm != null)
		{
			m_RelatedSwarm.OnEnemyDie(m_CurrentPath);
		}

		m_RelatedSwarm = null;
		m_IncrementTime = 0f;
		m_CurrentDish = 0;
		m_SCSlicer = null;
		m_GrapnelCross = null;
		m_CurrentPath = null;

		m_PreviousCrossAttackers = null;

		// Writes the flags directly, so the CanAttack cooldown timer and the eating callbacks are
		// not triggered.
		SetBool(EEnemyBools.CanAttack, true);
		SetBool(EEnemyBools.IsEating, false);

		// Gives the attacked ally back, no longer reserved or blinking.
		if (TargetAlly != null)
		{
			TargetAlly.IsFree = true;
			TargetAlly.IsBlinking = false;
			TargetAlly = null;
		}
	}

	//*****************************************************************************
	protected override void Awake()
	{
	    base.Awake();

        CreateSteerArrival(false);
        CreateSteerDirection(false);
        CreateSteerObstacle(false);
        CreateSteerWander(false);

		AddBlinker();

		// Per-type stats are read here, so s_EnemyStatsManager must already be assigned.
		m_Armor = s_EnemyStatsManager.GetArmorOf(SpriteType);
		m_Weight = s_EnemyStatsManager.GetWeightOf(SpriteType);
		// Example: weight 4 gives 0.25; weight 0 gives infinity.
		m_WeightReverse = 1f / m_Weight;
	}

	//*****************************************************************************
	protected override void Start()
	{
		base.Start();

		// Shared caches are filled by the first enemy to start and then reused by all the others.
		if (s_SliceFact == null)
		{
			s_SliceFact = GameManager.Instance.FXFact.GetFactoryOfType<ManualSprite>();
		}
        if (s_LaserSensibilityManager == null)
        {
            s_LaserSensibilityManager = GameManager.Instance.LaserSensibilityMan;
        }
	}

	//*****************************************************************************
	protected override bool CheckUpdate()
	{
		// A condemned enemy keeps updating even when it is no longer alive.
		return base.CheckUpdate() && (IsCondemned || IsAlive());
	}

	//*****************************************************************************
	protected override void OnUpdate()
	{
		base.OnUpdate();

        // Damages come first, because they fill the attacker lists that the later steps read.
        UpdateDamages();

        m_ModifiersComp.Update();
		
		UpdateFlagPath();

		UpdateAgressiveness();
		
		// Must stay last: it clears this frame's hits and keeps the crosses for the new-cross
		// check next frame.
		ResetAtEachFrame();
    }

	//*****************************************************************************
	protected override void OnLateUpdate()
	{
		base.OnLateUpdate();
		// Last frame's position. ApplyLaserEffects uses it to measure this enemy's own motion when
		// it builds the slice line.
		m_PreviousPosition = transform.position;
	}

	//*****************************************************************************
	protected override void ComputeFinalPosZ()
	{
		// Example: with a step of 0.02, the third enemy to call this gets PosZ + 0.06.
		s_CurrentZOrderInterval += s_ZOrderInterval;
		m_FinalPosZ = PosZ + s_CurrentZOrderInterval;
	}

	#endregion

	//*****************************************************************************
	protected virtual void ApplyLaserEffects()
	{
		// Turns this frame's crosses and lasers into modifier requests. Each kind of effect is
		// scaled by this enemy's sensibility to that laser type.
		float deltaTime = Time.deltaTime;
		float timeStrength = deltaTime;
		if (m_CrossAttackers != null)
		{
			for (int i = 0; i < m_CrossAttackers.Length; ++i)
			{
				SouthernCross southernCross = m_CrossAttackers[i];
				Laser firstLaser = southernCross.FirstLaser;
				Laser secondLaser = southernCross.SecondLaser;

				// Crosses whose lasers still have a generator are ignored here.
				if (firstLaser.LaserGenerator != null || secondLaser.LaserGenerator != null)
				{
					continue;
				}

				// A cross counts as new when it was not in last frame's list, so a slice can only
				// start on the first frame of contact.
				bool newCross = true;
				if (m_PreviousCrossAttackers != null)
				{
					for (int j = 0; j < m_PreviousCrossAttackers.Length; ++j)
					{
						if (m_PreviousCrossAttackers[j] == southernCross)
						{
							newCross = false;
							break;
						}
					}
				}

				if (newCross && southernCross.CheckChirurgicalModifierApplicable(m_PreviousPosition))
				{
					m_SCSlicer = southernCross;
					// The slice line is built in local space. It ends at the cross's current
					// position and starts at its previous position, shifted by how far this enemy
					// moved since last frame, so the enemy's own motion is taken out.
					m_SliceLineEnd = transform.InverseTransformPoint(southernCross.CurrentPos);
					m_SliceLineStart = transform.InverseTransformPoint(transform.position + southernCross.PreviousPos - m_PreviousPosition);
					m_ModifiersComp.RequireModifier<SliceModifier>(timeStrength);
				}

				//Grapnel
				if (firstLaser.LaserType == Laser.ELaserType.LaserGrapnel && !IsBool(EEnemyBools.IsBeingCaught))
				{
					// Example: deltaTime 0.02, strength 5, sensibility 1, and power coefficients 1
					// and 0.5 give 0.05.
					timeStrength = deltaTime * firstLaser.LaserDatas.SpecialEffectStrength * GetSensibilityTo(Laser.ELaserType.LaserGrapnel) * firstLaser.PowerCoef * secondLaser.PowerCoef;
					if (timeStrength > 0 && LaserGrapnel.IsInteressant(this, southernCross.transform.position))
					{
						m_GrapnelCross = southernCross;
						m_ModifiersComp.RequireModifier<GrapnelModifier>(timeStrength);
					}

					// With exactly two lasers hitting, the single-laser effects below are skipped
					// for this frame.
					if (m_LaserAttackers.Length == 2)
					{
						return;
					}
				}
			}
		}
		
		if (m_LaserAttackers != null)
		{
			for (int i = 0; i < m_LaserAttackers.Length; ++i)
			{
				Laser laser = m_LaserAttackers[i].Laser;
				switch (laser.LaserType)
				{
					case Laser.ELaserType.LaserIce:
						timeStrength = deltaTime * laser.LaserDatas.SpecialEffectStrength * GetSensibilityTo(Laser.ELaserType.LaserIce);
						if (timeStrength > 0.001f)
						{
							m_ModifiersComp.RequireModifier<FrozenModifier>(timeStrength);
						}
						break;
					case Laser.ELaserType.LaserFire:
						// Fire and Repel pass timeStrength as it stands: deltaTime, unless an
						// earlier grapnel or ice computation in this call replaced it.
						m_ModifiersComp.RequireModifier<BurntModifier>(timeStrength);
						break;
					case Laser.ELaserType.LaserRepel:
						// A repel only sets the direction when none is set yet, so the first
						// repelling laser's direction is kept.
						if (SteerDirection.Direction == Vector3.zero)
						{
							SteerDirection.Direction = laser.RealDirection;
						}
						m_ModifiersComp.RequireModifier<RepelModifier>(timeStrength);
						break;
					case Laser.ELaserType.LaserElectric:
						// Electrification is requested with a strength of 0.
						m_ModifiersComp.RequireModifier<ElectrifiedModifier>(0);
						break;
				}

				// Stops applying effects once an effect has killed a non-condemned enemy.
				if (IsCondemned == false && IsAlive() == false)
				{
					return;
				}
			}
		}
	}

	//*****************************************************************************
	protected virtual bool Slice(Vector2 p1,
								 Vector2 p2,
								 out ManualSprite slice1,
								 out ManualSprite slice2,
								 out bool slice1IsAtLeft,
								 out Vector3 sliceCenter)
	{
		Vector3 centerSum;
		int pointCount;
		bool sliced = m_Compound.Slice(p1, p2, out slice1, out slice2, out slice1IsAtLeft, out centerSum, out pointCount);
		if (sliced)
		{
			// The slice center is the mean of the points that the compound reports.
			sliceCenter = centerSum / pointCount;
		}
		else
		{
			sliceCenter = Vector3.zero;
		}

		return sliced;
	}

	//*****************************************************************************
	protected virtual void OnBeganEating()
	{
	}

	//*****************************************************************************
	protected virtual void OnEndEating()
	{
	}

	//*****************************************************************************
	private void ResetAtEachFrame()
	{
		// Cleared every frame, so these lists only hold what CheckIsHit found during the current
		// update.
		m_LaserAttackers = null;
		m_PreviousCrossAttackers = m_CrossAttackers;
		m_CrossAttackers = null;
		m_SCSlicer = null;
	}
	
	//*****************************************************************************
	private void UpdateDamages()
	{
		if (IsCondemned == false)
		{
			// Fills both attacker lists for this frame. The damage step and the effect step both
			// read them.
			DynamicEntity.InGame.CheckIsHit(this, out m_LaserAttackers, out m_CrossAttackers);

			float currentDamages = CheckDamages();
			if (currentDamages > 0)
			{
				TakeDamages(currentDamages);
			}
			else if (WasTakingDamages)
			{
				IsBlinking = false;
				WasTakingDamages = false;
			}
		

			// A kill by this frame's damage skips the laser effects.
			if (IsAlive() == false)
			{
				return;
			}

			ApplyLaserEffects();
		}
	}

	//*****************************************************************************
	private void UpdateFlagPath()
	{
		// Paths only advance for enemies that can move, are alive and are not condemned.
		if ( m_CanMove == false || IsCondemned || IsAlive() == false)
		{
			return;
		}
			

		m_IncrementTime += Time.deltaTime;
		// The step time comes from the MaxSpeed setter, so faster enemies move to the next path
		// point sooner.
		if (m_IncrementTime > m_TimeOutIncrement)
		{
			m_IncrementTime = 0f;
			// At the end of the path, ComputeCurrentPath gets a new curve and resets the index to
			// 0 before that point is read.
			if (++m_FlagPath == m_CurrentPath.Length)
			{
				ComputeCurrentPath();
			}

			m_TargetPath = m_CurrentPath[m_FlagPath];
		}
	}

	//*****************************************************************************
	private void UpdateAgressiveness()
	{
		// The cooldown only counts while CanAttack is false. Its starting time comes from the
		// CanAttack setter.
		if (IsBool(EEnemyBools.CanAttack) == false)
		{
			m_AttackTime -= Time.deltaTime;
			if (m_AttackTime <= 0)
			{
				SetBool(EEnemyBools.CanAttack, true);
			}
		}
	}

    //*****************************************************************************
    private float CheckDamages()
	{
		// Example: one laser with 10 damage and sensibility 1.5 over deltaTime 0.02 gives 0.3. A
		// cross coefficient sum of 2 raises it to 0.6, and armor 5 removes 0.1, leaving 0.5.
		// Seeker damage is added only where it exceeds the armor.
		float currentDamages = 0;
        float deltaTime = Time.deltaTime;

        if ( m_LaserAttackers != null && m_LaserAttackers.Length > 0 )
        {
			for (int i = 0; i < m_LaserAttackers.Length; ++i)
			{
				Laser laser = m_LaserAttackers[i].Laser; 
				currentDamages += laser.Damages * GetSensibilityTo(laser.LaserType);
			}
        }
        currentDamages *= deltaTime;
        
        if (m_CrossAttackers != null && m_CrossAttackers.Length > 0)
        {
	        float damagesCoef = 0;
	        for (int i = 0; i < m_CrossAttackers.Length; ++i)
	        {
		        damagesCoef += m_CrossAttackers[i].DamagesCoef;
	        }

	        // The cross coefficients scale only the laser part, and only when their sum is
	        // positive.
	        if (damagesCoef > 0)
	        {
		        currentDamages *= damagesCoef;
	        }
        }
        
        // Armor is taken off per second, and the laser result never drops below 0.
        currentDamages -= m_Armor * deltaTime;
        if (currentDamages < 0)
        {
	        currentDamages = 0;
        }

        // Seeker hits are not scaled by deltaTime, and armor is taken off them once.
        float damages = DynamicEntity.InGame.CheckTargetSeekerHit(this) - m_Armor;
        if (damages > 0)
        {
	        currentDamages += damages;
        }

        return currentDamages;
    }

    //*****************************************************************************
    public void ResetEatState()
	{
		m_CurrentDish = 0;
	}

	//*****************************************************************************
	public bool Eat()
	{
		// Eats the map at this enemy's position, using its per-second damage scaled to this frame.
		return DynamicEntity.InGame.MapInGame.Eat(Position, Damages * Time.deltaTime);
	}

	//*****************************************************************************
	public void ProcessCatch()
	{
		m_ModifiersComp.ResetModifier<GrapnelModifier>();
		m_AIFSM.ChangeState<CaughtState>();
	}

	//*****************************************************************************
	public void OnEndGrapnel()
	{
		if (IsCondemned == false)
		{
			m_ModifiersComp.ResetModifier<GrapnelModifier>();
			m_GrapnelCross = null;
		}
	}

	//*****************************************************************************
	public EMealState UpdateMeal()
	{
		// Each true from Eat counts as one dish. With DishCount 3, the third one returns
		// MealFinished and resets the count. With DishCount 0, the first dish finishes the meal.
		if (Eat())
		{
			if (++m_CurrentDish  >= m_DishCount)
			{
				ResetEatState();
				return EMealState.MealFinished;
			}

			return EMealState.MealNotFinishedYet;
		}

		return EMealState.DishNotFinishedYet;
	}

	//*****************************************************************************
	public void ComputeCurrentPath()
	{
		// Asks the swarm for the next curve, passing the old path and this type's path scale.
		// m_RelatedSwarm is used without a null check.
		float pathScale = s_EnemyStatsManager.GetPathScaleOf(SpriteType);
		m_CurrentPath = m_RelatedSwarm.GetNextCurve(transform, m_CurrentPath, pathScale);
		m_FlagPath = 0;
	}

	//*****************************************************************************
	public void Slice(out ManualSprite slice1,
					  out ManualSprite slice2,
					  out Vector3 sliceCenter,
					  out Vector3 sliceDirection)
	{
        // Tries the recorded laser line first. If that line misses the hit circle, or the compound
        // will not split along it, a line through the sprite's bounds center with the same
        // direction is used instead.
        Vector2 p1;
        Vector2 p2;
		Vector2 unitDir;
        bool slice1IsAtLeft;
        if (SliceIntersect(out p1, out p2, out unitDir, out sliceDirection))
        {
	        if (Slice(p1,
		        p2,
		        out slice1,
		        out slice2,
		        out slice1IsAtLeft,
		        out sliceCenter))
	        {
		        return;
	        }

	        // Releases twice after a failed slice of the laser line, before the fallback attempt.
	        ReleaseSlice();
	        ReleaseSlice();
        }

        //arbitrary
        Vector2 center = m_Sprite.GetBounds().center;
        // unitDir here is the far-scaled, non-normalized direction from SliceIntersect.
        p1 = center - unitDir;
        p2 = center + unitDir;

        Slice(p1,
	        p2,
	        out slice1,
	        out slice2,
	        out slice1IsAtLeft,
	        out sliceCenter);
    }

	//*****************************************************************************
	public bool SliceIntersect(out Vector2 p1, out Vector2 p2, out Vector2 notNormalizedDir, out Vector3 normalizedDir)
	{
		// Extends the recorded line both ways around its end point, scaling its direction
		// component-wise by VECTOR2_FAR.
		notNormalizedDir = m_SliceLineEnd - m_SliceLineStart;
		notNormalizedDir.Scale(Constants.VECTOR2_FAR);

		p1 = m_SliceLineEnd - notNormalizedDir;
		p2 = m_SliceLineEnd + notNormalizedDir;
		
		normalizedDir = notNormalizedDir.NormalizedSafe();
		// The hit circle uses half the hitable radius: radius 20 gives 10.
		return JalbeVio.Matht.CircleSegmentIntersect(HitableCenter, HitableRadius * c_SliceHitRadiusFactor, p1, p2);
	}

	//*****************************************************************************
	public virtual void ReleaseSlice()
	{
		m_Compound.ReleaseSlice();
	}

	//*****************************************************************************
	#region Getters/Setters

	public Vector3 BurnLocalPos { get {
		Vector3 localPos = s_EnemyStatsManager.GetBurnLocalPos(SpriteType);
		// Example: a final depth of 3.02 gives a local z of 12.98.
		localPos.z = 16f - m_FinalPosZ;
		return localPos;
	} }
	//*****************************************************************************
	public Vector3 BurnScale { get { return s_EnemyStatsManager.GetBurnScale(SpriteType); } }

	//*****************************************************************************
	public Vector3 GrapnelScale { get { return s_EnemyStatsManager.GetGrapnelScale(SpriteType); } }

	//*****************************************************************************
	public SouthernCross SCSlicer { get { return m_SCSlicer; } }

	//*****************************************************************************
	public SouthernCross GrapnelCross { get { return m_GrapnelCross; } }

	//*****************************************************************************
	public Vector3 TargetPath { get { return m_TargetPath; } }

	//*****************************************************************************
	public float HungryDuration { get { return s_EnemyStatsManager.GetDurationHungryOf(SpriteType); } }

	//*****************************************************************************
	public bool IsEating
	{
		get { return IsBool(EEnemyBools.IsEating); }
		set
		{
			// Setting the same value does nothing, and no callback fires.
			if (IsBool(EEnemyBools.IsEating) == value)
			{
				return;
			}
			SetBool(EEnemyBools.IsEating, value);

			// The flag always changes, but the begin and end callbacks are skipped while condemned
			// or frozen.
			if (!IsBoolOr(EAIBools.IsCondemned | EAIBools.IsFrozen))
			{
				if (IsBool(EEnemyBools.IsEating))
				{
					OnBeganEating();
				}
				else
				{
					OnEndEating();
				}
			}
		}
	}

	//*****************************************************************************
	public bool IsBeingCaught { get { return IsBool(EEnemyBools.IsBeingCaught); } set { SetBool(EEnemyBools.IsBeingCaught, value); } }

	//*****************************************************************************
	public ISwarm RelatedSwarm { get { return m_RelatedSwarm; } }

	//*****************************************************************************
	public Vector3 OldTargetEat { get { return m_OldTargetEat; } set { m_OldTargetEat = value; } }

	//*****************************************************************************
	public IAttackableAlly TargetAlly { get { return m_TargetAlly; } set { m_TargetAlly = value; } }

	//*****************************************************************************
	public float Damages { get { return s_EnemyStatsManager.GetDamagesOf(SpriteType); } }

	//*****************************************************************************
	public float FieldOfViewRadius { get { return s_EnemyStatsManager.GetFieldOfViewOf(SpriteType); } }

	//*****************************************************************************
	public float WeightReverse { get { return m_WeightReverse; } }

	//*****************************************************************************
	public bool CanAttack
	{
		get { return IsBool(EEnemyBools.CanAttack); }
		set
		{
			// Only a real change counts. Turning attacks off restarts the cooldown from
			// AttackTimer.
			if (IsBool(EEnemyBools.CanAttack) == value)
			{
				return;
			}

			SetBool(EEnemyBools.CanAttack, value);

			if (value == false)
			{
				m_AttackTime = AttackTimer;
			}
		}
	}

	//*****************************************************************************
	public virtual float AttackTimer { get { return 5f; } } 

	//*****************************************************************************
	public Vector3 TargetLure { get { return m_TargetLure; } set { m_TargetLure = value; } }

	//*****************************************************************************
	public bool IsPoisoned { get { return IsBool(EEnemyBools.IsPoisoned); } set { SetBool(EEnemyBools.IsPoisoned, value); } }

	//*****************************************************************************
	public int DishCount { get { return m_DishCount; } set { m_DishCount = value; } }

	#region Overrided

	//*****************************************************************************
	public override float MaxSpeed
	{
		get
		{
			return base.MaxSpeed;
		}
		set
		{
			m_MaxSpeed = value;
			// Example: speed 10 gives about 25.4 s per path step, and speed 100 about 0.42 s.
			// Speed 0 makes Mathf.Pow return infinity, so the path never advances.
			m_TimeOutIncrement = 1530f * Mathf.Pow(value, -1.78f);
		}
	}

	//*****************************************************************************
	public override float BaseMaxSpeed { get { return s_EnemyStatsManager.GetBaseMaxSpeedOf(SpriteType); } }

	//*****************************************************************************
	public override float HitableRadius { get { return s_EnemyStatsManager.GetHitableRadiusOf(SpriteType); } }

	//*****************************************************************************
	public override float InternalMass { get { return s_EnemyStatsManager.GetInternalMassOf(SpriteType); } }

	//*****************************************************************************
	public override float ExplosionScaleFactor
	{
		// Equals 1 for the loaded type with the highest power factor. Example: power 3 against a
		// maximum of 6 gives 0.5.
		get { return PowerFactor/(float)s_EnemyStatsManager.PowerFactorMax; }
	}

	//*****************************************************************************
	#endregion

	//*****************************************************************************
	public Vector2 SliceLineStart { get { return m_SliceLineStart; } }
	//*****************************************************************************
	public Vector2 SliceLineEnd { get { return m_SliceLineEnd; } }

	//*****************************************************************************
	public short PowerFactor { get { return s_EnemyStatsManager.GetPowerFactorOf(SpriteType); } }

    //*****************************************************************************
    public float GetSensibilityTo(Laser.ELaserType laserType)
    {
        return s_LaserSensibilityManager.GetLaserSensibilityFor(SpriteType, laserType);
    }

    public bool IsOnTheGround { get { return IsBool(EEnemyBools.IsOnTheGround); } set { SetBool(EEnemyBools.IsOnTheGround, value); } }
	//*****************************************************************************
	protected override short HealthMax { get { return s_EnemyStatsManager.GetHealthMaxOf(SpriteType); } }

	#endregion
	
	//*****************************************************************************
	// Private
	
	//*****************************************************************************
	private bool IsBool(EEnemyBools value)
	{
		// True only when every bit of value is set, so None always reads as true.
		return (m_BoolsMask & (int)value) == (int)value;
	}

	//*****************************************************************************
	private void SetBool(EEnemyBools refEnum, bool value)
	{
		if (value)
		{
			m_BoolsMask |= (int)refEnum;
		}
		else
		{
			m_BoolsMask &= ~(int)refEnum;
		}
	}

	//*****************************************************************************
	// Attributes
	private int m_DishCount;
	/// <summary>
	/// Number of dishes eaten in the current meal. UpdateMeal and ResetEatState set it back to 0.
	/// </summary>
	private int m_CurrentDish;
    private Vector3 m_TargetPath;
    /// <summary>
    /// Index into m_CurrentPath of the point now being targeted.
    /// </summary>
    private int m_FlagPath;
    private Vector3[] m_CurrentPath;
    /// <summary>
    /// Seconds spent on each path point, derived from MaxSpeed.
    /// </summary>
    private float m_TimeOutIncrement;
    private ISwarm m_RelatedSwarm; // Not really pretty state
    private Vector3 m_OldTargetEat;
    private IAttackableAlly m_TargetAlly;
	private float m_AttackTime;
    private Vector3 m_TargetLure;
	/// <summary>
	/// Crosses that hit during the previous frame, used to tell new crosses apart.
	/// </summary>
	private SouthernCross[] m_PreviousCrossAttackers;

	private float m_Armor;
	/// <summary>
	/// Time spent on the current path point. It starts at 1 and is reset to 0 on release.
	/// </summary>
	private float m_IncrementTime = 1f;

	private SouthernCross m_GrapnelCross;

	// Slice
	private const float c_SliceHitRadiusFactor = 0.5f;
	protected SouthernCross m_SCSlicer;
	/// <summary>
	/// Slice line end points in this enemy's local space, written when a new cross can slice.
	/// </summary>
	private Vector2 m_SliceLineStart;
	private Vector2 m_SliceLineEnd;

	private Vector3 m_PreviousPosition;
	private float m_Weight;
	private float m_WeightReverse;
}
