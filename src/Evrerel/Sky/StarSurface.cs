/*
 * Draws a star's surface as a Unity component that switches its mesh and material by level of
 * detail (LOD), based on how many pixels the star covers on screen. LoadResources works out the
 * LOD from PixelSize and sends one async mesh-and-material request at a time. Its callback
 * installs the result, records currentLOD and sets IsReady. Every frame the component sets its
 * scale from Size, scrolls two detail textures in opposite directions and tints the material.
 * Before each render it also sets an anti-aliasing factor from the same pixel size.
 * UnloadResources releases everything, but only while the object is inactive.
 */
using UnityEngine;
using System.Linq;
using Evrerel.MathLib;
using System.Collections.Generic;

namespace Evrerel.Sky {
public class StarSurface : MonoBehaviour 
{
    /// <summary>
    /// Sets the length of the shaders array and the top of the LOD range 0..MAX_LODS. LOD MAX_LODS
    /// is one past the last index, and ResourcesByLOD clamps it.
    /// </summary>
    public static int MAX_LODS = 4;

    public SkyObject skyObject;
    public Color color = Color.white;
    public float Size = 0.001f;
    public MeshRenderer meshRenderer;
    public MeshFilter meshFilter;
	
	/// <summary>
	/// Holds one shader name per LOD. Null or empty entries fall back to the nearest lower filled
	/// entry through ResourcesByLOD.
	/// </summary>
	public string[] shaders = new string[MAX_LODS];
    public float Speed = 0.3f;

    public string meshPrefix;
    public string textureName;

    private Texture2D gradientTexture;

    protected LodResource<Mesh> lodMesh;
    protected LodResource<Material> lodMaterial;
    protected bool isLoading;
    protected Matrix4x4 mvp1 = Matrix4x4.identity;

    /// <summary>
    /// A value of -1 means nothing is loaded or requested, so the next LOD computed always differs
    /// and starts a load.
    /// </summary>
    protected int currentLOD = -1;
    protected int targetLOD = -1;

    public virtual void Start()
    {
        // The object starts hidden. While it stays inactive, UnloadResources is allowed to release
        // its assets.
        gameObject.SetActive(false);
    }

    void OnWillRenderObject()
    {
       // Pixel size as a share of screen height, clamped to 0..1, maps linearly to 3..6; a star
       // half the screen high gets 4.5.
       var toSize = Mathf.Clamp01(PixelSize / Screen.height);
       meshRenderer.material.SetFloat("_AAFactor", Mathf.Lerp(3.0f, 6.0f, toSize)); 
    }

    void Update()
    {
         SurfaceUpdate();
    }

    protected virtual void SurfaceUpdate()
    {
         UpdateTransformation();
         UpdateMaterial();
    }

    protected virtual void UpdateMaterial()
    {
        // The gradient is loaded once and cached until UnloadResources clears it.
        if(null == gradientTexture) gradientTexture = Resources.Load("Textures/Gradient") as Texture2D;
        meshRenderer.material.SetTexture("_LightTex", gradientTexture);
        // With Speed 0.3 at 50 seconds, v is 2.5 and Speed*v is 0.75. IEEERemainder by 1 turns
        // that into -0.25, keeping the offset within -0.5..0.5.
        var v = Time.timeSinceLevelLoad / 20.0;      
        var tx = (float)System.Math.IEEERemainder(Speed * v, 1.0);
        meshRenderer.material.SetTextureOffset("_DetailLTex", new Vector2(tx, 0));
        meshRenderer.material.SetTextureOffset("_DetailRTex", new Vector2(-tx, 0));
      
        // The color is scaled by the shared "starMultiplier" color, so one visual setting tints
        // every star.
        meshRenderer.material.SetColor("_Color", color * VisualState.GetColorByKey("starMultiplier", null));
    }

    protected virtual void UpdateMesh(LodResource<Mesh> newLodMesh)
    {        
        lodMesh = newLodMesh;
        meshFilter.mesh = lodMesh.Asset;
    }

    public virtual float PixelSize 
    { 
        get
        {
            // Size is the star's angular size relative to the view tangent; for example, a
            // 1000-pixel-high screen, Size 0.001 and Tan 1 give 1 pixel.
            return (float)((Screen.height * Size) / SkyCoreBase.Viewer.Tan);
        }
    }

