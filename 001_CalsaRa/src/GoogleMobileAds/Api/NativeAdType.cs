/*
 * Native ad types; CustomTemplate is the only one, at zero.
 */
namespace GoogleMobileAds.Api
{
    /// <summary>
    /// Supported ad types.
    /// </summary>
    public enum NativeAdType
    {
        CustomTemplate = 0,
    };
}
