/*
 * On Awake, gives every triangle corner its own vertex so no vertex is shared, then disables
 * itself. Triangle index i is made to point at new vertex i. Normals are then either rebuilt per
 * face or set to one averaged direction. AdjustUV is an empty virtual hook for subclasses.
 */
using UnityEngine;

namespace JalbeVio.Graphics
{
	public class NoSharedVertices : XKBehaviour
	{
		[SerializeField] protected bool m_PerFaceNormals = true;

		protected override void Awake()
		{
			base.Awake();

			NoShared();

			enabled = false;
		}
		
		private void NoShared()
		{
			MeshFilter filter = GetComponent<MeshFilter>();

			if (filter == null || filter.sharedMesh == null)
			{
				Debug.Log("No mesh on the selected object");
				return;
			}
			
			// MeshFilter.mesh gives a per-object copy, so the shared mesh asset is left unchanged.
			Mesh mesh = filter.mesh;
			Vector3[] verts = mesh.vertices;
			int[] newVerts = mesh.triangles;
			
			Vector3[] newVerticies = new Vector3[newVerts.Length];
		
			// Copy the shared vertices out into the unique vertices and redirect the triangle pointers
			for (int i = 0; i < newVerts.Length; i++)
			{
				// Example: triangles [0,1,2,2,1,3] yield six vertices, with the triangles
				// rewritten as [0,1,2,3,4,5].
				newVerticies[i] = verts[newVerts[i]];
				newVerts[i] = i;
			}
		
			// Assign new vertices and triangles
			mesh.vertices = newVerticies;
			mesh.triangles = newVerts;

			AdjustNormals(mesh, newVerticies);
			AdjustUV(mesh, newVerticies);

			mesh.RecalculateBounds();
			
			// Save new mesh
			filter.mesh = mesh;
		}

		protected virtual void AdjustNormals(Mesh mesh, Vector3[] vertices)
		{
			if(m_PerFaceNormals)
			{
				mesh.RecalculateNormals();
			}
			else
			{
				Vector3[] normals = mesh.normals;

				// All normals are summed and normalised into one shared direction; a zero sum
				// stays a zero vector.
				Vector3 avg = Vector3.zero;
				for(int i=0; i<normals.Length; ++i)
					avg += normals[i];
				avg.Normalize();

				for(int i=0; i<normals.Length; ++i)
					normals[i] = avg;

				mesh.normals = normals;
			}
		}

		protected virtual void AdjustUV(Mesh mesh, Vector3[] vertices)
		{

		}
	}
}
