/*
 * Keeps a record of the culling mask each camera had before a temporary change, so that the change
 * can later be undone. ChangeCullingMask stores the camera's current mask in m_CullingMask and
 * then applies the new mask. RevertCullingMask writes the stored mask back and drops the entry,
 * and ShouldRevertCullingMask reports whether an entry is waiting. Only one change per camera can
 * be outstanding: a second change before a revert is logged and ignored. Clear forgets the pending
 * records without restoring any mask, and Shutdown empties the camera lookup tables.
 */
using UnityEngine;

using System.Collections;

namespace JalbeVio
{
	//=========================================================================

	public class CameraManager : ManagerBase<CameraManager>
	{
		private Camera m_Camera2D;
		private Camera m_Camera3D;
		
		private System.Collections.Hashtable m_Cameras2D = new System.Collections.Hashtable();
		private System.Collections.Hashtable m_Cameras3D = new System.Collections.Hashtable();
		
		private System.Collections.Hashtable m_ReverseCameras2D = new System.Collections.Hashtable();
		private System.Collections.Hashtable m_ReverseCameras3D = new System.Collections.Hashtable();
		
		/// <summary>
		/// Maps a Camera to the culling mask it had before ChangeCullingMask. An entry exists only
		/// while that change is waiting to be reverted.
		/// </summary>
		private System.Collections.Hashtable m_CullingMask = new System.Collections.Hashtable();
		private System.Collections.Hashtable m_RenderingPath = new System.Collections.Hashtable();

        private float m_SmoothCoef = 1;

		#region Constructors
		private CameraManager() 
        { 
        }

		/// <summary>
		/// Returns the instance SingletonConstructor already holds, if there is one. Otherwise it
		/// registers this method as the creator when none is registered, then builds a fresh
		/// manager.
		/// </summary>
		public static XKObject CreateInstance()
		{
			if(SingletonConstructor.ContainsInstance(typeof(CameraManager)))
			{
				return SingletonConstructor.GetInstanceTable(typeof(CameraManager));
			}

			if(SingletonConstructor.ContainsConstructor(typeof(CameraManager)) == false)
			{
				XKLog.Log("Warning", "CameraManager.CreateInstance() was called without being defined " + 
                          "in SingletonCreator tables. This function is not meant to be used directly!");
				SingletonConstructor.PushCreatorTable(typeof(CameraManager), new SingletonConstructor.Construct(CreateInstance));
			}

			return new CameraManager();
		}
		#endregion

		#region PublicMethods
		public bool ShouldRevertCullingMask2D()
		{
			return ShouldRevertCullingMask(m_Camera2D);
		}

		public void ChangeCullingMask2D(int cullingMask)
		{
			ChangeCullingMask(m_Camera2D, cullingMask);
		}

		public void RevertCullingMask2D()
		{
			RevertCullingMask(m_Camera2D);
		}

		/// <summary>
		/// The Hashtable indexer returns null when the camera was never recorded.
		/// </summary>
		public object GetCamera2DReference(Camera cam)
		{
			return m_ReverseCameras2D[cam];
		}

		public object GetCamera3DReference(Camera cam)
		{
			return m_ReverseCameras3D[cam];
		}
		#endregion

		#region ProtectedMethods
		/// <summary>
		/// The saved masks are discarded, not written back, so each camera keeps whatever mask was
		/// last applied to it.
		/// </summary>
		public override void Clear()
		{ 
			base.Clear();

			m_CullingMask.Clear();
			m_RenderingPath.Clear();
		}
		
		public override void Shutdown()
		{
            base.Shutdown();

			m_Cameras2D.Clear();
			m_Cameras3D.Clear();
			
			m_ReverseCameras2D.Clear();
			m_ReverseCameras3D.Clear();
		}
		#endregion

		#region PrivateMethods
		/// <summary>
		/// True exactly when a ChangeCullingMask on this camera has not yet been reverted.
		/// </summary>
		private bool ShouldRevertCullingMask(Camera cam)
		{
			if(cam != null)
			{
				return (m_CullingMask.ContainsKey(cam));
			}
			else
			{
				cam.IsValid("CameraManager.ChangeCullingMask");
			}

			return false;
		}

		private void ChangeCullingMask(Camera cam, int cullingMask)
		{
			if(cam != null)
			{
				// Saving only when no entry exists keeps the first original mask. Overwriting it
				// would lose the value that revert has to restore.
				if(m_CullingMask.ContainsKey(cam) == false)
				{
					// The old mask is stored boxed as an object, and RevertCullingMask unboxes it
					// with an int cast.
					m_CullingMask.Add(cam, cam.cullingMask);
					cam.cullingMask = cullingMask;
				}
				else
				{
					XKLog.Log("Error", "ChangeCullingMask is not possible as some previous changes were performed and not reverted yet");
				}
			}
			else
			{
				cam.IsValid("CameraManager.ChangeCullingMask");
			}
		}

		private void RevertCullingMask(Camera cam)
		{
			if(cam != null)
			{
				if(m_CullingMask.ContainsKey(cam))
				{
					cam.cullingMask = (int)m_CullingMask[cam];
					// Removing the entry is what allows a later ChangeCullingMask on the same
					// camera to go through.
					m_CullingMask.Remove(cam);
				}
				else
				{
					XKLog.Log("Error", "RevertCullingMask is not possible as no changing were performed before this operation");
				}
			}
			else
			{
				cam.IsValid("CameraManager.RevertCullingMask");
			}
		}
		#endregion
	}

	//=========================================================================
}
