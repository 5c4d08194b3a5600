// Stand-in for Unity's engine: UnityEngine.PlayerPrefs, kept in a JSON file under Application.HostDataFolder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		private static Dictionary<string, object> s_Values;
		private static string s_LoadedFrom;

		private static string FilePath
		{
			get { return Path.Combine(Application.HostDataFolder, "PlayerPrefs.json"); }
		}

		// The values of the current data folder (read again when the host changes the folder).
		private static Dictionary<string, object> Values
		{
			get
			{
				string file = FilePath;
				if (s_Values == null || s_LoadedFrom != file)
				{
					s_Values = new Dictionary<string, object>();
					s_LoadedFrom = file;
					if (File.Exists(file))
					{
						try
						{
							using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(file)))
							{
								foreach (JsonProperty p in doc.RootElement.EnumerateObject())
								{
									string kind = p.Value.GetProperty("type").GetString();
									string value = p.Value.GetProperty("value").GetString();
									if (kind == "int")
									{
										s_Values[p.Name] = int.Parse(value, CultureInfo.InvariantCulture);
									}
									else
									{
										s_Values[p.Name] = value;
									}
								}
							}
						}
						catch (Exception e)
						{
							Debug.LogWarning("PlayerPrefs: can't read " + file + ": " + e.Message);
						}
					}
				}
				return s_Values;
			}
		}

		public static int GetInt(string key, int defaultValue)
		{
			object v;
			return Values.TryGetValue(key, out v) && v is int ? (int)v : defaultValue;
		}

		public static string GetString(string key, string defaultValue)
		{
			object v;
			return Values.TryGetValue(key, out v) && v is string ? (string)v : defaultValue;
		}

		public static void SetInt(string key, int value)
		{
			Values[key] = value;
			Save();
		}

		public static void SetString(string key, string value)
		{
			Values[key] = value ?? "";
			Save();
		}

		public static bool HasKey(string key)
		{
			return Values.ContainsKey(key);
		}

		public static void Save()
		{
			Dictionary<string, Dictionary<string, string>> file = new Dictionary<string, Dictionary<string, string>>();
			foreach (KeyValuePair<string, object> pair in Values)
			{
				string kind = pair.Value is int ? "int" : "string";
				file[pair.Key] = new Dictionary<string, string>
				{
					{ "type", kind },
					{ "value", Convert.ToString(pair.Value, CultureInfo.InvariantCulture) }
				};
			}
			Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
			File.WriteAllText(FilePath, JsonSerializer.Serialize(file, new JsonSerializerOptions { WriteIndented = true }));
		}
	}
}
