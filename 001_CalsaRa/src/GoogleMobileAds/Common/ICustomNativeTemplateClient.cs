using System.Collections.Generic;

namespace GoogleMobileAds.Common
{
    // This is a wrapper for a custom native template ad client.
    public interface ICustomNativeTemplateClient
    {
        // Returns the template ID for the current custom native ad.
        // The template ID is a unique identifier supplied by AdMob for each
        // Custom Native format an AdMob invemtory client can be eligible to
        // receive.
        string GetTemplateId();

        // Gets the image resource as a byte[] for the given asset key.
        byte[] GetImageByteArray(string key);

        // Gets the available asset names as a list.
        List<string> GetAvailableAssetNames();

        // Returns the text value of the asset.
        string GetText(string key);

        // Programmmatically perform a click on the native ad attributed to an asset.
        void PerformClick(string assetName);

        //Record Impression for an adview from native ad;
        void RecordImpression();
    }
}
