// Stand-in for the Google Mobile Ads plug-in (GoogleMobileAds.Api): an interstitial loads at once when asked, shows, then closes.
using System;

namespace GoogleMobileAds.Api
{
	/// <summary>
	/// An ad request; it carries nothing here, since no ad network is reached.
	/// </summary>
	public class AdRequest
	{
		private AdRequest()
		{
		}

		public class Builder
		{
			public AdRequest Build()
			{
				return new AdRequest();
			}
		}
	}

	public class AdFailedToLoadEventArgs : EventArgs
	{
		public string Message { get; set; }
	}

	/// <summary>
	/// Raised by an ad loader for a loaded custom native ad (named by the vendor's IAdLoaderClient; nothing raises it here).
	/// </summary>
	public class CustomNativeEventArgs : EventArgs
	{
	}

	/// <summary>
	/// A full-screen ad. LoadAd raises OnAdLoaded at once; Show raises OnAdOpening then OnAdClosed, and the ad is spent
	/// (IsLoaded false) until it is loaded again.
	/// </summary>
	public class InterstitialAd
	{
		private readonly string m_AdUnitId;
		private bool m_Loaded;
		private bool m_Destroyed;

		public event EventHandler<EventArgs> OnAdLoaded;
		public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
		public event EventHandler<EventArgs> OnAdOpening;
		public event EventHandler<EventArgs> OnAdClosed;
		public event EventHandler<EventArgs> OnAdLeavingApplication;

		public InterstitialAd(string adUnitId)
		{
			m_AdUnitId = adUnitId;
		}

		public void LoadAd(AdRequest request)
		{
			if(m_Destroyed)
				return;
			m_Loaded = true;
			if(OnAdLoaded != null)
				OnAdLoaded(this, EventArgs.Empty);
		}

		public bool IsLoaded()
		{
			return m_Loaded && !m_Destroyed;
		}

		public void Show()
		{
			if(!IsLoaded())
				return;
			m_Loaded = false;
			UnityEngine.Debug.Log(string.Format("[GoogleMobileAds] interstitial {0} shown and closed", m_AdUnitId));
			if(OnAdOpening != null)
				OnAdOpening(this, EventArgs.Empty);
			if(OnAdClosed != null)
				OnAdClosed(this, EventArgs.Empty);
		}

		public void Destroy()
		{
			m_Destroyed = true;
			m_Loaded = false;
		}
	}
}
