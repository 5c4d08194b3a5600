/*
 * Singleton that shows full-screen ads and reports their outcome through the static AdEndedEvent.
 * Video requests try a ready Unity Ads zone first, then AdMob interstitials in the order video,
 * video fallback, image, image fallback. Image requests use only the two image interstitials.
 * PrepareAds wires the Unity Ads options and starts AdMob loads whose failures cascade to the
 * fallback IDs, while two flags track whether the image and video chains are still loading. Unity
 * Ads results arrive through OnEndAd; AdMob results are stored by the ad callbacks and raised from
 * Update once the ad closes.
 */
using System;
using UnityEngine;
using UnityEngine.Advertisements;
using JalbeVio;
using GoogleMobileAds;
using GoogleMobileAds.Api;

namespace JalbeVio
{
    /// <summary>
    /// Ads system integration
    /// </summary>
    public class AdsManager : ManagerBase<AdsManager>
    {
        /// <summary>
        /// Ads callback invoker
        /// </summary>
        public delegate void AdDlg(EAdResult result);
        /// <summary>
        /// Raised with the outcome of a show attempt. It fires directly from the Unity Ads
        /// callback, or from Update for AdMob ads and for requests where nothing was ready.
        /// </summary>
        public static AdsManager.AdDlg AdEndedEvent;

        private const string c_Tag = "Ads";

        public interface IController
        {
            string AdMobVideoId { get; }
            string AdMobImageId { get; }
            string AdMobVideoFallbackId { get; }
            string AdMobImageFallbackId { get; }
        }
        /// <summary>
        /// Must be assigned before Initialize, because PrepareAds reads the four AdMob unit IDs
        /// from it.
        /// </summary>
        public static AdsManager.IController s_Controller = null;

        private InterstitialAd m_InterstitialImage;
        private InterstitialAd m_InterstitialVideo;
        private InterstitialAd m_InterstitialImageFallback;
        private InterstitialAd m_InterstitialVideoFallback;
        /// <summary>
        /// The AdMob interstitial currently on screen, set when it opens. InitializeAdMob will not
        /// destroy it, and Update destroys it after it closes.
        /// </summary>
        private InterstitialAd m_InterstitialShown;

        /// <summary>
        /// Result for the AdMob ad in progress: reset to None when the ad opens and raised to
        /// Reward if the user leaves the app through it.
        /// </summary>
        private EAdResult m_NextResult;

        /// <summary>
        /// False while the image chain (primary, then fallback) is loading. It becomes true once
        /// one ad loaded, the fallback failed, or Cancel ran. The video flag works the same way for
        /// the video chain.
        /// </summary>
        private bool m_InterstitialImageEndLoading;
        private bool m_InterstitialVideoEndLoading;

        /// <summary>
        /// Set by AdMob close callbacks and by show requests that found nothing ready. Update
        /// consumes it so AdEndedEvent fires from Update.
        /// </summary>
        private bool m_CallAdEnded;

        private ShowOptions m_ShowOptions = new ShowOptions();

        /// <summary>
        /// Private, so instances come only through CreateInstance.
        /// </summary>
        private AdsManager()
        {}

        public static XKObject CreateInstance()
        {
            // Returns the already registered instance. Otherwise it registers this method as the
            // creator, warning when it had to, and builds a new manager.
            if(SingletonConstructor.ContainsInstance(typeof(AdsManager)))
                return SingletonConstructor.GetInstanceTable(typeof(AdsManager));
            if(!SingletonConstructor.ContainsConstructor(typeof(AdsManager)))
            {
                XKLog.Log("Warning", "AdsManager.CreateInstance() was called without being defined in SingletonCreator tables. This function is not meant to be used directly!");
                SingletonConstructor.PushCreatorTable(typeof(AdsManager), AdsManager.CreateInstance);
            }

            return new AdsManager();
        }

        public override void Initialize()
        {
            base.Initialize();

            s_Controller.IsValid("AdsController");

            // Unity manager
            AdsManager.PrepareAds();
        }

        public override void Shutdown()
        {
            base.Shutdown();
        }

