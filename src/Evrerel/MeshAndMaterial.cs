/*
 * Two immutable pairs: a mesh with its material, and the level-of-detail resource versions of
 * both. Each pair is set once, through its constructor.
 */
using UnityEngine;

namespace Evrerel
{
    public class MeshAndMaterial
    {
        public MeshAndMaterial(Mesh mesh, Material material)
        {
            Mesh = mesh;
            Material = material;
        }

        public Mesh Mesh { get; private set; }
        public Material Material { get; private set; }
    }

    public class LodMeshAndMaterial
    {
        /// <summary>
        /// Arguments are stored as given; nothing checks them for null.
        /// </summary>
        public LodMeshAndMaterial(LodResource<Mesh> mesh, LodResource<Material> material)
        {
            LodMesh = mesh;
            LodMaterial = material;
        }

        public LodResource<Mesh> LodMesh { get; private set; }
        public LodResource<Material> LodMaterial { get; private set; }
    }
}
