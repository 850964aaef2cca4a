/*
 * Declares access to a custom native template ad: its id, its assets by key as text or image
 * bytes, its asset names, and reporting of clicks and impressions.
 */
using System.Collections.Generic;

namespace GoogleMobileAds.Common
{
  public interface ICustomNativeTemplateClient
  {
    string GetTemplateId();
    byte[] GetImageByteArray(string key);
    List<string> GetAvailableAssetNames();
    string GetText(string key);
    void PerformClick(string assetName);
    void RecordImpression();
  }
}
