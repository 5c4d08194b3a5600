using UnityEngine;
using JalbeVio;

/// <summary>
/// Base class of the text localizer component.
/// </summary>
public abstract class TextLocalizerBase : XKBehaviour
{
	protected abstract string ComputeText(tk2dTextMesh textMesh);

	private void OnEnable()
	{
		tk2dTextMesh textMesh = GetComponent<tk2dTextMesh>();
		textMesh.SetupTk2dTextMesh(ComputeText(textMesh));

		// Only needed the first time the text is set.
		enabled = false;
	}
}
