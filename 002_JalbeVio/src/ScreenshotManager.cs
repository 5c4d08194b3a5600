/*
 * Renders the enabled cameras into one temporary render texture and copies the result into a
 * reusable Texture2D. Optionally, only cameras whose CameraManager 2D or 3D reference is in a
 * given list are rendered. The capture can be shown on a TextureVisualiser or encoded as PNG. The
 * render texture is acquired at the start of each TakeScreenshot and released at its end, while
 * the Texture2D persists between calls.
 */
namespace JalbeVio
{
    using System.Runtime.CompilerServices;

    using UnityEngine;


    //////////////////////////////////////////////////////////////////////////
    // ScreenshotManager Class
    //////////////////////////////////////////////////////////////////////////
    public class ScreenshotManager : ManagerBase<ScreenshotManager>
	{
		//////////////////////////////////////////////////////////////////////////
		// Members
		//////////////////////////////////////////////////////////////////////////
		private TextureVisualiser m_Visualiser;
		private Texture2D m_Texture;
		private RenderTexture m_Renderer;


		//////////////////////////////////////////////////////////////////////////
		// Create
		//////////////////////////////////////////////////////////////////////////
		private ScreenshotManager()
		{
		}


		public static new XKObject CreateInstance()
		{
			if (SingletonConstructor.ContainsInstance(typeof(ScreenshotManager)))
			{
				return SingletonConstructor.GetInstanceTable(typeof(ScreenshotManager));
			}

			if (!SingletonConstructor.ContainsConstructor(typeof(ScreenshotManager)))
			{
				XKLog.Log("Warning", "ScreenshotManager.CreateInstance() was called without being defined in SingletonCreator tables. This function is not meant to be used directly!");
				SingletonConstructor.PushCreatorTable(typeof(ScreenshotManager), new SingletonConstructor.Construct(ScreenshotManager.CreateInstance));
			}

			return new ScreenshotManager();
		}


		//////////////////////////////////////////////////////////////////////////
		// System Methods
		//////////////////////////////////////////////////////////////////////////
        public override void Initialize()
        {
			base.Initialize();
        }


        public override void Update()
        {
			base.Update();
        }


		public override void Shutdown()
		{
			base.Shutdown();
		}


		public override void Clear()
		{
			base.Clear();
		}


		//////////////////////////////////////////////////////////////////////////
		// Assets Methods
		//////////////////////////////////////////////////////////////////////////
		public bool TakeScreenshot(int width, int height, int antiAliasing, params object[] availableCameraRef)
		{
			UpdateTextures(width, height, antiAliasing);

			// The active render texture is kept for restoring at the end. m_Renderer is made
			// active because ReadPixels reads from the active one.
			RenderTexture dirty = RenderTexture.active;
			RenderTexture.active = m_Renderer;

			int i, j;
			RenderTexture rt;

			Camera[] cameras = Camera.allCameras;
			bool result = false;
			for (i = 0; i < cameras.Length; i++)
			{
				var cam = cameras[i];
				if (cam == null || !cam.enabled) continue;

				// A camera is kept only if a list item equals its 2D or 3D reference. The inner
				// loop breaks on a match, so j equal to the list length means none matched.
				if (availableCameraRef != null && availableCameraRef.Length > 0)
				{
					CameraManager camMgr = CameraManager.Instance;
					object cam2DRef = camMgr.GetCamera2DReference(cam);
					object cam3DRef = camMgr.GetCamera3DReference(cam);
					for (j = 0; j < availableCameraRef.Length; j++)
					{
						object iref = availableCameraRef[j];
						if (iref.Equals(cam2DRef) || iref.Equals(cam3DRef)) break;
					}

					// This camera was not included in the list of IDs
					if (j >= availableCameraRef.Length) continue;
				}

				// Each kept camera draws into the same texture in Camera.allCameras order, so
				// later cameras render over earlier ones. Its own target is restored afterwards.
				result = true;
				rt = cam.targetTexture;
				cam.targetTexture = m_Renderer;
				cam.Render();
				cam.targetTexture = rt;
			}

			if (result)
			{
				// Copies the whole render texture into the Texture2D; Apply uploads the pixels so
				// the texture can be displayed.
				m_Texture.ReadPixels(new Rect(0f, 0f, m_Renderer.width, m_Renderer.height), 0, 0, false);
				m_Texture.Apply();
				if (m_Visualiser != null)
				{
					m_Visualiser.Texture = m_Texture;
				}
			}
			else XKLog.Log("Error", "No camera found");

			RenderTexture.active = dirty;

			// Released on every call, so the next capture acquires a fresh temporary texture.
			ReleaseRenderTexture();

			return result;
		}


		private void ReleaseRenderTexture()
		{
			RenderTexture.ReleaseTemporary( m_Renderer );
			m_Renderer = null;
		}


		private void UpdateTextures(int width, int height, int antiAliasing)
		{
			// The Texture2D is recreated only on a size change. The render texture is replaced
			// when none is held or its size or anti-aliasing differ.
			if (m_Texture == null || m_Texture.width != width || m_Texture.height != height)
			{
				m_Texture = new Texture2D( width, height, TextureFormat.RGB24, false );
			}

			if (m_Renderer == null || m_Renderer.width != width || m_Renderer.height != height || m_Renderer.antiAliasing != antiAliasing)
			{
				if (m_Renderer != null)
				{
					RenderTexture.ReleaseTemporary(m_Renderer);
				}

				m_Renderer = RenderTexture.GetTemporary(width, height, 24, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Default, antiAliasing);
			}
		}

		public Texture2D Texture
		{
			get { return m_Texture; }
		}

		public byte[] GetPNG()
		{
			// Null before any capture; otherwise it encodes the last captured image.
			if (m_Texture == null)
			{
				return null;
			}

			return m_Texture.EncodeToPNG ();
		}
    }
}
