using System;
using System.Collections.Generic;

using UnityEngine;
using ITowerOfBabel.IG.AI;

using JalbeVio;
using CalsaRa;
using JalbeVio.Sound;

using Object = UnityEngine.Object;

/// <summary>
/// Sequences count and warning sign datas.
/// </summary>
public class Level : XKObject
{
  #region Fields

  private const float c_TimerAfterLastSequence = 4f;

  /// <summary>
  /// Number of enemy types that can be spawned.
  /// </summary>
  private const int c_SpawnableEnemiesCount = 6;

  /// <summary>
  /// Cached in-game state.
  /// </summary>
  private static InGameState s_InGame;

  /// <summary>
  /// Level Id.
  /// </summary>
  private readonly short m_LevelId;

  private readonly City m_City;

  private readonly short m_Score;

  private readonly byte m_Credits;

  // For the release of the next sequence
  protected float m_TimeBetweenSequences;
  // To modify the Sequences health
  protected float m_HealthBasePerSquare;
  // Count time after the fade out and before the shuttle Win/Defeat
  private float m_Timer;

  // If player has eaten this amount of his food, he looses. Between 0 and 1.
  protected float m_EatenPercentDefeat;
  private InterestZone.InterestZoneDatas[] m_InterestZoneDatasTab;
  protected Sequence[] m_Sequences;

  /// <summary>
  /// List of ennemies that can be spawned in this level.
  /// </summary>
  protected AI.ESpriteType[] m_PossibleEnemies;

  // Used to define the List capacity of the enemy factories.
  private readonly byte[] m_EnemyFactoryCapacities = new byte[c_SpawnableEnemiesCount];

  private short m_CurrentSequenceId;

  private byte m_IsChangingSequence;
  #endregion // Fields

  #region Constructors

  /// <summary>
  /// Initialize the attributes.
  /// </summary>
  /// <param name="levelId">Unique index for this level</param>
  /// <param name="city">City of this level</param>
  /// <param name="timeBtwSequences">Delay between the end of a sequence and the beginning of the next one</param>
  /// <param name="eatenPercentDefeat">Percentage of eaten food leading to the defeat</param>
  /// <param name="credits">Credits awarded for winning the level</param>
  public Level(int levelId, City city, float timeBtwSequences, float eatenPercentDefeat, float healthBasePerSquare,
               short score, byte credits)
  {
    m_LevelId = (short)levelId;
    m_City = city;
    m_TimeBetweenSequences = timeBtwSequences;
    m_Timer = -1f;
    m_EatenPercentDefeat = eatenPercentDefeat;
    m_HealthBasePerSquare = healthBasePerSquare;
    m_Score = score;
    m_Credits = credits;
    m_InterestZoneDatasTab = null;
    m_IsChangingSequence = 0;

    city.AddLevel(this);
  }

  #endregion // Constructors

  #region Accessors

  public short LevelId
  {
    get { return m_LevelId; }
  }

  public City LevelCity
  {
    get { return m_City; }
  }

  public short Score
  {
    get { return m_Score; }
  }
  public byte Credits
  {
    get { return m_Credits; }
  }

  /// <summary>
  /// Mainly used to tell which sequence is the last one! It's probably useless otherwise.
  /// </summary>
  public int CurrentSequenceId
  {
    get { return m_CurrentSequenceId; }
  }

  #endregion // Accessors

  #region Methods

  public bool IsFinished()
  {
    return m_Sequences == null || m_CurrentSequenceId == m_Sequences.Length;
  }

  public void SetSequences(Sequence[] sequences)
  {
    if (m_Sequences != null)
    {
      XKLog.Log(EMsgType.Error,
                string.Format(@"Level :: SetSequences -> Level {1} ({0}) has already its sequences!",
                              m_City.MarkerDatas.CityId, m_LevelId.ToString()));
      return;
    }

    m_Sequences = sequences;
    m_CurrentSequenceId = -1;
  }

