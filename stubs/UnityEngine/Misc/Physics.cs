// Stand-in for Unity's engine: physics parts. There is no physics engine here: bodies and colliders keep their values,
// and casts hit nothing.
using System;

namespace UnityEngine
{
	public class Rigidbody : Component
	{
		public bool isKinematic { get; set; }
		public bool useGravity { get; set; } = true;
		public bool detectCollisions { get; set; } = true;
		public bool freezeRotation { get; set; }
		public float mass { get; set; } = 1f;
		public float drag { get; set; }
		public float angularDrag { get; set; } = 0.05f;
		public float maxAngularVelocity { get; set; } = 7f;
		public int solverIterations { get; set; } = 6;
		public Vector3 velocity { get; set; }
		public Vector3 angularVelocity { get; set; }
		public Vector3 centerOfMass { get; set; }
		public Vector3 inertiaTensor { get; set; } = new Vector3(1f, 1f, 1f);
		public Quaternion inertiaTensorRotation { get; set; } = Quaternion.identity;
		public CollisionDetectionMode collisionDetectionMode { get; set; }
		public RigidbodyConstraints constraints { get; set; }
		public RigidbodyInterpolation interpolation { get; set; }

		// The body's pose is its transform's.
		public Vector3 position { get { return transform.position; } set { transform.position = value; } }
		public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }

		public bool IsSleeping()
		{
			return false;
		}
	}

	public class Collider : Component
	{
		public bool enabled { get; set; } = true;

		// World bounds: a point at the object's position for a collider of no known shape.
		public virtual Bounds bounds { get { return new Bounds(transform.position, new Vector3(0f, 0f, 0f)); } }
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = new Vector3(1f, 1f, 1f);

		// The box through the transform (position, rotation and scale), as an axis-aligned box.
		public override Bounds bounds
		{
			get
			{
				Transform t = transform;
				Vector3 c = center, s = size;
				float minX = float.MaxValue, minY = float.MaxValue, minZ = float.MaxValue;
				float maxX = float.MinValue, maxY = float.MinValue, maxZ = float.MinValue;
				for (int i = 0; i < 8; i++)
				{
					Vector3 corner = new Vector3(c.x + ((i & 1) != 0 ? s.x : -s.x) * 0.5f, c.y + ((i & 2) != 0 ? s.y : -s.y) * 0.5f, c.z + ((i & 4) != 0 ? s.z : -s.z) * 0.5f);
					Vector3 w = t.TransformPoint(corner);
					minX = Math.Min(minX, w.x); minY = Math.Min(minY, w.y); minZ = Math.Min(minZ, w.z);
					maxX = Math.Max(maxX, w.x); maxY = Math.Max(maxY, w.y); maxZ = Math.Max(maxZ, w.z);
				}
				return new Bounds(new Vector3((minX + maxX) * 0.5f, (minY + maxY) * 0.5f, (minZ + maxZ) * 0.5f), new Vector3(maxX - minX, maxY - minY, maxZ - minZ));
			}
		}
	}

	public static class Physics
	{
		public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			hitInfo = default(RaycastHit);
			return false;
		}

		public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			hitInfo = default(RaycastHit);
			return false;
		}
	}
}
