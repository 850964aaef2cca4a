namespace Evrerel.Astronomy.Planets.Celestia
{
    /// <summary>
    /// JPL mean elements (MAR080) on the local Laplace planes, epoch 1950 Jan 1.0 TT. Phobos's
    /// tidal acceleration is left out, which puts it a few degrees off by the 2020s.
    /// </summary>
    public static class MarsMoons
    {
        const double Epoch = 2433282.5;

        public static IBodyMath phobos = SatelliteSystem.Create(
            new SatelliteOrbit(9376.0, 0.0151, 150.057, 91.059, 1.075, 207.784, 1128.8447569, Epoch, 1.1316, -2.2617, 317.671, 52.893));

        public static IBodyMath deimos = SatelliteSystem.Create(
            new SatelliteOrbit(23458.0, 0.0002, 260.729, 325.329, 1.788, 24.525, 285.1618790, Epoch, 27.3703, -54.5367, 316.657, 53.529));
    }
}
