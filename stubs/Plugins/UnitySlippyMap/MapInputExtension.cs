// Stand-in for the UnitySlippyMap plug-in's input handler (UnitySlippyMap.Input.MapInputExtension.BasicTouch): drag pans the map, a two-finger pinch zooms it.
using UnityEngine;

namespace UnitySlippyMap.Input
{
	public static class MapInputExtension
	{
		private static bool s_MouseDragging;
		private static Vector3 s_LastMousePosition;

		/// <summary>
		/// An InputDelegate: one finger (or the mouse's left button) dragged moves the map with it, one screen pixel a
		/// map unit; two fingers pinched zoom by the log2 of the change of their distance. Nothing when the GUI took the input.
		/// </summary>
		public static void BasicTouch(Map map, bool wasInputInterceptedByGUI)
		{
			if(wasInputInterceptedByGUI)
			{
				s_MouseDragging = false;
				return;
			}

			int touchCount = UnityEngine.Input.touchCount;
			if(touchCount == 1)
			{
				s_MouseDragging = false;
				Touch touch = UnityEngine.Input.GetTouch(0);
				if(touch.phase == TouchPhase.Moved)
					map.Pan(-touch.deltaPosition.x, -touch.deltaPosition.y);
				return;
			}
			if(touchCount >= 2)
			{
				s_MouseDragging = false;
				Touch t0 = UnityEngine.Input.GetTouch(0);
				Touch t1 = UnityEngine.Input.GetTouch(1);
				float distance = Vector2.Distance(t0.position, t1.position);
				float previous = Vector2.Distance(t0.position - t0.deltaPosition, t1.position - t1.deltaPosition);
				if(distance > 0f && previous > 0f)
					map.CurrentZoom = map.CurrentZoom + (float)System.Math.Log(distance / previous, 2d);
				return;
			}

			if(UnityEngine.Input.GetMouseButton(0))
			{
				Vector3 mouse = UnityEngine.Input.mousePosition;
				if(s_MouseDragging)
					map.Pan(s_LastMousePosition.x - mouse.x, s_LastMousePosition.y - mouse.y);
				s_LastMousePosition = mouse;
				s_MouseDragging = true;
			}
			else
			{
				s_MouseDragging = false;
			}
		}
	}
}
