/*
 * Holds the serializable status record for one asset bundle: its URL, download state and progress,
 * the loaded AssetBundle and any error text.
 */
using System.IO;

using UnityEngine;

namespace JalbeVio.Asset
{
	[System.Serializable]
	public class BundleInfo : XKObject
	{
		public enum EState { Unavailable, Downloading, Available, Error };

		private string m_Url = "";
		private string m_Path = "";
		private object m_Reference = null;
		/// <summary>
		/// The live AssetBundle is left out of serialization, so a deserialized record keeps its
		/// URL and state but has no bundle.
		/// </summary>
		[System.NonSerialized]
		private AssetBundle m_Bundle;
		private float m_Progress = 0.0f;
		private EState m_State = EState.Unavailable;
		private string[] m_AssetNames = null;
		private string m_Error = null;

		/// <summary>
		/// Derived from the URL's last path segment; for example, "bundles/ui.unity3d" gives
		/// "ui.unity3d".
		/// </summary>
		public string Filename { get { return System.IO.Path.GetFileName(m_Url); } }
		public object Reference { get { return m_Reference; } set { m_Reference = value; } }
		public string Url { get { return m_Url; } set { m_Url = value; } }
		public string Path { set { m_Path = value; } }

		public float Progress { get { return m_Progress; } set { m_Progress = value; } }
		public AssetBundle Bundle { get { return m_Bundle; } set { m_Bundle = value; } }

		public EState State { get { return m_State; } set { m_State = value; } }
		/// <summary>
		/// A null error reads back as an empty string, so callers can display it without a null
		/// check.
		/// </summary>
		public string Error { get { if(m_Error == null) return ""; return m_Error; } set { m_Error = value; } }
	}
}
