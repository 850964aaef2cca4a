/*
 * Holds the loader's configuration defaults and turns resource names into paths and URIs for
 * several source locations. The constructor fills in the source-type priority lists, a texture
 * file format chosen by platform, an ascending LOD list, material texture slot names and a server
 * prefix. All of these are public and can be replaced afterwards. Most path methods first insert a
 * type folder (Mesh or Prefab) before the file name. They then join the name to the editor assets
 * folder, streaming assets, the persistent data path or the server prefix, and set an extension.
 * Texture formats fall back to DefaultTextureFileFormat when none is given.
 */
using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using UnityEngine;
using UnityEngine.Video;
using Object = UnityEngine.Object;

namespace Evrerel
{
    public class LodResourceLoaderHelper
    {
        public LodResourceLoaderHelper()
        {
            // Meshes list three source types with no plain-file source; the texture list below
            // adds StreamingAssetsFile and LocalFile between the bundle sources.
            MeshSourceTypePriorityList = new[]
            {
                ResourceSourceType.UnityResource,
                ResourceSourceType.StreamingAssetsAssetBundle,
                ResourceSourceType.LocalAssetBundle
        };

            TextureSourceTypePriorityList = new[]
            {
                ResourceSourceType.UnityResource,
                ResourceSourceType.StreamingAssetsAssetBundle,
                ResourceSourceType.StreamingAssetsFile,
                ResourceSourceType.LocalAssetBundle,
                ResourceSourceType.LocalFile
        };

            // Null leaves both default source types unset until a caller assigns one.
            DefaultMeshSourceType = null;
            DefaultTextureSourceType = null;
            DefaultServerPrefix = "http://static.resources.example";

            // OSX editor and player, iPhone and Android get "pvr"; every other platform, including
            // the Windows editor, gets an empty format string.
            switch (Application.platform)
            {
                case RuntimePlatform.OSXEditor:
                    DefaultTextureFileFormat = "pvr";
                    break;
                case RuntimePlatform.OSXPlayer:
                    DefaultTextureFileFormat = "pvr";
                    break;
                case RuntimePlatform.IPhonePlayer:
                    DefaultTextureFileFormat = "pvr";
                    break;
                case RuntimePlatform.Android:
                    DefaultTextureFileFormat = "pvr";
                    break;
                default:
                    DefaultTextureFileFormat = String.Empty;
                    break;
            }

            ResourceLODLookupEnabled = true;
            // Ascending values 0 through 16, seventeen entries; LODToDesiredSize maps them to 128
            // up to 8388608.
            ResourceLookupSortedLODList = new[]
            {
                0,
                1,
                2,
                3,
                4,
                5,
                6,
                7,
                8,
                9,
                10,
                11,
                12,
                13,
                14,
                15,
                16
            };

            // Slot names combine with GetShaderTextureName, so "Main" becomes "_MainTex" and
            // "Night" becomes "_NightTex".
            MaterialTextureNames = new[]
            {
                "Main",
                "Night",
                "Clouds",
                "Bump",
                "CloudsGlossLight",
                "Detail",
                "DetailL",
                "DetailR",
                "Shadow",
                "Flow",
                "Activity",
                "FlowActivity",
                "Light"
            };

            DefaultMaterialTextureOffset = null;
            DefaultMaterialTextureScale = null;
        }

        public ResourceSourceType[] MeshSourceTypePriorityList { get; set; }

        public ResourceSourceType[] TextureSourceTypePriorityList { get; set; }

        public ResourceSourceType? DefaultMeshSourceType { get; set; }

        public ResourceSourceType? DefaultTextureSourceType { get; set; }

        public string DefaultServerPrefix { get; set; }

        public string DefaultTextureFileFormat { get; set; }

        public bool ResourceLODLookupEnabled { get; set; }

        public int[] ResourceLookupSortedLODList { get; set; }

        public string[] MaterialTextureNames { get; set; }
        public Vector2? DefaultMaterialTextureOffset { get; set; }
        public Vector2? DefaultMaterialTextureScale { get; set; }

        /// <summary>
        /// The format "00" pads to at least two digits: "Earth" with lod 3 gives "Earth03", lod 12
        /// gives "Earth12", lod 123 gives "Earth123", and a null lod returns the name unchanged.
        /// </summary>
        public string CombineNameWithLOD(string name, int? lod, Type t = null)
        {
            if (lod != null)
                name += lod.Value.ToString("00");

            return name;
        }

        public string GetUnityResourcePath(string name, Type t = null)
        {
            name = InsertResourceTypeBeforeLastIfNeeded(name);

            return name;
        }

        /// <summary>
        /// The type folder is inserted before Utils.GetAssetBundlesPath builds the final path.
        /// </summary>
        public string GetAssetBundleStreamingAssetsPath(string name, Type t = null)
        {
            name = InsertResourceTypeBeforeLastIfNeeded(name, t);

            var pathWithoutExtension = Utils.GetAssetBundlesPath(name);
            return pathWithoutExtension;
        }