        public override void Update()
        {
            base.Update();

            // Retries PrepareAds while Unity Ads is not initialized and the network is reachable.
            // It does so only once both AdMob chains have stopped loading, so no pending load is
            // restarted.
            if(!Advertisement.isInitialized && Application.internetReachability != NetworkReachability.NotReachable
                && m_InterstitialImageEndLoading && m_InterstitialVideoEndLoading)
            {
                PrepareAds();
            }

            if(m_CallAdEnded)
            {
                // Cleared first, so the event fires once per close. The shown ad is destroyed
                // before listeners run.
                m_CallAdEnded = false;
                if(m_InterstitialShown != null)
                {
                    m_InterstitialShown.Destroy();
                    m_InterstitialShown = null;
                }
                if(AdEndedEvent != null)
                    AdEndedEvent(m_NextResult);
            }
        }

        public static string Tag {
            get { return c_Tag; }
        }

        public static bool EndLoading
        {
            get
            {
                AdsManager m = Singleton<AdsManager>.Instance;
                // True only when neither AdMob chain has a load pending.
                return m.m_InterstitialImageEndLoading && m.m_InterstitialVideoEndLoading;
            }
        }

        public static bool IsImageReady
        {
            get { AdsManager m = Singleton<AdsManager>.Instance; return Application.internetReachability != NetworkReachability.NotReachable && ((m.m_InterstitialImage != null && m.m_InterstitialImage.IsLoaded()) || (m.m_InterstitialImageFallback != null && m.m_InterstitialImageFallback.IsLoaded())); }
        }

        public static bool IsVideoReady(EAdZone adZone)
        {
            AdsManager m = Singleton<AdsManager>.Instance;
            // A ready Unity Ads zone counts even without network reachability. AdMob video or its
            // fallback counts only when the network is reachable.
            return Advertisement.IsReady(adZone.ToString()) || (Application.internetReachability != NetworkReachability.NotReachable && ((m.m_InterstitialVideo != null && m.m_InterstitialVideo.IsLoaded()) || (m.m_InterstitialVideoFallback != null && m.m_InterstitialVideoFallback.IsLoaded())));
        }

        public static void PrepareAds()
        {
            AdsManager m = Singleton<AdsManager>.Instance;

            // The flags are set to true before the AdMob calls because InitializeAdMob clears a
            // flag only when it actually starts a load. A chain whose primary ad is already loaded
            // therefore stays marked as finished.
            m.InitializeUnityAds();
            m.m_InterstitialImageEndLoading = true;
            m.m_InterstitialVideoEndLoading = true;
            m.InitializeAdMobImage();
            m.InitializeAdMobVideo();
        }

        public static void Cancel()
        {
            AdsManager m = Singleton<AdsManager>.Instance;
            // Marks both chains finished without stopping any request. This lets the retry in
            // Update run and makes EndLoading report true.
            m.m_InterstitialImageEndLoading = true;
            m.m_InterstitialVideoEndLoading = true;
        }

        public static void ShowVideoAd(EAdZone adZone)
        {
            AdsManager m = Singleton<AdsManager>.Instance;

            // The zone's enum name is used as the Unity Ads placement ID.
            string zoneId = adZone.ToString();
            if(Advertisement.IsReady(zoneId))
            {
                Advertisement.Show(zoneId, m.m_ShowOptions);
            }
            else if(m.m_InterstitialVideo != null && m.m_InterstitialVideo.IsLoaded())
            {
                m.m_InterstitialVideo.Show();
            }
            else if(m.m_InterstitialVideoFallback != null && m.m_InterstitialVideoFallback.IsLoaded())
            {
                m.m_InterstitialVideoFallback.Show();
            }
            else if(m.m_InterstitialImage != null && m.m_InterstitialImage.IsLoaded())
            {
                m.m_InterstitialImage.Show();
            }
            else if(m.m_InterstitialImageFallback != null && m.m_InterstitialImageFallback.IsLoaded())
            {
                m.m_InterstitialImageFallback.Show();
            }
            else
            {
                // Nothing is loaded, so the None result is delivered by the next Update rather
                // than immediately.
                XKLog.Log("Error", "ad not initialized yet");
                m.m_CallAdEnded = true;
                m.m_NextResult = EAdResult.None;
            }
        }

