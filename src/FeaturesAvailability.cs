/*
 * Maps the device quality level to rendering feature switches, several of which return true
 * whatever the quality.
 */
using UnityEngine;
using Evrerel;

public static class FeaturesAvailability
{
  public static bool UseHighPerformanceStars
  {
    get{ return Device.Quality > 2; }
  }

  public static bool UseDetailedPlanetMeshes
  {
    get{ return true; }
  }

  public static bool DrawEarthAtmosphere
  {
    get{ return Device.Quality > 1; }
  }

  public static bool UseEarthGlossShader
  {
    get{ return true; }
  }

  public static bool AllowMaxSizeTextures
  {
    get{ return Device.Quality > 2; }
  }

  public static bool UseDetailedSatellitesModels
  {
    get{ return true; }
  }

  public static bool AllowManyGalaxyPoints
  {
    get{ return true; }
  }

  public static bool SupportVertexProgram
  {
    // Read directly from the graphics hardware capabilities rather than from the quality level.
    get{ return SystemInfo.supportsVertexPrograms; }
  }

  public static bool HiSurfaceCapable
  {
    get{ return Device.Quality > 2; }
  }

  public static int UseBlur
  {
    // Gives 2 above quality 5, 3 above 3 up to 5, and 0 otherwise.
    get{ return Device.Quality > 5 ? 2 : Device.Quality > 3 ? 3 : 0;}
  }
}
