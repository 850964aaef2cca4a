/*
 * Abstract base holding a resource name, an optional LOD and source type.
 */
using UnityEngine;

namespace Evrerel
{
    public abstract class LodResourceLoadParams
    {
        protected LodResourceLoadParams() { }
        public string Name { get; set; }

        public int? Lod { get; set; }
        public ResourceSourceType? SourceType { get; set; }
    }
}
