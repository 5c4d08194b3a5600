// Stand-in for Unity's engine: Camera. Nothing is rendered; it converts between screen, viewport and world points
// from its transform, its projection (orthographic size or field of view) and the screen (or target texture) size.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 5f;
		public float fieldOfView { get; set; } = 60f;
		public float depth { get; set; }
		public CameraClearFlags clearFlags { get; set; }
		public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
		public int cullingMask { get; set; } = -1;
		public RenderTexture targetTexture { get; set; }
		// Normalized viewport rectangle on the screen.
		public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);

		// Enabled cameras of active objects, by depth.
		public static Camera[] allCameras
		{
			get
			{
				List<Camera> cameras = new List<Camera>();
				Object[] found = Object.FindObjectsOfType(typeof(Camera));
				if (found != null)
				{
					foreach (Object o in found)
					{
						Camera cam = o as Camera;
						if (cam != null && cam.enabled && cam.gameObject.activeInHierarchy)
							cameras.Add(cam);
					}
				}
				// stable sort by depth
				Camera[] result = cameras.ToArray();
				int[] order = new int[result.Length];
				for (int i = 0; i < order.Length; i++)
					order[i] = i;
				Array.Sort(order, (a, b) => { int c = result[a].depth.CompareTo(result[b].depth); return c != 0 ? c : a.CompareTo(b); });
				Camera[] sorted = new Camera[result.Length];
				for (int i = 0; i < order.Length; i++)
					sorted[i] = result[order[i]];
				return sorted;
			}
		}

		public static int allCamerasCount { get { return allCameras.Length; } }

		// The first enabled camera named "Camera_Main" (no tags here), else the first enabled camera.
		public static Camera main
		{
			get
			{
				Camera[] cameras = allCameras;
				foreach (Camera cam in cameras)
				{
					if (cam.gameObject.name == "Camera_Main")
						return cam;
				}
				return cameras.Length > 0 ? cameras[0] : null;
			}
		}

		public Rect pixelRect
		{
			get
			{
				float w = TargetWidth, h = TargetHeight;
				Rect r = rect;
				return new Rect(r.x * w, r.y * h, r.width * w, r.height * h);
			}
		}

		public float aspect
		{
			get
			{
				Rect p = pixelRect;
				return p.height > 0f ? p.width / p.height : 1f;
			}
		}

		// Nothing is rendered here.
		public void Render()
		{
		}

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 local = ToLocal(position);
			float halfH, halfW;
			HalfExtents(local.z, out halfW, out halfH);
			return new Vector3(0.5f + 0.5f * local.x / halfW, 0.5f + 0.5f * local.y / halfH, local.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			return ViewportToScreenPoint(WorldToViewportPoint(position));
		}

		public Vector3 ViewportToScreenPoint(Vector3 position)
		{
			Rect p = pixelRect;
			return new Vector3(p.x + position.x * p.width, p.y + position.y * p.height, position.z);
		}

		private float TargetWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }

		private float TargetHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }

		// Half width and half height of the view at this distance.
		private void HalfExtents(float distance, out float halfW, out float halfH)
		{
			if (orthographic)
				halfH = orthographicSize;
			else
				halfH = Math.Abs(distance) * (float)Math.Tan(fieldOfView * 0.5f * Math.PI / 180.0);
			if (halfH == 0f)
				halfH = 1e-6f;
			halfW = halfH * aspect;
		}

		// World point into the camera's axes (x right, y up, z forward), scale ignored as in Unity's view matrix.
		private Vector3 ToLocal(Vector3 world)
		{
			Transform t = transform;
			Vector3 p = t.position, r = t.right, u = t.up, f = t.forward;
			float dx = world.x - p.x, dy = world.y - p.y, dz = world.z - p.z;
			return new Vector3(dx * r.x + dy * r.y + dz * r.z, dx * u.x + dy * u.y + dz * u.z, dx * f.x + dy * f.y + dz * f.z);
		}
	}
}
