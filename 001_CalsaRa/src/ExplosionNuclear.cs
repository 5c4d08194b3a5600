/*
 * Drives the nuclear blast. StartAnimation reads the current nuclear missile level, resets sprite
 * scale, alpha and distortion, turns the grab camera on and starts a camera shake. Each Update
 * grows and fades the sprite and the distortion overlay over a two-second lifetime. When that
 * lifetime runs out, SelfRelease turns the grab camera off, resets the distortion and returns the
 * object to its pool. The static shake counter is shared by all instances: the first shaker saves
 * the camera's original position and only the last one restores it.
 */
using System.Collections;
using UnityEngine;
using JalbeVio;
using Random = UnityEngine.Random;

public sealed class ExplosionNuclear : Explosion
{
	private const float c_MaxSize = 2.0f;
	private const float c_LifeTime = 2.0f;
	private const float c_GrowSpeed = 1.0f;
	private const float c_DecreaseValue = 0.5f;
	private const float c_ShakeForceMax = 2.0f;
	private const float c_StopShakeTime = 0.5f;
	private const float c_ShakeDecreaseValue = 1.0f;
	private const float c_DistortionAmplitudeDecrease = 0.5f;
	private const float c_DistortionGrowSpeed = 10.0f;
	private const float c_DistortionMaxScale = 3.0f;
	private const float c_DistortionMinScale = 3.0f;
	private const float c_DistortionLevelStepScale = 1f;
	private const string c_DistortionSpriteName = "Distortion";
	private const float c_DistortionMaxCoef = 128.0f;

	private Transform m_DistortionTrs;
    private Material m_DistorsionMat;
    
    private float m_DistortionCoef;
	private float m_DistorsionMaxScale;
	private float m_DistorsionMinScale;

    private float m_CurrentShakeForce;
    private float m_CurrentTime;

    /// <summary>
    /// Read once per StartAnimation and used as a multiplier for growth, shake force and the
    /// distortion range, so a level change mid-blast has no effect.
    /// </summary>
    private byte m_CurrentNuclearMissileLevel;

    private bool m_IsShaking;
    /// <summary>
    /// Static so overlapping blasts share one saved camera position and one count of active shakes.
    /// </summary>
    private static int s_ShakeCount;
    private static Vector3 s_CameraOriginalPos;

    public override void StartAnimation(bool selfRelease, string clipName, float scale = 1.0f)
    {
        base.StartAnimation(selfRelease, clipName, scale);

        GameManager gameMgr = MonoBehaviourPersistantSingleton<GameManager>.Instance;

	    m_CurrentNuclearMissileLevel = gameMgr.Equipments.GetWeapon(Weapon.EWeaponType.NuclearMissile).Datas.CurrentLevel;

		gameMgr.SoundConfig.PlaySound(SoundConfig.EWeaponSound.Nuclear);
        Scale = scale;
        DistortionScale = 0;
        Alpha = 1;
        // A coefficient of 1 reactivates the distortion object if an earlier blast had hidden it,
        // and sends the full 128 bump amount to the material.
        DistortionCoef = 1;

        m_CurrentTime = c_LifeTime;

        // The distortion range shifts up one unit per level above 1: level 1 gives min 3 and max
        // 6, level 3 gives min 5 and max 8.
        m_DistorsionMinScale = c_DistortionMinScale + (m_CurrentNuclearMissileLevel - 1) * c_DistortionLevelStepScale;
		m_DistorsionMaxScale = m_DistorsionMinScale + c_DistortionMaxScale;

        gameMgr.ActivateCamera(GameManager.ECamera.Grab, true);

        Vector3 pos = m_DistortionTrs.position;
        pos.z = 23;
        m_DistortionTrs.position = pos;

		//Effects
        StopAllCoroutines();
        StartCoroutine(ShakeScreen());
    }
	
    protected override void Awake()
    {
        base.Awake();

        m_DistortionTrs = Finder.FindTransformC(transform, c_DistortionSpriteName);
        if (((Component) m_DistortionTrs).IsValid(c_DistortionSpriteName))
        {
            m_DistorsionMat = m_DistortionTrs.GetComponent<Renderer>().material;
            m_DistorsionMat.IsValid("Distortion.Material");
        }
    }

