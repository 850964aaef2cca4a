/*
 * Base for surfaces whose content comes from a BaseResourceLoaderObject on the same GameObject.
 * The component is looked up on first use and cached. Loading, unloading and readiness are passed
 * through to it. Material updates run only once the loader reports ready. Each update sets the
 * light direction away from the body's position, the color and alpha, and a shadow intensity
 * derived from the body's apparent size.
 */
using UnityEngine;
using Evrerel.MathLib;

namespace Evrerel.Sky
{
  public class BaseLoadingSurface : BaseSurface
  {
    private BaseResourceLoaderObject _loader;
    private float _shadow = 0.2f; 

    protected BaseResourceLoaderObject loader 
    {
      get
      {
        if(_loader == null) {
          _loader = gameObject.GetComponent<BaseResourceLoaderObject>();
        }
        return _loader;
      }
    }

    protected override void Update()
    {
      base.Update();
      if(loader.IsReady)
      {
        UpdateMaterial();
      }
    }

    public override void LoadResources()
    {
      loader.LoadResources();
    }

    public override void UnloadResources()
    {
      loader.UnloadResources();
    }

    protected override void UpdateMaterial()
    {
      Vector3D light = -solarObject.realPosition;
      UpdateLightDir(light.normalized);

      Color c = mainColor;
      c.a *= opacity;
      // The animation alpha is skipped when the body is the target of a landing mission for the
      // current or previous sky object.
      if(!solarObject.HasLandingMission(InfoState.skyObject) && !solarObject.HasLandingMission(InfoState.prevSkyObject)) {
        c.a *= InfoState.AnimationAlpha(solarObject);
      }
      UpdateColors(c);

      UpdateShadowIntensity(solarObject.baseObject, SkyCoreBase.Viewer.Position);
    }

    public override bool IsReady
    {
      get { return loader.IsReady; }
    }


    protected void UpdateShadowIntensity(BaseSolarObject obj, Vector3D observer) {
      double tan = SkyCoreBase.Viewer.UniversalTan;
      double r = SkyUtils.PixelSizeByRadius(InfoState.InfoScreenGap, tan, obj.Radius, Vector3D.Distance(observer, obj.GetPosition(TimeManager.Instance.JD, SkyCoreBase.NavigatorCenter)));
      double maxVisibleDistance = BaseSurface.MagicMissionDistance;
      // r of 1 or less gives 0.2, and r at or above MagicMissionDistance gives 0.5; values in
      // between grow linearly.
      _shadow = (float)(0.2 + .3 * MathEx.clamp((r - 1) / (maxVisibleDistance - 1), 0, 1));
      UpdateShadowIntensity(_shadow);
    }

    public float Shadow
    {
      get { return _shadow; }
    }

    /// <summary>
    /// Called when loading finishes, so the new content gets its transform and material before the
    /// first frame drawn.
    /// </summary>
    protected virtual void LoadingComplete(int lod)
    {
      UpdateTransformation();
      UpdateMaterial();
    }

    protected virtual void UpdateColors(Color color)
    {
      meshRenderer.material.SetColor("_Color", color);
    }

    protected virtual void UpdateShadowIntensity(float shadow)
    {
      // The y component is always 1 minus x, so the shader receives the shadow weight and its
      // complement together.
      meshRenderer.material.SetVector("_ShadowIntensity", new Vector2(shadow, 1f - shadow));
    }

    protected virtual void UpdateLightDir(Vector3D light)
    {
      meshRenderer.material.SetVector("_LightDir", transform.InverseTransformDirection((Vector3)light));
    }
  }
}
