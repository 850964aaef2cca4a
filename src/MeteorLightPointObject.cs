/*
 * Sets a point sprite's colour on demand and, each frame, its size as pixel size over screen
 * height.
 */
using UnityEngine;

public class MeteorLightPointObject: MonoBehaviour
{
    private Renderer meshRenderer;

	#region common interface    
    public float PixelSize { get; set; }
    
    public void UpdateColor(Color color)
    {
        // The renderer is fetched in Start, so calling this before Start throws.
        meshRenderer.material.SetColor("_Color", color);
    }
    #endregion
    
	#region Unity MonoBehaviour
    void Start()
    {
        meshRenderer = GetComponent<Renderer>();
    }
    
    void Update()
    {
        meshRenderer.material.SetFloat("_Scale", PixelSize*Utils.PixelScale(1)/Screen.height);
    }
    #endregion
}
