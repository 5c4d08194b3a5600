/*
 * Targeting gender for ad requests; Unknown is the implicit zero default.
 */
namespace GoogleMobileAds.Api
{
    /// <summary>
    /// Gender specified for targeting.
    /// </summary>
    public enum Gender
    {
        Unknown,

        Male,

        Female
    }
}
