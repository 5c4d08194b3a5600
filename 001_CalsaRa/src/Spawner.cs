/*
 * Builds a spawner's enemy swarms from configured swarm data by spending a power budget, then
 * drives their release through a small state machine. The constructor fills the pending swarm list
 * once. After that, each frame's Update runs the FSM through wait, optional opening, spawning,
 * optional closing and closed states. SpawningState calls ComputeSpawn, which releases one element
 * at a time from a randomly chosen pending swarm. Visible subclasses borrow a pooled sprite that
 * scales in and out, and Vortex spins it. VortexFactory creates the sprite and warning-sign pools,
 * and WarningSign fades its corner sprites in, then slides them briefly.
 */
using System;
using JalbeVio;
using UnityEngine;
using ITowerOfBabel.IG.AI;
using System.Collections.Generic;
/// <summary>
/// Constructor order matters: the data is stored before InitializeSpawner reads PowerFactor,
/// SwarmDatas and Position, and the FSM starts in WaitSpawnerState only after the swarms exist.
/// </summary>
public class Spawner : XKObject, IFSMOwner<Spawner>
{
    public enum ESpawnerType : byte
    {
        Invisible,
        Vortex,
        UnderEarth,
        HitableVortex
    }
    /// <summary>
    /// Count is the size of each swarm built from this entry, and 0 means a random size chosen in
    /// AddSpawnable; Min is how many swarms of this entry the first pass tries to add.
    /// </summary>
    public struct SSwarmDatas
    {
        public AI.ESpriteType EnemyType;
        public byte Count;
        public byte Min;
        public void Set(AI.ESpriteType type, byte count, byte min)
        {
            EnemyType = type;
            Count = count;
            Min = min;
        }
    }
    /// <summary>
    /// PowerFactor is the budget for the whole spawner; every enemy added subtracts its type's
    /// power factor from it.
    /// </summary>
    public struct SSpawnerDatas
    {
        public Vector3 Position;
        public float DelayAfterSeq;
        public float DelayBetweenSpawns;
        public short PowerFactor;
        public ESpawnerType SpawnerType;
        public SSwarmDatas[] SwarmDatas;
    }
    /// <summary>
    /// Pending swarms; a swarm is removed once it reports all its elements spawned, so an empty
    /// list means spawning is finished.
    /// </summary>
    private readonly List<ISpawnable> m_Spawnables = new List<ISpawnable>();
    protected readonly SpawnerFSM m_FSM;
    /// <summary>
    /// Random index into m_Spawnables of the swarm currently releasing elements; it is redrawn
    /// after each removal.
    /// </summary>
    private byte m_SpawnableIdx;
    /// <summary>
    /// Countdown to the next spawn attempt; it starts at 0, so the first ComputeSpawn call spawns
    /// at once.
    /// </summary>
    private float m_Timer;
    protected SSpawnerDatas m_SpawnerDatas;
    public float WaitDuration
    {
        get
        {
            return m_SpawnerDatas.DelayAfterSeq;
        }
    }
    protected Spawner(SSpawnerDatas datas, int spawnerIdx)
    {
        m_FSM = new SpawnerFSM(this);
        m_SpawnerDatas = datas;
        InitializeSpawner(spawnerIdx);
        m_FSM.InitializeFSM<WaitSpawnerState>(new BaseState<Spawner>[0]);
    }
    public bool IsVisible()
    {
        return m_SpawnerDatas.SpawnerType != ESpawnerType.Invisible;
    }
    public bool AreAllSpawned()
    {
        return m_Spawnables.Count == 0;
    }
    public override void Update()
    {
        base.Update();
        m_FSM.UpdateFSM();
    }
    /// <summary>
    /// Walks backwards over the swarms still pending and calls Die on each one.
    /// </summary>
    public override void Shutdown()
    {
        base.Shutdown();
        int i = m_Spawnables.Count - 1;
        while (i >= 0)
        {
            m_Spawnables[i].Die();
            i--;
        }
    }
    /// <summary>
    /// Called every frame by SpawningState. When the timer runs out, the chosen swarm spawns one
    /// element at the spawner position. If that swarm is now finished, it is removed, the timer
    /// takes DelayBetweenSpawns and another swarm is drawn. Otherwise the timer takes the swarm's
    /// next element time. Example: a swarm of 3 with element times of 0.2 spawns at about 0, 0.2
    /// and 0.4 s, and the next swarm starts 0.5 s later if DelayBetweenSpawns is 0.5.
    /// </summary>
    public bool ComputeSpawn()
    {
        if (AreAllSpawned())
        {
            return true;
        }
        m_Timer -= Time.deltaTime;
        if (m_Timer <= 0f)
        {
            ISpawnable spawnable = m_Spawnables[(int)m_SpawnableIdx];
            if (spawnable.Spawn(ref m_SpawnerDatas.Position))
            {
                m_Timer = m_SpawnerDatas.DelayBetweenSpawns;
                m_Spawnables.RemoveAt((int)m_SpawnableIdx);
                NextSpawnable();
            }
            else
            {
                m_Timer = spawnable.GetSpawnTime();
            }
        }
        return AreAllSpawned();
    }
    /// <summary>
    /// Spends powerFactor in three passes: guaranteed Min swarms per entry, then random extra
    /// swarms when there is more than one entry, then one capped swarm per entry to absorb what
    /// remains. Afterwards each swarm is initialized and a first swarm is picked.
    /// </summary>
    private void InitializeSpawner(int spawnerIdx)
    {
        AIFactory aiFactory = MonoBehaviourPersistantSingleton<GameManager>.Instance.AIFact;
        int powerFactor = m_SpawnerDatas.PowerFactor;
        for (int i = 0; i < m_SpawnerDatas.SwarmDatas.Length; i++)
        {
            SSwarmDatas swarmDatas = m_SpawnerDatas.SwarmDatas[i];
            int min = swarmDatas.Min;
            int count = swarmDatas.Count;
            // Entries with Min 0 are skipped here and can only appear through the later passes.
            if (min > 0 && powerFactor > 0)
            {
                int added = 0;
                while (added < min && powerFactor > 0)
                {
                    // Rot entries are added one by one, so each Rot becomes its own single-element
                    // swarm.
                    AddSpawnable(swarmDatas.EnemyType, aiFactory, count, swarmDatas.EnemyType == AI.ESpriteType.Rot, ref powerFactor);
                    added++;
                }
            }
        }
        if (m_SpawnerDatas.SwarmDatas.Length > 1)
        {
            // Only entries with a nonzero Count are candidates, which also keeps the divisor at
            // the swarm-count step from being built from a zero Count.
            List<int> list = new List<int>();
            for (int i = 0; i < m_SpawnerDatas.SwarmDatas.Length; i++)
            {
                if (m_SpawnerDatas.SwarmDatas[i].Count != 0)
                {
                    list.Add(i);
                }
            }
            while (list.Count > 0 && powerFactor > 0)
            {
                // Each entry is drawn at most once, in random order, until the list or the budget
                // runs out.
                int index = list[UnityEngine.Random.Range(0, list.Count)];
                list.Remove(index);
                SSwarmDatas randomSwarmDatas = m_SpawnerDatas.SwarmDatas[index];
                int powerFactorOf = MonoBehaviourPersistantSingleton<GameManager>.Instance.EnemyStats.GetPowerFactorOf(randomSwarmDatas.EnemyType);
                // Draws 0 to the number of whole swarms the budget pays for. Example: powerFactor
                // 100, Count 3 and cost 5 give 100 / 15 = 6, so Random.Range(0, 7) yields 0 to 6
                // swarms.
                int swarmCount = UnityEngine.Random.Range(0, powerFactor / (randomSwarmDatas.Count * powerFactorOf) + 1);
                for (int i = 0; i < swarmCount; i++)
                {
                    AddSpawnable(randomSwarmDatas.EnemyType, aiFactory, randomSwarmDatas.Count, randomSwarmDatas.EnemyType == AI.ESpriteType.Rot, ref powerFactor);
                }
            }
        }
        for (int j = 0; j < m_SpawnerDatas.SwarmDatas.Length; j++)
        {
            SSwarmDatas lastSwarmDatas = m_SpawnerDatas.SwarmDatas[j];
            // int.MaxValue asks for as many as possible: the count goes through
            // GetMaxCountFromFactory, and AddSpawnable<T> then cuts it to what the remaining
            // budget pays for.
            AddSpawnable(lastSwarmDatas.EnemyType, aiFactory, int.MaxValue, lastSwarmDatas.EnemyType == AI.ESpriteType.Rot, ref powerFactor);
        }
        // Leftover budget is only logged; no further enemies are added for it.
        if (powerFactor > 0)
        {
            Level currentLevel = MonoBehaviourPersistantSingleton<GameManager>.Instance.CurrentLevel;
            XKLog.Log("Error", "Spawner :: InitializeSpawner -> Power factor leave " + powerFactor + " on Level " + currentLevel.LevelId.ToString() + " Sequence " + currentLevel.CurrentSequenceId + " Spawner " + spawnerIdx);
        }
        int k = 0;
        while (k < m_Spawnables.Count)
        {
            // Each swarm is initialized once here, before any Spawn call.
            m_Spawnables[k].InitializeSpawnable(null);
            k++;
        }
        NextSpawnable();
    }
    /// <summary>
    /// Converts an enemy type into a typed swarm add. A count of 0 becomes Random.Range(1,
    /// currentPF / cost), whose upper bound is exclusive; with currentPF 40 and cost 10 that gives
    /// 1 to 3. Unhandled types are logged and leave the budget unchanged.
    /// </summary>
    private void AddSpawnable(AI.ESpriteType spriteType, AIFactory aiFactory, int count, bool oneByOne, ref int currentPF)
    {
        int powerFactorOf = MonoBehaviourPersistantSingleton<GameManager>.Instance.EnemyStats.GetPowerFactorOf(spriteType);
        if (count == 0)
        {
            count = UnityEngine.Random.Range(1, currentPF / powerFactorOf);
        }
        switch (spriteType)
        {
            case AI.ESpriteType.Hornet:
                AddSpawnable<Hornet>(GetMaxCountFromFactory<Hornet>(aiFactory, count), oneByOne, powerFactorOf, ref currentPF);
                break;
            case AI.ESpriteType.SimpleHornet:
                AddSpawnable<SimpleHornet>(GetMaxCountFromFactory<SimpleHornet>(aiFactory, count), oneByOne, powerFactorOf, ref currentPF);
                break;
            case AI.ESpriteType.Cricket:
                AddSpawnable<Cricket>(GetMaxCountFromFactory<Cricket>(aiFactory, count), oneByOne, powerFactorOf, ref currentPF);
                break;
            case AI.ESpriteType.FishStick:
                AddSpawnable<FishStick>(GetMaxCountFromFactory<FishStick>(aiFactory, count), oneByOne, powerFactorOf, ref currentPF);
                break;
            case AI.ESpriteType.HornetMother:
                AddSpawnable<HornetMother>(GetMaxCountFromFactory<HornetMother>(aiFactory, count), oneByOne, powerFactorOf, ref currentPF);
                break;
            case AI.ESpriteType.Rot:
                AddSpawnable<Rot>(GetMaxCountFromFactory<Rot>(aiFactory, count), oneByOne, powerFactorOf, ref currentPF);
                break;
            default:
                XKLog.Log("Error", "Spawner :: AddSpawnable -> Unhandled spriteType: " + spriteType);
                break;
        }
    }
    /// <summary>
    /// Charges count times the per-enemy cost against currentPF, reducing count to what fits.
    /// Example: count 4, cost 10 and currentPF 25 give cost 40 &gt; 25, so count becomes 2, cost
    /// 20, and currentPF is left at 5. If nothing fits, it returns without adding anything.
    /// </summary>
    private void AddSpawnable<T>(int count, bool oneByOne, int powerFactor, ref int currentPF)
        where T : Enemy
    {
        if (count <= 0)
        {
            return;
        }
        int cost = count * powerFactor;
        if (cost > currentPF)
        {
            count = currentPF / powerFactor;
            if (count <= 0)
            {
                return;
            }
            cost = count * powerFactor;
        }
        currentPF -= cost;
        // oneByOne adds count swarms of one element each; otherwise a single swarm holds all count
        // elements.
        if (oneByOne)
        {
            while (count > 0)
            {
                m_Spawnables.Add(new Swarm<T>(m_SpawnerDatas.Position, 1));
                count--;
            }
        }
        else
        {
            m_Spawnables.Add(new Swarm<T>(m_SpawnerDatas.Position, count));
        }
    }
    /// <summary>
    /// Picks uniformly among the swarms still pending.
    /// </summary>
    private void NextSpawnable()
    {
        m_SpawnableIdx = (byte)UnityEngine.Random.Range(0, m_Spawnables.Count);
    }
    /// <summary>
    /// Asks the pool of T how many of wantedCount it can provide.
    /// </summary>
    private static int GetMaxCountFromFactory<T>(AIFactory aiFactory, int wantedCount)
        where T : Enemy
    {
        FactoryBase<T> factoryOfType = aiFactory.GetFactoryOfType<T>();
        return factoryOfType.GetFreeElementsCount(wantedCount, false);
    }
    public SimpleFSM<Spawner> GetFSM()
    {
        return m_FSM;
    }
}
public sealed class SpawnerFSM : SimpleFSM<Spawner>
{
    public SpawnerFSM(Spawner owner) : base(owner)
    {
    }
}
/// <summary>
/// Final state with no behaviour; none of the states shown here leave it.
/// </summary>
public sealed class ClosedState : SpawnerState
{
}
/// <summary>
/// Entered only from SpawningState when IsVisible() is true; the casts assume the owner is a
/// VisibleSpawner.
/// </summary>
public sealed class ClosingState : SpawnerState
{
    private float m_CurrentScale;
    public override void Enter()
    {
        base.Enter();
        VisibleSpawner visibleSpawner = (VisibleSpawner)m_Owner;
        // Shrinking starts from whatever scale the sprite currently has.
        m_CurrentScale = visibleSpawner.Scale;
        MonoBehaviourPersistantSingleton<GameManager>.Instance.SoundConfig.PlaySound(SoundConfig.EVortexSound.Portal_Close);
    }
    public override void Update()
    {
        base.Update();
        VisibleSpawner visibleSpawner = (VisibleSpawner)m_Owner;
        // Shrinks at 2 units per second, so a full-size sprite closes in about 0.5 s.
        m_CurrentScale -= 2f * Time.deltaTime;
        if (m_CurrentScale < 0f)
        {
            // The scale is clamped to 0 rather than set negative on the final frame.
            visibleSpawner.Scale = 0f;
            AskForNewState<ClosedState>();
        }
        else
        {
            visibleSpawner.Scale = m_CurrentScale;
        }
    }
    public override void Leave()
    {
        base.Leave();
        VisibleSpawner visibleSpawner = (VisibleSpawner)m_Owner;
        // Leaving this state shuts the spawner down, which kills any pending swarms and returns
        // the sprite to its pool.
        visibleSpawner.Shutdown();
    }
}
/// <summary>
/// Takes the sprite from the pool, grows it from 0 to 1 at 2 units per second (about 0.5 s), then
/// waits just over 1 s at full size before spawning begins.
/// </summary>
public sealed class OpeningState : SpawnerState
{
    private float m_TimerWaitBeforeSpawn;
    private const float c_DurationWaitBeforeSpawn = 1f;
    private float m_CurrentScale;
    public override void Enter()
    {
        base.Enter();
        VisibleSpawner visibleSpawner = (VisibleSpawner)m_Owner;
        visibleSpawner.Show();
        m_CurrentScale = 0f;
        visibleSpawner.Scale = 0f;
        m_TimerWaitBeforeSpawn = 0f;
        MonoBehaviourPersistantSingleton<GameManager>.Instance.SoundConfig.PlaySound(SoundConfig.EVortexSound.Portal_Open);
    }
    public override void Update()
    {
        base.Update();
        if (m_CurrentScale < 1f)
        {
            VisibleSpawner visibleSpawner = (VisibleSpawner)m_Owner;
            m_CurrentScale += 2f * Time.deltaTime;
            if (m_CurrentScale > 1f)
            {
                // The scale is clamped so that the next frame takes the waiting branch.
                m_CurrentScale = 1f;
            }
            visibleSpawner.Scale = m_CurrentScale;
        }
        else
        {
            m_TimerWaitBeforeSpawn += Time.deltaTime;
            if (m_TimerWaitBeforeSpawn > 1f)
            {
                AskForNewState<SpawningState>();
            }
        }
    }
}
public abstract class SpawnerState : BaseState<Spawner>
{
}
/// <summary>
/// Keeps calling ComputeSpawn until every swarm is out. It then waits just over 1 s before closing:
/// through ClosingState for visible spawners, or straight to ClosedState otherwise. ComputeSpawn
/// keeps returning true once the list is empty, because the list only shrinks.
/// </summary>
public sealed class SpawningState : SpawnerState
{
    private float m_TimerBeforeCloseSpawn;
    private const float c_DurationBeforeCloseSpawn = 1f;
    public override void Enter()
    {
        base.Enter();
        m_TimerBeforeCloseSpawn = 0f;
    }
    public override void Update()
    {
        base.Update();
        if (m_Owner.ComputeSpawn())
        {
            m_TimerBeforeCloseSpawn += Time.deltaTime;
            if (m_TimerBeforeCloseSpawn > 1f)
            {
                m_TimerBeforeCloseSpawn = 0f;
                if (m_Owner.IsVisible())
                {
                    AskForNewState<ClosingState>();
                }
                else
                {
                    AskForNewState<ClosedState>();
                }
            }
        }
    }
}
/// <summary>
/// Counts down DelayAfterSeq before the spawner becomes active. The strict &lt; 0 test means a
/// delay of 0 still waits one frame.
/// </summary>
public sealed class WaitSpawnerState : SpawnerState
{
    private float m_Timer;
    public override void Enter()
    {
        base.Enter();
        m_Timer = m_Owner.WaitDuration;
    }
    public override void Update()
    {
        base.Update();
        m_Timer -= Time.deltaTime;
        if (m_Timer < 0f)
        {
            if (m_Owner.IsVisible())
            {
                AskForNewState<OpeningState>();
            }
            else
            {
                AskForNewState<SpawningState>();
            }
        }
    }
}
/// <summary>
/// Visible spawner types share one cached InGameState, fetched on the first construction. m_Sprite
/// is set by Show (called from OpeningState.Enter) and is released and cleared in Shutdown.
/// </summary>
public abstract class VisibleSpawner : Spawner
{
    private const float c_TimeToScale = 0.5f;
    public const float c_ScalingSpeed = 2f;
    protected static InGameState s_InGameState;
    protected tk2dSprite m_Sprite;
    protected abstract float PosZ
    {
        get;
    }
    public float Scale
    {
        // Reads only the x component, because the setter always writes a uniform scale.
        get
        {
            return m_Sprite.scale.x;
        }
        set
        {
            m_Sprite.scale = new Vector3(value, value, value);
        }
    }
    protected VisibleSpawner(SSpawnerDatas spawnerDatas, int spawnerIdx) : base(spawnerDatas, spawnerIdx)
    {
        GameManager instance = MonoBehaviourPersistantSingleton<GameManager>.Instance;
        if (s_InGameState == null)
        {
            s_InGameState = instance.GetState<InGameState>();
        }
    }
    /// <summary>
    /// The null check lets a spawner that never showed its sprite, or one shut down twice, skip the
    /// pool release.
    /// </summary>
    public override void Shutdown()
    {
        base.Shutdown();
        if (m_Sprite != null)
        {
            MonoBehaviourPersistantSingleton<GameManager>.Instance.VortexFact.GetFactoryOfType<tk2dSprite>().ReleaseElement(m_Sprite);
            m_Sprite = null;
        }
    }
    /// <summary>
    /// The sprite is parented under the in-game root, with its z replaced by the subclass's PosZ
    /// depth.
    /// </summary>
    public void Show()
    {
        m_Sprite = MonoBehaviourPersistantSingleton<GameManager>.Instance.VortexFact.GetFactoryOfType<tk2dSprite>().GetElement();
        Transform transform = m_Sprite.transform;
        transform.parent = s_InGameState.Root;
        Vector3 position = m_SpawnerDatas.Position;
        position.z = PosZ;
        transform.position = position;
    }
}
/// <summary>
/// Exposes a hit circle of radius 30 around the sprite's position and passes itself to
/// InGameState.CheckIsHit every frame; HitableCenter needs the sprite to have been shown.
/// </summary>
public sealed class HitableVortex : Vortex, IHitable
{
    public Vector3 HitableCenter
    {
        get
        {
            return m_Sprite.transform.position;
        }
    }
    public float HitableRadius
    {
        get
        {
            return 30f;
        }
    }
    public HitableVortex(SSpawnerDatas spawnerDatas, int spawnerIdx) : base(spawnerDatas, spawnerIdx)
    {
    }
    public override void Update()
    {
        base.Update();
        InGameState.LaserHitInfo[] laserHits;
        SouthernCross[] crosses;
        s_InGameState.CheckIsHit(this, out laserHits, out crosses);
    }
}
/// <summary>
/// Draws at depth 22 and spins the sprite at -350 degrees per second around z while it exists.
/// </summary>
public class Vortex : VisibleSpawner
{
    private const float c_RotationSpeed = -350f;
    protected override float PosZ
    {
        get
        {
            return 22f;
        }
    }
    public Vortex(SSpawnerDatas spawnerDatas, int spawnerIdx) : base(spawnerDatas, spawnerIdx)
    {
    }
    public override void Update()
    {
        base.Update();
        if (m_Sprite != null)
        {
            m_Sprite.transform.Rotate(0f, 0f, -350f * Time.deltaTime);
        }
    }
}
/// <summary>
/// Creates two pools, vortex sprites and warning signs, each with size 10, from their prefab paths.
/// </summary>
public sealed class VortexFactory : MultiUniqueFactoryBase
{
    private const int c_MaxVortexesCount = 10;
    private const string c_PathToVortexPrefab = "Prefabs/Gameplay/Vortex";
    private const string c_PathToWarningSignPrefab = "Prefabs/Interface/InGame/VortexWarningSign";
    public VortexFactory(Transform root, bool deviceIsSimulated) : base(root, deviceIsSimulated)
    {
        CreateFactory<tk2dSprite>("Vortexes", c_MaxVortexesCount, c_PathToVortexPrefab);
        CreateFactory<WarningSign>("WarningSigns", c_MaxVortexesCount, c_PathToWarningSignPrefab);
    }
}
/// <summary>
/// On-screen warning made of up to four corner sprites, taken from its children in Awake. Each use
/// starts with InitializeSign, which resets the position, alpha, corner offsets and animation.
/// Update fades the corners in, then slides them for a short time, while the animator plays a pop
/// clip followed by a second clip.
/// </summary>
public sealed class WarningSign : XKBehaviour
{
    private struct SCorner
    {
        public tk2dBaseSprite Sprite;
        public Vector3 InitialPosition;
        public SCorner(tk2dBaseSprite sprite, Vector3 initialPos)
        {
            Sprite = sprite;
            InitialPosition = initialPos;
        }
    }
    private const float c_WarningSignPosZ = 3.5f;
    private const float c_CornerScaleSpeed = 2.8f;
    private const float c_TimeToTranslateCorner = 0.05f;
    private const float c_CornerTranslationAmount = 17f;
    private const float c_CornerTranslationSpeed = 340f;
    /// <summary>
    /// Fixed at four slots; Awake fills one slot per child transform.
    /// </summary>
    private readonly SCorner[] m_Corners = new SCorner[4];
    private tk2dSpriteAnimator m_SpriteAnimator;
    private byte m_CurrentAnimationId;
    private float m_TranslationTimer;
    private static readonly string[] c_AnimationNames = new string[2]
    {
        "Warning_Vortex_Pop",
        "Warning_Vortex"
    };
    /// <summary>
    /// The getter reads only the first corner, because the setter always gives all corners the same
    /// alpha.
    /// </summary>
    private float CornerAlpha
    {
        get
        {
            return m_Corners[0].Sprite.color.a;
        }
        set
        {
            for (int i = 0; i < m_Corners.Length; i++)
            {
                tk2dExtension.SetAlpha(m_Corners[i].Sprite, value);
            }
        }
    }
    protected override void Awake()
    {
        base.Awake();
        m_SpriteAnimator = GetComponent<tk2dSpriteAnimator>();
        // The completion callback is hooked only when a valid animator is present.
        if (UnityEngineExtensions.IsValid(m_SpriteAnimator))
        {
            m_SpriteAnimator.AnimationCompleted = OnAnimationCompleted;
        }
        int childCount = base.transform.childCount;
        if (childCount <= 0)
        {
            return;
        }
        for (int i = 0; i < childCount; i++)
        {
            Transform child = base.transform.GetChild(i);
            m_Corners[i] = new SCorner(child.GetComponent<tk2dBaseSprite>(), child.transform.localPosition);
        }
    }
    protected override void Update()
    {
        base.Update();
        float cornerAlpha = CornerAlpha;
        // Fades in at 2.8 per second (about 0.36 s from 0) and snaps to 1 at 0.999 to avoid a long
        // tail.
        if (cornerAlpha < 0.999f)
        {
            cornerAlpha += 2.8f * Time.deltaTime;
            if (cornerAlpha >= 0.999f)
            {
                cornerAlpha = 1f;
            }
            CornerAlpha = cornerAlpha;
        }
        else
        {
            // The translation phase ends once the timer drops below 0, so later frames do nothing.
            if (m_TranslationTimer < 0f)
            {
                return;
            }
            m_TranslationTimer -= Time.deltaTime;
            for (int i = 0; i < m_Corners.Length; i++)
            {
                Transform transform = m_Corners[i].Sprite.transform;
                Vector3 normalized = -transform.localPosition.normalized;
                // At 340 units per second for 0.05 s, each corner moves about 17 units along the
                // negated direction of its local position.
                transform.Translate(normalized * 340f * Time.deltaTime);
            }
        }
    }
    public void InitializeSign(Transform root, Vector3 pos)
    {
        base.transform.parent = root;
        pos.z = 3.5f;
        base.transform.position = pos;
        m_CurrentAnimationId = 0;
        PlayCurrentAnimation();
        CornerAlpha = 0f;
        // Restarting the timer and restoring each corner's initial local position makes a reused
        // pooled sign replay the whole effect.
        m_TranslationTimer = 0.05f;
        int i = 0;
        int length = m_Corners.Length;
        while (i < length)
        {
            SCorner sCorner = m_Corners[i];
            sCorner.Sprite.transform.localPosition = sCorner.InitialPosition;
            i++;
        }
    }
    private void PlayCurrentAnimation()
    {
        m_SpriteAnimator.Play(c_AnimationNames[(int)m_CurrentAnimationId]);
    }
    /// <summary>
    /// Advances from the pop clip to the next clip; when the last clip completes, nothing further
    /// is played.
    /// </summary>
    private void OnAnimationCompleted(tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip)
    {
        if (m_CurrentAnimationId < c_AnimationNames.Length - 1)
        {
            m_CurrentAnimationId++;
            PlayCurrentAnimation();
        }
    }
}
