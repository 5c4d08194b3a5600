/*
 * Exposes fixed AdMob ad unit identifiers, an image and a video one each with a fallback, through
 * read-only IController properties that return the matching constants unchanged.
 */
using static JalbeVio.AdsManager;
using JalbeVio;

public class AdsController : XKObject, IController
{
	const string c_AdMobImageId = "YOUR_ADMOB_IMAGE_AD_UNIT_ID";
	const string c_AdMobImageFallbackId = "YOUR_ADMOB_IMAGE_FALLBACK_AD_UNIT_ID";
	const string c_AdMobVideoId = "YOUR_ADMOB_VIDEO_AD_UNIT_ID";
	const string c_AdMobVideoFallbackId = "YOUR_ADMOB_VIDEO_FALLBACK_AD_UNIT_ID";

	//
	// Constructor
	//
	public AdsController()
	{
	}

	#region IController
	public string AdMobImageId { get { return c_AdMobImageId; } }
	public string AdMobImageFallbackId { get { return c_AdMobImageFallbackId; } }
	public string AdMobVideoId { get { return c_AdMobVideoId; } }
	public string AdMobVideoFallbackId { get { return c_AdMobVideoFallbackId; } }
	#endregion
}
