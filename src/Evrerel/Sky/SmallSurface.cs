/*
 * Solid surface for small bodies that chooses the mesh and texture folders and their source
 * locations. The choice depends on the object's model type, whether it has its own texture, its
 * type, and Unlocker.LoadDefaultAssets. When high-quality projection is on, it also builds its own
 * projection matrix.
 */
using System.IO;
using UnityEngine;
using Evrerel.MathLib;

namespace Evrerel.Sky
{
  public class SmallSurface : SolidSurface
  {
    public SmallSurface()
      : base()
    {
    }

    protected override void ConfigureLoader()
    {
      base.ConfigureLoader();
      EllipticalObject elliptical = ObjectsDB.GetElliptical(solarObject.id);
      string sourcePrefix = PathManager.SmallSurfacePathPrefix();
      // canLoadCustomModel is true when the model is not custom or default assets are allowed;
      // canLoadCustomTexture works the same way for textures.
      bool canLoadCustomModel = solarObject.ObjectModelType != ModelType.Custom || Unlocker.LoadDefaultAssets();
      bool canLoadCustomTexture = !elliptical.hasTexture || Unlocker.LoadDefaultAssets();
      // Only dwarfs and asteroids that pass both checks count as default objects.
      bool isDefaultObject = (elliptical.type == SkyObjectType.Dwarf || elliptical.type == SkyObjectType.Asteroid) && canLoadCustomModel && canLoadCustomTexture;
      // Asteroids map to Asteroids/Asteroid, dwarfs to Dwarfs/Dwarf, and any other type to
      // Planets/Default, all under the small-surface prefix.
      string defaultObjectPath = elliptical.type == SkyObjectType.Asteroid
                               ? Path.Combine("Asteroids", "Asteroid")
                               : elliptical.type == SkyObjectType.Dwarf ? Path.Combine("Dwarfs", "Dwarf") : Path.Combine("Planets", "Default");
      defaultObjectPath = Path.Combine(sourcePrefix, defaultObjectPath);
      lodLoader.meshType = canLoadCustomModel && !isDefaultObject ? ResourceSourceType.StreamingAssets : ResourceSourceType.WorkingDirectory;
      // Three outcomes: a default object reads the type folder from the working directory; another
      // passing object reads Planets/Default from streaming assets; a failing one reads
      // prefix/TypeIdentifier/tag from the working directory. Textures follow the same rule below.
      lodLoader.meshPath = canLoadCustomModel ? isDefaultObject ? defaultObjectPath : Path.Combine("Planets", "Default") :
                           Path.Combine(sourcePrefix, Path.Combine(solarObject.TypeIdentifier, solarObject.tag));

      lodLoader.texturesType = canLoadCustomTexture && !isDefaultObject ? ResourceSourceType.StreamingAssets : ResourceSourceType.WorkingDirectory;
      lodLoader.texturesPath = canLoadCustomTexture ? isDefaultObject ? defaultObjectPath : Path.Combine("Planets", "Default") :
                               Path.Combine(sourcePrefix, Path.Combine(solarObject.TypeIdentifier, solarObject.tag));
    }

    protected override void UpdateTransformation()
    {
      if (SkyCoreBase.ProjectionHighQuality)
      {
        // deltaPos is the difference between the double-precision position and the float transform
        // position, taken off the viewer position so the precision loss cancels.
        Vector3D deltaPos = solarObject.position - (Vector3D)transform.position;
        double distance = Vector3D.Distance(solarObject.position, SkyCoreBase.Viewer.Position);
        double r = SkyCoreBase.Viewer.SurfaceRadius(solarObject);
        double minDist = distance - r;
        // Example: distance 10 and radius 1 give clip distances of 9 and 2.
        double maxDist = 2 * r;
        SkyCoreBase.UpdateMatrix(ref mvp1, SkyCoreBase.Viewer.Position - deltaPos, transform.localToWorldMatrix, minDist, maxDist);
        meshRenderer.material.SetMatrix("mvp1", mvp1);
      }
    }
  }
}