        public static void ShowImageAd()
        {
            AdsManager m = Singleton<AdsManager>.Instance;

            if(m.m_InterstitialImage != null && m.m_InterstitialImage.IsLoaded())
            {
                m.m_InterstitialImage.Show();
            }
            else if(m.m_InterstitialImageFallback != null && m.m_InterstitialImageFallback.IsLoaded())
            {
                m.m_InterstitialImageFallback.Show();
            }
            else
            {
                XKLog.Log("Error", "ad not initialized yet");
                m.m_CallAdEnded = true;
                m.m_NextResult = EAdResult.None;
            }
        }


        //******************************************************
        // UNITY ADS METHODS
        //******************************************************
        private void InitializeUnityAds()
        {
            if (Advertisement.IsReady()) return;

            m_ShowOptions.resultCallback = OnEndAd;

            XKLog.Log(c_Tag, "AdsManager.InitializeUnityAds() - Advertisement.isSupported: " + Advertisement.isSupported);
            if (Advertisement.isSupported)
            {
                // Unity Ads debug output follows whether the "Ads" or "Debug" log type is enabled.
                Advertisement.debugMode = XKLog.IsLogTypeEnabled(c_Tag) || XKLog.IsLogTypeEnabled("Debug");
            }
        }

        /// <summary>
        /// End video event
        /// </summary>
        /// <param name="result">Args</param>
        private static void OnEndAd(UnityEngine.Advertisements.ShowResult result)
        {
            if (result == UnityEngine.Advertisements.ShowResult.Failed)
                XKLog.Log("Error", "AdsManager.OnEndAdd() - Show ad fail");
            else
                XKLog.Log(c_Tag, "AdsManager.OnEndAdd() - Show ad success: " + result.ToString());

            if (AdEndedEvent != null)
            {
                // Finished maps to Reward, Skipped maps to Skipped, and Failed or any other result
                // maps to None.
                switch (result)
                {
                    case UnityEngine.Advertisements.ShowResult.Finished:
                        AdEndedEvent(EAdResult.Reward);
                        break;

                    case UnityEngine.Advertisements.ShowResult.Skipped:
                        AdEndedEvent(EAdResult.Skipped);
                        break;

                    case UnityEngine.Advertisements.ShowResult.Failed:
                        AdEndedEvent(EAdResult.None);
                        break;

                    default:
                        AdEndedEvent(EAdResult.None);
                        break;
                }
            }
        }


        //******************************************************
        // ADMOB ADS METHODS
        //******************************************************
        private void InitializeAdMobImage()
        {
            InitializeAdMob(ref m_InterstitialImage, s_Controller.AdMobImageId, ref m_InterstitialImageEndLoading,
                OnInterstitialImageLoaded, OnInterstitialImageFailedToLoad);
        }

        private void InitializeAdMobVideo()
        {
            InitializeAdMob(ref m_InterstitialVideo, s_Controller.AdMobVideoId, ref m_InterstitialVideoEndLoading,
                OnInterstitialVideoLoaded, OnInterstitialVideoFailedToLoad);
        }

        private void InitializeAdMobImageFallback()
        {
            InitializeAdMob(ref m_InterstitialImageFallback, s_Controller.AdMobImageFallbackId, ref m_InterstitialImageEndLoading,
                OnInterstitialImageFallbackLoaded, OnInterstitialImageFallbackFailedToLoad);
        }

        private void InitializeAdMobVideoFallback()
        {
            InitializeAdMob(ref m_InterstitialVideoFallback, s_Controller.AdMobVideoFallbackId, ref m_InterstitialVideoEndLoading,
                OnInterstitialVideoFallbackLoaded, OnInterstitialVideoFallbackFailedToLoad);
        }

