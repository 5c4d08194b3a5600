/*
 * Defines two request variants for the Web helper. WWWDataForm adds a WWWForm, and WWWDataHeader
 * adds a raw byte body with a header table. Each passes the URL, callbacks, parameters, nbCall and
 * timeOut straight to the WWWData constructor and only stores its extra fields.
 */
using UnityEngine;
using System.Collections;

namespace JalbeVio
{
	public static partial class Web
	{
		public enum EContent
		{
			Text,
			Texture
		}

		public class WWWDataForm : WWWData
		{
			private WWWForm m_Form;

			public WWWDataForm(string url, WWWForm form, CallBackWWWSucceed succeed,
				CallBackWWWFailed failed, object[] parameters, int nbCall, float timeOut) : base(url, succeed, failed, parameters, nbCall, timeOut)
			{ m_Form = form; }

			public WWWForm Form
			{
				get { return m_Form; }
			}
		}
  
		// ------------------------------------------------------------------------
		public class WWWDataHeader : WWWData
		{
			private Hashtable m_Header;
			private byte[] m_Datas;

			/// <summary>
			/// The byte array and header table are kept as the same objects the caller passed in,
			/// so changing them later changes this request's data.
			/// </summary>
			public WWWDataHeader(string url, byte[] datas, Hashtable header, CallBackWWWSucceed succeed,
				CallBackWWWFailed failed, object[] parameters, int nbCall, float timeOut) : base(url, succeed, failed, parameters, nbCall, timeOut)
			{ m_Datas = datas; m_Header = header; }

			public Hashtable Header
			{ get { return m_Header; } }

			public byte[] Datas
			{ get { return m_Datas; } }
		}
	}
}
