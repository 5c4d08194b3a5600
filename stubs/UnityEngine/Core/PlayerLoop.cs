// Stand-in for Unity's engine: the player loop (Unity's runtime part that calls the scripts). Public host-facing calls: RunFrame, RunFrames, Quit, Reset, QuitRequested.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class PlayerLoop
	{
		private struct PendingDestroy
		{
			public Object Target;
			public float Time;
		}

		private static readonly List<GameObject> s_GameObjects = new List<GameObject>();
		private static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
		private static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
		private static readonly List<PendingDestroy> s_ToDestroy = new List<PendingDestroy>();
		private static readonly Dictionary<Type, Dictionary<string, MethodInfo>> s_Messages = new Dictionary<Type, Dictionary<string, MethodInfo>>();
		private static readonly Type[] s_BoolArg = new Type[] { typeof(bool) };
		private static float s_FixedAccumulator;

		// Set by Application.Quit(): the host should end the run (and call Quit()).
		public static bool QuitRequested { get; internal set; }

		#region Host-facing
		public static void RunFrames(int n)
		{
			for (int i = 0; i < n; i++)
			{
				RunFrame();
			}
		}

		public static void RunFrame()
		{
			WWW.WaitInFlight();
			HostInput.BeginFrame();
			Time.Advance();

			foreach (MonoBehaviour mb in s_Behaviours.ToArray())
			{
				if (IsRunning(mb))
				{
					EnsureStarted(mb);
				}
			}

			s_FixedAccumulator += Time.c_Step * Time.timeScale;
			while (s_FixedAccumulator >= Time.fixedDeltaTime && Time.fixedDeltaTime > 0f)
			{
				s_FixedAccumulator -= Time.fixedDeltaTime;
				Time.s_InFixedUpdate = true;
				try
				{
					UpdatePass("FixedUpdate");
				}
				finally
				{
					Time.s_InFixedUpdate = false;
				}
			}

			UpdatePass("Update");
			CoroutinePass(false);
			UpdatePass("LateUpdate");

			HostInput.BeginGUI();
			try
			{
				UpdatePass("OnGUI");
			}
			finally
			{
				HostInput.EndGUI();
			}

			CoroutinePass(true);
			DestroyPass();
			HostInput.EndFrame();
		}

		// The application quits: OnApplicationQuit on every script.
		public static void Quit()
		{
			foreach (MonoBehaviour mb in s_Behaviours.ToArray())
			{
				if (!mb.m_Destroyed && mb.m_Awoken)
				{
					Send(mb, "OnApplicationQuit");
				}
			}
		}

		// Destroys every object and clears the loop, time, input and loaded resources (to boot the game again in the same process).
		public static void Reset()
		{
			foreach (GameObject go in s_GameObjects.ToArray())
			{
				if (!go.m_Destroyed && !go.m_IsTemplate && go.transform.parent == null)
				{
					DestroyNow(go);
				}
			}
			foreach (GameObject go in s_GameObjects.ToArray())
			{
				go.DestroyInternal();
			}
			s_GameObjects.Clear();
			s_Behaviours.Clear();
			s_Coroutines.Clear();
			s_ToDestroy.Clear();
			s_FixedAccumulator = 0f;
			QuitRequested = false;
			Time.Reset();
			HostInput.Reset();
			Resources.ClearCache();
		}
		#endregion

		#region Registry
		internal static void RegisterGameObject(GameObject go)
		{
			s_GameObjects.Add(go);
		}

		internal static void UnregisterGameObject(GameObject go)
		{
			s_GameObjects.Remove(go);
		}

		internal static void RegisterComponent(Component c)
		{
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null)
			{
				s_Behaviours.Add(mb);
			}
		}

		// Live scene objects (resource templates excluded), in creation order.
		internal static IEnumerable<GameObject> SceneObjects()
		{
			foreach (GameObject go in s_GameObjects.ToArray())
			{
				if (!go.m_Destroyed && !go.m_IsTemplate)
				{
					yield return go;
				}
			}
		}
		#endregion

		#region Activation
		// Awake on first activation, then OnEnable/OnDisable when "active in hierarchy and enabled" changes.
		internal static void SyncComponent(Component c)
		{
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb == null || mb.m_Destroyed || mb.m_GameObject == null)
			{
				return;
			}
			bool active = mb.m_GameObject.activeInHierarchy;
			if (active && !mb.m_Awoken)
			{
				mb.m_Awoken = true;
				Send(mb, "Awake");
				if (mb.m_Destroyed)
				{
					return;
				}
				active = mb.m_GameObject.activeInHierarchy;
			}
			bool want = active && mb.enabled && mb.m_Awoken;
			if (want != mb.m_EnabledState)
			{
				mb.m_EnabledState = want;
				Send(mb, want ? "OnEnable" : "OnDisable");
			}
			if (!mb.m_GameObject.activeInHierarchy)
			{
				StopCoroutines(mb);
			}
		}

		internal static void SyncHierarchy(GameObject go)
		{
			if (go.m_Destroyed)
			{
				return;
			}
			foreach (Component c in go.m_Components.ToArray())
			{
				SyncComponent(c);
			}
			foreach (Transform child in go.transform.m_Children.ToArray())
			{
				SyncHierarchy(child.gameObject);
			}
		}
		#endregion

		#region Messages
		private static MethodInfo FindMessage(Type type, string message, Type[] args)
		{
			Dictionary<string, MethodInfo> table;
			if (!s_Messages.TryGetValue(type, out table))
			{
				table = new Dictionary<string, MethodInfo>();
				s_Messages[type] = table;
			}
			MethodInfo found;
			if (!table.TryGetValue(message, out found))
			{
				for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				{
					found = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, args, null);
					if (found == null && args.Length > 0)
					{
						found = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
					}
					if (found != null)
					{
						break;
					}
				}
				table[message] = found;
			}
			return found;
		}

		// Calls a Unity message on a script; an exception is logged and the loop goes on.
		internal static void Send(MonoBehaviour mb, string message, params object[] args)
		{
			Type[] types = args.Length == 0 ? Type.EmptyTypes : s_BoolArg;
			MethodInfo method = FindMessage(mb.GetType(), message, types);
			if (method == null)
			{
				return;
			}
			object result = null;
			try
			{
				result = method.Invoke(mb, method.GetParameters().Length == 0 ? null : args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
			IEnumerator routine = result as IEnumerator;
			if (routine != null && !mb.m_Destroyed)
			{
				mb.StartCoroutine(routine);
			}
		}

		private static bool IsRunning(MonoBehaviour mb)
		{
			return !mb.m_Destroyed && mb.m_EnabledState && mb.enabled && mb.m_GameObject.activeInHierarchy;
		}

		private static void EnsureStarted(MonoBehaviour mb)
		{
			if (!mb.m_Started)
			{
				mb.m_Started = true;
				Send(mb, "Start");
			}
		}

		private static void UpdatePass(string message)
		{
			foreach (MonoBehaviour mb in s_Behaviours.ToArray())
			{
				if (!IsRunning(mb))
				{
					continue;
				}
				if (FindMessage(mb.GetType(), message, Type.EmptyTypes) == null)
				{
					continue;
				}
				EnsureStarted(mb);
				if (IsRunning(mb))
				{
					Send(mb, message);
				}
			}
		}
		#endregion

		#region Coroutines
		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			Coroutine c = new Coroutine(owner, routine);
			s_Coroutines.Add(c);
			c.Step();
			return c;
		}

		internal static void StopCoroutines(MonoBehaviour owner)
		{
			foreach (Coroutine c in s_Coroutines.ToArray())
			{
				if (ReferenceEquals(c.m_Owner, owner))
				{
					c.Stop();
				}
			}
		}

		private static void CoroutinePass(bool endOfFrame)
		{
			foreach (Coroutine c in s_Coroutines.ToArray())
			{
				if (c.m_Owner.m_Destroyed || !c.m_Owner.m_GameObject.activeInHierarchy)
				{
					c.Stop();
				}
				else if (c.IsReady(endOfFrame))
				{
					c.Step();
				}
			}
			s_Coroutines.RemoveAll(c => c.m_Done);
		}
		#endregion

		#region Destruction
		internal static void MarkForDestroy(Object obj, float t)
		{
			PendingDestroy p;
			p.Target = obj;
			p.Time = Time.time + (t > 0f ? t : 0f);
			s_ToDestroy.Add(p);
		}

		private static void DestroyPass()
		{
			if (s_ToDestroy.Count == 0)
			{
				return;
			}
			PendingDestroy[] pending = s_ToDestroy.ToArray();
			s_ToDestroy.Clear();
			foreach (PendingDestroy p in pending)
			{
				if (p.Time <= Time.time)
				{
					DestroyNow(p.Target);
				}
				else
				{
					s_ToDestroy.Add(p);
				}
			}
		}

		internal static void DestroyNow(Object obj)
		{
			if (ReferenceEquals(obj, null) || obj.m_Destroyed)
			{
				return;
			}
			GameObject go = obj as GameObject;
			if (go != null)
			{
				DisableTree(go);
				DestroyTree(go);
				Transform parent = go.transform.parent;
				if (!ReferenceEquals(parent, null))
				{
					parent.m_Children.Remove(go.transform);
				}
				return;
			}
			Component c = obj as Component;
			if (c is Transform)
			{
				Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
				return;
			}
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null)
			{
				DestroyBehaviour(mb);
				return;
			}
			obj.DestroyInternal();
		}

		private static void DisableTree(GameObject go)
		{
			foreach (Component c in go.m_Components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null && mb.m_EnabledState && !mb.m_Destroyed)
				{
					mb.m_EnabledState = false;
					Send(mb, "OnDisable");
				}
			}
			foreach (Transform child in go.transform.m_Children.ToArray())
			{
				DisableTree(child.gameObject);
			}
		}

		private static void DestroyTree(GameObject go)
		{
			if (go.m_Destroyed)
			{
				return;
			}
			foreach (Component c in go.m_Components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null)
				{
					DestroyBehaviour(mb);
				}
			}
			foreach (Transform child in go.transform.m_Children.ToArray())
			{
				DestroyTree(child.gameObject);
			}
			foreach (Component c in go.m_Components.ToArray())
			{
				c.m_Destroyed = true;
			}
			go.DestroyInternal();
		}

		private static void DestroyBehaviour(MonoBehaviour mb)
		{
			if (mb.m_Destroyed)
			{
				return;
			}
			if (mb.m_EnabledState)
			{
				mb.m_EnabledState = false;
				Send(mb, "OnDisable");
			}
			if (mb.m_Awoken)
			{
				Send(mb, "OnDestroy");
			}
			StopCoroutines(mb);
			mb.DestroyInternal();
			s_Behaviours.Remove(mb);
		}
		#endregion
	}
}
