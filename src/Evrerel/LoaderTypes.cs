/*
 * Defines the loader callback types, the internal loader contract, render queue values and
 * resource source kinds. The loader contract keeps loading texture data apart from loading a
 * Texture2D, and each side reports through its own registered callback.
 */
using UnityEngine;
using Evrerel;

namespace Evrerel
{
  /// <summary>
  /// The data callback passes width, height and format as ints along with the sync flag, while the
  /// texture callback passes only the flag.
  /// </summary>
  public delegate void OnDataLoadedCallback(bool sync, int width, int height, int format);
  public delegate void OnTextureLoadedCallback(bool sync);

  internal interface IQLoaderImpl
  {
    bool FileExists(string str);

    void LoadTextureData(TextureLoadItem item);
    void LoadTextureDataSynch(TextureLoadItem item);

    void LoadTexture(Texture2D texture, bool mipmap, bool sync);
    void FreeTexture(Texture2D texture);

    void Reset();
    void RegisterOnDataQLoadedCallback(OnDataLoadedCallback function);
    void RegisterOnTextureQLoadedCallback(OnTextureLoadedCallback function);
  }

  /// <summary>
  /// These values match Unity's built-in render queue numbers, for example Transparent is 3000, so
  /// a cast to int gives a material render queue.
  /// </summary>
  public enum RenderQueue
  {
    Background = 1000,
    Geometry = 2000,
    AlphaTest = 2450,
    Transparent = 3000,
    Overlay = 4000,
  }

  /// <summary>
  /// The aliases share values with real members, so for example WorkingDirectory equals
  /// LocalAssetBundle. ToString cannot tell them apart, and two of them used as switch labels will
  /// not compile.
  /// </summary>
  public enum ResourceSourceType
  {
    UnityResource,
    StreamingAssetsFile,
    StreamingAssetsAssetBundle,
    DownloadableFile,
    DownloadableAssetBundle,
    LocalFile,
    LocalAssetBundle,
    // Names the surfaces use: content shipped with the app, or installed in the working directory.
    StreamingAssets = StreamingAssetsAssetBundle,
    Streaming = StreamingAssetsAssetBundle,
    Performance = StreamingAssetsAssetBundle,
    LocalStreamingAssetBundle = StreamingAssetsAssetBundle,
    WorkingDirectory = LocalAssetBundle,
    LocalResource = LocalAssetBundle,
    Normal = LocalAssetBundle,
    AssetBundle = LocalAssetBundle,
  }
}
