/*
 * Lists network regions; WholeWorld is an obsolete alias equal to Worldwide.
 */
namespace JalbeVio.Net
{
  public enum ERegion
  {
    Worldwide,
    [System.Obsolete("Use ERegion.Worldwide instead")]
    WholeWorld = Worldwide,
    Europe,
    America,
    Africa,
    Asia,
    Oceania,
    Count
  }
}
