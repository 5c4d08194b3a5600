/*
 * Scales every first-channel UV of the object's mesh into the rectangle at uvPos with size uvSize,
 * e.g. (0.5,0.5) into pos (0.25,0), size (0.5,0.5) gives (0.5,0.25). The mesh comes from a skinned
 * renderer, or only under the editor from a MeshFilter. Otherwise it logs and returns, and earlier
 * mappings are not undone.
 */
using UnityEngine;

namespace JalbeVio.Graphics
{
	public class ModifyUVForTk2DAtlas : XKBehaviour {
		
		public void ModifyUV(Vector2 uvPos, Vector2 uvSize)
		{
			Mesh mesh = null;
			if(GetComponent<Renderer>().GetType() == typeof(SkinnedMeshRenderer))
				mesh = (GetComponent<Renderer>() as SkinnedMeshRenderer).sharedMesh;
			else if(Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor)
			{
				if(!Application.isPlaying)
					mesh = GetComponent<MeshFilter>().sharedMesh;
				else
					mesh = GetComponent<MeshFilter>().mesh;
			}
			if(mesh == null)
			{
				XKLog.LogRed ("Mesh not found on " + name);
				return;
			}
	
			Vector2[] uvs = mesh.uv;
			for(int i=0; i<uvs.Length; ++i)
				uvs[i] = uvPos + new Vector2(uvs[i].x * uvSize.x, uvs[i].y * uvSize.y);
			mesh.uv = uvs;
		}
	}
}
