/*
 * Holds the candidate locations of one resource as Unity resource, streaming asset, server,
 * download or local path, each as bundle or file; material textures add optional offset, scale and
 * LOD.
 */
namespace Evrerel
{
	public class LODResourceLoadParams {
		public string ServerPrefix {get; set;}
		public string UnityResourcePath { get; set; }
		public string StreamingAssetsAssetBundlePath { get; set; }
		public string StreamingAsseetsFilePath { get; set; }
		public string ServerAssetBundleUri { get; set; }
		public string ServerFileUri { get; set; }
		public string DownloadAssetBundlePath { get; set; }
		public string DownloadFilePath { get; set; }
		public string LocalAssetBundlePath { get; set; }
		public string LocalFilePath { get; set; }
	}

	public class LODMaterialTextureLoadParams : LODResourceLoadParams {
		public UnityEngine.Vector2? TextureOffset { get; set; }
		public UnityEngine.Vector2? TextureScale { get; set; } 
		/// <summary>
		/// Nullable, matching the int? lod taken by the LODTexture and LODMaterial constructors.
		/// </summary>
		public int? LOD { get; set; }

	}
}
