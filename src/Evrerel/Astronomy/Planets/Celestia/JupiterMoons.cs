namespace Evrerel.Astronomy.Planets.Celestia
{
    /// <summary>
    /// JPL mean elements (JUP230) on the local Laplace planes, epoch 1997 Jan 16.0 TT. The
    /// periapses of Io and Europa follow their conjunctions, so they turn backwards.
    /// </summary>
    public static class JupiterMoons
    {
        const double Epoch = 2450464.5;

        public static IBodyMath io = SatelliteSystem.Create(
            new SatelliteOrbit(421800.0, 0.0041, 84.129, 342.021, 0.036, 43.977, 203.4889583, Epoch, -1.625, -7.420, 268.057, 64.495));

        public static IBodyMath europa = SatelliteSystem.Create(
            new SatelliteOrbit(671100.0, 0.0094, 88.970, 171.016, 0.466, 219.106, 101.3747242, Epoch, -1.394, -30.184, 268.084, 64.506));

        public static IBodyMath ganymede = SatelliteSystem.Create(
            new SatelliteOrbit(1070400.0, 0.0013, 192.417, 317.540, 0.177, 63.552, 50.3176072, Epoch, 63.549, -132.654, 268.168, 64.543));

        public static IBodyMath callisto = SatelliteSystem.Create(
            new SatelliteOrbit(1882700.0, 0.0074, 52.643, 181.408, 0.192, 298.848, 21.5710728, Epoch, 205.75, -338.82, 268.639, 64.749));
    }
}
