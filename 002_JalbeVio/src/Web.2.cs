using UnityEngine;
using System.Collections;

namespace JalbeVio
{
	public static partial class Web
	{
		public class WWWDataForm : WWWData
		{
			public WWWForm Form
			{
				get { return m_Form; }
			}
		}
  
		// ------------------------------------------------------------------------
		public class WWWDataHeader : WWWData
		{
			public Hashtable Header
			{ get { return m_Header; } }

			public byte[] Datas
			{ get { return m_Datas; } }
		}
	}
}
