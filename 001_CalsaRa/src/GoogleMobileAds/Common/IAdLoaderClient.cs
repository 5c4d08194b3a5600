/*
 * Wraps a platform ad loader: LoadAd takes an AdRequest, and the outcome is reported through one
 * of two events, either a loaded custom native ad or a failure to load.
 */
using System;

using GoogleMobileAds.Api;

namespace GoogleMobileAds.Common
{
    // This is a wrapper for an ad loader client.
    public interface IAdLoaderClient
    {
        // Occurs when a custom native ad is loaded.
        event EventHandler<CustomNativeEventArgs> OnCustomNativeTemplateAdLoaded;

        event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;

        // Requests a new native template ad.
        void LoadAd(AdRequest request);
    }
}
