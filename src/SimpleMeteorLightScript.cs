using UnityEngine;

// Simple line implementation, suited for fast travel through the sky.

public class SimpleMeteorLightScript : BaseMeteorLightScript
{
    private static Material sharedMaterial;

    private Renderer meshRenderer;
    private bool hasOwnMaterial;

    private static Color lastSharedColor = Color.black;

    public SimpleMeteorLightScript()
    {
    }

    void Awake()
    {
        if (sharedMaterial == null)
        {
            sharedMaterial = Resources.Load("Materials/SimpleMeteorLight") as Material;
        }
	}

    // Use this for initialization
    void Start()
    {
        meshRenderer = GetComponent<Renderer>();
    }

    // Update is called once per frame
    void Update()
    {
        if (Light == null)
            return;
        var light = Light;

        var directGo = gameObject;
        var tailPosition = light.tailPosition;
        var headPosition = light.headPosition;

        var midpoint = (tailPosition + headPosition) * 0.5f;
        directGo.transform.position = midpoint;

        var direction = headPosition - tailPosition;

        // The up axis follows the streak, so the y scale below spans tail to head.
        var rotation = Quaternion.LookRotation(midpoint, direction);
        directGo.transform.rotation = rotation;

        var width = LineWidth;
        var scale = 
            Evrerel.StarWalk.SkyCore.skyViewer.FieldOfView * // Radians
            Utils.PixelScale(1) / Screen.height *
            16.0f;

        width *= scale;
        directGo.transform.localScale = new Vector3(width, direction.magnitude, width);

        float alpha = light.alpha;

        var renderer = meshRenderer;

        var color = GetColor(alpha);

        if (alpha == 1.0f)
        {
            if (hasOwnMaterial)
            {
                hasOwnMaterial = false;
                // Fully bright again, so the per-object copy is destroyed before falling back to
                // the shared material; otherwise each faded-then-bright meteor leaves an orphaned
                // material behind.
                Destroy(renderer.material);
                renderer.material = null;
                renderer.sharedMaterial = sharedMaterial;
            }

            // When using the shared material, it has to be assigned the right color. 
            // If anything needs it, it will use the most recent material's color.
            if (lastSharedColor != color)
            {
                // The static cache skips redundant writes across all meteors sharing the material.
                lastSharedColor = color;
                sharedMaterial.color = color;
            }
        }
        else
        {
            // Create a new material
            renderer.material.color = color;
            // Reading renderer.material gives this renderer its own copy; the flag records that
            // this copy must be destroyed later.
            hasOwnMaterial = true;
        }
    }

    private Color GetColor(float alpha)
    {
        var color = Color;
        // Only alpha fades: Color.a 0.8 with alpha 0.5 gives 0.4.
        color.a *= alpha;
        return color;
    }
}
