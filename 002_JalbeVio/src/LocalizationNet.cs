/*
 * Holds static localization state: a wanted language that starts as Unknown, a loading flag, and
 * the loaded AssetBundle, which is exposed read-only through LocalizationBundle.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JalbeVio
{
	//=========================================================================

	public static class LocalizationNet
	{
		public static AssetBundle LocalizationBundle { get { return s_LocalizationBundle; } }

		private static SystemLanguage s_WantedLanguage = SystemLanguage.Unknown;
		private static AssetBundle s_LocalizationBundle = null;
		private static bool s_IsLoading = false;
	}

	//=========================================================================
}
