using UnityEngine;

using JalbeVio;

/// <summary>
/// This class is used by player's level to generate randomly
/// the sequences depending on the player's level.
/// </summary>
public sealed class LevelRandom : Level
{
  #region Fields

  /// <summary>
  /// Coords for the different vortices for a same instance.
  /// </summary>
  private static readonly Vector3[] c_VortexPos = new Vector3[]
  {
    Constants.SCREEN_MIDDLE,
    new Vector3(Constants.SCREEN_MIDDLE.x - 256, Constants.SCREEN_MIDDLE.y, 0),
    new Vector3(Constants.SCREEN_MIDDLE.x + 256, Constants.SCREEN_MIDDLE.y, 0),
    new Vector3(Constants.SCREEN_MIDDLE.x, Constants.SCREEN_MIDDLE.y - 192, 0),
    new Vector3(Constants.SCREEN_MIDDLE.x, Constants.SCREEN_MIDDLE.y + 192, 0),
    new Vector3(Constants.SCREEN_MIDDLE.x - 256, Constants.SCREEN_MIDDLE.y - 192, 0),
    new Vector3(Constants.SCREEN_MIDDLE.x + 256, Constants.SCREEN_MIDDLE.y - 192, 0),
    new Vector3(Constants.SCREEN_MIDDLE.x - 256, Constants.SCREEN_MIDDLE.y + 192, 0),
    new Vector3(Constants.SCREEN_MIDDLE.x + 256, Constants.SCREEN_MIDDLE.y + 192, 0),
  };

  /// <summary>
  /// Ennemy available from a specific player's level.
  /// </summary>
  private static readonly byte[] c_MinPlayerLevelPerEnemy =
  {
    5,
     1,
    12,
     5,
     1,
    15,
  };

  /// <summary>
  /// Maximum count of each ennemy in a swarm.
  /// </summary>
  private static readonly byte[] c_MaxEnemiesPerSwarm =
  {
    7,
    7,
    1, // unused for this level
    3,
    4,
    3
  };

  private const float c_HealthBasePerSquare = 100f;
  private const float c_DefaultTimeBtwSequences = 2f;

  /// <summary>
  /// If we want the player to LOOSE, he must have eaten at least 30% of his total food.
  /// </summary>
  private const float c_DefaultEatenPercentDefeat = 0.3f;
  /// <summary>
  /// Max amount of percent that a player have to eat in order to loose a level.
  /// 0.85 means you are a looser if you eat 85% of your food in the level.
  /// </summary>
  private const float c_MaxEatenPercentDefeat = 0.85f;
  /// <summary>
  /// Every X player's level, we increase the percentages of food that player is allowed to eat in order to WIN the level.
  /// </summary>
  private const int c_LevelFactorEatenPercentIncrementer = 4;
  /// <summary>
  /// Amounth of percent of eatable remained that you be increased every ? player's level.
  /// 0.1 means ten percent per incrementer step.
  /// </summary>
  private const float c_EatenPercentDefeatInc = 0.1f;

  /// <summary>
  /// With a player level, computes how many sequences a wave has, at minimum.
  /// A min few.
  /// </summary>
  private const int c_MinSequencesCount = 4;
  /// <summary>
  /// Every X player's level, we increase the quantity of sequences needed in the level.
  /// A few somethings.
  /// </summary>
  private const int c_LevelFactorSequenceIncrementer = 5;

  /// <summary>
  /// Maximum of vortexes in a sequence for this level.
  /// </summary>
  private const int c_MaxVortexCount = 9;
  /// <summary>
  /// Every X player level, we increase the quantity of vortexes for each sequences of the level.
  /// </summary>
  private const int c_LevelFactorVortexIncrementer = 6;
  /// <summary>
  /// Every X sequence, we increase the quantity of vortexes for this sequence.
  /// </summary>
  private const int c_SequenceFactorVortexIncrementer = 2;