  public void SetInterestZones(InterestZone.InterestZoneDatas[] datas)
  {
    if (m_InterestZoneDatasTab != null)
    {
      XKLog.Log(EMsgType.Error,
                string.Format(@"Level :: SetInterestZones -> Level {1} ({0}) has already its InterestZones!",
                              m_City.MarkerDatas.CityId, m_LevelId.ToString()));
      return;
    }

    m_InterestZoneDatasTab = datas;
  }

  public InterestZone.InterestZoneDatas[] GetInterestZoneDatas()
  {
    return m_InterestZoneDatasTab;
  }

  /// <summary>
  /// If player has eaten this amount of his food, he looses.
  /// Between 0 and 1.
  /// </summary>
  public float EatenPercentDefeat
  {
    get { return m_EatenPercentDefeat; }
  }

  public float HealthBasePerSquare
  {
    get { return m_HealthBasePerSquare; }
  }

  public bool AreEnemiesOfSequenceSpawned()
  {
    return m_Sequences[m_CurrentSequenceId].AreAllEnemiesSpawned();
  }

  public AI.ESpriteType[] PossibleEnemies
  {
    get
    {
      return m_PossibleEnemies;
    }
  }

  public int EnemyCount
  {
    get
    {
      int i = 0;
      for (int index = 0; index < m_EnemyFactoryCapacities.Length; index++)
      {
        i += m_EnemyFactoryCapacities[index];
      }

      return i;
    }
  }

  private InGameState InGame
  {
    get
    {
      if (s_InGame == null)
      {
        s_InGame = MonoBehaviourPersistantSingleton<GameManager>.Instance.GetState<InGameState>();
      }
      return s_InGame;
    }
  }

  #endregion // Methods

  #region Abstract Methods
  public virtual void PrepareLevel() { }

  public void LoadLevel()
  {
    // Prepare each enemy factory of this level
    SoundManager sm = Singleton<SoundManager>.Instance;
    AIFactory aiFact = MonoBehaviourPersistantSingleton<GameManager>.Instance.AIFact;

    sm.LoadClip(SoundConfig.EAmbient.InGame);

    int hornetsCount = 0, chrysalisesCount = 0, simpleHornetsCount = 0;
    for (int index = 0; index < m_EnemyFactoryCapacities.Length; index++)
    {
      int capacity = m_EnemyFactoryCapacities[index];
      AI.ESpriteType enemyType = (AI.ESpriteType)index;
      switch (enemyType)
      {
        case AI.ESpriteType.Hornet:
          aiFact.GetFactoryOfType<Hornet>().ModifyCapacity(capacity);
          chrysalisesCount = capacity > 0 ? 10 : 0;
          aiFact.GetFactoryOfType<HornetMotherChrysalis>().ModifyCapacity(chrysalisesCount);
          hornetsCount += capacity;

          if (capacity > 0)
            sm.LoadClip(SoundConfig.EEnemySound.Hornet);
          break;
          
        case AI.ESpriteType.SimpleHornet:
          simpleHornetsCount += capacity;

          if (capacity > 0)
            sm.LoadClip(SoundConfig.EEnemySound.Hornet);
          break;

        case AI.ESpriteType.Rot:
          aiFact.GetFactoryOfType<Rot>().ModifyCapacity(capacity);

          if (capacity > 0)
            sm.LoadClip(SoundConfig.EEnemySound.Rot);
          break;

        case AI.ESpriteType.FishStick:
          aiFact.GetFactoryOfType<FishStick>().ModifyCapacity(capacity);

          if (capacity > 0)
            sm.LoadClip(SoundConfig.EEnemySound.FishStick);
          break;

        case AI.ESpriteType.Cricket:
          aiFact.GetFactoryOfType<Cricket>().ModifyCapacity(capacity);

          if (capacity > 0)
            sm.LoadClip(SoundConfig.EEnemySound.Cricket);
          break;

        case AI.ESpriteType.HornetMother:
          hornetsCount += capacity;

          if (capacity > 0)
            sm.LoadClip(SoundConfig.EEnemySound.HornetMother);
          break;

        default: { throw new NotImplementedException(enemyType.ToString()); }
      }
    }
    FactoryBase<HornetMother> motherFact = aiFact.GetFactoryOfType<HornetMother>();
    motherFact.ModifyCapacity(hornetsCount);
    int eggsCount = motherFact.Capacity;

    // Not added to the switch, otherwise chrysalises would have been called before creation
    chrysalisesCount = eggsCount > 0 ? 15 : 0;
    simpleHornetsCount += chrysalisesCount * 10;
    aiFact.GetFactoryOfType<HornetEgg>().ModifyCapacity(chrysalisesCount);
    aiFact.GetFactoryOfType<SimpleHornet>().ModifyCapacity(simpleHornetsCount);

    if (m_EnemyFactoryCapacities[0] > 0 || eggsCount > 0)
    {
      sm.LoadClip(SoundConfig.EEnemySound.Egg);
      sm.LoadClip(SoundConfig.EEnemySound.Egg_Open);
    }
  }

