using System.Collections.Generic;
using UnityEngine;

namespace Evrerel
{
    /// <summary>
    /// Settings for loading a material and the textures it samples.
    /// </summary>
    public class LodMaterialLoadParams : LodResourceLoadParams
    {
        public string ShaderName { get; set; }

        /// <summary>
        /// If given, tex props for given material will be set up on the top of the material (matfilename), and that material will be returned
        /// as a result. Otherwise a new material containing given material will be instantiated, and that material will be returned from
        /// loader.
        /// </summary>
        public Material MaterialToFill { get; set; }

        /// <summary>
        /// Format of textures
        /// </summary>
        public string TextureFormat { get; set; }

        /// <summary>
        /// Params for texture of material
        /// </summary>
        public Dictionary<string, LodMaterialTextureLoadParams> MaterialTextureNameToParams { get; set; }

        /// <summary>
        /// List of textures that will be loaded for material
        /// </summary>
        public IList<string> MaterialTextureNames { get; set; }
    }
}