  /// <summary>
  /// PowerFactor given to a player level = 0, and sequence id = 0
  /// </summary>
  private const int c_MinPowerFactorBase = 6;
  /// <summary>
  /// PowerFactor given to the sequence of id = 0
  /// </summary>
  private const int c_MaxPowerFactorBase = 14;
  /// <summary>
  /// Delay between 2 spawns for enemies in the same group
  /// </summary>
  private const float c_DefaultDelayBtwSpawns = 0.5f;
  /// <summary>
  /// Delay between 2 spawns for groups of enemies
  /// </summary>
  private const float c_DefaultDelayAfterSequence = 0.3f;

  /// <summary>
  /// Windows dimensions
  /// </summary>
  private const float c_QuarterScreenWidth = 256;
  private const float c_QuarterScreenHeight = 192;
  #endregion // Fields

  #region Constructors

  public LevelRandom(City city, short score, byte credits)
    : base(-1, city, c_DefaultTimeBtwSequences, c_DefaultEatenPercentDefeat, c_HealthBasePerSquare,
           score, credits)
  {
  }
  #endregion // Constructors

  #region Methods

  public override void PrepareLevel()
  {
    base.PrepareLevel();

    int playerLevel = MonoBehaviourPersistantSingleton<GameManager>.Instance.PlayerLevel;
    m_EatenPercentDefeat = ComputeEatenPercentDefeat(playerLevel);
    // Available enemies is computed before anything else...
    m_PossibleEnemies = ComputeDifferentEnemies(playerLevel);
    int tmpSequencesCount = ComputeSequencesCount(playerLevel);
    m_Sequences = new Sequence[tmpSequencesCount];

    for (int i = 0; i < tmpSequencesCount; i++)
    {
      m_Sequences[i] = ComputeSequence(playerLevel, i);
    }
    // Enemies count is computed after the sequences because it uses datas computed in the loop above
    ComputeEnemyFactoryCapacities();

    XKLog.Log(EMsgType.Info, string.Format(@"Level generated for level {0}: {1} percent eaten means defeat with {2} sequences!", playerLevel.ToString(), m_EatenPercentDefeat.ToString(), tmpSequencesCount.ToString()));
  }

  public override void Shutdown()
  {
    base.Shutdown();
    m_Sequences = null;
  }

  public void EstimatePossibleEnnemies(int playerLevel)
  {
    m_PossibleEnemies = ComputeDifferentEnemies(playerLevel);
  }
  #endregion // Methods

  #region Private & Internal

  private Sequence ComputeSequence(int playerLevel, int sequenceId)
  {
    int vortexCount = ComputeVortexCount(playerLevel, sequenceId);
    int endThreshold = 0;
    Spawner.SSpawnerDatas[] sds = new Spawner.SSpawnerDatas[vortexCount];
    for (int i = 0; i < vortexCount; ++i)
    {
      sds[i] = ComputeSpawnerDatas(playerLevel, sequenceId, c_VortexPos[i], vortexCount, ref endThreshold);
    }

    return new Sequence((short)endThreshold)
    {
      SpawnersDatas = sds,
    };
  }

  private Spawner.SSpawnerDatas ComputeSpawnerDatas(int playerLevel, int sequenceId, Vector3 pos, int vortexCount, ref int endThreshold)
  {
    Spawner.SSpawnerDatas ssd = new Spawner.SSpawnerDatas();

    ssd.SpawnerType = Spawner.ESpawnerType.Vortex;
    ssd.Position = pos;
    ssd.DelayBetweenSpawns = c_DefaultDelayBtwSpawns;
    ssd.DelayAfterSeq = c_DefaultDelayAfterSequence;
    ssd.PowerFactor = ComputePowerFactor(playerLevel, sequenceId, vortexCount);

    endThreshold += ssd.PowerFactor / 3; // If goal is to eliminate 40% of the enemies, then it needs to kill 0.4 * powerFactor...
    // The given number (2 or 3) is like a "equilibrage" factor : the lower the number,
    // The more enemies have to be killed to pass to the next sequence.

    Spawner.SSwarmDatas[] swds = new Spawner.SSwarmDatas[m_PossibleEnemies.Length];
    for (int i = 0; i < m_PossibleEnemies.Length; i++)
    {
      // If min = 0, then all the minus are spawned
      swds[i].Set(m_PossibleEnemies[i],
                  ComputeEnemiesCountInSwarm(ssd.PowerFactor, m_PossibleEnemies[i]),
                  0);
    }
    ssd.SwarmDatas = swds;
    return ssd;
  }

