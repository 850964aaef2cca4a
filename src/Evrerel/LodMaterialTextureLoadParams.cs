/*
 * Material texture load parameters, adding optional texture offset and scale.
 */
using UnityEngine;

namespace Evrerel
{
    public class LodMaterialTextureLoadParams : LodTextureLoadParams
    {
        public Vector2? TextureOffset { get; set; }
        public Vector2? TextureScale { get; set; }
    }
}
