/*
 * Sends this object's camera into a screen-sized RGB565 render texture with a 16-bit depth buffer,
 * and after each render publishes the camera's target texture to shaders globally as _GrabTex.
 * OnDestroy destroys the texture.
 */
using UnityEngine;
using JalbeVio;

public sealed class SetGlobalTexture : XKBehaviour {
    private RenderTexture rt;

    protected override void Awake() {
        base.Awake();

        rt = new RenderTexture(Screen.width, Screen.height, 16, RenderTextureFormat.RGB565);
        var cam = GetComponent<Camera>();
        cam.targetTexture = rt;
    }

    void OnPostRender() {
        Shader.SetGlobalTexture("_GrabTex", GetComponent<Camera>().targetTexture);
    }

    protected override void OnDestroy() {
        base.OnDestroy();
        if (rt != null) {
            Destroy(rt);
            rt = null;
        }
    }
}
