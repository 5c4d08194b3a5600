/*
 * Sends every other camera into one screen-sized render texture and shows that texture on a quad
 * that only a private orthographic camera on layer 31 sees. Awake builds the camera, texture,
 * unlit material and quad as children, sizes the quad, and starts deactivated. Activate(true) sets
 * the target texture of the other cameras, and Activate(false) clears it so they draw to the
 * screen again. In both cases layer 31 is removed from their culling masks so they never draw the
 * quad.
 */
using UnityEngine;

namespace JalbeVio.Graphics
{
	public class RTTHelper : XKBehaviour 
	{
		private const int c_RTTLayer = 31;

		private Camera			m_RTTCamera;
		private RenderTexture	m_RenderTexture;
		private Material		m_Material;
		private MeshRenderer	m_QuadRenderer;
		private bool			m_Active;

		protected override void Awake()
		{
			base.Awake();
			CreateRTTCamera();
			CreateRenderTexture();
			CreateMaterial();
			CreateMeshRenderer();
			AdjustQuadTransform();
			Activate(false);
		}

		public void Activate(bool b)
		{
			for(int i=0; i<Camera.allCamerasCount; ++i)
			{
				Camera cam = Camera.allCameras[i];
				if(cam != m_RTTCamera)
				{
					cam.targetTexture = b ? m_RenderTexture : null;
					// A mask of ~0 is rebuilt as bits 0 to 30 only; either branch leaves bit 31
					// cleared.
					if(cam.cullingMask == ~0)
					{
						cam.cullingMask = 0;
						for(int j=0; j<c_RTTLayer; ++j)
							cam.cullingMask |= ( 1 << j );
					}
					else
						cam.cullingMask &= ~( 1 << c_RTTLayer );
				}
			}

			m_QuadRenderer.gameObject.SetActive(b);
			m_RTTCamera.gameObject.SetActive(b);

			m_Active = b;
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			for(int i=0; i<Camera.allCamerasCount; ++i)
			{
				Camera cam = Camera.allCameras[i];
				if(cam.targetTexture == m_RenderTexture)
					cam.targetTexture = null;
			}
			if(m_RenderTexture != null)
			{
				Destroy(m_RenderTexture);
			}
			if(m_Material != null)
				Destroy(m_Material);
		}

		public void Toggle()
		{
			Activate(!m_Active);
		}

		public bool Active { get { return m_Active; } }

		private void CreateRTTCamera()
		{
			GameObject go = new GameObject("RTTCamera");
			go.transform.parent = transform;
			m_RTTCamera = go.AddComponent<Camera>();
			m_RTTCamera.orthographic = true;
			// Only depth is cleared, so the quad draws over what is already on screen.
			m_RTTCamera.clearFlags = CameraClearFlags.Depth;
			m_RTTCamera.cullingMask = 1 << (c_RTTLayer);
		}

		private void CreateRenderTexture()
		{
			// The size is fixed to the screen at Awake; later resolution changes are not followed.
			m_RenderTexture = new RenderTexture(Screen.width, Screen.height, 8, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Default);
			// Point filtering keeps each texel mapped to one screen pixel.
			m_RenderTexture.filterMode = FilterMode.Point;
			m_RenderTexture.Create();
		}

		private void CreateMaterial()
		{
			if(m_Material == null)
			{
				m_Material = new Material(Shader.Find("Unlit/Texture"));
				m_Material.name = "RTTMaterial";
			}
			m_Material.mainTexture = m_RenderTexture;
		}
		
		private void CreateMeshRenderer()
		{
			GameObject quad = GameObject.CreatePrimitive(PrimitiveType.Quad);
			quad.name = "RTTQuad";
			quad.transform.parent = transform;
			m_QuadRenderer = quad.GetComponent<MeshRenderer>();
			m_QuadRenderer.sharedMaterial = m_Material;
			m_QuadRenderer.gameObject.layer = c_RTTLayer;
		}

		private void AdjustQuadTransform()
		{
			Vector3 scale = Vector3.one;
			// With the default orthographicSize of 5 this gives 10 units, the height of that
			// camera's view (2 × 5). The width follows the aspect ratio, e.g. 1920×1080 gives
			// 17.78.
			scale.y = 100.0f / (2.0f * m_RTTCamera.orthographicSize);
			scale.x = scale.y * Screen.width / Screen.height;
			m_QuadRenderer.transform.localScale = scale;

			Vector3 pos = Vector3.forward;
			pos.x = -1.0f / Screen.width;
			pos.y = -1.0f / Screen.height;
			m_QuadRenderer.transform.position = pos;
		}
	}
}
