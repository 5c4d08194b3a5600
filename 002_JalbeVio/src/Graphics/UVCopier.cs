/*
 * On Awake, copies the mesh's first UV set into channel m_UVChannel only when uv2 is empty, then
 * removes this component. m_SharedMesh chooses the shared asset over a per-object copy.
 */
using UnityEngine;
using System.Collections.Generic;

namespace JalbeVio.Graphics
{
	public class UVCopier : XKBehaviour 
	{
		[SerializeField] private int m_UVChannel = 1;
		[SerializeField] private bool m_SharedMesh = true;
		
		protected override void Awake()
		{
			DuplicateUV2FromUV1();
			
			base.Awake();
			
			Destroy(this);
		}

		private void DuplicateUV2FromUV1()
		{
			MeshFilter mf = gameObject.GetComponent<MeshFilter>();
			
			if(mf.IsValid("UVCopier.MeshFilter"))
			{
				Mesh m = m_SharedMesh ? mf.sharedMesh : mf.mesh;
				
				// check if UV2 channels are already filled
				if(m.uv2.Length == 0)
				{
					// copy uvs into uv2 on position 1
					m.SetUVs(m_UVChannel, new List<Vector2>(m.uv));
				}
			}
		}
	}
}
