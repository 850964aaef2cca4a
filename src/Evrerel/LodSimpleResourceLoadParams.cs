namespace Evrerel
{
    /// <summary>
    /// Settings for loading a single asset that can be addressed by a full name.
    /// </summary>
    public class LodSimpleResourceLoadParams : LodResourceLoadParams
    {
        /// <summary>
        /// CustomFullName: ignore Name, Lod if this is non-null
        /// </summary>
        public string CustomFullName { get; set; }
    }
}