  public override void Initialize()
  {
    m_CurrentSequenceId = -1;
    PrepareNextSequence();
  }

  public override void Update()
  {
    base.Update();

    if (m_Timer > 0)
    {
      m_Timer -= Time.deltaTime;

      if (m_Timer < 0)
      {
        m_IsChangingSequence = 0;

        ++m_CurrentSequenceId; // So it's never 0 at first loading

        if (IsFinished())
        {
          EndLevel();
        }
        else
        {
          LoadNextSequence();
        }
      }
    }
    else
    {
      m_Sequences[m_CurrentSequenceId].Update();
    }
  }

  /// <summary>
  /// Since the checkpoint for end of sequence is done on the remaining food, we tell if it's time to
  /// pass of sequence.
  /// </summary>
  /// <param name="powerFactorRemained">Current JardinFood remained quantity</param>
  public bool CheckPowerFactorThreshold(short powerFactorRemained)
  {
    if (m_IsChangingSequence == 1)
    {
      return true;
    }

    if (powerFactorRemained > m_Sequences[m_CurrentSequenceId].EndThreshold)
    {
      return true;
    }

    int tmpNextIndex = m_CurrentSequenceId + 1;
    if (tmpNextIndex < m_Sequences.Length)
    {
      OnSequenceFinished();
      return true;
    }

    return false;
  }

  /// <summary>
  /// Release the current sequence and prepare the next one.
  /// </summary>
  public void OnSequenceFinished()
  {
    m_IsChangingSequence = 1;
    ReleaseCurrentSequenceInternal();
    PrepareNextSequence();
    InGame.OnWaveEnded();
  }

  public void EndLevel()
  {
    XKLog.Log(EMsgType.Info,
              string.Format(@"Level {1} ({0}) finished!",
                            m_City.MarkerDatas.CityId, m_LevelId.ToString()));
  }

  public override void Shutdown()
  {
    base.Shutdown();
    ReleaseCurrentSequence();
  }

  public void ReleaseCurrentSequence()
  {
    // We test first case because it is not safe to call Release method from the sequence
    // when it's not loaded. For example, it occurs when the player taps the BackButton
    // right before the first spawner delay ends.
    if (m_CurrentSequenceId >= 0 && m_CurrentSequenceId < m_Sequences.Length)
    {
      ReleaseCurrentSequenceInternal();
    }

    if (m_CurrentSequenceId + 1 < m_Sequences.Length)
    {
      ReleaseNextSequenceWarningSigns();
    }
  }

