/*
 * Before each camera renders this object, copies that camera's normalized viewport rectangle (x,
 * y, width, height) into its material's _ViewPort vector, caching the Renderer lookup.
 */
using UnityEngine;
public class BluredInterfaceDynamicObject : MonoBehaviour
{
    // {sync}

    private Renderer mainRenderer = null;

    protected virtual void OnWillRenderObject()
    {
        if (null == mainRenderer)
        {
            mainRenderer = this.GetComponent<Renderer>();
        }

        if (null == mainRenderer || null == mainRenderer.material)
        {
            return;
        }

        var rectView = Camera.current.rect;
        Vector4 viewPort = new Vector4(rectView.x, rectView.y, rectView.width, rectView.height);
        mainRenderer.material.SetVector("_ViewPort", viewPort);
    }
}
