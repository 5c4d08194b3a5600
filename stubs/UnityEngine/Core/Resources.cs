// Stand-in for Unity's engine: UnityEngine.Resources, loading from a folder the host sets (text files, prefabs as .prefab.json, blank placeholders for missing art).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
	public static class Resources
	{
		private static readonly string[] s_TextExtensions = new string[] { ".xml", ".txt", ".json", ".bytes" };
		private const string c_PrefabExtension = ".prefab.json";

		// Loaded assets by "path|kind" (Unity hands back the same object for the same resource).
		private static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
		private static readonly Dictionary<string, Type> s_TypesByName = new Dictionary<string, Type>();

		// Set by the host: the folder that stands for the game's Resources folders.
		public static string RootFolder { get; set; } = "Resources";

		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		public static Object Load(string path, Type systemTypeInstance)
		{
			if (path == null)
			{
				return null;
			}
			Type type = systemTypeInstance ?? typeof(Object);
			path = path.Replace('\\', '/').Trim('/');

			if (type.IsAssignableFrom(typeof(TextAsset)))
			{
				TextAsset text = LoadText(path);
				if (text != null)
				{
					return text;
				}
			}
			if (type.IsAssignableFrom(typeof(GameObject)) || typeof(Component).IsAssignableFrom(type))
			{
				GameObject prefab = LoadPrefab(path);
				if (prefab != null)
				{
					if (typeof(Component).IsAssignableFrom(type))
					{
						return prefab.GetComponent(type);
					}
					return prefab;
				}
			}
			if (type == typeof(Object) || type == typeof(GameObject) || type == typeof(TextAsset) || type.IsAbstract)
			{
				return null;
			}
			return LoadPlaceholder(path, type);
		}

		public static void UnloadAsset(Object assetToUnload)
		{
			if (ReferenceEquals(assetToUnload, null))
			{
				return;
			}
			List<string> keys = new List<string>();
			foreach (KeyValuePair<string, Object> pair in s_Cache)
			{
				if (ReferenceEquals(pair.Value, assetToUnload))
				{
					keys.Add(pair.Key);
				}
			}
			foreach (string key in keys)
			{
				s_Cache.Remove(key);
			}
		}

		public static void UnloadUnusedAssets()
		{
		}

		internal static void ClearCache()
		{
			s_Cache.Clear();
		}

		#region Files
		// The file for a resource path and extension; the match is case-insensitive, as Unity's is on every platform.
		internal static string FindFile(string path, string extension)
		{
			string root = RootFolder;
			if (string.IsNullOrEmpty(root) || !Directory.Exists(root))
			{
				return null;
			}
			string exact = Path.Combine(root, path + extension);
			if (File.Exists(exact))
			{
				return exact;
			}
			string current = root;
			string[] parts = (path + extension).Split('/');
			for (int i = 0; i < parts.Length; i++)
			{
				bool last = i == parts.Length - 1;
				string next = null;
				IEnumerable<string> entries = last ? Directory.EnumerateFiles(current) : Directory.EnumerateDirectories(current);
				foreach (string entry in entries)
				{
					if (string.Equals(Path.GetFileName(entry), parts[i], StringComparison.OrdinalIgnoreCase))
					{
						next = entry;
						break;
					}
				}
				if (next == null)
				{
					return null;
				}
				current = next;
			}
			return current;
		}

		private static string AssetName(string path)
		{
			int slash = path.LastIndexOf('/');
			return slash < 0 ? path : path.Substring(slash + 1);
		}

		private static TextAsset LoadText(string path)
		{
			Object cached;
			if (s_Cache.TryGetValue(path + "|text", out cached) && cached)
			{
				return (TextAsset)cached;
			}
			foreach (string ext in s_TextExtensions)
			{
				string file = FindFile(path, ext);
				if (file != null)
				{
					TextAsset text = new TextAsset(AssetName(path), File.ReadAllBytes(file));
					s_Cache[path + "|text"] = text;
					return text;
				}
			}
			return null;
		}

		private static Object LoadPlaceholder(string path, Type type)
		{
			string key = path + "|" + type.FullName;
			Object cached;
			if (s_Cache.TryGetValue(key, out cached) && cached)
			{
				return cached;
			}
			Object placeholder = null;
			if (typeof(Component).IsAssignableFrom(type))
			{
				GameObject template = new GameObject(AssetName(path), true);
				placeholder = template.AddComponent(type);
			}
			else if (typeof(Object).IsAssignableFrom(type) && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
			{
				placeholder = (Object)Activator.CreateInstance(type, true);
				placeholder.name = AssetName(path);
			}
			if (placeholder != null)
			{
				s_Cache[key] = placeholder;
			}
			return placeholder;
		}
		#endregion

		#region Prefabs
		// A prefab from path.prefab.json, loaded once as an inactive template kept out of the scene.
		internal static GameObject LoadPrefab(string path)
		{
			Object cached;
			if (s_Cache.TryGetValue(path + "|prefab", out cached) && cached)
			{
				return (GameObject)cached;
			}
			string file = FindFile(path, c_PrefabExtension);
			if (file == null)
			{
				return null;
			}
			GameObject prefab;
			using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(file), new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip }))
			{
				prefab = ReadPrefab(doc.RootElement, AssetName(path), path + "|prefab");
			}
			return prefab;
		}

		// Reads a prefab tree (also used by AssetBundle, with its own cache key).
		internal static GameObject ReadPrefab(JsonElement rootElement, string defaultName, string cacheKey)
		{
			List<KeyValuePair<Component, JsonElement>> pending = new List<KeyValuePair<Component, JsonElement>>();
			GameObject root = ReadObject(rootElement, defaultName, null, pending);
			if (cacheKey != null)
			{
				s_Cache[cacheKey] = root;
			}
			foreach (KeyValuePair<Component, JsonElement> p in pending)
			{
				foreach (JsonProperty field in p.Value.EnumerateObject())
				{
					SetMember(p.Key, p.Key.GetType(), field.Name, field.Value, root);
				}
			}
			return root;
		}

		private static GameObject ReadObject(JsonElement e, string defaultName, Transform parent, List<KeyValuePair<Component, JsonElement>> pending)
		{
			JsonElement v;
			string objName = e.TryGetProperty("name", out v) && v.ValueKind == JsonValueKind.String ? v.GetString() : defaultName;
			GameObject go = new GameObject(objName, true);
			if (parent != null)
			{
				go.transform.SetParentSilently(parent);
			}
			if (e.TryGetProperty("active", out v) && v.ValueKind == JsonValueKind.False)
			{
				go.SetActiveSilently(false);
			}
			if (e.TryGetProperty("layer", out v) && v.ValueKind == JsonValueKind.Number)
			{
				go.layer = v.GetInt32();
			}
			if (e.TryGetProperty("position", out v))
			{
				go.transform.localPosition = (Vector3)ReadValue(v, typeof(Vector3), null);
			}
			if (e.TryGetProperty("rotation", out v))
			{
				go.transform.localRotation = Quaternion.Euler((Vector3)ReadValue(v, typeof(Vector3), null));
			}
			if (e.TryGetProperty("scale", out v))
			{
				go.transform.localScale = (Vector3)ReadValue(v, typeof(Vector3), null);
			}
			if (e.TryGetProperty("components", out v) && v.ValueKind == JsonValueKind.Array)
			{
				HashSet<Component> claimed = new HashSet<Component>();
				foreach (JsonElement ce in v.EnumerateArray())
				{
					JsonElement tv;
					if (!ce.TryGetProperty("type", out tv) || tv.ValueKind != JsonValueKind.String)
					{
						continue;
					}
					Type type = FindComponentType(tv.GetString());
					if (type == null)
					{
						Debug.LogError(string.Format("Resources: no component class '{0}' (prefab '{1}')", tv.GetString(), objName));
						continue;
					}
					// An entry takes the object's component of that exact class that no earlier entry took (the transform, one added by [RequireComponent]), else a new one.
					Component c = null;
					foreach (Component existing in go.m_Components)
					{
						if (existing.GetType() == type && !claimed.Contains(existing))
						{
							c = existing;
							break;
						}
					}
					if (c == null)
					{
						c = go.AddComponent(type);
					}
					claimed.Add(c);
					JsonElement enabled;
					if (c is Behaviour && ce.TryGetProperty("enabled", out enabled) && enabled.ValueKind == JsonValueKind.False)
					{
						((Behaviour)c).SetEnabledSilently(false);
					}
					JsonElement fields;
					if (ce.TryGetProperty("fields", out fields) && fields.ValueKind == JsonValueKind.Object)
					{
						pending.Add(new KeyValuePair<Component, JsonElement>(c, fields.Clone()));
					}
				}
			}
			if (e.TryGetProperty("children", out v) && v.ValueKind == JsonValueKind.Array)
			{
				foreach (JsonElement child in v.EnumerateArray())
				{
					ReadObject(child, "GameObject", go.transform, pending);
				}
			}
			return go;
		}

		// A component class by name, across the loaded assemblies: full name, else a global simple name, else any namespace.
		private static Type FindComponentType(string typeName)
		{
			Type found;
			if (s_TypesByName.TryGetValue(typeName, out found))
			{
				return found;
			}
			Type global = null;
			Type any = null;
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type[] types;
				try
				{
					types = assembly.GetTypes();
				}
				catch (ReflectionTypeLoadException e)
				{
					types = e.Types;
				}
				foreach (Type t in types)
				{
					if (t == null || !typeof(Component).IsAssignableFrom(t) || t.IsAbstract)
					{
						continue;
					}
					if (t.FullName == typeName)
					{
						found = t;
						break;
					}
					if (t.Name == typeName)
					{
						if (string.IsNullOrEmpty(t.Namespace))
						{
							global = global ?? t;
						}
						else
						{
							any = any ?? t;
						}
					}
				}
				if (found != null)
				{
					break;
				}
			}
			found = found ?? global ?? any;
			if (found != null)
			{
				s_TypesByName[typeName] = found;
			}
			return found;
		}

		private static void SetMember(object target, Type type, string memberName, JsonElement value, GameObject root)
		{
			for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
			{
				FieldInfo f = t.GetField(memberName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
				if (f != null && !f.IsLiteral)
				{
					f.SetValue(target, ReadValue(value, f.FieldType, root));
					return;
				}
				PropertyInfo p = t.GetProperty(memberName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
				if (p != null && p.CanWrite && p.GetIndexParameters().Length == 0)
				{
					p.SetValue(target, ReadValue(value, p.PropertyType, root));
					return;
				}
			}
			Debug.LogWarning(string.Format("Resources: {0} has no field '{1}'", type.Name, memberName));
		}

		private static float F(JsonElement a, int i)
		{
			return a.GetArrayLength() > i ? a[i].GetSingle() : 0f;
		}

		// A JSON value turned into a field's type.
		private static object ReadValue(JsonElement v, Type type, GameObject root)
		{
			if (v.ValueKind == JsonValueKind.Null)
			{
				return type.IsValueType ? Activator.CreateInstance(type) : null;
			}
			if (typeof(Object).IsAssignableFrom(type))
			{
				return ReadReference(v.ValueKind == JsonValueKind.String ? v.GetString() : null, type, root);
			}
			if (type == typeof(string))
			{
				return v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetRawText();
			}
			if (type.IsEnum)
			{
				return v.ValueKind == JsonValueKind.Number ? Enum.ToObject(type, v.GetInt64()) : Enum.Parse(type, v.GetString(), true);
			}
			if (type == typeof(bool))
			{
				return v.ValueKind == JsonValueKind.True || v.ValueKind == JsonValueKind.Number && v.GetDouble() != 0;
			}
			if (type.IsPrimitive || type == typeof(decimal))
			{
				if (type == typeof(char))
				{
					string s = v.GetString();
					return s.Length > 0 ? s[0] : '\0';
				}
				double d = v.ValueKind == JsonValueKind.String ? double.Parse(v.GetString(), System.Globalization.CultureInfo.InvariantCulture) : v.GetDouble();
				return Convert.ChangeType(d, type, System.Globalization.CultureInfo.InvariantCulture);
			}
			if (v.ValueKind == JsonValueKind.Array)
			{
				if (type == typeof(Vector2))
				{
					return new Vector2(F(v, 0), F(v, 1));
				}
				if (type == typeof(Vector3))
				{
					return new Vector3(F(v, 0), F(v, 1), F(v, 2));
				}
				if (type == typeof(Vector4))
				{
					return new Vector4(F(v, 0), F(v, 1), F(v, 2), F(v, 3));
				}
				if (type == typeof(Quaternion))
				{
					return v.GetArrayLength() == 3 ? Quaternion.Euler(F(v, 0), F(v, 1), F(v, 2)) : new Quaternion(F(v, 0), F(v, 1), F(v, 2), F(v, 3));
				}
				if (type == typeof(Color))
				{
					return new Color(F(v, 0), F(v, 1), F(v, 2), v.GetArrayLength() > 3 ? F(v, 3) : 1f);
				}
				if (type == typeof(Color32))
				{
					return new Color32((byte)F(v, 0), (byte)F(v, 1), (byte)F(v, 2), v.GetArrayLength() > 3 ? (byte)F(v, 3) : (byte)255);
				}
				if (type == typeof(Rect))
				{
					return new Rect(F(v, 0), F(v, 1), F(v, 2), F(v, 3));
				}
				if (type.IsArray)
				{
					Type element = type.GetElementType();
					Array a = Array.CreateInstance(element, v.GetArrayLength());
					int i = 0;
					foreach (JsonElement item in v.EnumerateArray())
					{
						a.SetValue(ReadValue(item, element, root), i++);
					}
					return a;
				}
				if (type.IsGenericType && typeof(IList).IsAssignableFrom(type))
				{
					Type element = type.GetGenericArguments()[0];
					IList list = (IList)Activator.CreateInstance(type);
					foreach (JsonElement item in v.EnumerateArray())
					{
						list.Add(ReadValue(item, element, root));
					}
					return list;
				}
			}
			if (v.ValueKind == JsonValueKind.Object)
			{
				// A serializable class or struct: its fields by name.
				object o = type.IsValueType ? Activator.CreateInstance(type) : Activator.CreateInstance(type, true);
				foreach (JsonProperty field in v.EnumerateObject())
				{
					SetMember(o, type, field.Name, field.Value, root);
				}
				return o;
			}
			throw new FormatException(string.Format("Resources: can't read {0} as {1}", v.GetRawText(), type.Name));
		}

		// "#Child/Path": an object or component of the same prefab; "@Res/Path": another resource.
		private static Object ReadReference(string s, Type type, GameObject root)
		{
			if (string.IsNullOrEmpty(s))
			{
				return null;
			}
			if (s[0] == '@')
			{
				return Load(s.Substring(1), type);
			}
			if (s[0] != '#' || root == null)
			{
				return null;
			}
			string path = s.Substring(1).Trim('/');
			Transform t = path.Length == 0 ? root.transform : root.transform.Find(path);
			if (t == null && path.Length > 0)
			{
				int slash = path.IndexOf('/');
				string first = slash < 0 ? path : path.Substring(0, slash);
				if (first == root.name)
				{
					t = slash < 0 ? root.transform : root.transform.Find(path.Substring(slash + 1));
				}
			}
			if (t == null)
			{
				Debug.LogWarning(string.Format("Resources: prefab '{0}' has no object '{1}'", root.name, path));
				return null;
			}
			if (type == typeof(GameObject))
			{
				return t.gameObject;
			}
			if (type == typeof(Transform))
			{
				return t;
			}
			if (type == typeof(Object))
			{
				return t.gameObject;
			}
			return t.gameObject.GetComponent(type);
		}
		#endregion
	}
}
