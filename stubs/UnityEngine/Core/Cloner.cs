// Stand-in for Unity's engine: what Object.Instantiate does (a deep copy of a GameObject tree and its components' serialized fields).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	internal static class Cloner
	{
		private static readonly object s_Skip = new object();
		private const int c_MaxDepth = 10;

		internal static Object Clone(Object original, Transform parent, bool placed, Vector3 position, Quaternion rotation)
		{
			if (original == null)
			{
				throw new ArgumentException("The Object you want to instantiate is null.");
			}
			GameObject sourceGo = original as GameObject;
			Component sourceComponent = original as Component;
			if (sourceComponent != null)
			{
				sourceGo = sourceComponent.gameObject;
			}
			if (sourceGo == null)
			{
				return CloneAsset(original);
			}

			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			GameObject copy = CloneTree(sourceGo, map);
			copy.name = sourceGo.name + "(Clone)";
			Transform t = copy.transform;
			if (parent != null)
			{
				t.SetParent(parent, false);
			}
			if (placed)
			{
				t.position = position;
				t.rotation = rotation;
			}
			foreach (KeyValuePair<Object, Object> pair in map)
			{
				if (pair.Key is Component && !(pair.Key is Transform))
				{
					CopyFields(pair.Key, pair.Value, map, 0);
				}
			}
			// The copy goes live: Awake/OnEnable, parents first.
			MakeLive(copy);
			PlayerLoop.SyncHierarchy(copy);
			return sourceComponent != null ? map[sourceComponent] : copy;
		}

		private static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
		{
			GameObject copy = new GameObject(source.name, true);
			copy.SetActiveSilently(source.activeSelf);
			copy.layer = source.layer;
			copy.hideFlags = source.hideFlags;
			map[source] = copy;
			Transform st = source.transform;
			Transform ct = copy.transform;
			map[st] = ct;
			ct.localPosition = st.localPosition;
			ct.localRotation = st.localRotation;
			ct.localScale = st.localScale;
			foreach (Component c in source.m_Components.ToArray())
			{
				if (c is Transform || c.m_Destroyed)
				{
					continue;
				}
				Component cc = (Component)Activator.CreateInstance(c.GetType(), true);
				Behaviour b = c as Behaviour;
				if (b != null)
				{
					((Behaviour)cc).SetEnabledSilently(b.enabled);
				}
				copy.AttachComponent(cc);
				map[c] = cc;
			}
			foreach (Transform child in st.m_Children.ToArray())
			{
				GameObject childCopy = CloneTree(child.gameObject, map);
				childCopy.transform.SetParentSilently(ct);
			}
			return copy;
		}

		private static void MakeLive(GameObject go)
		{
			go.m_IsTemplate = false;
			foreach (Transform child in go.transform.m_Children)
			{
				MakeLive(child.gameObject);
			}
		}

		// An asset (a texture, a mesh, a material...): a copy of its fields.
		private static Object CloneAsset(Object original)
		{
			Object copy = (Object)RuntimeHelpers.GetUninitializedObject(original.GetType());
			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			for (Type t = original.GetType(); t != null; t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					object value = f.GetValue(original);
					if (value is IList && !(value is Array))
					{
						value = CopyValue(value, f.FieldType, map, 0, true);
					}
					else if (value is Array)
					{
						value = ((Array)value).Clone();
					}
					f.SetValue(copy, value);
				}
			}
			copy.m_Destroyed = false;
			copy.SetNewInstanceId();
			copy.name = original.name + "(Clone)";
			return copy;
		}

		// Copies the fields of a component as Unity's serialization would (plus the plain state of engine and plug-in components).
		private static void CopyFields(object source, object target, Dictionary<Object, Object> map, int depth)
		{
			for (Type t = source.GetType(); t != null && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
			{
				if (t == typeof(MonoBehaviour))
				{
					break;
				}
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || typeof(Delegate).IsAssignableFrom(f.FieldType))
					{
						continue;
					}
					object value = CopyValue(f.GetValue(source), f.FieldType, map, depth, false);
					if (!ReferenceEquals(value, s_Skip))
					{
						f.SetValue(target, value);
					}
				}
			}
		}

		private static object CopyValue(object value, Type declared, Dictionary<Object, Object> map, int depth, bool shallowElements)
		{
			if (value == null)
			{
				return null;
			}
			Object o = value as Object;
			if (!ReferenceEquals(o, null))
			{
				Object mapped;
				return map.TryGetValue(o, out mapped) ? mapped : o;
			}
			Type type = value.GetType();
			if (type.IsValueType || value is string || value is Type)
			{
				return value;
			}
			if (depth >= c_MaxDepth)
			{
				return s_Skip;
			}
			Array array = value as Array;
			if (array != null)
			{
				Array a = (Array)array.Clone();
				for (int i = 0; i < a.Length; i++)
				{
					object v = CopyValue(a.GetValue(i), type.GetElementType(), map, depth + 1, shallowElements);
					a.SetValue(ReferenceEquals(v, s_Skip) ? a.GetValue(i) : v, i);
				}
				return a;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList source = (IList)value;
				IList list = (IList)Activator.CreateInstance(type);
				foreach (object item in source)
				{
					object v = CopyValue(item, type.GetGenericArguments()[0], map, depth + 1, shallowElements);
					list.Add(ReferenceEquals(v, s_Skip) ? item : v);
				}
				return list;
			}
			if (!shallowElements && type.IsDefined(typeof(SerializableAttribute), false) && !(value is IEnumerable) && !(value is Delegate))
			{
				object copy = RuntimeHelpers.GetUninitializedObject(type);
				for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
				{
					foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						object v = CopyValue(f.GetValue(value), f.FieldType, map, depth + 1, false);
						f.SetValue(copy, ReferenceEquals(v, s_Skip) ? f.GetValue(value) : v);
					}
				}
				return copy;
			}
			// Not serializable (dictionaries, plain classes...): the new component keeps its own (constructor) value.
			return s_Skip;
		}
	}
}
