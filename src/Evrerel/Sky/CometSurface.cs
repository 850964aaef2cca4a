/*
 * Points the level-of-detail loader at this comet's mesh and texture folders after the base setup
 * runs. Both use one folder made from the prefix, the object's type identifier, and either
 * "Default" or the object's tag, and both read from streaming assets or local resources by the
 * same setting.
 */
using System.IO;

namespace Evrerel.Sky
{
    public class CometSurface : SmallSurface
    {
        public CometSurface()
            : base() { }

        protected override void ConfigureLoader()
        {
            base.ConfigureLoader();

            var path = PathManager.CometSurfacePathPrefix();
            // The tag folder is used only for a Custom model when LoadDefaultAssets() returns
            // false; any other model type gets "Default".
            var useDefault = solarObject.ObjectModelType != ModelType.Custom || Unlocker.LoadDefaultAssets();
            var subfolderName = useDefault ? "Default" : solarObject.tag;

            lodLoader.meshPath = Path.Combine(path, Path.Combine(solarObject.TypeIdentifier, subfolderName));
            lodLoader.meshType = PathManager.UseStreamingAssets()
                ? ResourceSourceType.StreamingAssets
                : ResourceSourceType.LocalResource;

            // Textures share the mesh folder.
            lodLoader.texturesPath = Path.Combine(path, Path.Combine(solarObject.TypeIdentifier, subfolderName));
            lodLoader.texturesType = PathManager.UseStreamingAssets()
                ? ResourceSourceType.StreamingAssets
                : ResourceSourceType.LocalResource;
        }
    }
}
