/*
 * Extends the sky-object cache with three caches typed by SkyObject and int, holding pixel size,
 * visibility and surface radius.
 */
using Evrerel.MathLib;
using Evrerel.Sky;
using Evrerel;

public class SWSkyObjectCache : SkyObject.Cache
{
    public Cache<SkyObject, int, float> pixelSize;
    public Cache<SkyObject, int, bool> visible;
    public Cache<SkyObject, int, double> surfaceRadius;

}
