/*
 * Declares a mediation client whose only member is a parameterless Initialize call.
 */
namespace GoogleMobileAds.Common.Mediation.AppLovin
{
  public interface IAppLovinClient
  {
    void Initialize();
  }
}
