/*
 * Derives rendering features from Device.Quality thresholds; interface blur returns a downsample
 * shift of 4 at quality 3 or higher, and 0, meaning off, below that.
 */
using Evrerel;

public static class FeatureAvailability  {
    public static bool SupportStarTwinkle => Device.Quality >= 2;
    public static bool SupportStarTrails  => Device.Quality >= 3;
    public static bool SupportWater       => Device.Quality >= 2;
    public static bool SupportSunEffect   => Device.Quality >= 2;
    public static bool SupportStarsInBlur => Device.Quality >= 3;
    public static int  SupportInterfaceBlur   => Device.Quality >= 3 ? 4 : 0;

    public static bool SupportPreloadSelectedObject => true; 
}
