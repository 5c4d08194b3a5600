/*
 * Scales the object so that its texture's pixel size maps onto world units measured from its mesh.
 * The mesh bounds pick the plane (XY when the y extent is over 1, otherwise XZ) and the unit
 * length, and the texture width and height divided by that unit become the scale. Update reruns
 * the whole measurement every frame, and Scale skips the write when the size has not changed. In
 * play mode the component disables itself after its first successful pass, while in the editor it
 * keeps tracking changes.
 */
using UnityEngine;
using JalbeVio;

[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
[ExecuteInEditMode]
public sealed class ScaleFromTexture : XKBehaviour {
    public enum EAxes {
        XY,
        XZ,
        None,
    }

    // private
    private float m_Unit = 0;
    private int m_Width = 0;
    private int m_Height = 0;
    private EAxes m_Axes = EAxes.None;

    // methods
    protected override void Start() {
        base.Start();

        bool isPlaying = Application.isPlaying;

        Mesh mesh = GetComponent<MeshFilter>().sharedMesh;
        if (mesh == null) {
            if (isPlaying) {
                XKLog.Log("Error", string.Format("Mesh is null on {0}", name));
            }
            return;
        }

        Vector3 size = mesh.bounds.size;
        if (size.y > 1f) {
            m_Axes = EAxes.XY;
            m_Unit = size.y;
        }
        else {
            m_Axes = EAxes.XZ;
            m_Unit = size.z;
        }

        Material material = GetComponent<Renderer>().sharedMaterial;
        if (material == null) {
            if (isPlaying) {
                XKLog.Log("Error", string.Format("Material is null on {0}", name));
            }
            return;
        }

        Texture texture = material.mainTexture;
        if (texture == null) {
            if (isPlaying) {
                XKLog.Log("Error", string.Format("Texture is null on {0}", name));
            }
            return;
        }
        Scale(texture.width, texture.height);
    }

    protected override void Update() {
        base.Update();
        Start();
    }
    
    private void Scale(int width, int height) {
        if (m_Width != width || m_Height != height) {
            switch (m_Axes) {
                case EAxes.XY :
                    // Example: a mesh 2 units high and a 256 by 128 texture give a scale of (128,
                    // 64, 1).
                    transform.localScale = new Vector3(width / m_Unit, height / m_Unit, 1);
                    break;
                case EAxes.XZ :
                default :
                    transform.localScale = new Vector3(width / m_Unit, 1, height / m_Unit);
                    break;
            }

            m_Width = width;
            m_Height = height;
        }

        if (Application.isPlaying) {
            enabled = false;
        }
    }
}
