// Stand-in for Unity's engine: RaycastHit, what a physics cast reports (filled by the Physics stand-in).
namespace UnityEngine
{
	public struct RaycastHit
	{
		public Vector3 point { get; set; }
		public Collider collider { get; set; }
		public Transform transform { get { return collider != null ? collider.transform : null; } }
	}
}
