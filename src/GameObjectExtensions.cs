/*
 * Two GameObject extensions. The first projects the eight corners of a renderer's world bounds to
 * screen space and takes their extremes to get an enclosing screen rectangle, widened by a border
 * and clamped to the camera's pixel area. The second sets a layer on an object and, by recursion,
 * on all its descendants.
 */
using UnityEngine;

public static class GameObjectExtensions
{
    public static Rect GetObjectScreenRect(this GameObject go, Camera cam, float border)
    {
        // The object must have a Renderer component.
        Renderer r = go.GetComponent<Renderer>();
        Bounds b = r.bounds;
        Vector3 cn = r.bounds.center;
        float ex = b.extents.x;
        float ey = b.extents.y;
        float ez = b.extents.z;

        // Converting each point to Vector2 drops the depth component.
        Vector2[] vp = {
            cam.WorldToScreenPoint(cn + new Vector3(-ex, ey, ez)),
            cam.WorldToScreenPoint(cn + new Vector3(ex, ey, ez)),
            cam.WorldToScreenPoint(cn + new Vector3(ex, -ey, ez)),
            cam.WorldToScreenPoint(cn + new Vector3(-ex, -ey, ez)),
            cam.WorldToScreenPoint(cn + new Vector3(-ex, ey, -ez)),
            cam.WorldToScreenPoint(cn + new Vector3(ex, ey, -ez)),
            cam.WorldToScreenPoint(cn + new Vector3(ex, -ey, -ez)),
            cam.WorldToScreenPoint(cn + new Vector3(-ex, -ey, -ez))
        };

        // Each minimum starts at the far edge and each maximum at zero, so the corners pull them
        // inward. The values are clamped afterwards.
        float xmin = (float)cam.pixelWidth;
        float xmax = 0;
        float ymax = 0;
        float ymin = (float)cam.pixelHeight;

        foreach (Vector3 v in vp)
        {
            xmin = Mathf.Min(xmin, v.x);
            xmax = Mathf.Max(xmax, v.x);
            ymax = Mathf.Max(ymax, v.y);
            ymin = Mathf.Min(ymin, v.y);
        }

        // move xMin left and yMax up by border
        xmin = Mathf.Clamp(xmin - border, 0.0f, (float)cam.pixelWidth);
        ymax = Mathf.Clamp(ymax + border, 0.0f, (float)cam.pixelHeight);

        // move xMax right and yMin down by border
        xmax = Mathf.Clamp(xmax + border, 0.0f, (float)cam.pixelWidth);
        ymin = Mathf.Clamp(ymin - border, 0.0f, (float)cam.pixelHeight);

        // The rectangle uses screen pixels with the origin at the bottom-left. Example: on a
        // 640×480 camera, corners spanning x 100..300 and y 50..200 with border 10 give Rect(90,
        // 40, 220, 170).
        Rect result = new Rect(xmin, ymin, xmax - xmin, ymax - ymin);

        return result;
    }

    public static void SetLayerRecursively(this GameObject gameObject, int layer)
    {

        gameObject.layer = layer;

        // Enumerating a Transform yields only its direct children; the recursive call reaches
        // deeper levels.
        foreach (Transform child in gameObject.transform)
        {
            child.gameObject.SetLayerRecursively(layer);
        }
    }

}
