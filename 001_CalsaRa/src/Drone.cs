/*
 * A drone ally that spawns at a fixed point, x 1024 on the final z plane, and keeps the position
 * it was sent to as its target. It then runs from LandingDroneState. Its repair budget comes from
 * the equipped item's SpecialEffect. Each Repair call fixes the map square under the drone, marks
 * that square Empty, makes the current position the new target and uses up one repair. The three
 * sparks and the body are built as a chain of compound parts. They are hidden on spawn, and
 * StartAnimationsSpark shows the sparks and plays them together with a sound.
 */
using UnityEngine;
using JalbeVio;

public sealed class Drone : Ally
{
    #region CONST

    /// <summary>
    /// All four compound parts (body and three sparks) share this one local offset.
    /// </summary>
    static readonly Vector3 c_CoreLocalPosition = new Vector3(0, 0, -1 / 54f);

    /// <summary>
    /// One full turn in radians, used as the most the heading may turn per second in
    /// ComputeNewForward.
    /// </summary>
    const float c_AngleMax = 2 * Mathf.PI;

    const string c_BodySpriteName = "DroneBody";
    const string c_Spark01SpriteName = "DroneSpark01";
    const string c_Spark02SpriteName = "DroneSpark02";
    const string c_Spark03SpriteName = "DroneSpark03";

    #endregion

    #region Variables Declaration

    /// <summary>
    /// Starts as the spawn request, becomes the drone's position after each Repair, and goes back
    /// to m_SpawnPosition through ResetTargetPosition.
    /// </summary>
    Vector3 m_InitialTarget;

    /// <summary>
    /// Remaining repairs, loaded on Spawn and lowered by one on each Repair call.
    /// </summary>
    short m_RepairCount;

    Vector3 m_SpawnPosition;

    tk2dBaseSprite m_Spark01;
    tk2dBaseSprite m_Spark02;
    tk2dBaseSprite m_Spark03;

    tk2dSpriteAnimator m_Spark01Animator;
    tk2dSpriteAnimator m_Spark02Animator;
    tk2dSpriteAnimator m_Spark03Animator;

    tk2dBaseSprite m_DroneBody;

    #endregion

    #region XKBehaviour
    
    protected override void Awake()
    {
        base.Awake();

        //Take into account the Drone is not influenced by the laser.
        //Could be interesting to have lasers penalities.
        CreateSteerArrival(false);

        // Cached here because Spawn always teleports the drone to this point, whatever position it
        // is given.
        m_SpawnPosition = new Vector3(1024, 0, m_FinalPosZ);
    }

    protected override void Update()
    {
        base.Update();

        // Spins the body sprite 250 degrees per second about z, about 0.7 of a turn each second,
        // in the negative direction.
        m_DroneBody.transform.Rotate(new Vector3(0, 0, 1), -250 * Time.deltaTime);
    }

    #endregion

    #region DynamicEntity

    /// <summary>
    /// The position passed in is not where the drone appears; it becomes the target, and the drone
    /// is moved to m_SpawnPosition after base.Spawn.
    /// </summary>
    public override bool Spawn(ref Vector3 position)
    {
        var result = base.Spawn(ref position);

        transform.position = m_SpawnPosition;
        m_InitialTarget = position;
        m_RepairCount = m_AllyGroup.Equip.ItemDatas.SpecialEffect;

        // All parts start hidden; ShowSparks and StartAnimationsSpark turn the sparks back on, and
        // nothing in this class re-enables the body.
        m_Spark01.gameObject.SetActive(false);
        m_Spark02.gameObject.SetActive(false);
        m_Spark03.gameObject.SetActive(false);
        m_DroneBody.gameObject.SetActive(false);

        // The state machine starts last, after the target and repair count it may read have been
        // set.
        m_AIFSM.InitializeFSM<LandingDroneState>();

        return result;
    }

    protected override void ComputeNewForward()
    {
        // Turns the current up vector toward Velocity by at most 2π·deltaTime radians, about 0.105
        // rad (6°) at 60 frames per second. A magnitude step of 0 keeps its length unchanged.
        var axis = Vector3.RotateTowards(
            transform.up,
            Velocity,
            c_AngleMax * Time.deltaTime,
            0);

        // Keeps the drone facing world forward and sets its up axis to the turned heading, so it
        // rotates only in the xy plane.
        transform.rotation = Quaternion.LookRotation(Vector3.forward, axis);
    }

