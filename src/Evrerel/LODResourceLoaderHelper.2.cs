/*
 * Builds the names, paths and URIs used to find LOD meshes, prefabs and textures across Unity
 * resources, asset bundles, loose files, a server and persistent storage, and holds the default
 * settings those lookups read. Each Get...Path and Get...Uri method first passes the name through
 * InsertResourceTypeBeforeLastIfNeeded. For a Mesh or GameObject type, that step adds a folder
 * before the file name and drops its extension. Most of these methods then add an extension
 * through Utils.ChangeExtension. The server prefix and texture format defaults apply only when
 * callers pass null.
 */
using UnityEngine;
using System.IO;

namespace Evrerel {
	public class LODResourceLoaderHelper {
		public LODResourceLoaderHelper() {
			// The mesh list holds only Unity resources and asset bundles, while the texture list
			// adds the two loose-file sources.
			MeshSourceTypePriorityList = new LODResourceSourceTypes[] { 
				LODResourceSourceTypes.UnityResource, 
				LODResourceSourceTypes.StreamingAssetsAssetBundle,
				LODResourceSourceTypes.LocalAssetBundle
			};
			TextureSourceTypePriorityList = new LODResourceSourceTypes[] { 
				LODResourceSourceTypes.UnityResource, 
				LODResourceSourceTypes.StreamingAssetsAssetBundle, 
				LODResourceSourceTypes.StreamingAssetsFile, 
				LODResourceSourceTypes.LocalAssetBundle, 
				LODResourceSourceTypes.LocalFile 
			};

			DefaultMeshSourceType = null;
			DefaultTextureSourceType = null;
			DefaultServerPrefix = "http://static.assets.example";
			
			// Mobile players get "pvr" and the macOS editor and player get "dds"; every other
			// platform keeps an empty format.
			string _defaultTextureFileFormat = string.Empty;
			switch(Application.platform) {
			case RuntimePlatform.IPhonePlayer:
			case RuntimePlatform.Android:
				_defaultTextureFileFormat = "pvr";
				break;
			case RuntimePlatform.OSXEditor:
			case RuntimePlatform.OSXPlayer:
				_defaultTextureFileFormat = "dds";
				break;
			}
			DefaultTextureFileFormat = _defaultTextureFileFormat;

			ResourceLODLookupEnabled = true;
			// Seventeen LOD levels, 0 through 16, in ascending order.
			ResourceLookupSortedLODList = new int[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16 };

			MaterialTextureNames = new string[] { "Main", "Night", "Clouds", "Bump", "Gloss", "Detail", "DetailL", "DetailR", "Shadow" };
			DefaultMaterialTextureOffset = null;
			DefaultMaterialTextureScale = null;
		}

		#region Resource Loader Helper Members
		public LODResourceSourceTypes[] MeshSourceTypePriorityList { get; set; }
		public LODResourceSourceTypes[] TextureSourceTypePriorityList { get; set; }

		public LODResourceSourceTypes? DefaultMeshSourceType { get; set; }
		public LODResourceSourceTypes? DefaultTextureSourceType { get; set; }
		public string DefaultServerPrefix { get; set; }
		public string DefaultTextureFileFormat { get; set; }

		public bool ResourceLODLookupEnabled { get; set; }
		public int[] ResourceLookupSortedLODList { get; set; }

		public string[] MaterialTextureNames { get; set; }
		public Vector2? DefaultMaterialTextureOffset { get; set; }
		public Vector2? DefaultMaterialTextureScale { get; set; }

		/// <summary>
		/// Appends the LOD as at least two digits: ("Earth", 3) gives "Earth03", 12 gives "Earth12"
		/// and 123 gives "Earth123", while a null lod returns the name unchanged.
		/// </summary>
		public string CombineNameWithLOD(string name, int? lod, System.Type t = null) {
			if (lod != null) {
                	name += lod.Value.ToString("00");
			}
			return name;
		}

		public string GetUnityResourcePath(string name, System.Type t = null) {
			// The type argument is passed on here, so Unity resource paths get a "Mesh"
			// or "Prefab" folder, like every other path builder in this class.
			return InsertResourceTypeBeforeLastIfNeeded(name, t);
		}

		public string GetAssetBundleStreamingAssetsPath(string name, System.Type t = null) {
			name = InsertResourceTypeBeforeLastIfNeeded(name, t);
			string path = Utils.GetAssetBundlesPath(name);
			return path;
		}

