/*
 * Points a comet's level-of-detail loader at local asset bundles under the store directory. The
 * folder is named by the object's type identifier, then by its tag when the comet's database entry
 * has a model, or Default otherwise. The base configuration runs first, and its paths and types
 * are then replaced.
 */
using UnityEngine;

namespace Evrerel.StarWalk
{
    public class CometSurface : SmallSurface
    {
        public CometSurface() : base()
        {
        }

        protected override void ConfigureLoader()
        {
            base.ConfigureLoader();

            EllipticalObject comet = ObjectsDB.GetElliptical(this.solarObject.id);
            string parentDir = System.IO.Path.Combine(StoreEntry.StorageDirName, "SWStore.ExtSS");

            // Mesh and textures are read from the same folder.
            lodLoader.meshPath = System.IO.Path.Combine(parentDir, System.IO.Path.Combine(this.solarObject.TypeIdentifier, comet.hasModel ? this.solarObject.tag : "Default"));
            lodLoader.meshType = LODResourceSourceTypes.LocalAssetBundle;
            lodLoader.texturesPath = System.IO.Path.Combine(parentDir, System.IO.Path.Combine(this.solarObject.TypeIdentifier, comet.hasModel ? this.solarObject.tag : "Default"));
            lodLoader.texturesType = LODResourceSourceTypes.LocalAssetBundle;
        }
    }
}
