using JalbeVio;
using CalsaRa;

/// <summary>
/// A fake marker to simulate the Home in the world,
/// because the player can't go to the "lab" place
/// when it is not enabled.
/// </summary>
public class FakeMarkerHome : XKObject, IMarkerHome, IMarkerLC
{
  private readonly long m_LastGameDayHere;
  private readonly byte m_IsEnabled;

  public FakeMarkerHome(long lastGameDay, bool isEnabled)
  {
    m_LastGameDayHere = lastGameDay;
    m_IsEnabled = isEnabled ? (byte)1 : (byte)0;
  }

  #region IMarkerHome
  public long LastGameDay
  {
    get { return m_LastGameDayHere; }
    set { /* do nothing */ }
  }

  public bool IsEnabled
  {
    get { return (m_IsEnabled != 0); }
  }

  public bool HasBeenPlayedToday
  {
    get { return false; }
  }

  public SMarkerInfos Datas
  {
    get { return new SMarkerInfos(); }
    set { /* do nothing */ }
  }

  public void OnGoBtnPressed()
  {
    // do nothing
  }

  public void OnWinMission()
  {
    // do nothing
  }
  #endregion // IMarkerHome
}

/* EOF */
