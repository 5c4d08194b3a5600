using System.Collections;
using UnityEngine;

namespace JalbeVio
{
	public static class XKScene
	{
		#region Layer

		public static void SetLayerRecursively(Transform t, int lyr)
		{
			if (t == null)
				return;
			t.gameObject.layer = lyr;
			for (var i = 0; i < t.childCount; i++)
				SetLayerRecursively(t.GetChild(i), lyr);
		}

        #endregion Layer

        public static void ActivateRendererRecursively(Transform root, bool b)
        {
            if (root == null)
                return;
            if (root.GetComponent<Renderer>() != null)
                root.GetComponent<Renderer>().enabled = b;
            for (var i = 0; i < root.childCount; i++)
                ActivateRendererRecursively(root.GetChild(i), b);
        }

        public static void DontDestroyOnLoadRecursivelyDownTop(Transform t)
        {
            if (t == null)
                return;
            Object.DontDestroyOnLoad(t.gameObject);
            DontDestroyOnLoadRecursivelyDownTop(t.parent);
        }

        #region Misc

        public static GameObject DuplicateGameObject(GameObject originalGO)
		{
			GameObject go = Object.Instantiate(originalGO);
			go.transform.SetParent(originalGO.transform.parent);
			go.transform.localPosition = originalGO.transform.localPosition;
			go.transform.localRotation = originalGO.transform.localRotation;
			go.transform.localScale = originalGO.transform.localScale;
			return go;
		}

		public static void SetParent(Transform t, Transform parent, bool keepLocalTransformations)
		{
			t.SetParent(parent, !keepLocalTransformations);
		}

		public static bool CheckAssertion(bool b, string msg)
		{
			return CheckAssertion(b, msg, true);
		}

		public static bool CheckAssertion(bool b, string msg, bool debugBreak)
		{
			if (!b)
			{
				XKLog.LogRed("Error", "Assertion failed: " + msg);
				if (debugBreak)
				{
					Debug.Break();
				}
				return false;
			}
			return true;
		}

		#endregion Misc

		#region Physics

		private static readonly Hashtable s_PhysicLayers = new Hashtable();

		#endregion Physics
    }
}
