/*
 * Source kinds for an LOD resource: a built-in resource, or a plain file or asset bundle from
 * streaming assets, download or local storage.
 */
namespace Evrerel {
public enum LODResourceSourceTypes {
  UnityResource, StreamingAssetsFile, StreamingAssetsAssetBundle,
  DownloadableFile, DownloadableAssetBundle, LocalFile, LocalAssetBundle }
}
