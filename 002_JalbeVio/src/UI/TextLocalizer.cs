using UnityEngine;
using UnityEngine.UI;

namespace JalbeVio.UI
{
	public class TextLocalizer : XKBehaviour
	{
		// Text identifier override inside inspector parameters : Allows a simple control text element to use multiple time the same text (like a title)
		public string m_OverridenTextId = ""; // Editable
		private string m_TextId = "";

		void OnEnable()
		{
			Text text = GetComponent<Text>();
			if(text.IsValid(name + ".Text") == true)
			{
				if(m_TextId == "")
					m_TextId = text.text;

				string id = m_TextId;
				if(m_OverridenTextId != "")
					id = m_OverridenTextId;

				text.text = Localization.GetLocalizedText(id);
			}
			enabled = false;
		}
	}
}
