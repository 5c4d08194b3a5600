/*
 * Holds a Texture2D, set in the inspector or by code, that ScreenshotManager can fill with each
 * capture.
 */
namespace JalbeVio
{
	using UnityEngine;
	
	
	public class TextureVisualiser
		: XKBehaviour
	{
		[SerializeField]
		private Texture2D m_Texture;
		
		
		public Texture2D Texture
		{
			get { return m_Texture; }
			set { m_Texture = value; }
		}
	}
}
