/*
 * Scrolls a texture offset on the renderer's own material instance every frame, in one of three
 * motions, and stops while the Game pause layer is paused. Start copies the material's offset
 * for m_TextureName and registers with the PauseManager singleton, whose Pause and Resume calls
 * toggle m_IsPaused. OnDestroy unregisters. Update advances m_CurrentOffset and writes it to the
 * texture property named m_TextureName.
 */
using UnityEngine;
using JalbeVio.Pause;
using PauseManager = JalbeVio.Pause.PauseManager;

namespace JalbeVio.Graphics
{
	[AddComponentMenu("FenmetraTools/Graphics/ModifyOffsetUV")]
	public class ModifyOffsetUV : XKBehaviour, IPausable
	{
		public enum EStyle
		{
			Linear,
			HorizontalSnake,
			VerticalSnake
		}

		public EStyle		m_Style		= EStyle.Linear;
		/// <summary>
		/// x is the scroll speed; in HorizontalSnake y is the wave amplitude; z is the wave
		/// frequency for both snake styles.
		/// </summary>
		public Vector3	m_OffsetModifier = Vector3.zero;
		public string		m_TextureName = "_MainTex";

		private Material			 m_Material;
		private Vector2 			 m_CurrentOffset = Vector2.zero;
		private PauseManager	 m_PauseManager;
		private bool				 m_IsPaused;

		protected override void Start()
		{
			base.Start();

			if(GetComponent<Renderer>().IsValid(name + ".renderer"))
			{
				m_Material = GetComponent<Renderer>().material;
				// The start value is read from the texture property named by m_TextureName.
				m_CurrentOffset = m_Material.GetTextureOffset(m_TextureName);

				Register (PauseManager.ELayer.Game);
			}
		}

		protected override void Update()
		{
			if (m_IsPaused)
				return;

			switch(m_Style)
			{
				case EStyle.Linear:
					UpdateLinear();
					break;
				case EStyle.HorizontalSnake:
					UpdateHorizontalSnake();
					break;
				case EStyle.VerticalSnake:
					UpdateVerticalSnake();
					break;
				default:
					XKLog.Log("Error", "A style is not ready to be updated: " + m_Style);
					break;
			}

			if(m_Material != null)
			{
				m_Material.SetTextureOffset(m_TextureName, m_CurrentOffset);
			}
		}

		protected override void OnDestroy ()
		{
			base.OnDestroy();
			
			Unregister();

			if (m_Material != null)
				Destroy(m_Material);
		}

		#region IPausable
		/// <summary>
		/// No state is saved, so Resume gets null and ignores it.
		/// </summary>
		public object[] Pause (object layer)
		{
			m_IsPaused = true;
			return null;
		}

		public void Register(object layer)
		{
			m_PauseManager = Singleton<PauseManager>.Instance;
			
			m_PauseManager.RegisterObject(this, layer);
		}

		public void Resume (object[] param, object layer)
		{
			m_IsPaused = false;
		}

		public void Unregister()
		{
			if (m_PauseManager != null)
				m_PauseManager.UnregisterObject(this);
		}
		#endregion

		private void UpdateLinear()
		{
			// Units per second: x 0.5 moves the texture one full repeat every 2 seconds.
			m_CurrentOffset.x += m_OffsetModifier.x * Time.deltaTime;
			m_CurrentOffset.y += m_OffsetModifier.y * Time.deltaTime;
		}

		private void UpdateHorizontalSnake()
		{
			m_CurrentOffset.x += m_OffsetModifier.x * Time.deltaTime;
			// y is recomputed from x rather than accumulated; z about 6.28 gives one full wave per
			// unit of x.
			m_CurrentOffset.y = Mathf.Cos(m_CurrentOffset.x * m_OffsetModifier.z) * m_OffsetModifier.y;
		}
		
		private void UpdateVerticalSnake()
		{
			m_CurrentOffset.y += m_OffsetModifier.x * Time.deltaTime;
			// Here x is both the scroll speed along y and the amplitude of the sideways wave.
			m_CurrentOffset.x = Mathf.Sin(m_CurrentOffset.y * m_OffsetModifier.z) * m_OffsetModifier.x;
		}

		/// <summary>
		/// Rereads the material and its main offset, which discards the accumulated scroll; the
		/// pause registration is unchanged.
		/// </summary>
		public void	ResetScript()
		{
			if(GetComponent<Renderer>().IsValid(name + ".renderer"))
			{
				m_Material = GetComponent<Renderer>().material;
				m_CurrentOffset = m_Material.mainTextureOffset;
			}
		}
	}
}
