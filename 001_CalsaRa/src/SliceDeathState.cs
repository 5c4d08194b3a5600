/*
 * Enemy death by slicing. Enter condemns the enemy, keeps it moving along its current velocity,
 * and splits it into two sprites parented to it. It also hides the enemy's own renderers and plays
 * a pooled slice effect at the cut. Update runs a 0.6-second timer: in the first 0.1 s the halves
 * slide apart along the cut, and in the last 0.3 s the colour alpha fades out. Max speed decays in
 * step with the timer, and the entity is released when the timer runs out. Leave restores speed
 * and steering and releases the halves and the effect.
 */
using UnityEngine;
using JalbeVio;
using JalbeVio.Steering;

public sealed class SliceDeathState : AIState
{
    private const float c_TranslateDuration         =   0.1f;
    private const float c_FadeDuration              =   0.3f;
    private const float c_WaitDuration              =   0.5f;
    private const float c_Duration                  =   0.6f;
    
    /// <summary>
    /// Precomputed reciprocals of 0.6, 0.5 and 0.3, so the code multiplies instead of dividing.
    /// </summary>
    private const float c_DurationReverse           =   1.6666666f;
    private const float c_WaitDurationReverse       =   2.0f;
    private const float c_StartRotating             =   0.55f;
    private const float c_FadeDurationReverse       =   3.3333333f;
    
    private const float c_SliceSpeed                =   400.0f;
    private const float c_SliceRotateSpeed          =   400.0f;
    private const float c_SliceOpposeSpeed          =   400.0f;
		
	private static FactoryBase<AnimatedSprite>	s_FXFactory;
    
    private float           m_Timer;
    private float           m_EnterSpeed;
    private ManualSprite    m_Slice1;
    private ManualSprite    m_Slice2;
	private AnimatedSprite	m_SpriteFX;
    private Vector3         m_SliceDirection;
    
    public SliceDeathState() { }

	public override void Enter()
	{
		base.Enter();

		// The effect factory is fetched on first entry and shared by every instance.
		if (SliceDeathState.s_FXFactory == null)
		{
			s_FXFactory = MonoBehaviourPersistantSingleton<GameManager>.Instance.FXFact.GetFactoryOfType<AnimatedSprite>();
		}

        Enemy ai = (Enemy)m_Owner;
        m_Timer             = c_Duration;
        // The speed on entry is the starting value for the speed decay in Update.
        m_EnterSpeed        = ai.Speed;

        //
        // Init pilot
        ai.IsCondemned              = true;
        ai.SteerDirection.Active    = true;
        ai.SteerDirection.Direction = ai.Velocity.normalized;

        //
        // Clear Fx
        ai.SpriteColor  = AI.c_ColorBase;
        ai.StopAnimation();

        //
        // Slice sub entities
        Vector3 slicerPosition;
        ai.Slice(out m_Slice1, out m_Slice2, out slicerPosition, out m_SliceDirection);
        // Without both halves there is nothing to animate, so the entity is released at once.
        if (m_Slice1 == null || m_Slice2 == null)
        {
            //
            // Corrupted state, no animation will be played, drop the entity
            EndSlice(ai);
            return;
        }

        ai.PrepareReleaseEntity();

		//
		// Deactivate parent renderer
        Transform aiTr = ai.transform;
		// Only the halves stay visible; EndSlice turns these renderers back on.
		JalbeVio.XKScene.ActivateRendererRecursively(aiTr, false);

		//
		// Plug on us
        m_Slice1.transform.parent = aiTr;
        m_Slice2.transform.parent = aiTr;

		//
		// Play slice fx
		m_SpriteFX = s_FXFactory.GetElement();
		if (m_SpriteFX != null)
		{
			slicerPosition.z = 16.0f;

			Transform	fxtr = m_SpriteFX.transform;
			fxtr.parent = aiTr;
			fxtr.localPosition = slicerPosition;
			fxtr.localRotation = Quaternion.LookRotation(Vector3.forward, m_SliceDirection);

			tk2dSpriteAnimator	fxanimator = m_SpriteFX.SpriteAnimator;
			fxanimator.Play("Slice");
			// The effect returns itself to the pool when its clip ends, which can happen before
			// Leave.
			fxanimator.AnimationCompleted = OnFXAnimationCompleted;
		}
	}

	public override void Update()
	{
		base.Update();
		
		float	dt = Time.deltaTime;
		Enemy	ai = (Enemy)m_Owner;

        m_Timer -= dt;
        if (m_Timer < 0.0f)
        {
            EndSlice(ai);
            return;
        }

        Transform t1 = m_Slice1.transform,
                  t2 = m_Slice2.transform;

        // The timer is above 0.5 only during the first 0.1 s, the only time the halves move apart
        // at 400 units per second.
        if (m_Timer > c_WaitDuration)
        {
            Vector3 dir = m_SliceDirection * c_SliceSpeed * dt;
            t1.Translate(dir);
            t2.Translate(-dir);
        }
        else if (m_Timer < c_FadeDuration)
        {
            //
            // Fade out
            Color col = m_Owner.ComputedColor;
            // Example: a timer of 0.15 gives alpha 0.15 × 3.33 = 0.5.
            col.a = m_Timer * c_FadeDurationReverse;
            m_Owner.ComputedColor = col;
        }

        // Example: at a timer of 0.3, max speed is half the entry speed; it reaches about zero at
        // the end.
        ai.MaxSpeed = m_EnterSpeed * m_Timer * c_DurationReverse;
	}

	public override void Leave()
	{
		base.Leave();

        Enemy ai = (Enemy)m_Owner;
        ai.MaxSpeed = m_Owner.BaseMaxSpeed;
        ai.SteerDirection.Active = false;
        ai.ReleaseSlice();
		
		ReleaseSpriteFX();
	}
	
	private void OnFXAnimationCompleted(tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip)
	{
		ReleaseSpriteFX();
	}
	
	/// <summary>
	/// The field is set to null after release, so the clip callback and Leave never release it
	/// twice.
	/// </summary>
	private void ReleaseSpriteFX()
	{
		if (m_SpriteFX != null)
		{
			m_SpriteFX.SpriteAnimator.Stop();
			s_FXFactory.ReleaseElement(m_SpriteFX);
			m_SpriteFX = null;
		}
	}
	
    /// <summary>
    /// Releases the entity and turns the renderers hidden in Enter back on.
    /// </summary>
    private static void EndSlice(Enemy e)
    {
        e.ReleaseEntity();
        XKScene.ActivateRendererRecursively(e.transform, true);
    }
}
