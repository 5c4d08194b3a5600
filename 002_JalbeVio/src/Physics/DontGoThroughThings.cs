using UnityEngine;

namespace JalbeVio.Physics
{
	[AddComponentMenu("FenmetraTools/Physics/DontGoThroughThings")]
	public class DontGoThroughThings : XKBehaviour
	{
		#region Fields
		float	m_MinimumExtent;
		float	m_PartialExtent;
		
		private float m_SkinWidth = 0.1f; //probably doesn't need to be changed 
		private bool m_CCD = false;
		private int m_LayerMask = 16777215;
		
		private int	m_FramesBeforeCollision = -3;
		#endregion
		#region Properties
		public float 	SkinWidth	{ get { return m_SkinWidth; } set{ m_SkinWidth = value; } }
		public bool 	CCD			{ get { return m_CCD; } set{ m_CCD = value; } }
		public int 		LayerMask	{ get { return m_LayerMask; } set{ m_LayerMask = value; } }
		public int 		FramesBeforeCollision { get { return m_FramesBeforeCollision; } }
		#endregion
		#region Override Functions
		protected override void Start()
		{
			base.Start();
			if ( GetComponent<Rigidbody>() != null )
				Initialize( GetComponent<Rigidbody>() );
		}
		protected override void FixedUpdate()
		{
			//check for high velocity
			LaunchRay();
		}
		#endregion
		#region Functions
		void Initialize(Rigidbody body)
		{
			m_MinimumExtent		= Mathf.Min(Mathf.Min(GetComponent<Collider>().bounds.extents.x, GetComponent<Collider>().bounds.extents.y), GetComponent<Collider>().bounds.extents.z);
			m_PartialExtent		= m_MinimumExtent * (1.0f - m_SkinWidth);
		}
		void LaunchRay() 
		{
			if(GetComponent<Rigidbody>() == null || GetComponent<Rigidbody>().IsSleeping() || GetComponent<Rigidbody>().isKinematic)
			{
				m_FramesBeforeCollision = -2;
				return;
			}
			// have to use earlier used values otherwise 
			// sync issues can occur with physics engine
			// warning: magic numbers...
			if(GetComponent<Rigidbody>().velocity.sqrMagnitude > 0.001f)	//not too slow
			{
				// compute *before* update (to know how far we must check by raytracing)
				Vector3	travelVec	= GetComponent<Rigidbody>().velocity * Time.deltaTime;
				float	travelDist	= travelVec.magnitude;
				RaycastHit hit;
				// raycast always from the "border" (hence minimumextent) of the object
				Vector3 velocityNormed = GetComponent<Rigidbody>().velocity.normalized;
				Vector3 extentVector = velocityNormed * m_MinimumExtent;
				Vector3 rayStart = transform.position + extentVector;
				if(UnityEngine.Physics.Raycast(new Ray(rayStart, velocityNormed), out hit, 1000.0f, m_LayerMask))//long range
				{
					Vector3 impactVector = hit.point;
					// raycast point is actual object position
					float impactDist = (impactVector - rayStart).magnitude;
					// then when will impact happen?
					m_FramesBeforeCollision = (int)(impactDist / travelDist);
					if(m_CCD && travelDist > m_MinimumExtent && impactDist <= travelDist)
					{
						impactVector -= extentVector;
						// offset: don't put the point at hit location if about to "hug" a surface
						// would probably not work if too fast or highly "unregular"
						// ((could probably be computed from actual hit normale to be more accurate))
						impactVector -= travelVec/travelDist * m_PartialExtent * 0.99f;
						//so we just have to act like it really had been stopped           
						GetComponent<Rigidbody>().position = impactVector;
					}
				}
				else
				{
					// no hit whatsoever
					m_FramesBeforeCollision = -1;
				}
			}
		}
		#endregion
	}
}
