// Stand-in for Unity's engine: the uGUI parts the code names (event system, Text, layout group). Nothing is drawn; they keep their values.
using System;

namespace UnityEngine.EventSystems
{
	public class EventSystem : MonoBehaviour
	{
		// The scene's event system; none unless one is set (the scenes here have none).
		public static EventSystem current { get; set; }

		public GameObject firstSelectedGameObject { get; set; }

		// No uGUI object receives pointers here.
		public bool IsPointerOverGameObject()
		{
			return false;
		}

		public bool IsPointerOverGameObject(int pointerId)
		{
			return false;
		}
	}
}

namespace UnityEngine.UI
{
	public class Text : MonoBehaviour
	{
		public string text { get; set; } = string.Empty;
	}

	public class VerticalLayoutGroup : MonoBehaviour
	{
	}
}
