/*
 * Draws an immediate-mode GUI list with one row per bundle in BundleManager's library, showing
 * filename, state and progress.
 */
using UnityEngine;

namespace JalbeVio.Asset
{
	public class BundleLibraryGUI : XKBehaviour
	{
		private BundleManager m_BundleManager;

		protected override void Start()
		{
			base.Start();
			// OnGUI uses this cached manager, so it depends on Start having run first.
			m_BundleManager = Singleton<BundleManager>.Instance;
		}

		private void OnGUI()
		{
			GUILayout.BeginVertical();

			GUILayout.Space(128);

			foreach(BundleInfo bundle in m_BundleManager.Library.Values)
			{
				GUILayout.BeginHorizontal();
				// Indents each row by half of the screen width minus 620, using integer division;
				// on a 1280-pixel-wide screen that gives 330 pixels.
				GUILayout.Space((Screen.width-620)/2);
				GUILayout.Label(bundle.Filename, GUILayout.Width(120));
				GUILayout.Label(bundle.State.ToString(), GUILayout.Width(100));
				GUILayout.Label(bundle.Progress.ToString(), GUILayout.Width(100));
				GUILayout.EndHorizontal();
			}

			GUILayout.EndVertical();
		}
	}
}
