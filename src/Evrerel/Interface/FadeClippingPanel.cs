/*
 * Post-processes the clipping panel's camera image with an optional fade shader. Awake makes the
 * camera clear to fully transparent black. For each rendered image, the fade widths are scaled by
 * PixelScale and divided by the image size, then passed to the shader as fractions before
 * blitting. The material is created lazily on first access, which also records whether the shader
 * exposes vertical and horizontal fade properties. Without a shader, the image is copied
 * unchanged.
 */
using UnityEngine;

namespace Evrerel.Interface
{
public class FadeClippingPanel: ClippingPanel
{
    RenderTexture renderTexture;
    public Shader fadeShader;
    public float topFade, bottomFade;
    public float leftFade, rightFade;
    Material m_Material;
    bool hasVertical;
    bool hasHorizontal;

    protected Material material
    {
        get
        {
            if (m_Material == null && fadeShader!=null)
            {
                m_Material = new Material(fadeShader);
                m_Material.hideFlags = HideFlags.DontSave;
                hasVertical = m_Material.HasProperty("_FadeTop") && m_Material.HasProperty("_FadeBottom");
                hasHorizontal = m_Material.HasProperty("_FadeLeft") && m_Material.HasProperty("_FadeRight");
            }

            return m_Material;
        }
    }

    public override void Awake()
    {
        base.Awake();
        clippingCamera.backgroundColor = new Color(0f, 0f, 0f, 0f);
        clippingCamera.clearFlags = CameraClearFlags.SolidColor;
    }

    private void OnRenderImage(RenderTexture src, RenderTexture dest)
    {
        if (material!= null)
        {
            if (hasVertical)
            {
                // For example, topFade 10 with PixelScale 2 on a 400-pixel-high image gives 0.05,
                // a twentieth of the height.
                material.SetFloat("_FadeTop", topFade * PixelScale / src.height);
                material.SetFloat("_FadeBottom", bottomFade * PixelScale / src.height);
            }
            if (hasHorizontal)
            {
                material.SetFloat("_FadeLeft", leftFade * PixelScale / src.width);
                material.SetFloat("_FadeRight", rightFade * PixelScale / src.width);
            }
            Graphics.Blit(src, dest, material);
        }
        else
        {
            Graphics.Blit(src, dest);
        }
    }
}
}
