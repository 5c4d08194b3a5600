/*
 * Runs one wave of a level: it holds the spawner datas and the remaining-food threshold that ends
 * the wave, and turns those datas into live spawners. Level drives the order: PrepareSequence
 * during the delay before the wave, then Initialize, Update each frame, and Shutdown when the wave
 * ends. PrepareSequence places warning signs at spawners that will bring enemies the player has
 * not met yet. Initialize returns those signs to their factory as the wave starts.
 */
using System.Collections.Generic;

using JalbeVio;

/// <summary>
/// Group of Spawners
/// </summary>
public sealed class Sequence : XKObject
{
  #region Fields

  /// <summary>
  /// Level.CheckPowerFactorThreshold moves on once remaining food is at or below this; LevelRandom
  /// sums PowerFactor / 3 per vortex, so three vortices of 30 give 30.
  /// </summary>
  private readonly short m_EndThreshold;
  private Spawner.SSpawnerDatas[] m_SpawnersDatas;

  /// <summary>
  /// Spawners not released yet.
  /// </summary>
  private readonly List<Spawner> m_ActiveSpawners = new List<Spawner>();

  /// <summary>
  /// Unknown enemies warning signs actually using.
  /// </summary>
  private readonly List<WarningSign> m_ActiveWarningSigns = new List<WarningSign>();
  #endregion

  #region Constructors

  /// <summary>
  /// Fill thresholds use for this level/wave ending.
  /// </summary>
  /// <param name="endThreshold">
  /// Player's JardinFood amount under which this sequence ends.
  /// </param>
  public Sequence(short endThreshold)
  {
    m_EndThreshold = endThreshold;
  }
  #endregion

  #region Methods

  #region Close to Accessors

  public Spawner.SSpawnerDatas[] SpawnersDatas
  {
    get { return m_SpawnersDatas; }
    set
    {
      // A rejected value leaves the previous array in place, so setting null after valid datas
      // keeps the old ones.
      if (value == null || value.Length == 0)
      {
        XKLog.Log(EMsgType.Error, @"Sequence :: SpawnersDatas.set -> Invalid Spawner datas");
        return;
      }
      m_SpawnersDatas = value;
    }
  }

  /// <summary>
  /// Return true if all Spawners finished to spawns their assets
  /// </summary>
  /// <returns>True if all spawners have spawned their assets, false otherwise.</returns>
  public bool AreAllEnemiesSpawned()
  {
    // With no active spawners, before Initialize or after Shutdown, the loop is skipped and this
    // reports true.
    for (int i = 0; i < m_ActiveSpawners.Count; i++)
    {
      if (!m_ActiveSpawners[i].AreAllSpawned())
      {
        return false;
      }
    }

    return true;
  }

  public short EndThreshold
  {
    get { return m_EndThreshold; }
  }

  #endregion // Close to Accessors

  /// <summary>
  /// Needs SpawnersDatas to be set first, since the loop reads its Length.
  /// </summary>
  public void PrepareSequence()
  {
    FactoryBase<WarningSign> fact = MonoBehaviourPersistantSingleton<GameManager>.Instance.VortexFact.GetFactoryOfType<WarningSign>();
    if (fact == null)
    {
      return;
    }

    for (int i = 0; i < m_SpawnersDatas.Length; i++)
    {
      Spawner.SSpawnerDatas spawnerDatas = m_SpawnersDatas[i];
      if (spawnerDatas.SpawnerType == Spawner.ESpawnerType.Vortex)
      {
        for (int j = 0; j < spawnerDatas.SwarmDatas.Length; j++)
        {
          Spawner.SSwarmDatas swarm = spawnerDatas.SwarmDatas[j];
          // Only swarms with a positive Min trigger a sign, so LevelRandom swarms, built with Min
          // 0, never do.
          if (swarm.Min > 0 && !MonoBehaviourPersistantSingleton<GameManager>.Instance.IsEnemyKnown(swarm.EnemyType))
          {
            XKLog.Log(EMsgType.Info, string.Format(@"Unknown enemy detected: {0}", swarm.EnemyType.ToString()));
            WarningSign ws = fact.GetElement();
            if (ws != null)
            {
              ws.InitializeSign(null, spawnerDatas.Position);
              m_ActiveWarningSigns.Add(ws);
            }

            // At most one sign per spawner, even when several of its swarms hold unknown enemies.
            break;
          }
        }
      }
    }
  }

  public override void Initialize()
  {
    for (int i = 0; i < m_SpawnersDatas.Length; i++)
    {
      Spawner.SSpawnerDatas tmpSsd = m_SpawnersDatas[i];
      if (tmpSsd.SpawnerType == Spawner.ESpawnerType.Vortex)
      {
        m_ActiveSpawners.Add(new Vortex(tmpSsd, i));
      }
      else
      {
        XKLog.Log(EMsgType.Error, string.Format(@"Sequence :: Initialize -> {0} is not implemented yet",
                                            tmpSsd.SpawnerType.ToString()));
      }
    }

    // Signs are only shown between PrepareSequence and this call, that is, during the delay before
    // the wave.
    ReleaseWarningSigns();
  }

  public override void Update()
  {
    base.Update();
    for (int i = 0; i < m_ActiveSpawners.Count; i++)
    {
      m_ActiveSpawners[i].Update();
    }
  }

  public override void Shutdown()
  {
    base.Shutdown();

    for (int i = m_ActiveSpawners.Count - 1; i >= 0; i--)
    {
      m_ActiveSpawners[i].Shutdown();
    }

    // Initialize appends without clearing, so this Clear stops a later Initialize from doubling
    // the spawners.
    m_ActiveSpawners.Clear();
  }

  public void ReleaseWarningSigns()
  {
    FactoryBase<WarningSign> fact = MonoBehaviourPersistantSingleton<GameManager>.Instance.VortexFact.GetFactoryOfType<WarningSign>();
    if (fact == null)
    {
      return;
    }

    if (m_ActiveWarningSigns.Count > 0)
    {
      for (int i = m_ActiveWarningSigns.Count - 1; i >= 0; i--)
      {
        fact.ReleaseElement(m_ActiveWarningSigns[i]);
      }
      m_ActiveWarningSigns.Clear();
    }
  }
  #endregion
}

/* EOF */
