// Stand-in for Unity's engine: the Mecanim animator. No animation runs here: an animator keeps its parameters and root values,
// and its layers play no clip.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class AnimationClip : Object
	{
	}

	public struct AnimatorClipInfo
	{
		public AnimationClip clip { get; internal set; }
	}

	public struct AnimatorStateInfo
	{
		public float normalizedTime { get; internal set; }

		// States have no tags here.
		public bool IsTag(string tag)
		{
			return false;
		}
	}

	public class Animator : Behaviour
	{
		private readonly Dictionary<int, int> m_Integers = new Dictionary<int, int>();
		private readonly Dictionary<int, float> m_Floats = new Dictionary<int, float>();
		private readonly Dictionary<int, bool> m_Bools = new Dictionary<int, bool>();

		public float speed { get; set; } = 1f;
		public bool applyRootMotion { get; set; }
		public Vector3 rootPosition { get; set; }
		public Quaternion rootRotation { get; set; } = Quaternion.identity;
		public Vector3 deltaPosition { get { return new Vector3(0f, 0f, 0f); } }
		public Quaternion deltaRotation { get { return Quaternion.identity; } }

		// A stable hash of the name (FNV-1a).
		public static int StringToHash(string name)
		{
			unchecked
			{
				uint h = 2166136261u;
				foreach (char c in name ?? string.Empty)
				{
					h ^= c;
					h *= 16777619u;
				}
				return (int)h;
			}
		}

		public void SetInteger(int id, int value) { m_Integers[id] = value; }
		public int GetInteger(int id) { int v; return m_Integers.TryGetValue(id, out v) ? v : 0; }
		public void SetFloat(int id, float value) { m_Floats[id] = value; }
		public float GetFloat(int id) { float v; return m_Floats.TryGetValue(id, out v) ? v : 0f; }
		public void SetBool(int id, bool value) { m_Bools[id] = value; }
		public bool GetBool(int id) { bool v; return m_Bools.TryGetValue(id, out v) && v; }

		public bool IsInTransition(int layerIndex)
		{
			return false;
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			return new AnimatorStateInfo();
		}

		public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
		{
			return new AnimatorClipInfo[0];
		}
	}
}