    public virtual void LoadResources()
    {
        int newLOD = LODNumber;

        // move to load
        if(newLOD != targetLOD && isLoading == false) 
        {
          // The flag blocks any new request until the callback runs, so targetLOD stays fixed
          // during a load.
          isLoading = true;
          
          targetLOD = newLOD;
          
          // The callback runs either immediately below, when the work has already completed, or
          // later from the loader.
          System.Action<LodMeshAndMaterial> callback = (meshMat) =>
          {
            if(meshMat.LodMaterial != null && meshMat.LodMesh != null) 
            {
              // targetLOD can change mid-load only through UnloadResources, which sets it to -1,
              // so a result that arrives after an unload installs no material.
              if(meshMat.LodMaterial.Lod == targetLOD)
                {
                    lodMaterial = meshMat.LodMaterial;
                  meshRenderer.material = lodMaterial.Asset;

                  UpdateTransformation();
                  UpdateMaterial();
                }

                // The mesh is installed once some material exists, and its LOD then becomes
                // currentLOD.
                if(lodMaterial != null) 
                {
                    UpdateMesh(meshMat.LodMesh);
                  
                  currentLOD = targetLOD;
                 IsReady = true;
                }
            }
            // Cleared even when the mesh or material came back null, so a failed load is retried
            // on the next LoadResources call.
            isLoading = false;
          };

          // Detail textures use min(2, LOD) formatted as two digits: LOD 1 loads "StarDetailL01",
          // while LODs 3 and 4 both use "…02".
          var work = LodResourceLoader.MainLoader.EnqueueLoadMeshAndMaterialAsync(
                ResourcesByLOD(targetLOD, shaders), 
                textureName, meshPrefix, targetLOD, callback, 
                ResourceSourceType.StreamingAssetsAssetBundle,
                ResourceSourceType.StreamingAssetsAssetBundle,
                null,
                new LodMaterialLoadParams()
                {
                    MaterialTextureNameToParams = new Dictionary<string, LodMaterialTextureLoadParams>()
                    {
                        { "DetailL", new LodMaterialTextureLoadParams{ CustomFullName = LodResourceLoader.MainLoader.Helper.GetAssetBundleStreamingAssetsPath("Stars/Detail/StarDetailL" + System.Math.Min(2, targetLOD).ToString("00"), typeof(Texture)) } },
                        { "DetailR", new LodMaterialTextureLoadParams{ CustomFullName = LodResourceLoader.MainLoader.Helper.GetAssetBundleStreamingAssetsPath("Stars/Detail/StarDetailR" + System.Math.Min(2, targetLOD).ToString("00"), typeof(Texture)) } }
                    }
                }
                );
          if(work.IsCompleted)
          {
              callback(work.LoadedResource);
          }
        }
    }

    protected virtual int LODNumber   
    { 
        get
        {
            // When preloading is supported, half the larger screen side stands in for the pixel
            // size, which pushes the LOD toward its top.
            var ps = VisualState.SupportPreloadSelectedObject() ? Mathf.Max(Screen.width, Screen.height) /2 : PixelSize;
            
            if(ps < 1)
            {
                return 0;
            }
            else
            {
                // A size of 100 pixels gives 200, whose closest power of two is 256; log2 of that
                // is 8, and 8-6 gives LOD 2. A size of 40 gives 80, then 64, then 6, then LOD 0.
                return Mathf.Clamp((int)Mathf.Log(Mathf.ClosestPowerOfTwo((int)ps * 2), 2) - 6, 0, MAX_LODS); // 0 - min, 4 - max
            }
        }
    }
    
    public virtual void UnloadResources()
    {
        // An active star keeps its assets; release happens only after it is deactivated.
        if (gameObject.activeSelf) {
            return;
        }

        meshRenderer.material = null;
        lodMaterial = null;

        meshFilter.mesh = null;
        lodMesh = null;
        
        gradientTexture = null;
        // Resetting to -1 makes the next LoadResources request a load again, whatever the LOD.
        currentLOD = targetLOD = -1;

        IsReady = false;
    }

	protected string ResourcesByLOD(int lod, string[] resoures)
    {
        // The LOD is clamped into the array, then the search walks down to the first non-empty
        // entry. For {"A",null,"C",null}, LOD 3 gives "C" and LOD 1 gives "A". If every entry is
        // empty, entry 0 is returned as it is.
        lod = Mathf.Clamp(lod, 0, resoures.Length - 1);
        for (; lod >= 0; --lod)
        {
            if(resoures[lod] != null && resoures[lod] != string.Empty)
            {
                return resoures[lod];
            }
        }
        return resoures[0];
    }

    /// <summary>
    /// Becomes true after the first mesh is installed and false after UnloadResources.
    /// </summary>
    public virtual bool IsReady { get; protected set; }

    public virtual void UpdateTransformation()
    {
        transform.localScale = Vector3.one * Size;
    }
}

}
