// Stand-in for Unity's engine: UnityEngine.AssetBundle, plain: a zip archive of assets in the Resources form (name.txt/.xml/.json/.bytes, name.prefab.json).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text.Json;

namespace UnityEngine
{
	public class AssetBundle : Object
	{
		private readonly Dictionary<string, byte[]> m_Entries = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
		private readonly Dictionary<string, Object> m_Loaded = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

		private AssetBundle()
		{
		}

		// The bundle in downloaded bytes; null when they hold no bundle.
		internal static AssetBundle FromBytes(byte[] data, string source)
		{
			if (data == null || data.Length < 4 || data[0] != 'P' || data[1] != 'K')
			{
				return null;
			}
			try
			{
				AssetBundle bundle = new AssetBundle();
				bundle.name = source ?? "";
				using (ZipArchive zip = new ZipArchive(new MemoryStream(data), ZipArchiveMode.Read))
				{
					foreach (ZipArchiveEntry entry in zip.Entries)
					{
						if (entry.FullName.EndsWith("/", StringComparison.Ordinal))
						{
							continue;
						}
						using (Stream s = entry.Open())
						using (MemoryStream m = new MemoryStream())
						{
							s.CopyTo(m);
							bundle.m_Entries[entry.FullName.Replace('\\', '/')] = m.ToArray();
						}
					}
				}
				return bundle;
			}
			catch (InvalidDataException)
			{
				return null;
			}
		}

		public Object LoadAsset(string name)
		{
			if (m_Destroyed || string.IsNullOrEmpty(name))
			{
				return null;
			}
			Object loaded;
			if (m_Loaded.TryGetValue(name, out loaded) && loaded)
			{
				return loaded;
			}
			byte[] data;
			if (m_Entries.TryGetValue(name + ".prefab.json", out data))
			{
				using (JsonDocument doc = JsonDocument.Parse(data))
				{
					loaded = Resources.ReadPrefab(doc.RootElement, AssetName(name), null);
				}
			}
			else
			{
				foreach (string ext in new string[] { ".xml", ".txt", ".json", ".bytes", "" })
				{
					if (m_Entries.TryGetValue(name + ext, out data))
					{
						loaded = new TextAsset(AssetName(name), data);
						break;
					}
				}
			}
			if (loaded != null)
			{
				m_Loaded[name] = loaded;
			}
			return loaded;
		}

		private static string AssetName(string path)
		{
			int slash = path.LastIndexOf('/');
			return slash < 0 ? path : path.Substring(slash + 1);
		}
	}
}
