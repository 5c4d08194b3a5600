/*
 * Keeps a library of Unity asset bundles keyed by a caller-chosen reference and loads each bundle
 * from a local cache folder, from the network, or from both in a chosen order. Public load calls
 * create or reuse a BundleInfo entry and start a DownloadAssetBundle coroutine on the shared
 * CoroutineManager. That coroutine runs LoadFromCache and/or LoadFromNet, passes the result to
 * HandleDownload to fire the callbacks, and writes network data to the cache. The library is saved
 * to and restored from a binary file in the cache folder, and can be filled from links on a sync
 * page. DownloadManager supplies the stall, timeout and connection-loss checks used during network
 * loads.
 */
using UnityEngine;
using System.IO;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Collections;
using System.Runtime.Serialization.Formatters.Binary;
using JalbeVio.GameGeneric;
using JalbeVio.Data;

namespace JalbeVio.Asset
{
	public class BundleManager : ManagerBase<BundleManager>
	{
		#region Delegates
		/// <summary>
		/// Callback signature shared by all operations; bundle loads pass (reference, BundleInfo or
		/// error, EProcessOrder), while library refresh passes no arguments on success and one
		/// error string on failure.
		/// </summary>
		public delegate void AssetBundleEvent(params object[] args);
		#endregion

		#region Protected Enumerations
		/// <summary>
		/// Keys under which coroutines are started on the CoroutineManager; DownloadLibrary also
		/// uses RefreshLibrary as its key.
		/// </summary>
		private enum EProcess
		{
			RefreshLibrary,
			DownloadBundle,
		}
		#endregion

		#region Public Enumerations
		/// <summary>
		/// Order in which cache and network are tried; the same values are passed back to callbacks
		/// to say where the bundle actually came from, for example CacheOnly when CacheThenNet
		/// found it in the cache.
		/// </summary>
		public enum EProcessOrder
		{
			CacheThenNet,
			NetThenCache,
			NetOnly,
			CacheOnly,
		}
		#endregion

		#region Public Constants
		/// <summary>
		/// Log channel used for routine bundle messages; failures are logged under "Error".
		/// </summary>
		public const string		c_Tag					= "Bundle";
		#endregion
	
		#region Protected Constants
		/// <summary>
		/// Library file name, stored inside the cache folder.
		/// </summary>
		private const string	c_DatabaseSyncFile		= "bsync.db";
		private const string	c_FileExtension			= "unity3d";
		#endregion

		#region Constructors
		private BundleManager()
		{
		}

		/// <summary>
		/// Returns the registered instance if one exists; otherwise registers this method as the
		/// creator for the type, logging a warning, and builds a new manager through the private
		/// constructor.
		/// </summary>
		public static XKObject CreateInstance() 
		{
			if (SingletonConstructor.ContainsInstance(typeof(BundleManager)))
			{
				return SingletonConstructor.GetInstanceTable(typeof(BundleManager));
			}

			if (!SingletonConstructor.ContainsConstructor(typeof(BundleManager)))
			{
				XKLog.Log("Warning", "BundleManager.CreateInstance() was called without being defined in SingletonCreator tables. This function is not meant to be used directly!");
				SingletonConstructor.PushCreatorTable(typeof(BundleManager), CreateInstance);
			}

			return new BundleManager();
		}

		public override void Initialize()
		{
			// Order matters: the coroutine manager must be fetched before any load starts, and the
			// cache path must be set before LoadLibrary, because the library file is read from
			// that folder.
			base.Initialize();

			// Initialize singletons.
			InitSingleton();

			// Initialize cache path.
			ComputeCachePath();

			// Load library if it exists.
			LoadLibrary();
		}
		#endregion
	
		#region Public Methods
		/// <summary>
		/// Shortest overload: tries the cache first, then the network, with no Wi-Fi restriction.
		/// </summary>
		public void LoadAssetBundle(object reference, string url, AssetBundleEvent success, AssetBundleEvent failure = null)
		{
			LoadAssetBundle(reference, url, success, failure, EProcessOrder.CacheThenNet);
		}

