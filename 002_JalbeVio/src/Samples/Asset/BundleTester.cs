/*
 * Start resolves the BundleManager singleton and runs the library test, which chains callbacks:
 * refresh the library, then download it, then load the "Config" text asset from "Bundle1.unity3d"
 * and log it. PerformLoadTest instead loads three bundles from the server's "Unsync/" folder under
 * the references "Test1" to "Test3", and OnSuccess branches on that reference.
 */
using UnityEngine;
using System.IO;
using JalbeVio.Asset;

namespace JalbeVio.Samples.Asset
{
	public class BundleTester : XKBehaviour
	{
		private BundleManager	m_BundleManager;
		// The bundle server (set in the scene); this machine by default.
		public string			m_ServerUrl		= "http://127.0.0.1/assetBundles/";
		
		#region Engine Methods
		/// <summary>
		/// Called by Unity Engine at the scene creation.
		/// </summary>
		protected override void 	Start()
		{
			base.Start();
			// The manager must be obtained here, before PerformLibraryTest, because every test
			// method calls through m_BundleManager.
			Singleton<BundleManager>.GetInstance(out m_BundleManager);
			PerformLibraryTest();
		}
		#endregion

		private void PerformLoadTest()
		{
			m_BundleManager.LoadAssetBundle("Test1", m_ServerUrl + "Unsync/Bundle3.unity3d", OnSuccess);
			m_BundleManager.LoadAssetBundle("Test2", m_ServerUrl + "Unsync/Bundle5.unity3d", OnSuccess);
			m_BundleManager.LoadAssetBundle("Test3", m_ServerUrl + "Unsync/Bundle6.unity3d", OnSuccess);
		}

		#region Library Test
		private void PerformLibraryTest()
		{
			// Ensure asset bundle directory exists.
			string dirBundledAssets = m_BundleManager.GetCachedPath("");
			// The cache root is created if absent before the library refresh begins.
			if (Directory.Exists(dirBundledAssets) == false)
				Directory.CreateDirectory(dirBundledAssets);
			// SyncUrl is set before RefreshLibrary, with "SyncLibrary/" appended to the server
			// URL.
			m_BundleManager.SyncUrl = m_ServerUrl + "SyncLibrary/";
			m_BundleManager.RefreshLibrary(OnRefreshSuccess);
		}		

		private void OnRefreshSuccess (params object[] args)
		{
			XKLog.Log("Bundle", "ProcessRefreshLibrary succeeded");
			// The download starts only from the refresh success callback.
			m_BundleManager.DownloadLibrary(OnDownloadSuccess);
		}

		private void OnDownloadSuccess(params object[] args)
		{
			XKLog.Log("Bundle", "ProcessDownloadLibrary succeeded");
			TextAsset config = (TextAsset)m_BundleManager.LoadObjectFromBundle("Bundle1.unity3d", "Config");
			if (config != null)
				Debug.Log(config.text);
		}
		#endregion

		private void OnSuccess (params object[] args)
		{
			// args[0] holds the reference given to LoadAssetBundle; a non-string yields null and
			// matches no branch.
			string	ref_bundle	= args[0] as string;
			XKLog.Log("Bundle", "Loading succeeded - reference: " + ref_bundle);
			if (ref_bundle == "Test1")
			{
				TextAsset config = (TextAsset)m_BundleManager.LoadObjectFromBundle(ref_bundle, "Config");
				if (config != null)
					Debug.Log(config.text);
			}
			else if (ref_bundle == "Test2")
			{
				TextAsset script = (TextAsset)m_BundleManager.LoadObjectFromBundle(ref_bundle, "TestScript");
				Debug.Log(script.text);
			}
			else if (ref_bundle == "Test3")
				m_BundleManager.InstantiateObjectFromBundle(ref_bundle, "Cube");
		}
	}
}
