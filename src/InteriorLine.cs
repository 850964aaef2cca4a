/*
 * Draws a line through StaticLine, setting its shared material to white and passing lineWidth to
 * the shader's _LineWidth, for either a point array or a two-point segment.
 */
using UnityEngine;

public class InteriorLine : StaticLine
{


    //-------------------------------------------------------------------------
    protected override void Awake() {
        base.Awake();
        meshRenderer.sharedMaterial.color = Color.white;
        meshRenderer.sharedMaterial.SetFloat("_LineWidth", lineWidth);
    }

    public void DrawLine(Vector3[] line) {
        GenerateMesh (line);
    }

    public void DrawLine(Vector3 a, Vector3 b) {
        GenerateMesh (new Vector3[2]{ a, b });
    }

}
