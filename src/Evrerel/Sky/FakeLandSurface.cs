using ESky.Runtime.Settings;
using System.IO;
using UnityEngine;
using Evrerel.MathLib;

namespace Evrerel.Sky {
  public class FakeLandSurface : PrefabSurface {
    const float StartShift = 0.98f;
    public FakeLandSurface()
      : base() {
    }

    protected override void ConfigureLoader() {
      prefabLoader.LoadingComplete = LoadingComplete;
      string assetsPath = PathManager.FakelandSurfacePathPrefix(solarObject);
      ResourceSourceType sourceType = PathManager.UseStreamingAssets() ? ResourceSourceType.StreamingAssets : ResourceSourceType.WorkingDirectory;
      BaseSolarObject parent = solarObject.baseObject.Parent(TimeManager.Instance.JD);
      // Resulting path: prefix, then the loader's existing path, then the parent's name, then
      // "FakeSurface".
      prefabLoader.sourcePath = Path.Combine(assetsPath, Path.Combine(prefabLoader.sourcePath, Path.Combine(parent.Name, "FakeSurface")));
      prefabLoader.sourceType = sourceType;
    }

    /// <summary>
    /// Flight progress toward this object, reversed when leaving it, and 0 when it is not involved
    /// in the flight.
    /// </summary>
    float FlyShift {
      get {
        if (solarObject == InfoState.skyObject) {
          return InfoState.FlyProgress;
        }
        if (solarObject == InfoState.prevSkyObject) {
          return 1 - InfoState.FlyProgress;
        }
        return 0;
      }
    }
    protected override void UpdateMaterial() {
      Vector3D light = -solarObject.realPosition;
      Vector3 inverseLight = transform.InverseTransformDirection((Vector3)light.normalized);
      Utils.UpdateMaterialRecursively(transform, x => {
        x.SetVector("_LightDir", inverseLight);
      });

      Color c = mainColor;
      // Example: a FlyShift of 0.99 gives (0.99 - 0.98) / 0.02 = 0.5; anything at 0.98 or below is
      // fully transparent.
      float flyShiftAlpha = Mathf.Clamp01((FlyShift - StartShift) / (1 - StartShift));
      c.a *= opacity * flyShiftAlpha;

      UpdateColors(c);

      UpdateShadowIntensity(solarObject.baseObject.Parent(TimeManager.Instance.JD), SkyCoreBase.Viewer.Position);
    }
  }
}