		public void LoadAssetBundle(object reference, string url, 
			AssetBundleEvent success, AssetBundleEvent failure, EProcessOrder processOrder)
		{
			LoadAssetBundle(reference, url, success, failure, processOrder, false);
		}

		/// <summary>
		/// Reuses the library entry for this reference, or creates one. Only LoadFromNet sets the
		/// Downloading state, so a second request for a bundle whose network download is in
		/// progress is refused and reported to failure with (reference, null).
		/// </summary>
		public void LoadAssetBundle(object reference, string url, 
			AssetBundleEvent success, AssetBundleEvent failure, EProcessOrder processOrder, bool limitToWifi)
		{
			BundleInfo	binfo   = CreateBundleInfo(reference, url);

			// Check if the bundle is not already downloading		
			if (binfo.State != BundleInfo.EState.Downloading)
			{
				XKLog.Log(c_Tag, "Loading bundle from '" + url + "'"
					+ " processOrder: " + processOrder.ToString() + "  limitToWifi: " + limitToWifi.ToString());

				m_CoroutineManager.StartCoroutine(DownloadAssetBundle(binfo, success, failure, processOrder, limitToWifi),
					EProcess.DownloadBundle, false);
			}
			else
			{
				XKLog.Log("Error", "The bundle is already downloading");
				if (failure != null)	failure(binfo.Reference, null);
			}
		}

		/// <summary>
		/// Fetches the sync page and adds an entry for each bundle link on it; see
		/// ProcessRefreshLibrary.
		/// </summary>
		public void RefreshLibrary(AssetBundleEvent success, AssetBundleEvent failure = null)
		{
			m_CoroutineManager.StartCoroutine(ProcessRefreshLibrary(success, failure),
				EProcess.RefreshLibrary, false);
		}
	
		/// <summary>
		/// Downloads every entry in the library one after another, each using the default
		/// cache-then-network order.
		/// </summary>
		public void DownloadLibrary(AssetBundleEvent success, AssetBundleEvent failure = null)
		{
			m_CoroutineManager.StartCoroutine(ProcessDownloadLibrary(success, failure),
				EProcess.RefreshLibrary, false);
		}

		/// <summary>
		/// Returns the named asset from an already-loaded bundle, or null (with an error log) when
		/// the bundle or the asset is missing. Nothing is loaded from disk or network here.
		/// </summary>
		public UnityEngine.Object LoadObjectFromBundle(object reference, string objName)
		{
			AssetBundle	b	= GetBundle(reference);
			
			if (b != null)
			{
				UnityEngine.Object res = b.LoadAsset(objName);		

				if (res == null)		XKLog.Log("Error", "LoadObjectFromBundle - Bundle '" + reference + "' does not contains '" + objName + "'");
				
				return res;
			}
			else
				XKLog.Log("Error", "LoadObjectFromBundle - Bundle is null - Reference: " + reference);
			
			return null;
		}
	
		/// <summary>
		/// Same lookup as LoadObjectFromBundle, but when the asset passes IsValid it returns a new
		/// instance of it; otherwise it returns what LoadAsset gave, unchanged.
		/// </summary>
		public UnityEngine.Object InstantiateObjectFromBundle(object reference, string objName)
		{
			AssetBundle	b	= GetBundle(reference);

			if (b != null)
			{
				UnityEngine.Object res = b.LoadAsset(objName);		

				if (res.IsValid(reference.ToString()))
					res = UnityEngine.Object.Instantiate(res);
				else
					XKLog.Log("Error", "InstantiateObjectFromBundle - Bundle '" + reference + "' does not contains '" + objName + "'");
				
				return res;
			}
			else
				XKLog.Log("Error", "InstantiateObjectFromBundle - Bundle is null - Reference: " + reference);
			
			return null;
		}

