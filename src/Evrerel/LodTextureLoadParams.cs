namespace Evrerel
{
    /// <summary>
    /// Adds a per-texture file format on top of the simple load settings.
    /// </summary>
    public class LodTextureLoadParams : LodSimpleResourceLoadParams
    {
        /// <summary>
        /// Format of the file to be loaded (override the default in LodResourceLoaderHelper)
        /// </summary>
        public string TextureFormat { get; set; }
    }
}
