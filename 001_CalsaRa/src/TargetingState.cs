/*
 * Turret targeting loop. Enter shows the barrel, puts the turret at its spawn point and squares
 * the equipped item's radius for squared-distance queries. Each Update keeps a living target, or
 * else asks the in-game state for the most interesting enemy within that radius. It then turns the
 * barrel toward the target's hitable centre. After a 0.2-second wait it fires, but only if the
 * barrel faces the target closely enough; otherwise it drops the target and searches again on the
 * next frame.
 */
using System;
using UnityEngine;
using ITowerOfBabel.IG;
using JalbeVio;

public sealed class TargetingState : AIState
{
    private const float c_FireTimer				= 0.2f;
    private const float c_RotationSpeed			= 20.0f;
    private const float c_MaxRotationRad		= 0.005f;
	private const float c_MinDotToFire			= 0.5f;
	
	private static InGameState s_InGameState;
    
    private Enemy	m_TargetEnemy;
    private float	m_FireTime;
    private float	m_SqrRadius;
    
    public TargetingState()
    {
		if (TargetingState.s_InGameState == null)
		{
			// The in-game state is looked up on the first construction and shared by all
			// instances.
			TargetingState.s_InGameState = MonoBehaviourPersistantSingleton<GameManager>.Instance.GetState<InGameState>();
		}
    }

	public override void Enter()
	{
		base.Enter();

        Turret t = (Turret)m_Owner;
        m_Owner.PlayAnimation("TurretBase");
        t.TurretBarrelSprite.gameObject.SetActive(true);
        m_Owner.transform.position = m_Owner.SpawnPoint;
        m_SqrRadius = t.AllyGroup.Equip.ItemDatas.Radius;
        // Example: a radius of 5 becomes 25.
        m_SqrRadius *= m_SqrRadius;
        m_FireTime = c_FireTimer;
        m_TargetEnemy = null;
	}

	public override void Update()
	{
		base.Update();

        if (!HasTarget())
        {
            m_TargetEnemy = s_InGameState.GetMostInteressantEnemy(m_Owner.transform.position,
                                                                                m_SqrRadius);
        }

        if (HasTarget())
        {
            Turret t = (Turret)(m_Owner);

            //
            // Rotate turret barrels
            Vector2 dirToTarget = (Vector2)(JalbeVio.Matht.SubstractXY(m_TargetEnemy.HitableCenter, m_Owner.transform.position));
            dirToTarget.Normalize();
            
            t.TurretBarrelSprite.transform.RotateTowards(Quaternion.LookRotation(Vector3.forward, dirToTarget),
                                          TargetingState.c_MaxRotationRad / Time.deltaTime);

            //
            // Wait then fire
            if (m_FireTime > 0.0f)
            {
                m_FireTime -= Time.deltaTime;
            }

            if (m_FireTime <= 0.0f)
            {
                // The target is cleared before the facing test, so a badly aimed barrel searches
                // again while the expired timer keeps the test running every frame.
                m_TargetEnemy = null;
				float dot = Vector2.Dot(dirToTarget, t.TurretBarrelSprite.transform.up);

                // Both vectors are unit length, so a dot below 0.5 means the barrel is more than
                // 60° off the target.
                if (dot < TargetingState.c_MinDotToFire)
				{
					return;
				}

				AskForNewState<FireState>();
            }
        }
	}

    private bool HasTarget()
    {
        // A dead enemy counts as no target, which triggers a new search.
        return m_TargetEnemy != null && m_TargetEnemy.IsAlive();
    }
}