  /// <summary>
  /// Return total eggs count
  /// </summary>
  public int ComputeEnemyFactoryCapacities()
  {
    int eggsToAdd = 0; // for Level equilibrage, MotherHornet have to add 1 egg each time she spawns hornets (from her special ability)...
                       // This is the last unused egg from the previous sequence.

    EnemyStatsManager enemyStats = MonoBehaviourPersistantSingleton<GameManager>.Instance.EnemyStats;
    int previousEndThreshold = 0;
    int pssLength = m_Sequences.Length;
    // This list stores how many enemies can be spawned for the whole level.
    // This way, it needs only one memory allocation and it passes only once in the attribution
    // process below (at the end of the outer loop).
    List<AI.ESpriteType> possibleEnemies = new List<AI.ESpriteType>(c_SpawnableEnemiesCount);
    for (int i = 0; i < pssLength; i++)
    {
      Sequence sequence = m_Sequences[i];
      Spawner.SSpawnerDatas[] sds = sequence.SpawnersDatas;
      int[] enemiesNeeded = new int[c_SpawnableEnemiesCount]; // count of each enemy needed
      for (int j = 0; j < sds.Length; j++)
      {
        Spawner.SSpawnerDatas boatDatas = sds[j];
        int powerF = boatDatas.PowerFactor;
        int[] enemiesPotentially = new int[c_SpawnableEnemiesCount]; // count of each enemy potentially spawned by the factory
        foreach (Spawner.SSwarmDatas sd in boatDatas.SwarmDatas)
        {
          AI.ESpriteType enemyType = sd.EnemyType;
          int sdCount = sd.Count;

          int fact;
          if (sdCount == 0)
          {
            fact = powerF / enemyStats.GetPowerFactorOf(enemyType);
          }
          else
          {
            fact = (powerF / (enemyStats.GetPowerFactorOf(enemyType) * sdCount)) * sdCount;
          }

          if (!possibleEnemies.Contains(enemyType))
          {
            possibleEnemies.Add(enemyType);
          }

          if (sd.Min > 0 && fact < sd.Min)
          {
            continue;
          }

          int enemyTypeInt = (int)enemyType;
          if (enemiesPotentially[enemyTypeInt] < fact)
          {
            enemiesPotentially[enemyTypeInt] = fact;
          }
        }

        // Add the potential enemies count to the needed count fo the sequence.
        for (int z = 0; z < c_SpawnableEnemiesCount; z++)
        {
          enemiesNeeded[z] += enemiesPotentially[z];
        }
      }

      // Check what enemies are needed when a sequence is finished.
      for (int z = 0; z < c_SpawnableEnemiesCount; z++)
      {
        int oldCapacity = enemiesNeeded[z];

        if (previousEndThreshold > 0)
        {
          int al = previousEndThreshold / enemyStats.GetPowerFactorOf((AI.ESpriteType)z);
          oldCapacity += m_EnemyFactoryCapacities[z] > al ? al : m_EnemyFactoryCapacities[z];
        }

        if (oldCapacity > m_EnemyFactoryCapacities[z])
        {
          m_EnemyFactoryCapacities[z] = (byte)oldCapacity;
        }
      }
      previousEndThreshold = sequence.EndThreshold;
    }

    // Store the list of possible enemies
    if (possibleEnemies.Count > 0)
    {
      m_PossibleEnemies = possibleEnemies.ToArray();
    }
    else
    {
      XKLog.Log(EMsgType.Error, "Level :: ComputeEnemyFactoryCapacities -> No possible enemy was found in the level " + m_LevelId.ToString());
    }

    return eggsToAdd;
  }
  #endregion // Abstract Methods

  #region Methods Interny

  private void PrepareNextSequence()
  {
    int tmpNextIndex = m_CurrentSequenceId + 1;
    if (tmpNextIndex < m_Sequences.Length)
    {
      m_Timer = m_TimeBetweenSequences;
      m_Sequences[tmpNextIndex].PrepareSequence();
    }
    else
    {
      m_Timer = c_TimerAfterLastSequence;
    }
  }
  
  private void LoadNextSequence()
  {
    m_Sequences[m_CurrentSequenceId].Initialize();
    XKLog.Log(EMsgType.Info, string.Format(@"Level {1} ({0}) :: Loading Sequence {2}", m_City.MarkerDatas.CityId, m_LevelId.ToString(), m_CurrentSequenceId.ToString()));
  }

  private void ReleaseCurrentSequenceInternal()
  {
    m_Sequences[m_CurrentSequenceId].Shutdown();
  }

  private void ReleaseNextSequenceWarningSigns()
  {
    m_Sequences[m_CurrentSequenceId + 1].ReleaseWarningSigns();
  }

  #endregion
}

/* EOF */