        private void InitializeAdMob(ref InterstitialAd ad, string id, ref bool loadFlag, EventHandler<EventArgs> loadedCallback, EventHandler<AdFailedToLoadEventArgs> failedLoadCallback)
        {
            // A loaded ad is kept as is, so repeated PrepareAds calls neither discard it nor touch
            // its flag.
            if(ad != null && ad.IsLoaded()) return;

            XKLog.Log(c_Tag, string.Format("Initialize Interstitial {0}", id));
            // The ad on screen is not destroyed here; Update destroys it after its close event.
            if(ad != null && ad != m_InterstitialShown) ad.Destroy();
            // The ref parameters let one helper replace whichever field and flag it was given.
            // Each new ad gets the chain-specific load callbacks plus the shared open, close and
            // leave handlers.
            ad = new InterstitialAd(id);

            ad.OnAdLoaded += loadedCallback;
            ad.OnAdFailedToLoad += failedLoadCallback;
            ad.OnAdOpening += OnInterstitialOpened;
            ad.OnAdClosed += OnInterstitialClosed;
            ad.OnAdLeavingApplication += OnInterstitialLeftApplication;

            // Cleared before LoadAd, so the chain counts as loading until a load callback or the
            // final failure callback sets it back.
            loadFlag = false;
            ad.LoadAd(CreateAdRequest());
        }

        private static AdRequest CreateAdRequest()
        {
            return new AdRequest.Builder().Build();
        }

        private void OnInterstitialImageLoaded(object sender, EventArgs args)
        {
            XKLog.Log(c_Tag, string.Format("Interstitial image loaded args:{0}", args.ToString()), false);
            m_InterstitialImageEndLoading = true;
        }

        private void OnInterstitialImageFailedToLoad(object sender, AdFailedToLoadEventArgs args)
        {
            XKLog.Log("Error", string.Format("Interstitial image failed to load args: {0}", args.Message), false);
            // A primary failure starts the fallback load, which keeps the image flag false until
            // the fallback reports.
            InitializeAdMobImageFallback();
        }

        private void OnInterstitialVideoLoaded(object sender, EventArgs args)
        {
            XKLog.Log(c_Tag, string.Format("Interstitial video loaded args:{0}", args.ToString()), false);
            m_InterstitialVideoEndLoading = true;
        }

        private void OnInterstitialVideoFailedToLoad(object sender, AdFailedToLoadEventArgs args)
        {
            XKLog.Log("Error", string.Format("Interstitial video failed to load args:{0}", args.Message), false);
            // A failed primary video load likewise hands over to the video fallback.
            InitializeAdMobVideoFallback();
        }

        private void OnInterstitialImageFallbackLoaded(object sender, EventArgs args)
        {
            XKLog.Log(c_Tag, string.Format("Interstitial image fallback loaded args:{0}", args.ToString()), false);
            m_InterstitialImageEndLoading = true;
        }

        private void OnInterstitialImageFallbackFailedToLoad(object sender, AdFailedToLoadEventArgs args)
        {
            XKLog.Log("Error", string.Format("Interstitial image fallback failed to load args:{0}", args.Message), false);
            // A fallback failure ends the chain with nothing loaded, which allows the retry in
            // Update to start it again.
            m_InterstitialImageEndLoading = true;
        }

        private void OnInterstitialVideoFallbackLoaded(object sender, EventArgs args)
        {
            XKLog.Log(c_Tag, string.Format("Interstitial video fallback loaded args:{0}", args.ToString()), false);
            m_InterstitialVideoEndLoading = true;
        }

        private void OnInterstitialVideoFallbackFailedToLoad(object sender, AdFailedToLoadEventArgs args)
        {
            XKLog.Log("Error", string.Format("Interstitial video fallback failed to load args:{0}", args.Message), false);
            m_InterstitialVideoEndLoading = true;
        }

        private void OnInterstitialOpened(object sender, EventArgs args)
        {
            XKLog.Log(c_Tag, string.Format("Interstitial opened args:{0}", args.ToString()), false);
            // The sender is remembered so that InitializeAdMob skips destroying it and Update can
            // destroy it after it closes.
            m_InterstitialShown = (InterstitialAd) sender;
            m_NextResult = EAdResult.None;
        }

        private void OnInterstitialClosed(object sender, EventArgs args)
        {
            XKLog.Log(c_Tag, string.Format("Interstitial closed args:{0}", args.ToString()), false);
            // Only a flag is set here; the result and cleanup run in the next Update.
            m_CallAdEnded = true;
        }

        private void OnInterstitialLeftApplication(object sender, EventArgs args)
        {
            XKLog.Log(c_Tag, string.Format("Interstitial left application args:{0}", args.ToString()), false);
            // Leaving the app through the ad is the only path that turns an AdMob show into
            // Reward.
            m_NextResult = EAdResult.Reward;
        }
    }
}
