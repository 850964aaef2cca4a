/*
 * Sets up a small body's surface. Its mesh and its textures each load either from files under the
 * store directory or from the default planet asset bundle, following flags on its elliptical
 * record. Each transformation update also resets the rotation and, with high-quality projection,
 * an mvp1 matrix bounded by the surface radius.
 */
using UnityEngine;
using System.IO;
using Evrerel.Lib;

namespace Evrerel.StarWalk
{
	public class SmallSurface : SolidSurface
	{
		protected override void ConfigureLoader()
		{
			base.ConfigureLoader();
			EllipticalObject ekl = ObjectsDB.GetElliptical(solarObject.id); 
			string ssPath = Path.Combine(StoreEntry.StorageDirName, "SWStore.ExtSS");
			// mesh
			lodLoader.meshType = ekl.hasModel ? LODResourceSourceTypes.FileSystem : LODResourceSourceTypes.AssetBundle;
			lodLoader.meshPath = ekl.hasModel ? Path.Combine(ssPath, Path.Combine(solarObject.TypeIdentifier,  solarObject.tag)) :  Path.Combine("Planets", "Default");

			// texture 
			lodLoader.texturesType = ekl.hasTexture ? LODResourceSourceTypes.FileSystem : LODResourceSourceTypes.AssetBundle;
			lodLoader.texturesPath = ekl.hasTexture ? Path.Combine(ssPath, Path.Combine(solarObject.TypeIdentifier, solarObject.tag)) : Path.Combine("Planets", "Default");
		}

		protected override void UpdateTransformation()
		{
			transform.localRotation = (Quaternion)solarObject.baseObject.GetLocalRotation(SkyCore.navigator.JD);

			// Without high-quality projection, mvp1 and the material matrix are left unchanged.
			if (SkyCore.ProjectionHighQuality)
			{
				// mvp1 with surface radius
				Vector3D localPos = solarObject.position - (Vector3D)transform.position;
				double solarObjectDist = Vector3D.Distance(solarObject.position, SkyCore.skyViewer.ObserverCameraPosition);
				double surfaceMinZ = solarObjectDist - solarObject.SurfaceRadius;
				// The near bound is the distance to the centre minus the radius, and the second
				// value is the diameter. For example, a distance of 1000 and a radius of 10 give
				// 990 and 20.
				double surfaceMaxZ = 2 * solarObject.SurfaceRadius;
				SkyCore.UpdateMatrix(ref mvp1, SkyCore.skyViewer.ObserverCameraPosition - localPos, transform.localToWorldMatrix, surfaceMinZ, surfaceMaxZ);

				renderer.material.SetMatrix("mvp1", mvp1);
			}
		}
	}
}
