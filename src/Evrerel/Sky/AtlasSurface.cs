/*
 * Draws text labels for the current atlas's features as one combined mesh and fades the whole
 * layer in and out. Init builds one label mesh per feature from the atlas. Each transformation
 * update then picks which of those meshes enter the combined mesh, using the viewing angle and the
 * label's on-screen size. Show and Hide drive an AnimatedFloat whose value is copied into alpha
 * every frame and passed to the material. When the font texture is rebuilt, a flag is raised so
 * label UVs are refreshed before the next combine.
 */
using System;
using Evrerel.MathLib;
using Evrerel.Sky.Atlas;
using UnityEngine;
using ESky.Runtime.Settings;

namespace Evrerel.Sky
{
  public class AtlasSurface : BaseSurface
  {
    public Font font;
    public int fontSize;
    public string POIName = string.Empty;

    private CombineInstance[] combineMeshes;
    private Mesh[] poiMeshes;
    private Mesh emptyMesh;
    private FeatureData[] fdata;
    private bool shouldUpdateUV;
    private AnimatedFloat showAlpha = new AnimatedFloat();
    public float alpha;

    public float animationTime = 1;

    public AtlasSurface() : base() { }

    /// <summary>
    /// Fills the parallel arrays fdata, poiMeshes and combineMeshes with the atlas feature count,
    /// so index i refers to the same feature in all three; every other method expects Init to have
    /// run.
    /// </summary>
    public override void Init(SolarObject solarObject) {
      base.Init(solarObject);

      PlanetAtlas a = AtlasProvider.Instance.CurrentAtlas;
      int count = a.FeatureDataCount;
      poiMeshes = new Mesh[count];
      fdata = new FeatureData[count];
      emptyMesh = new Mesh();
      combineMeshes = new CombineInstance[count];
      for(int i = 0; i < count; i++) {
        fdata[i] = a.GetFeatureDataByIndex(i);
        poiMeshes[i] = POIMeshBuilder.Instance.MakeMesh(fdata[i], font, fontSize);
      }
    }

    void Awake() {
      meshFilter = GetComponent<MeshFilter>();
    }

    /// <summary>
    /// Font texture rebuilds move glyph UVs, so the surface subscribes while enabled and also
    /// forces one UV refresh on each enable.
    /// </summary>
    void OnEnable() {
      font.textureRebuildCallback += MarkUVForRebuild;
      shouldUpdateUV = true;
    }

    void OnDisable() {
      font.textureRebuildCallback -= MarkUVForRebuild;
    }

    private void MarkUVForRebuild() {
      shouldUpdateUV = true;
    }

    /// <summary>
    /// Rewrites the UVs of each existing label mesh in place instead of rebuilding the meshes.
    /// </summary>
    private void UpdateUVS() {
      shouldUpdateUV = false;
      for(int i = 0; i < fdata.Length; i++) {
        POIMeshBuilder.Instance.UpdateTextMeshUV(ref poiMeshes[i], fdata[i].name, font, fontSize);
      }
    }

    /// <summary>
    /// If the surface is already active and no fade is running, it completes at once; otherwise it
    /// activates and animates showAlpha between the current alpha and 1.
    /// </summary>
    protected override void Show() {
      if(gameObject.activeSelf && !showAlpha.Processing) {
        OnShowDone();
        return;
      }
      gameObject.SetActive(true);
      showAlpha.StartAnimation(1, alpha, Curve.NonLinear, animationTime);
      showAlpha.OnFinish = OnShowDone;
    }

    /// <summary>
    /// Mirrors Show with a target of 0; the GameObject is not deactivated here.
    /// </summary>
    protected override void Hide() {
      if(!gameObject.activeSelf && !showAlpha.Processing) {
        OnHideDone();
        return;
      }
      showAlpha.StartAnimation(0, alpha, Curve.NonLinear, animationTime);
      showAlpha.OnFinish = OnHideDone;
    }

    /// <summary>
    /// Overrides the base Update without calling it, so the only per-frame work is advancing the
    /// fade.
    /// </summary>
    protected override void Update() {
      alpha = showAlpha.Update(Time.deltaTime);
    }

    /// <summary>
    /// Inactive surfaces skip all work, including pending UV refreshes, until they are active
    /// again.
    /// </summary>
    protected override void UpdateTransformation() {
      if(!gameObject.activeInHierarchy) {
        return;
      }
      base.UpdateTransformation();
      if(shouldUpdateUV) {
        UpdateUVS();
      }
      // 0.5 is the cosine of 60 degrees, so a label needs both the camera direction and the
      // surface normal within 60 degrees of the viewer.
      float cosCritAngle = 0.5f;

      Vector3 center = transform.position;
      // Example: a pixel size of 3840 on a 1920x1080 screen gives 3840 / (1920 * 2) = 1.
      float pixelScale = SkyCoreBase.Viewer.PixelSize(solarObject) / (Mathf.Max(Screen.width, Screen.height) * 2.0f);
      meshRenderer.material.SetFloat("PSS", pixelScale);
      meshRenderer.material.SetFloat("_Alpha", alpha);
      meshRenderer.material.SetColor("_Color", mainColor);
      for(int i = 0; i < fdata.Length; i++) {
        FeatureData fd = fdata[i];
        // Scene features whose name starts with "Scene" never get a label; their slot holds the empty mesh.
        if(fd.kind == (int)FeatureType.Scene && fd.name.StartsWith("Scene")) {
          combineMeshes[i].mesh = emptyMesh;
          continue;
        }

        Vector3 poiPosition = transform.TransformPoint(fd.loc);
        Vector3 currentPOINormal = (poiPosition - center).normalized;
        Vector3 POIToCamDistance = ((Vector3)((Vector3D)poiPosition - SkyCoreBase.Viewer.Position)).normalized;
        Vector3 cameraDir = (Vector3)SkyCoreBase.Viewer.Forward;
        Vector3 centerToCameraDistance = ((Vector3)((Vector3D)center - SkyCoreBase.Viewer.Position)).normalized;

        float dotCam = Vector3.Dot(cameraDir, POIToCamDistance);
        float dotPOI = Vector3.Dot(-centerToCameraDistance, currentPOINormal);
        bool passCritAngle = dotCam >= cosCritAngle && dotPOI >= cosCritAngle;
        // When the body spans less than twice the larger screen dimension, the angle test is
        // ignored and only the size test below applies.
        if(pixelScale < 2) {
          passCritAngle = true;
        }

        // Example: drawSize 2 at pixelScale 1 gives 2, which is above 1.7, so the label is hidden;
        // drawSize 0.5 gives 0.5 and passes.
        float poisize = fd.drawSize * pixelScale;

        float threshold = 0.1f;
        float upperBound = 1.7f;
        if(poisize < threshold || poisize > upperBound) {
          passCritAngle = false;
        }
        if(passCritAngle) {
          combineMeshes[i].transform = Matrix4x4.identity;
          combineMeshes[i].mesh = poiMeshes[i];
        } else {
          combineMeshes[i].mesh = emptyMesh;
        }
      }
      // Every slot holds either its label mesh or the shared empty mesh, so the combine always
      // receives one entry per feature.
      meshFilter.mesh.CombineMeshes(combineMeshes);
    }

    public override bool IsReady
    {
      get { return true; }
    }
  }
}