        public string GetFileStreamingAssetsPath(string name, string format, Type t = null)
        {
            name = InsertResourceTypeBeforeLastIfNeeded(name, t);

            string path = null;

            // Windows and OSX editors resolve against Utils.EditorAssetsPath(); every other
            // platform uses Application.streamingAssetsPath.
            switch (Application.platform)
            {
                case RuntimePlatform.WindowsEditor:
                case RuntimePlatform.OSXEditor:
                    var folder = Utils.EditorAssetsPath();
                    path = Path.Combine(folder, name);
                    break;
                default:
                    path = Application.streamingAssetsPath;
                    path = Path.Combine(path, name);
                    break;
            }

            // A null format falls back to DefaultTextureFileFormat, so callers get "pvr" on the
            // platforms listed in the constructor.
            if (path != null) path = Utils.ChangeExtension(path, format ?? DefaultTextureFileFormat);

            return path;
        }

        public string GetAssetBundleServerUri(string name, string serverPrefix = null, Type t = null)
        {
            name = InsertResourceTypeBeforeLastIfNeeded(name, t);

            // Example: prefix P, name "Planets/Earth" and t Mesh give
            // P/AssetBundles/Planets/Mesh/Earth, joined with the platform's path separator.
            var path = Path.Combine(serverPrefix ?? DefaultServerPrefix, "AssetBundles");
            path = Path.Combine(path, name);

            return path;
        }

        public string GetFileServerUri(string name, string format, string serverPrefix = null, Type t = null)
        {
            name = InsertResourceTypeBeforeLastIfNeeded(name, t);

            var path = serverPrefix ?? DefaultServerPrefix;
            path = Path.Combine(path, name);
            path = Utils.ChangeExtension(path, format ?? DefaultTextureFileFormat);

            return path;
        }

        private string GetAssetBundleInPersistentDataPath(string name, Type t = null)
        {
            name = InsertResourceTypeBeforeLastIfNeeded(name, t);

            var path = Path.Combine(Application.persistentDataPath, name);
            // Asset bundles in the persistent data path always get the "unity3d" extension,
            // whatever the name carried.
            path = Utils.ChangeExtension(path, "unity3d");

            return path;
        }

        private string GetFileInPersistentDataPath(string name, string format, Type t = null)
        {
            name = InsertResourceTypeBeforeLastIfNeeded(name, t);

            var path = Path.Combine(Application.persistentDataPath, name);
            path = Utils.ChangeExtension(path, format ?? DefaultTextureFileFormat);

            return path;
        }

        /// <summary>
        /// The download path and the local path resolve to the same persistent-data location, so a
        /// downloaded bundle is found again under the local path.
        /// </summary>
        public string GetAssetBundleDownloadPath(string name, Type t = null)
        {
            return GetAssetBundleInPersistentDataPath(name, t);
        }

        public string GetFileDownloadPath(string name, string format, Type t = null)
        {
            return GetFileInPersistentDataPath(name, format, t);
        }

        public string GetAssetBundleLocalPath(string name, Type t = null)
        {
            return GetAssetBundleInPersistentDataPath(name, t);
        }

        public string GetFileLocalPath(string name, string format, Type t = null)
        {
            return GetFileInPersistentDataPath(name, format, t);
        }

        /// <summary>
        /// Example: "Planets/Earth" with "Night" gives "Planets/Night/Earth"; the slot name becomes
        /// a folder.
        /// </summary>
        public string CombineMaterialTextureName(string name, string materialTextureName, Type t = null)
        {
            return InsertItemBeforeLast(name, materialTextureName);
        }

        /// <summary>
        /// Only Mesh and GameObject get a folder inserted; Texture, Material, other types and a
        /// null t leave the path unchanged.
        /// </summary>
        private string InsertResourceTypeBeforeLastIfNeeded(string path, Type t = null)
        {
            if (t == typeof(Mesh))
                return InsertItemBeforeLast(path, "Mesh");
            else if (t == typeof(GameObject))
                return InsertItemBeforeLast(path, "Prefab");

            return path;
        }

        /// <summary>
        /// Example: "Planets/Earth.png" with "Mesh" gives "Planets/Mesh/Earth". The extension is
        /// dropped, and a path with no directory yields "Mesh/Earth".
        /// </summary>
        private string InsertItemBeforeLast(string path, string itemToInsert)
        {
            var filename = Path.GetFileNameWithoutExtension(path);
            path = Path.GetDirectoryName(path);
            path = Path.Combine(path, itemToInsert);
            path = Path.Combine(path, filename);

            return path;
        }

        public string GetShaderTextureName(string materialTextureName)
        {
            return "_" + materialTextureName + "Tex";
        }

        /// <summary>
        /// Doubles per LOD from 128 at lod 0, so lod 3 gives 1024. Results stay positive only up to
        /// lod 23; at lod 24 the shift reaches the int sign bit.
        /// </summary>
        public int LODToDesiredSize(int lod)
        {
            return 1 << (7 + lod);
        }
    }
}
