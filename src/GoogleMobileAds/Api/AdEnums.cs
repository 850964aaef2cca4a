/*
 * Declares ad targeting gender values and native ad types, with CustomTemplate as the only native
 * type.
 */
namespace GoogleMobileAds.Api
{
  public enum Gender
  {
    Unknown,
    Male,
    Female,
  }

  public enum NativeAdType
  {
    CustomTemplate,
  }
}
