using System;
using System.Collections.Generic;

using UnityEngine;

using JalbeVio;
using CalsaRa;

/// <summary>
/// City/Area in the campaign.
/// </summary>
public sealed class City : XKObject
{
  #region Fields

  private static SaveManager s_SaveManager;

  /// <summary>
  /// Different marker datas of the city.
  /// </summary>
  private readonly SMarkerInfos m_MarkerDatas;

  /// <summary>
  /// List of the different levels in the city.
  /// </summary>
  private readonly List<Level> m_Levels;

  /// <summary>
  /// Name of the entry to save according to the player's progression.
  /// </summary>
  private readonly string m_SaveEntryName;

  /// <summary>
  /// Current level in the city. Start at 0.
  /// </summary>
  private byte m_CurrentLevelId;

  #endregion // Fields

  #region Constructors

  /// <summary>
  /// Build a new city.
  /// </summary>
  /// <param name="cityId">City key in the localization sheet</param>
  /// <param name="latitude">Latitude of the city in the map</param>
  /// <param name="longitude">Longitude of the city in the map</param>
  /// <param name="zoom">Zoom for the map</param>
  public City(string cityId, double latitude, double longitude, byte zoom)
  {
    if (s_SaveManager == null)
    {
      s_SaveManager = Singleton<SaveManager>.Instance;
    }

    string cityName = Localization.GetLocalizedText(cityId);
    m_MarkerDatas = new SMarkerInfos(cityId, cityName, latitude, longitude, zoom);
    m_SaveEntryName = string.Format(@"City_{0}", cityId);
    m_Levels = new List<Level>();
  }

  #endregion // Constructors

  #region Accessors

  public SMarkerInfos MarkerDatas
  {
    get { return m_MarkerDatas; }
  }

  public byte CurrentLevelId
  {
    get { return m_CurrentLevelId; }
  }

  #endregion // Accessors

  #region Methods

  /// <summary>
  /// Retrieve the level corresponding to the actual player's progression in the world.
  /// </summary>
  /// <returns>The level corresponding to the actual player's progression in the world.</returns>
  public Level GetCurrentLevel()
  {
    return GetLevelOfId(m_CurrentLevelId);
  }

  /// <summary>
  /// Retrieve level of id in parameter but with a security: if id is greater than levels count, then
  /// the method returns the last level. So you can add levels forever, the method will get one
  /// for you, that will be the last.
  /// </summary>
  /// <param name="id">Index of the level</param>
  /// <returns>The level at the specified index if it's valid, the last one otherwise</returns>
  public Level GetLevelOfId(int id)
  {
    int length = m_Levels.Count;

    if (id >= length)
    {
      id = length - 1;
    }

    return m_Levels[id];
  }

  public void AddLevel(Level level)
  {
    m_Levels.Add(level);
  }

  public override void Initialize()
  {
    base.Initialize();

    LoadCurrentLevelId();
  }

  /// <summary>
  /// Remember the furthest level reached in the city in save.
  /// </summary>
  /// <returns>True if the level was a new record for the city and has been saved</returns>
  public bool SaveCurrentLevel()
  {
    if (m_CurrentLevelId >= m_Levels.Count)
    {
      // Do not save beyond max level.
      return false;
    }

    // Increase here, because chaining SaveCurrentLevel after LoadCurrentLevelId
    // If a commands sequence = [Update, Save, Load, Save, Load, Save...], it will blockt the city's progression,
    // because it would give currentLevel and savedLevel equal.
    ++m_CurrentLevelId;

    if (m_CurrentLevelId <= (byte)s_SaveManager.GetValue(m_SaveEntryName))
    {
      // The save is not updated since the last time the player
      // played this level.
      return false;
    }

    // Save the level
    s_SaveManager.SetValue(m_SaveEntryName, m_CurrentLevelId);
    return true;
  }

  /// <summary>
  /// Get the save depending on his progression. If the value is over the number of levels,
  /// then the last level is get.
  /// </summary>
  private void LoadCurrentLevelId()
  {
    int levelsCount = m_Levels.Count;

    m_CurrentLevelId = (byte)s_SaveManager.GetValue(m_SaveEntryName);
    // Keep security in case the json has been altered.
    if (m_CurrentLevelId >= levelsCount)
    {
      m_CurrentLevelId = (byte)(levelsCount - 1); // minus one, because I <= count - 1
    }

    XKLog.Log(EMsgType.Info, string.Format(@"Level {0} of the world {1} loaded",
                                           m_CurrentLevelId.ToString(), m_MarkerDatas.CityId));
  }
  #endregion // Methods
}

/* EOF */
