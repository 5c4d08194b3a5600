/*
 * Resizes a four-vertex quad in its X and Z directions by rewriting corner positions instead of
 * scaling its transform. The Transform overload works only in play mode and takes MeshFilter.mesh,
 * so the edit lands on a per-object copy, then hands that mesh to the Mesh overload.
 */
using UnityEngine;

namespace JalbeVio.Graphics
{
	public static class MeshScaler
	{
		static public void ScaleMesh(Transform transform, Vector3 scale)
		{
			if(!Application.isPlaying)
			{
				XKLog.Log("Error", "You cannot scale a mesh in edit mode since you need it to be instanciated!");
				return;
			}

			MeshFilter meshFilter = transform.gameObject.GetComponent<MeshFilter>();

			if(meshFilter == null)
			{
				XKLog.Log("Error", string.Format("MeshScaler :: ScaleMesh -> {0} has no meshfilter attached", transform.name));
				return;
			}
		
			ScaleMesh(meshFilter.mesh, scale);
		}

		static public void ScaleMesh(Mesh mesh, Vector3 scale)
		{
			mesh.IsValid("MeshScale.ScaleMesh.mesh");

			var vertices = mesh.vertices;

			//We filter only the x and z axis here, since scaling up/down cube
			//won't stretch top faces, it won't be really usable
			float xOffset = (scale.x - 1f) * 0.5f;
			float zOffset = (scale.z - 1f) * 0.5f;

			//I'm sure there is a way to automatize this, but I stopped tweaking it as it works for me for now
			//The time saved to successfully write everything will be way higher than tweaking it for hours
			//probably hours, hell it still possible it's better if i loop though each vector individually
			if(!Matht.MoreOrLessEquals(xOffset, 0))
			{
				vertices[0].x = -(0.5f + xOffset);
				vertices[2].x = -(0.5f + xOffset);
				vertices[1].x =  (0.5f + xOffset);
				vertices[3].x =  (0.5f + xOffset);
			}

			// Vertices 0 and 1 are taken as the -Z side and 2 and 3 as +Z.
			if(!Matht.MoreOrLessEquals(zOffset, 0))
			{
				vertices[0].z = -(0.5f + zOffset);
				vertices[1].z = -(0.5f + zOffset);
				vertices[2].z =  (0.5f + zOffset);
				vertices[3].z =  (0.5f + zOffset);
			}

			mesh.vertices = vertices;

			// Bounds are recomputed so culling matches the new extents.
			mesh.RecalculateBounds();
		}
	}
}
