// Stand-in for Unity's engine: LayerMask, a bit mask of layers (implicit to int).
namespace UnityEngine
{
	public struct LayerMask
	{
		private int m_Mask;

		public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
	}
}
