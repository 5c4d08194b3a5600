using UnityEngine;
using JalbeVio;

public sealed class SetGlobalTexture : XKBehaviour {
    protected override void Awake() {
        base.Awake();

        RenderTexture rt = new RenderTexture(Screen.width, Screen.height, 16, RenderTextureFormat.RGB565);
        var cam = GetComponent<Camera>();
        cam.targetTexture = rt;
    }

    void OnPostRender() {
        Shader.SetGlobalTexture("_GrabTex", GetComponent<Camera>().targetTexture);
    }
}
