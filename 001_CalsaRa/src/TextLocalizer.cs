using UnityEngine;
using JalbeVio;

/// <summary>
/// Adapts text according to the current language.
/// (don't enter simple text, but enter an ID in the Text component !)
/// </summary>
[RequireComponent(typeof(tk2dTextMesh))]
public sealed class TextLocalizer : TextLocalizerBase
{
	[SerializeField] private string m_TextId = string.Empty;

	protected override string ComputeText(tk2dTextMesh textMesh)
	{
		if(m_TextId == string.Empty)
		{
			m_TextId = textMesh.text;
		}
		return Localization.GetLocalizedText(m_TextId);
	}
}