		/// <summary>
		/// iOS, Android and Windows Phone players resolve under streamingAssetsPath, and all other
		/// platforms, editors included, resolve under Utils.EditorAssetsPath. A null format falls
		/// back to DefaultTextureFileFormat, but an empty string does not.
		/// </summary>
		public string GetFileStreamingAssetsPath(string name, string format, System.Type t = null) {
			name = InsertResourceTypeBeforeLastIfNeeded(name, t);

			string path = null;
			switch(Application.platform) {
			case RuntimePlatform.IPhonePlayer:
			case RuntimePlatform.Android:
			case RuntimePlatform.WP8Player:
				path = Application.streamingAssetsPath;
				path = Path.Combine(path, name);
				break;
			default:
				string assetsPath = Utils.EditorAssetsPath();
				path = Path.Combine(assetsPath, name);
				break;
			}
			if (path != null) {
				path = Utils.ChangeExtension(path, format ?? DefaultTextureFileFormat);
			}
			return path;
		}

		/// <summary>
		/// Server bundles sit under an "AssetBundles" folder below the prefix, and no extension is
		/// added, unlike the persistent-data bundle path.
		/// </summary>
		public string GetAssetBundleServerUri(string name, string serverPrefix = null, System.Type t = null) {
			name = InsertResourceTypeBeforeLastIfNeeded(name, t);
			string path = Path.Combine(serverPrefix ?? DefaultServerPrefix, "AssetBundles");
			path = Path.Combine(path, name);
			return path;
		}

		public string GetFileServerUri(string name, string format, string serverPrefix = null, System.Type t = null) {
			name = InsertResourceTypeBeforeLastIfNeeded(name, t);
			string path = serverPrefix ?? DefaultServerPrefix;
			path = Path.Combine(path, name);
			path = Utils.ChangeExtension(path, format ?? DefaultTextureFileFormat);
			return path;
		}

		/// <summary>
		/// Bundle files in persistent data always get the "unity3d" extension.
		/// </summary>
		private string GetAssetBundleInPersistentDataPath(string name, System.Type t = null) {
			name = InsertResourceTypeBeforeLastIfNeeded(name, t);
			string path = Path.Combine(Application.persistentDataPath, name);
			path = Utils.ChangeExtension(path, "unity3d");
			return path;
		}

		private string GetFileInPersistentDataPath(string name, string format, System.Type t = null) {
			name = InsertResourceTypeBeforeLastIfNeeded(name, t);
			string path = Path.Combine(Application.persistentDataPath, name);
			path = Utils.ChangeExtension(path, format ?? DefaultTextureFileFormat);
			return path;
		}

		/// <summary>
		/// The download and local variants call the same persistent-data helpers, so a downloaded
		/// file lands at exactly the path the local lookups return.
		/// </summary>
		public string GetAssetBundleDownloadPath(string name, System.Type t = null) {
			return GetAssetBundleInPersistentDataPath(name, t);
		}

		public string GetFileDownloadPath(string name, string format, System.Type t = null) {
			return GetFileInPersistentDataPath(name, format, t);
		}

		public string GetAssetBundleLocalPath(string name, System.Type t = null) {
			return GetAssetBundleInPersistentDataPath(name, t);
		}
		
		public string GetFileLocalPath(string name, string format, System.Type t = null) {
			return GetFileInPersistentDataPath(name, format, t);
		}

		/// <summary>
		/// Inserts the texture slot name as a folder: ("Planets/Earth", "Night") gives
		/// "Planets/Night/Earth", and any extension on name is dropped.
		/// </summary>
		public string CombineMaterialTextureName(string name, string materialTextureName, System.Type t = null) {
			return InsertItemBeforeLast(name, materialTextureName);
		}

		#endregion
		
		#region Supporting methods
		/// <summary>
		/// Any other type, null included, leaves the path untouched, extension and all.
		/// </summary>
		private string InsertResourceTypeBeforeLastIfNeeded(string path, System.Type t = null) {
			if (t == typeof(Mesh)) {
				return InsertItemBeforeLast(path, "Mesh");
			}
			else if (t == typeof(GameObject)) {
				return InsertItemBeforeLast(path, "Prefab");
			}
			return path;
		}

		/// <summary>
		/// Rebuilds the path as directory, then item, then file name without extension:
		/// ("Planets/Earth.png", "Mesh") gives "Planets/Mesh/Earth", and a bare "Earth" gives
		/// "Mesh/Earth" because its directory is empty.
		/// </summary>
		private string InsertItemBeforeLast(string path, string itemToInsert) {
			string fileName = Path.GetFileNameWithoutExtension(path);
			path = Path.GetDirectoryName(path);
			path = Path.Combine(path, itemToInsert);
			path = Path.Combine(path, fileName);

			return path;
		}

		/// <summary>
		/// "Bump" gives "_BumpTex".
		/// </summary>
		public string GetShaderTextureName(string materialTextureName) {
			return string.Format("_{0}Tex", materialTextureName);
		}
		#endregion

		#region Other Methods
		/// <summary>
		/// The LOD number is returned unchanged as the size.
		/// </summary>
		public int LODToDesiredSize(int lod) {
			return lod;
		}
		#endregion
	}
}
