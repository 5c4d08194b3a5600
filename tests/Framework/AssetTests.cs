using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using JalbeVio;
using JalbeVio.Asset;
using UnityEngine;
using Xunit;

namespace Tests.Framework
{
	public class AssetTests
	{
		// A bundle as the engine stand-in reads it: a zip of assets in the Resources form.
		private static byte[] Bundle(string name, string text)
		{
			using MemoryStream memory = new MemoryStream();
			using (ZipArchive zip = new ZipArchive(memory, ZipArchiveMode.Create))
			using (StreamWriter writer = new StreamWriter(zip.CreateEntry(name).Open()))
				writer.Write(text);
			return memory.ToArray();
		}

		private static object Load(BundleManager bundles, string url)
		{
			object from = null;
			bundles.LoadAssetBundle("Hero.unity3d", url, args => from = args[2], args => from = "failed");
			Assert.True(FrameworkHost.RunUntil(() => from != null));
			Assert.Equal("hello", ((TextAsset)bundles.LoadObjectFromBundle("Hero.unity3d", "Config")).text);
			return from;
		}

		[Fact]
		public void BundleLibraryIsListedDownloadedCachedAndReloadedFromTheCache()
		{
			TestHost.Fresh();
			byte[] bundle = Bundle("Config.txt", "hello");
			using LocalServer server = new LocalServer((c, n) =>
			{
				if (c.Request.Url.AbsolutePath.EndsWith(".unity3d")) c.Response.OutputStream.Write(bundle, 0, bundle.Length);
				else LocalServer.Reply(c, "<html><a href=\"Hero.unity3d\">Hero</a> <a href=\"notes.txt\">notes</a></html>");
			});
			BundleManager bundles = Singleton<BundleManager>.Instance;
			bundles.SyncUrl = server.Url + "lib";
			bool refreshed = false;
			bundles.RefreshLibrary(args => refreshed = true);
			Assert.True(FrameworkHost.RunUntil(() => refreshed));
			Assert.Equal(new object[] { "Hero.unity3d" }, bundles.Library.Keys.ToArray());

			Assert.Equal(BundleManager.EProcessOrder.CacheThenNet, Load(bundles, server.Url + "lib/Hero.unity3d"));
			Assert.Equal(bundle, File.ReadAllBytes(Path.Combine(bundles.GetCachedPath("127.0.0.1"), "lib", "Hero.unity3d")));
			int requests = server.Count;

			string data = Application.HostDataFolder;
			TestHost.Fresh();
			Application.HostDataFolder = data;
			BundleManager again = Singleton<BundleManager>.Instance;
			Assert.Equal(server.Url + "lib/Hero.unity3d", again.Library["Hero.unity3d"].Url);
			Assert.Equal(BundleManager.EProcessOrder.CacheOnly, Load(again, server.Url + "lib/Hero.unity3d"));
			Assert.Equal(requests, server.Count);
		}

		[Fact]
		public void LibraryDownloadGoesOnWhenABundleIsAskedMeanwhile()
		{
			TestHost.Fresh();
			byte[] bundle = Bundle("Config.txt", "hello");
			using LocalServer server = new LocalServer((c, n) => c.Response.OutputStream.Write(bundle, 0, bundle.Length));
			BundleManager bundles = Singleton<BundleManager>.Instance;
			List<object> loaded = new List<object>();
			bundles.LoadAssetBundle(null, server.Url + "Hero.unity3d", args => loaded.Add(args[0]));
			bundles.LoadAssetBundle(null, server.Url + "Villain.unity3d", args => loaded.Add(args[0]));
			Assert.True(FrameworkHost.RunUntil(() => loaded.Count == 2));

			loaded.Clear();
			bundles.DownloadLibrary(args => loaded.Add(args[0]));
			bundles.LoadAssetBundle(null, server.Url + "Extra.unity3d", args => loaded.Add(args[0]));

			Assert.True(FrameworkHost.RunUntil(() => loaded.Count == 3));
			Assert.Equal(new object[] { "Extra.unity3d", "Hero.unity3d", "Villain.unity3d" }, loaded.OrderBy(r => r).ToArray());
		}
	}
}
