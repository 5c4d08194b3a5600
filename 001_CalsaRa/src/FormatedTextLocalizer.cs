/*
 * Builds localized text for a tk2d text mesh, formatting several localized ids into one string
 * when more than one is set.
 */
using UnityEngine;
using JalbeVio;

[RequireComponent(typeof(tk2dTextMesh))]
public sealed class FormatedTextLocalizer : TextLocalizerBase
{
    [SerializeField] string[] m_TextIds = null;

    //-----------
    protected override string ComputeText(tk2dTextMesh textMesh)
    {
        if(m_TextIds == null || m_TextIds.Length == 0){
            // With no ids, the mesh's current text is itself used as the id.
            return Localization.GetLocalizedText(textMesh.text);
        }
        
        if(m_TextIds.Length == 1){
            return Localization.GetLocalizedText(m_TextIds[0]);
        }
        
        // The first id gives the format string and the rest give its arguments. If the first
        // localizes to "{0} - {1}" and the others to "A" and "B", the result is "A - B".
        string text = Localization.GetLocalizedText(m_TextIds[0]);

        object[] par = new object[m_TextIds.Length - 1];

        for(int i=0;i<par.Length;i++){
            par[i] = Localization.GetLocalizedText(m_TextIds[i + 1]);
        }

        return string.Format(text, par);
    }
}
