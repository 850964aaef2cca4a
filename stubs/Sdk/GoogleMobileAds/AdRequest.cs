// Stand-in for Google Mobile Ads (GoogleMobileAds.Api.AdRequest): an ad request, built with AdRequest.Builder.
namespace GoogleMobileAds.Api
{
    public class AdRequest
    {
        AdRequest()
        {
        }

        public class Builder
        {
            public Builder()
            {
            }

            public AdRequest Build()
            {
                return new AdRequest();
            }
        }
    }
}
