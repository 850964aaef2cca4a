/*
 * Loading surface backed by a LodResourceLoaderObject that sets the needed LOD, the completion
 * callback and the mesh and texture paths for moons and planets.
 */
using System.IO;
using UnityEngine;
using Evrerel.MathLib;

namespace Evrerel.Sky
{
  public class SolidSurface : BaseLoadingSurface
  {    
    public SolidSurface()
      : base()
    {
    }

    protected LodResourceLoaderObject lodLoader
    {
      get { return loader as LodResourceLoaderObject; }
    }

    protected override void ConfigureLoader()
    {
      lodLoader.NeededLOD = LODNumber;
      lodLoader.MaterialLoaded = LoadingComplete;
      // Moons read textures from Moons/tag; custom models use the same folder and others use
      // Planets/Default.
      if(solarObject.IsMoon) {
        lodLoader.texturesPath = Path.Combine("Moons", solarObject.tag);
        lodLoader.meshPath = solarObject.ObjectModelType == ModelType.Custom ? Path.Combine("Moons", solarObject.tag) : Path.Combine("Planets", "Default");
      }
      else{
        // Planet textures append the tag to the loader's existing path, while custom meshes come
        // from Planets/tag.
        lodLoader.texturesPath = Path.Combine(lodLoader.texturesPath, solarObject.tag);
        lodLoader.meshPath = solarObject.ObjectModelType == ModelType.Custom ? Path.Combine("Planets", solarObject.tag) : Path.Combine("Planets", "Default");
      }
    }
  }
}