		/// <summary>
		/// Null when the reference fails IsValid or has no library entry; an entry whose bundle is
		/// not yet loaded also yields null.
		/// </summary>
		public AssetBundle GetBundle(object reference)
		{
			if (!reference.IsValid("BundleManager.GetBundle.reference") || !m_Library.ContainsKey(reference))
				return null;
			
			return m_Library[reference].Bundle;
		}
		#endregion

		#region Accessors/Mutators
		public string SyncUrl
		{
			set
			{
				m_SyncUrl	= value;
				if (!m_SyncUrl.EndsWith("/"))
					m_SyncUrl	+= "/";
			}
		}
		
		public Dictionary<object, BundleInfo> Library
		{
			get { return m_Library; }
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// Plain concatenation: m_CachePath already ends with "/", so "a.unity3d" becomes
		/// ".../BundleCache/a.unity3d".
		/// </summary>
		public string GetCachedPath(string filename)
		{
			return m_CachePath + filename;
		}
		#endregion
	
		#region Protected Methods
		// Warning don't associate singletons within an event called on awake (initialisation order is sometimes random in Unity)
		private void	InitSingleton()
		{
			Singleton<CoroutineManager>.GetInstance(out m_CoroutineManager);
		}
		
		/// <summary>
		/// Cache root lives under IO.DataPath and is created on first start so later writes into it
		/// do not fail.
		/// </summary>
		private void ComputeCachePath()
		{
            m_CachePath = IO.DataPath + "/BundleCache/";

			if (!Directory.Exists(m_CachePath))
				Directory.CreateDirectory(m_CachePath);
		}

		private bool HandleDownload(BundleInfo binfo, WWW www, EProcessOrder comingFrom, AssetBundleEvent success, AssetBundleEvent failure)
		{
			if (binfo.Bundle != null)
			{
				XKLog.Log(c_Tag, "AssetBundle successfully loaded from memory - reference: " + binfo.Reference + " - www.url: " + (www != null ? www.url : ""));
				if (success != null)	success(binfo.Reference, binfo, comingFrom);
				
				return true;
			}
			else if (www != null)
			{
				if (string.IsNullOrEmpty(binfo.Error))
				{
					if (www.assetBundle != null)
					{
						binfo.Bundle			= www.assetBundle;
						XKLog.Log(c_Tag, "AssetBundle successfully loaded - reference: " + binfo.Reference + " - www.url: " + www.url);
						if (success != null)	success(binfo.Reference, binfo, comingFrom);

						return true;
					}
					else
						XKLog.Log("Error", "The downloaded package does not contains any AssetBundle object - reference: " + binfo.Reference + " - www.url: " + www.url);
				}
				else
					XKLog.Log("Error", "An error occured while donwloading the AssetBundle from www.url: " + www.url + "\n" + binfo.Error);
			}

			if (failure != null)	failure(binfo.Reference, binfo.Error, comingFrom);

			return false;
		}

		/// <summary>
		/// Compares full paths against the cache root with a trailing separator added, so a sibling
		/// such as "BundleCacheOld" does not count as inside "BundleCache". The comparison is
		/// ordinal, so case differences count as a mismatch.
		/// </summary>
		private bool IsInCachePath(string path)
		{
			string	root	= Path.GetFullPath(m_CachePath);

			if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
				root	+= Path.DirectorySeparatorChar;

			return Path.GetFullPath(path).StartsWith(root, System.StringComparison.Ordinal);
		}

		private BundleInfo CreateBundleInfo(object reference, string url)
		{
			BundleInfo binfo = null;

			if (reference == null)
				reference	= Path.GetFileName(url);
			
			// Check if the reference is already in the library
			if (m_Library.ContainsKey(reference))
			{
				binfo = m_Library[reference];
			}
			else
			{
				binfo = new BundleInfo();
				binfo.Url			= url;
				binfo.Reference		= reference;
				binfo.Path			= GetCachedPath(binfo.Filename);
				binfo.State			= BundleInfo.EState.Unavailable;
				m_Library[reference]	= binfo;
			}

			return binfo;
		}
		#endregion
	
		#region Library Methods
		/// <summary>
		/// Replaces the empty library with the saved one when the file exists; if deserialization
		/// throws, the error is logged and the empty library is kept.
		/// </summary>
		private void LoadLibrary()
		{
			XKLog.Log(c_Tag, "LoadLibrary");
			
			string	path = GetCachedPath(c_DatabaseSyncFile);
			
			if (File.Exists(path))
			{
				using (FileStream fs = File.OpenRead(path))
				{
					BinaryFormatter bf	= new BinaryFormatter();

					try
					{
						m_Library	= (Dictionary<object, BundleInfo>)bf.Deserialize(fs);
					}
					catch (System.Exception e)
					{
						XKLog.Log("Error", "Could not load BundleSync database: " + e);
					}
				}
			}
		}

		/// <summary>
		/// Writes the whole library to the sync file so LoadLibrary can restore it on the next
		/// Initialize.
		/// </summary>
		private void SaveLibrary()
		{
			using (FileStream fs = File.OpenWrite(GetCachedPath(c_DatabaseSyncFile)))
			{
				BinaryFormatter bf	= new BinaryFormatter();
				
				bf.Serialize(fs, m_Library);
			}
		}

		/// <summary>
		/// Collects bundle file names from anchor tags in a page. For example, &lt;a
		/// href="pack.unity3d"&gt;pack&lt;/a&gt; yields "pack.unity3d"; anchors whose href does not
		/// end with the bundle extension are skipped.
		/// </summary>
		private List<string> FindLinks(string text)
		{
			List<string>		matches	= new List<string>();
			MatchCollection		ms		= Regex.Matches(text, "(<a.*?>.*?</a>)", RegexOptions.Singleline);
			
			for (int i = 0 ; i < ms.Count ; ++i)
			{
				Match	wm	= Regex.Match(ms[i].Groups[1].Value, "href=\\\"(.*?)." + c_FileExtension + "\\\"", RegexOptions.Singleline);

				if (wm.Success)
					matches.Add(wm.Groups[1].Value + "." + c_FileExtension);
			}
			
			return matches;
		}
		#endregion

		#region Private Fields
		/// <summary>
		/// Cache folder root, ending with "/"; set by ComputeCachePath.
		/// </summary>
		private string							m_CachePath			= "";
		private string							m_SyncUrl			= "";
		/// <summary>
		/// Entries keyed by reference (a caller object or a file name string); replaced wholesale
		/// by LoadLibrary and persisted by SaveLibrary.
		/// </summary>
		private Dictionary<object, BundleInfo>	m_Library			= new Dictionary<object, BundleInfo>();
		private CoroutineManager				m_CoroutineManager;
		/// <summary>
		/// False while a refresh is running and after a failed refresh; true once a refresh has
		/// listed the sync page and saved the library.
		/// </summary>
		private bool							m_SyncReady;
		private BundleLibraryGUI				m_BundleLibraryGUI;
		#endregion
	
		#region Coroutines
		private IEnumerator DownloadAssetBundle(BundleInfo binfo, AssetBundleEvent success, AssetBundleEvent failure)
		{
			yield return DownloadAssetBundle(binfo, success, failure, EProcessOrder.CacheThenNet, false);
		}

		/// <summary>
		/// Works out where the bundle lives in the cache, runs the load steps for the chosen order,
		/// then reports, stores and caches the result.
		/// </summary>
		private IEnumerator DownloadAssetBundle(BundleInfo binfo, AssetBundleEvent success, AssetBundleEvent failure, EProcessOrder processOrder, bool limitToWifi)
		{
			System.Uri	uri		= new System.Uri(binfo.Url);
			string		filename= null;

			// A "file=" query argument overrides the path's file name, e.g. "?file=b.unity3d"
			// splits into "?file" and "b.unity3d", giving "b.unity3d".
			if (!string.IsNullOrEmpty(uri.Query))
			{
				string[]	query = uri.Query.Split('&');
				
				for (int i = 0 ; i < query.Length ; ++i)
				{
					if (query[i].Contains("file="))
					{
						query	= query[i].Split('=');
						filename= query[1];
						break;
					}
				}
				
				if (string.IsNullOrEmpty(filename) && uri.Query.Length > 1)
					XKLog.Log("Error", "BundleManager.DownloadAssetBundle - url must contains 'file' argument (?file='filename') url=" + binfo.Url);
			}

			if (string.IsNullOrEmpty(filename))
				filename	= Path.GetFileName(uri.AbsolutePath);		
	
			string	host			= System.Uri.EscapeUriString(uri.Host);
			string	query2			= System.Uri.EscapeUriString(uri.AbsolutePath.Replace("~", "")); // Strip '~' from the cached path
			string	dir				= Path.Combine(Path.Combine(m_CachePath, host), Path.GetDirectoryName(query2).Substring(1));
			string	localPath		= Path.Combine(dir, filename);
			
			localPath	= localPath.Replace('\\', '/');

			// A host or path that would resolve outside the cache root is refused before anything
			// is read or written, and the entry is marked Error.
			if (!IsInCachePath(localPath))
			{
				XKLog.Log("Error", "BundleManager.DownloadAssetBundle - file path is outside of the bundle cache url=" + binfo.Url);
				binfo.State	= BundleInfo.EState.Error;
				if (failure != null)	failure(binfo.Reference, null, processOrder);
				yield break;
			}

			// saveFile is set only by a successful network load, so data read from the cache is
			// never written back; the callbacks fill www and valid once each load step ends.
			bool				saveFile	= false;
			WWW					www			= null;
			bool				valid		= false;
			EProcessOrder		currProcOrder = EProcessOrder.CacheOnly;
			
			switch (processOrder)
			{
				case EProcessOrder.NetOnly:
				{
					yield return m_CoroutineManager.StartCoroutine(LoadFromNet(uri, limitToWifi, binfo, (WWW res, bool b) =>
					{
						www			= res;
						valid		= b;
						saveFile	= b;
					}));

					currProcOrder = EProcessOrder.NetOnly;
				}	break;

				case EProcessOrder.NetThenCache:
				{
					yield return m_CoroutineManager.StartCoroutine(LoadFromNet(uri, limitToWifi, binfo, (WWW res, bool b) =>
					{
						www			= res;
						valid		= b;
						saveFile	= b;
					}));
					
					if (!valid)
					{
						yield return m_CoroutineManager.StartCoroutine(LoadFromCache(localPath, binfo, (WWW res, bool b) => 
						{
							// When falling back, the earlier WWW is disposed before being replaced
							// so only the last one is kept and later disposed.
							if (www != null && www != res)	www.Dispose();
							www		= res;
							valid	= b;
						}));

						currProcOrder = EProcessOrder.NetThenCache;
					}
					else
						currProcOrder = EProcessOrder.NetOnly;
				}	break;

				case EProcessOrder.CacheThenNet:
				{
					yield return m_CoroutineManager.StartCoroutine(LoadFromCache(localPath, binfo, (WWW res, bool b) => 
					{
						www		= res;
						valid	= b;
					}));

					if (!valid)
					{
						yield return m_CoroutineManager.StartCoroutine(LoadFromNet(uri, limitToWifi, binfo, (WWW res, bool b) =>
						{
							if (www != null && www != res)	www.Dispose();
							www			= res;
							valid		= b;
							saveFile	= b;
						}));

						currProcOrder = EProcessOrder.CacheThenNet;
					}
					else
						currProcOrder = EProcessOrder.CacheOnly;
				}	break;

				case EProcessOrder.CacheOnly:
				{
					yield return m_CoroutineManager.StartCoroutine(LoadFromCache(localPath, binfo, (WWW res, bool b) => 
					{
						www		= res;
						valid	= b;
					}));

					currProcOrder = EProcessOrder.CacheOnly;
				}	break;

				default:
					XKLog.Log("Error", processOrder.ToString() + " is not implemented yet");
				break;
			}

			if (!valid)
			{
				if (www != null)
					XKLog.Log("Error", "An error occured while donwloading the AssetBundle from url: " + www.url);
				else if (saveFile)
					XKLog.Log("Error", "An error occured while donwloading the AssetBundle from uri: " + uri);
				else
					XKLog.Log("Error", "An error occured while donwloading the AssetBundle from localPath: " + localPath + " " + File.Exists(localPath));
			}

			if (HandleDownload(binfo, www, currProcOrder, success, failure))
			{
				// Save into the cache
				if (saveFile)
				{
					if (!Directory.Exists(dir))
						Directory.CreateDirectory(dir);

					File.WriteAllBytes(localPath, www.bytes);
				}

				binfo.State	= BundleInfo.EState.Available;
			}
			else
				binfo.State	= BundleInfo.EState.Error;

			if (www != null)
				www.Dispose();
		}

		/// <summary>
		/// An Available entry short-circuits with (null, true), so HandleDownload succeeds from the
		/// bundle already in memory. A missing file yields (null, false) without touching the
		/// entry's state.
		/// </summary>
		private IEnumerator LoadFromCache(string localPath, BundleInfo binfo, System.Action<WWW, bool> res)
		{
			if (binfo.State == BundleInfo.EState.Available)
			{
				XKLog.Log(c_Tag, "BundleManager.LoadFromCache - Bundle is already available");
				res(null, true);
				yield break;
			}

			if (!File.Exists(localPath))
			{
				XKLog.Log(c_Tag, "BundleManager.LoadFromCache - Path not exist");
				res(null, false);
				yield break;
			}
			
			// Clears any earlier bundle and error so HandleDownload judges only this load.
			binfo.State		= BundleInfo.EState.Unavailable;
			binfo.Bundle	= null;
			binfo.Progress	= 0;
			binfo.Error		= null;

			XKLog.Log(c_Tag, "BundleManager.LoadFromCache - Loading at " + localPath);

			WWW		www = new WWW("file:///" + localPath);

			// Polls once per frame, copying progress to the entry for display.
			while (!www.isDone)
			{
				yield return null;

				if (binfo != null)
					binfo.Progress = www.progress;	
			}

			if (!string.IsNullOrEmpty(www.error))
				XKLog.Log(c_Tag, "BundleManager.LoadFromCache - Load fail: " + www.error);
			else if (www.assetBundle == null)
				XKLog.Log(c_Tag, "BundleManager.LoadFromCache - Load fail: assetBundle is null");

			res(www, string.IsNullOrEmpty(www.error) && www.assetBundle != null);
		}

		/// <summary>
		/// When the network is unreachable the entry is left untouched and (null, false) is
		/// returned, letting the caller fall back to the cache.
		/// </summary>
		private IEnumerator LoadFromNet(System.Uri uri, bool limitToWifi, BundleInfo binfo, System.Action<WWW, bool> res)
		{
			if (!Main.IsInternetReachable(limitToWifi))
			{
				XKLog.Log(c_Tag, "BundleManager.LoadFromNet - Net is not reachable limitToWifi=" + limitToWifi.ToString());
				res(null, false);
				yield break;
			}			
			
			binfo.State								= BundleInfo.EState.Unavailable;
			binfo.Bundle							= null;
			binfo.Progress							= 0;
			binfo.Error								= null;
			
			float	internetLoss	= 0f;
			float	loadingTime		= 0f;
			float	activityTime	= 0f;
			float	lastProgress	= 0f;
			string	error			= null;

			XKLog.Log(c_Tag, "BundleManager.LoadFromNet - Loading at " + uri);

			WWW		www = new WWW(uri.ToString());
			
			// Marks the entry Downloading, which makes LoadAssetBundle and ProcessDownloadLibrary
			// refuse new requests for it until the final state is set.
			binfo.State	= BundleInfo.EState.Downloading;

			while (!www.isDone)
			{
				yield return null;

				if (binfo != null)
					binfo.Progress = www.progress;	

				// Each frame DownloadManager checks for connection loss, overall timeout and
				// stalled progress; the first error found ends the wait early.
				error = DownloadManager.DetectError(www, limitToWifi, ref internetLoss, ref loadingTime, ref activityTime, ref lastProgress);

				if (!string.IsNullOrEmpty(error))
					break;
			}

			// A detected error takes precedence over the request's own error, and the result is
			// kept on the entry for HandleDownload.
			if (string.IsNullOrEmpty(error))
				error	= www.error;

			binfo.Error	= error;

			if (!string.IsNullOrEmpty(error))
				XKLog.Log(c_Tag, "BundleManager.LoadFromNet - Load fail: " + error);
			else if (www.assetBundle == null)
				XKLog.Log(c_Tag, "BundleManager.LoadFromNet - Load fail: assetBundle is null");

			res(www, string.IsNullOrEmpty(error) && www.assetBundle != null);
		}

		/// <summary>
		/// Requests the sync page, adds an entry for each bundle link whose file name is not
		/// already a key, saves the library and calls success with no arguments. An HTTP error or
		/// an empty sync URL is passed to failure as a single string.
		/// </summary>
		private IEnumerator ProcessRefreshLibrary(AssetBundleEvent success, AssetBundleEvent failure)
		{
			XKLog.Log(c_Tag, "BundleManager.ProcessRefreshLibrary");
			
			m_SyncReady							= false;
			
			if (m_SyncUrl != "")
			{
				WWW		www = new WWW(m_SyncUrl);
				
				yield return www;
				
				if (www.error == null)
				{
					List<string>	links	= FindLinks(www.text);
					
					for (int i = 0 ; i < links.Count ; ++i)
					{
						string	filename	= links[i];

						if (!m_Library.ContainsKey(filename))
							CreateBundleInfo(null, m_SyncUrl + filename);
					}

					m_SyncReady	= true;
					
					SaveLibrary();

					if (success != null) success();
				}
				else
				{
					XKLog.Log("Error", www.error);
					if (failure != null)		failure(www.error);
				}
			}
			else
			{
				XKLog.Log("Error", "No Url was providen to refresh asset bundles library");
				if (failure != null)			failure("m_SyncUrl == \"\"");
			}
		}

		private IEnumerator ProcessDownloadLibrary(AssetBundleEvent success, AssetBundleEvent failure)
		{
			XKLog.Log(c_Tag, "BundleManager.ProcessDownloadLibrary");
			
			// Iterates over a copy of the values so the library can change while this coroutine is
			// suspended. Each download is awaited before the next starts, and success and failure
			// fire once per bundle.
			foreach (BundleInfo binfo in new List<BundleInfo>(m_Library.Values))
			{
				if (binfo.State != BundleInfo.EState.Downloading)
				{
					yield return m_CoroutineManager.StartCoroutine(DownloadAssetBundle(binfo, success, failure),
						EProcess.DownloadBundle, false);
				}
				else
				{
					XKLog.Log("Error", "The bundle is already downloading");
					if (failure != null)	failure(binfo.Reference, null);
				}
			}
		}
		#endregion
	}

