/*
 * Loading surface whose content is a prefab instance held by a PrefabResourceLoaderObject. Every
 * material setter applies its value to all materials under the loaded lodGameObject through
 * Utils.UpdateMaterialRecursively, rather than to this object's own renderer.
 */
using System.IO;
using UnityEngine;
using Evrerel.MathLib;

namespace Evrerel.Sky {
  public class PrefabSurface : BaseLoadingSurface {
    public PrefabSurface()
      : base() {
    }

    protected PrefabResourceLoaderObject prefabLoader {
      get { return loader as PrefabResourceLoaderObject; }
    }

    protected override void ConfigureLoader() {
      // Appends the object's tag to the loader's existing path, so each body loads from its own
      // subfolder.
      prefabLoader.sourcePath = Path.Combine(prefabLoader.sourcePath, solarObject.tag);
      prefabLoader.LoadingComplete = LoadingComplete;
    }

    protected override void LoadingComplete(int lod) {
      // The loaded instance takes the surface's layer before the base class pushes transform and
      // material values.
      prefabLoader.lodGameObject.SetLayerRecursively(gameObject.layer);
      base.LoadingComplete(lod);
    }

    protected override void UpdateColors(Color color) {
      Utils.UpdateMaterialRecursively(prefabLoader.lodGameObject.transform, x => {
        x.SetColor("_Color", color);
      });
    }

    protected override void UpdateShadowIntensity(float shadow) {
      Vector2 shadowIntensity = new Vector2(shadow, 1f - shadow);
      Utils.UpdateMaterialRecursively(prefabLoader.lodGameObject.transform, x => {
        x.SetVector("_ShadowIntensity", shadowIntensity);
      });
    }

    protected override void UpdateLightDir(Vector3D light) {
      Vector3 invertLight = transform.InverseTransformDirection((Vector3)light);
      Utils.UpdateMaterialRecursively(prefabLoader.lodGameObject.transform, x => {
        x.SetVector("_LightDir", invertLight);
      });
    }

    /// <summary>
    /// Replaces the base transformation update and only writes mvp1 into every loaded material.
    /// </summary>
    protected override void UpdateTransformation() {
      Utils.UpdateMaterialRecursively(prefabLoader.lodGameObject.transform, x => {
        x.SetMatrix("mvp1", mvp1);
      });
    }
  }
}