  private AI.ESpriteType[] ComputeDifferentEnemies(int playerLevel)
  {
    System.Collections.Generic.List<AI.ESpriteType> retVal = new System.Collections.Generic.List<AI.ESpriteType>();
    for (int i = 0; i < c_MinPlayerLevelPerEnemy.Length; i++)
    {
      if (playerLevel >= c_MinPlayerLevelPerEnemy[i])
      {
        retVal.Add((AI.ESpriteType)i);
      }
    }

    return retVal.ToArray();
  }

  private byte ComputeEnemiesCountInSwarm(int powerFactor, AI.ESpriteType enemType)
  {
    byte retVal = (byte)Random.Range(1, c_MaxEnemiesPerSwarm[(int)enemType]);
    if (retVal > powerFactor)
    {
      retVal = (byte)powerFactor;
    }

    return retVal;
  }

  #region Global methods
  /// <summary>
  /// Compute the percentage of eatable that player is allows to eat, every few
  /// player's level.
  /// </summary>
  /// <param name="playerLevel">The player's level</param>
  /// <returns>A percentage</returns>
  private static float ComputeEatenPercentDefeat(int playerLevel)
  {
    float retVal = (playerLevel / c_LevelFactorEatenPercentIncrementer) * c_EatenPercentDefeatInc
                   + c_DefaultEatenPercentDefeat;

    if (retVal > c_MaxEatenPercentDefeat)
    {
      // You can't have 101% of what you had.
      // So if you eat all your food, you loose.
      retVal = c_MaxEatenPercentDefeat;
    }

    return retVal;
  }

  /// <summary>
  /// Compute the number of sequences for a player level, with a minimum.
  /// </summary>
  /// <param name="playerLevel">The player's level</param>
  /// <returns>A number of sequences</returns>
  private static int ComputeSequencesCount(int playerLevel)
  {
    // With a normal wave, it needs to be possible to survive
    // powerFactor loss
    return (playerLevel / c_LevelFactorSequenceIncrementer) + c_MinSequencesCount;
  }

  /// <summary>
  /// Compute the number of vortexes in the sequence.
  /// </summary>
  /// <param name="playerLevel">The player's level</param>
  /// <param name="sequenceId">Index of the sequence in the level</param>
  /// <returns>A random number</returns>
  private static int ComputeVortexCount(int playerLevel, int sequenceId)
  {
    int minVal = ((sequenceId / playerLevel) + 1);
    int maxVal = minVal + (playerLevel / c_LevelFactorVortexIncrementer)
                   + (sequenceId / c_SequenceFactorVortexIncrementer);

    if (maxVal > c_MaxVortexCount)
    {
      // We want probability to stay admissible
      maxVal = c_MaxVortexCount;
    }

    return Random.Range(minVal, maxVal);
  }

  /// <summary>
  /// Compute the power factor of the sequence according to the number of vortexes
  /// and player's level.
  /// </summary>
  /// <param name="playerLevel">The player's level</param>
  /// <param name="sequenceId">Index of the sequence in the level</param>
  /// <param name="vortexCount">Number of vortexes spawning enemies in the sequence</param>
  /// <returns>A random number</returns>
  private static short ComputePowerFactor(int playerLevel, int sequenceId, int vortexCount)
  {
    int tmpMinPF = c_MinPowerFactorBase * playerLevel + sequenceId;
    int tmpMaxPF = c_MaxPowerFactorBase * playerLevel * (sequenceId + 1); // seqId always >= 0

    return (short)(Random.Range(tmpMinPF, tmpMaxPF) / vortexCount);
  }
  #endregion // Global methods
  #endregion // Private Methods
}

/* EOF */