	/// <summary>
	/// Holds the shared download-watchdog logic and timing limits, set up and torn down as a
	/// singleton.
	/// </summary>
	public class DownloadManager : ManagerBase<DownloadManager>
	{	
		#region Delegates
		public delegate void CompressTextDlg(ref byte[] buffer);
		public delegate void CleanTextDlg(ref string str);
		#endregion

		#region Public Methods
		/// <summary>
		/// Called once per frame while a WWW is in flight; the four ref values carry state between
		/// calls and should start at zero. Returns null while the download is healthy, or a short
		/// error text.
		/// </summary>
		public static string DetectError(WWW www, bool limitToWifi, ref float internetLoss, ref float loadingTime, ref float activityTime, ref float lastProgress)
		{
			// Reset loss time if internet is reachable
			if (!Main.IsInternetReachable(limitToWifi))
			{
				// Unreachability must last more than s_InternetLossTime seconds in a row, e.g.
				// five frames of 1.1 s would trip it.
				internetLoss	+= Time.deltaTime;

				if (internetLoss > s_InternetLossTime)
					return "Connection Lost";
			}
			else
				internetLoss	= 0f;

			// Check overall time
			loadingTime		+= Time.deltaTime;

			if (loadingTime > s_DownloadTimeOut)
				return "TimeOut";

			// Progress that stays within 0.01 of the last recorded value counts as no activity;
			// any larger change resets the stall timer and records the new progress.
			if (lastProgress.MoreOrLessEquals(www.progress, 0.01f))
			{
				activityTime	+= Time.deltaTime;

				if (activityTime > s_ActivityTimeOut)
					return "Activity TimeOut";
			}
			else
			{
				activityTime	= 0f;
				lastProgress	= www.progress;
			}

			return null;
		}
		#endregion

