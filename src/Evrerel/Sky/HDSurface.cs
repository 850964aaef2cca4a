/*
 * Adds a high-detail rendering path to a body by creating an Obj6 child and feeding it state each
 * frame. Init finds the owner surface on the parent BaseBody, which may be a solid or a clouds
 * surface. Start builds the Obj6 with a main layer and, if the owner has clouds, a clouds layer.
 * Update copies colors, shadow, cloud rotation, positions and light into it. When the body is
 * large on screen and Obj6 is ready, it hides the owner's renderer and lets Obj6 draw instead.
 * Transformation matrices are published as shader globals.
 */
using UnityEngine;
using System.Collections.Generic;
using Evrerel.MathLib;
using Evrerel.Sky.HiRes;

namespace Evrerel.Sky
{
  public class HDSurface : BaseSurface
  {
    private Obj6 _hdSurfaceImpl;
    private int _cloudsLayer;
    public BaseSurface owner;
    public CloudsSurface ownerCloudsSurface;
    public SolidSurface ownerSolidSurface;

    /// <summary>
    /// Reused each frame as the target of CalculateMatrix for the clouds layer.
    /// </summary>
    private Matrix4x4 mvp_cloud = Matrix4x4.zero;
    private Color currentColor = Color.black;
    public override void Init(SolarObject solarObject)
    {
      base.Init(solarObject);
      // When owner was not set beforehand, it becomes the first main surface of the parent
      // BaseBody; the two typed casts leave null for whichever type it is not.
      if(owner == null){
        BaseBody bb = transform.parent.GetComponent<BaseBody>();
        if(bb != null)
        {
          owner = bb.GetSurface(bb.mainSurfaceNames[0]);
          ownerSolidSurface = owner as SolidSurface;
          ownerCloudsSurface = owner as CloudsSurface;
        }
      }
    }

    protected override void UpdateTransformation()
    {
      // Does not call the base method; it publishes mvp1 globally and, for clouded bodies, a
      // separate matrix built from the clouds layer's transform.
      Shader.SetGlobalMatrix("mvp1_global", mvp1);
      if(ownerCloudsSurface != null && _hdSurfaceImpl != null) {
        BaseBody.CalculateMatrix(ref mvp_cloud, solarObject, _hdSurfaceImpl.layers[_cloudsLayer].transform, Vector3D.zero, true);
        Shader.SetGlobalMatrix("mvp1_global_cloud", mvp_cloud);
      }
    }

    void Start()
    {
      GameObject go = new GameObject();
      go.name = "Obj6";
      go.transform.parent = transform;
      _hdSurfaceImpl = go.AddComponent<Obj6>();

      // The name passed to Obj6 has its first letter uppercased, for example "earth" becomes
      // "Earth"; an empty name would fail at tag[0].
      int texPartsSize = 4;
      {
        int lvl = 5;
        string tag = solarObject.name;
        _hdSurfaceImpl.Init(char.ToUpper(tag[0]) + tag.Substring(1), texPartsSize, lvl);
        {
          List<string> finalTextureNames = new List<string>();
          finalTextureNames.Add("_MainTex");
          finalTextureNames.Add("_BumpTex");

          string basicShaderPath = "Surface/PlanetBump";
          _hdSurfaceImpl.AddLayer(finalTextureNames, basicShaderPath, "MainSurface");
        }
        if(ownerCloudsSurface != null)
        {
          List<string> finalTextureNames = new List<string>();
          finalTextureNames.Add("_CloudsTex");
          // _cloudsLayer stays 0 when there are no clouds, and it is read only when
          // ownerCloudsSurface is set.
          _cloudsLayer = _hdSurfaceImpl.AddLayer(finalTextureNames, "Surface/CloudsOnly", "CloudsSurface");
        }
        _hdSurfaceImpl.hasCamera = true;
        _hdSurfaceImpl.transform.localScale = Vector3.one;
        _hdSurfaceImpl.transform.localPosition = Vector3.zero;
        gameObject.SetLayerRecursively(gameObject.layer);
        _hdSurfaceImpl.transform.localRotation = Quaternion.identity;
        // Obj6 starts hidden; Update decides each frame whether it renders.
        _hdSurfaceImpl.ShouldRender = false;
      }
    }

    /// <summary>
    /// Relies on Start having created _hdSurfaceImpl and on owner being set.
    /// </summary>
    protected override void Update()      
    {
      base.Update();
      UpdateColors(mainColor);
      // 0.2 matches the starting shadow value of BaseLoadingSurface.
      _hdSurfaceImpl.SetShadow(ownerSolidSurface == null ? 0.2f : ownerSolidSurface.Shadow);
      if(ownerCloudsSurface != null) {
        _hdSurfaceImpl.SetColorForLayer(_cloudsLayer, ownerCloudsSurface.CloudsColor);
        // The clouds offset lies between -0.5 and 0.5, so this gives a rotation of -180 to 180
        // degrees that follows the scrolling texture.
        _hdSurfaceImpl.SetAngleRotForLayer(ownerCloudsSurface.CloudsOffset.x * 360, _cloudsLayer);
      }
      _hdSurfaceImpl.solarObjectPosition = solarObject.position;
      _hdSurfaceImpl.objectTransformPosition = transform.position;
      _hdSurfaceImpl.roundingCompensation = solarObject.position - (Vector3D)transform.position;
      // Integer division by 512, for example a pixel size of 1300 gives layer 2.
      _hdSurfaceImpl.SetCommonDrawLayer((int)(SkyCoreBase.Viewer.PixelSize(solarObject) / 512));

      Vector3 light = (Vector3)(-solarObject.realPosition).normalized;
      Vector3 inverseLight = transform.InverseTransformDirection(light);
      // Maps x and y from -1 to 1 onto 1 to 0, and z onto 0 to 1; for example a direction of (0,
      // 0, 1) becomes (0.5, 0.5, 1).
      Color lightPos = new Color(0.5f - 0.5f * inverseLight.x, 0.5f - 0.5f * inverseLight.y, 0.5f + 0.5f * inverseLight.z, 0.5f);
      _hdSurfaceImpl.SetLightPos(lightPos);
      if(ownerCloudsSurface != null) {
        _hdSurfaceImpl.SetLightDir(_hdSurfaceImpl.layers[_cloudsLayer].transform.InverseTransformDirection(light));
      }

      // The switch happens once the body spans more than half the smaller screen dimension; until
      // Obj6 is ready, the owner keeps drawing.
      if(SkyCoreBase.Viewer.PixelSize(solarObject) > Mathf.Min(Screen.width, Screen.height) / 2 && _hdSurfaceImpl.IsReady) {
        owner.meshRenderer.enabled = false;
        _hdSurfaceImpl.ShouldRender = true;
      } else {
        owner.meshRenderer.enabled = true;
        _hdSurfaceImpl.ShouldRender = false;
      }
    }

    /// <summary>
    /// Sets the global color only when it changes.
    /// </summary>
    public void UpdateColors(Color c) {
      if(currentColor != c) {
        currentColor = c;
        Shader.SetGlobalColor("_ColorHD", currentColor);
      }
    }

    public override bool IsReady
    {
      get { return true; }
    }

    /// <summary>
    /// Hides Obj6 on re-enable until the next Update reapplies the size test.
    /// </summary>
    void OnEnable() {
      if(_hdSurfaceImpl != null) {
        _hdSurfaceImpl.ShouldRender = false;
      }
    }
    /// <summary>
    /// Gives drawing back to the owner so the body does not vanish while this surface is off.
    /// </summary>
    void OnDisable() {
      owner.meshRenderer.enabled = true;
    }
  }
}
