/*
 * Plays the repulsive gas cloud. StartAnimation fetches the gas weapon once, plays its sound, adds
 * a random rotation and resets scale and alpha. It then derives peak scale and growth speed from
 * the weapon radius, starts a looping grow-then-fade cycle and registers the object with InGame as
 * a releasable. Update counts elapsed time and self-releases after 10 seconds, which restores full
 * scale and opacity and disables the component. Release then returns the object to its pool and
 * unregisters it; subclasses override Release to use their own pool.
 */
using System.Collections;
using UnityEngine;

public class ExplosionRepulsive : Explosion, IReleasable
{
    protected const float c_DurationRepulsiveTotal = 10f;
	protected const float c_Speed = 15f;
    protected float m_Speed;
	protected const float c_FallSpeed = 0.002f;
	protected const float c_Rise = 0.002f;

	protected float m_MaxScale;
	private const float c_Scale = 0.05f;

	protected const float c_Half = 0.5f;

	/// <summary>
	/// Seconds since StartAnimation, reset there; subclasses read it to time their effects.
	/// </summary>
	protected float m_TimeRepulsiveIncrement;
	protected const float c_DurationQuartRepulsive = 3.5f;
	protected const float c_DurationFinishRepulsive = 3f;
    protected const float c_StopRepulsive = 8f;

	private Vector3 m_PositionTarget;
	private Vector3 m_InitialPosition;

    private Weapon m_Weapon;

    public override void StartAnimation(bool selfRelease, string clipName, float scale = 1.0f)
    {
        base.StartAnimation(selfRelease, clipName, scale);

        GameManager gm = JalbeVio.MonoBehaviourPersistantSingleton<GameManager>.Instance;
        // Cached on the first use and kept across pool reuse, so Radius and Damages always read
        // this same weapon.
        if (m_Weapon == null)
        {
            m_Weapon = gm.Equipments.GetWeapon(Weapon.EWeaponType.RepulsiveGaz);
        }

        gm.SoundConfig.PlaySound(SoundConfig.EWeaponSound.Gas);

        // Rotate adds to the current rotation, so each reuse from the pool turns the sprite
        // further.
        m_Sprite.transform.Rotate(0,0, Random.Range(0.0f, 50.0f)); // shuffle initial rotation
       	m_TimeRepulsiveIncrement = 0;
        m_Sprite.scale = new Vector3(c_Scale, c_Scale, c_Scale);
        m_Sprite.color = new Color(1f, 1f, 1f, 0.4f);
        StartCoroutine(ScaleSprite(m_Sprite));
        // A radius of 110 gives a peak scale of 1 and an initial growth speed of 22.
        m_MaxScale = (Radius / 110f);
        m_Speed = (Radius / 5f);
		// Paired with OnReleasableReleased in Release; both calls must stay matched.
		InGame.OnReleasablePrepared(this);

    }

    protected override void Update()
    {
        base.Update();

        m_TimeRepulsiveIncrement += Time.deltaTime;
        if (m_TimeRepulsiveIncrement > c_DurationRepulsiveTotal)
        {
            SelfRelease();
        }
    }

    protected override void SelfRelease()
    {
        base.SelfRelease();
        enabled = false;
        m_Sprite.color = new Color(1f, 1f, 1f, 1f);
        m_Sprite.scale = new Vector3(1f, 1f, 1f);

		Release();
    }

	public virtual void Release()
	{
		JalbeVio.MonoBehaviourPersistantSingleton<GameManager>.Instance.ExplosionFact.GetFactoryOfType<ExplosionRepulsive>().ReleaseElement(this);
		InGame.OnReleasableReleased(this);
	}

    private IEnumerator ScaleSprite(tk2dBaseSprite sprite)
    {
       while (true)
       {
           // Alternates the two phases for as long as the coroutine runs, about 10 seconds per
           // cycle (7 growing, 3 fading).
           yield return StartCoroutine(ScaleUp(sprite));
           yield return StartCoroutine( ScaleFinish(sprite));
       }
    }

    private IEnumerator ScaleUp(tk2dBaseSprite sprite)
    {
        float t = 0;
        bool rise = true;
        float currentSpeedScale = 0;
        
        // Each cycle restarts from 0.6 alpha, undoing the previous fade.
        m_Sprite.color = new Color(1f, 1f, 1f, 0.6f);
        while (t < c_DurationQuartRepulsive)
        {
            // The position is recomputed each frame from InitialPosition and PositionTarget with a
            // fraction of 15 × deltaTime, about 0.25 at 60 fps, so it depends on frame time rather
            // than on t.
            transform.position = Vector3.Lerp(m_InitialPosition, m_PositionTarget, c_Speed * Time.deltaTime);
            // t advances at half speed, so reaching 3.5 takes 7 seconds.
            t += Time.deltaTime * c_Half;

            if (rise)
            {
                // m_Speed shrinks by 0.002 every rising frame and is reset only in StartAnimation.
                // At 60 fps with radius 110, the sixth frame gives 21.99 × 0.05 ≈ 1.1, which
                // reaches the peak of 1 and ends the rise.
                m_Speed -= c_FallSpeed;
                currentSpeedScale = m_Speed * t;

                if (currentSpeedScale >= m_MaxScale)
                {
                    rise = false;
                    currentSpeedScale = m_MaxScale;
                }
            }
            else
                currentSpeedScale += c_Rise;

            sprite.scale = new Vector3(currentSpeedScale, currentSpeedScale, currentSpeedScale);

            yield return null;
        }
    }

    private IEnumerator ScaleFinish(tk2dBaseSprite sprite)
    {
        float alpha = 0.6f;
        float t = 0f;

        while (t < c_DurationFinishRepulsive)
        {
            t += Time.deltaTime;
            // Both changes are proportional to elapsed t, so fading and swelling speed up over the
            // 3 seconds, starting from alpha 0.6.
            alpha -= 0.004f * t;
            sprite.scale += new Vector3(0.01f * t, 0.01f * t, 0.01f * t);
            m_Sprite.color = new Color(1f, 1f, 1f, alpha);
            yield return null;
        }
    }

    protected short Radius
    {
        get { return m_Weapon.ItemDatas.Radius; }
    }

    /// <summary>
    /// Computed in int, which holds the square of any short without overflow.
    /// </summary>
    protected int SqrRadius
    {
        get {
            int radius = Radius;
            return radius*radius;
        }
    }

    public Vector3 PositionTarget
    {
        get { return m_PositionTarget; }
        set { m_PositionTarget = value; }
    }

    public Vector3 InitialPosition
    {
        get { return m_InitialPosition; }
        set { m_InitialPosition = value; }
    }

    protected float Damages { get { return m_Weapon.ItemDatas.Damages; } }
}