    protected override void Update()
    {
        float deltaTime = Time.deltaTime;

        base.Update();

        m_CurrentTime -= deltaTime;
        if (m_CurrentTime > 0)
        {
            // Scale grows by the missile level per second, so level 2 adds 2 each second. Alpha
            // drops 0.5 per second, reaching 0 from 1 over the 2-second lifetime.
            Scale += deltaTime * c_GrowSpeed * m_CurrentNuclearMissileLevel;
            Alpha -= deltaTime * c_DecreaseValue;

            if (((Component) m_DistortionTrs).gameObject.activeSelf)
            {
                DistortionScale += deltaTime * c_DistortionGrowSpeed;

                // Below the level's minimum the scale is clamped up before the coefficient is
                // derived. Once the coefficient falls under 0.001, the setter hides the distortion
                // object, and this branch is skipped for the rest of the lifetime.
                float ds = DistortionScale;
                if (ds < m_DistorsionMinScale)
                {
                    ds = m_DistorsionMinScale;
                }

                DistortionCoef = Matht.LinearInterpolation(ds, m_DistorsionMaxScale, m_DistorsionMinScale);
            }
        }
        else
            SelfRelease();
    }

    protected override void SelfRelease()
    {
        base.SelfRelease();

        MonoBehaviourPersistantSingleton<GameManager>.Instance.ActivateCamera(GameManager.ECamera.Grab, false);
        enabled = false;

        DistortionCoef = 1.0f;

        MonoBehaviourPersistantSingleton<GameManager>.Instance.ExplosionFact.GetFactoryOfType<ExplosionNuclear>().ReleaseElement(this);
        }

    private float Scale { get { return m_Sprite.scale.x; } set { m_Sprite.scale = new Vector3(value, value, value); } }
    private float Alpha{ get { return m_Sprite.color.a; } set { m_Sprite.color = new Color(m_Sprite.color.r, m_Sprite.color.g, m_Sprite.color.b, value); } }
    private float DistortionScale { get { return m_DistortionTrs.localScale.x; } set { m_DistortionTrs.localScale = new Vector3(value, value, value); } }

    private float DistortionCoef
	{
		get
		{
			return m_DistortionCoef;
		}
		set
		{
		    // Values under 0.001 snap to zero and hide the distortion object; any larger value
		    // shows it again. The material receives value × 128, so a coefficient of 0.5 gives a
		    // bump amount of 64.
		    if (value < 0.001f)
		    {
		        value = 0f;
                ((Component)m_DistortionTrs).gameObject.SetActive(false);
            }
            else if(!((Component)m_DistortionTrs).gameObject.activeSelf)
            {
                ((Component)m_DistortionTrs).gameObject.SetActive(true);
            }

		    m_DistortionCoef = value;

            m_DistorsionMat.SetFloat("_BumpAmt", value*c_DistortionMaxCoef);
		}
	}

    private IEnumerator ShakeScreen()
    {
        Transform camTr = Camera.main.transform;
        if (!m_IsShaking)
        {
            // Only the first concurrent shaker records the position, so a second blast never saves
            // an already-jittered camera position.
            if (s_ShakeCount == 0)
            {
                s_CameraOriginalPos = camTr.position;
            }
            s_ShakeCount++;
            m_IsShaking = true;
        }
        Vector3 randomPos = s_CameraOriginalPos;
		
		// Force starts at 2 × level and falls by level per second, clamped at 0. At level 2 it
		// starts at 4 and falls 2 per second.
		m_CurrentShakeForce = c_ShakeForceMax * m_CurrentNuclearMissileLevel;
		// Runs while more than 0.5 s of life remains, about 1.5 s in total, so at level 2 the
		// force ends near 1.
		while (m_CurrentTime > c_StopShakeTime)
        {
            // Only x and y are randomized; z keeps the saved original value.
            randomPos.x = Random.Range(-m_CurrentShakeForce,m_CurrentShakeForce);
            randomPos.y = Random.Range(-m_CurrentShakeForce,m_CurrentShakeForce);

            camTr.position = randomPos;

			m_CurrentShakeForce -= c_ShakeDecreaseValue * Time.deltaTime * m_CurrentNuclearMissileLevel;
			if (m_CurrentShakeForce < 0)
			{
				m_CurrentShakeForce = 0;
			}
            yield return null;
        }

        m_IsShaking = false;
        // The camera goes back to its saved position only when no other blast is still shaking.
        s_ShakeCount--;
        if (s_ShakeCount == 0)
        {
            camTr.position = s_CameraOriginalPos;
        }
    }
}