    #endregion

    #region AI

    public override AI.ESpriteType SpriteType
    {
        get { return AI.ESpriteType.EnemiesCount; }
    }

    #endregion

    #region BodyBase

    /// <summary>
    /// Each CompoundBodyPart wraps the one before it: base, body, spark 1, spark 2, spark 3. The
    /// outermost part is returned, and the sprite fields are filled along the way.
    /// </summary>
    protected override CompoundBase CreateCompounds()
    {
        // Body part
        tk2dBaseSprite sprite;
        tk2dSpriteAnimator animator, meshAnimator;
        CompoundBase.RetrieveSprites(transform, c_BodySpriteName, out m_DroneBody, out animator, out sprite, out meshAnimator);
        var bodyCompound = new CompoundBodyPart(base.CreateCompounds(), this,
            m_DroneBody, animator, c_CoreLocalPosition, sprite, meshAnimator);

        // Drone Spark01 part
        CompoundBase.RetrieveSprites(transform, c_Spark01SpriteName, out m_Spark01, out m_Spark01Animator, out sprite, out meshAnimator);
        var droneSpark01Compound = new CompoundBodyPart(bodyCompound, this,
            m_Spark01, m_Spark01Animator, c_CoreLocalPosition, sprite, meshAnimator);

        // Drone Spark02 part
        CompoundBase.RetrieveSprites(transform, c_Spark02SpriteName, out m_Spark02, out m_Spark02Animator, out sprite, out meshAnimator);
        var droneSpark02Compound = new CompoundBodyPart(droneSpark01Compound, this,
            m_Spark02, m_Spark02Animator, c_CoreLocalPosition, sprite, meshAnimator);

        // Drone Spark03 part
        CompoundBase.RetrieveSprites(transform, c_Spark03SpriteName, out m_Spark03, out m_Spark03Animator, out sprite, out meshAnimator);
        return new CompoundBodyPart(droneSpark02Compound, this,
            m_Spark03, m_Spark03Animator, c_CoreLocalPosition, sprite, meshAnimator);
    }

    #endregion

    #region Public

    public Vector3 TargetInitial
    {
        get { return m_InitialTarget; }
    }

    public override float BaseMaxSpeed
    {
        get { return 200; }
    }

    public override float InternalMass
    {
        get { return 0.1f; }
    }

    public short QuantityRepair
    {
        get { return m_RepairCount; }
    }

    public override float BaseHeight
    {
        get { return 2; }
    }

    public tk2dBaseSprite Spark01
    {
        get { return m_Spark01; }
    }

    public tk2dBaseSprite Spark02
    {
        get { return m_Spark02; }
    }

    public tk2dBaseSprite Spark03
    {
        get { return m_Spark03; }
    }

    public tk2dBaseSprite DroneBody
    {
        get { return m_DroneBody; }
    }

    public void ResetTargetPosition()
    {
        m_InitialTarget = m_SpawnPosition;
    }

    /// <summary>
    /// Only the first spark's animator is checked, since StartAnimationsSpark starts all three
    /// together.
    /// </summary>
    public bool SparkIsPlaying()
    {
        return m_Spark01Animator.Playing;
    }

    public void StartAnimationsSpark()
    {
        ShowSparks(true);
        m_Spark01Animator.Play();
        m_Spark02Animator.Play();
        m_Spark03Animator.Play();

        GameManager.Instance.SoundConfig.PlaySound(SoundConfig.EItemSound.Drone);
    }

    public void ShowSparks(bool b)
    {
        m_Spark01.gameObject.SetActive(b);
        m_Spark02.gameObject.SetActive(b);
        m_Spark03.gameObject.SetActive(b);
    }

    /// <summary>
    /// Repare the target.
    /// </summary>
    public void Repair()
    {
        // Repairs at the drone's own position, not at m_InitialTarget, then retargets to that spot
        // and frees its grid square.
        var map = DynamicEntity.InGame.MapInGame;
        var position = Position;

        map.Repair(position);
        m_InitialTarget = position;
        map.SetState(position, Map.EGridSquareState.Empty, false);

        m_RepairCount--;
    }

    #endregion
}