		#region Public Constants
		public const string		c_Tag					= "Download";
		/// <summary>
		/// Limits in seconds, compared against accumulated Time.deltaTime: 5 for connection loss,
		/// 600 for a whole download, 10 for stalled progress.
		/// </summary>
		public static float		s_InternetLossTime		= 5;
		public static float		s_DownloadTimeOut		= 600;
		public static float		s_ActivityTimeOut		= 10;
		#endregion

		#region Constructors
		private DownloadManager ()
		{
		}
		
		/// <summary>
		/// Same registration pattern as BundleManager.CreateInstance, for DownloadManager.
		/// </summary>
		public static XKObject CreateInstance() 
		{
			if (SingletonConstructor.ContainsInstance(typeof(DownloadManager)))
			{
				return SingletonConstructor.GetInstanceTable(typeof(DownloadManager));
			}
			
			if (!SingletonConstructor.ContainsConstructor(typeof(DownloadManager)))
			{
				XKLog.Log("Warning", "RequestManager.CreateInstance() was called without being defined in SingletonCreator tables. This function is not meant to be used directly!");
				SingletonConstructor.PushCreatorTable(typeof(DownloadManager), CreateInstance);
			}
			
			return new DownloadManager();
		}
		
		public override void Initialize()
		{
			base.Initialize();
			
			m_ProgressTable = new Hashtable();	

			Singleton<CoroutineManager>.GetInstance(out m_CoroutineManager);
		}

		/// <summary>
		/// Expects Initialize to have run, since it calls Clear on the table Initialize creates.
		/// </summary>
		public override void Shutdown()
		{
			base.Shutdown();
			
			m_ProgressTable.Clear();
			m_ProgressTable							= null;
			m_CoroutineManager						= null;
		}
		#endregion
	
		#region Accessors/Mutators
		public string DomainUrl
		{
			set { m_DomainUrl = value; }
		}
		#endregion

		#region Protected Fields
		private string							m_DomainUrl					= "";
		private int								m_DownloadID;
		private Hashtable						m_ProgressTable;
		#endregion
	
		#region Private Fields
		private bool							m_DeleteAfterQuestionMark	= true;
		private CoroutineManager				m_CoroutineManager;
		#endregion

		#region Callbacks
		private CompressTextDlg					m_CompressText;
		private CompressTextDlg					m_DecompressText;
		private CleanTextDlg					m_CleanText;
		#endregion
	}
}
