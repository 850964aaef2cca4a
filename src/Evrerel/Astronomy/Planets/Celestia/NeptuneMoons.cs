namespace Evrerel.Astronomy.Planets.Celestia
{
    /// <summary>
    /// JPL mean elements on the local Laplace planes, epoch J2000. Triton is retrograde and its
    /// node advances. Larissa and Proteus use Neptune's pole and node periods estimated from
    /// Neptune's J2; Nereid is kept on a fixed ellipse and spins in 11.6 hours.
    /// </summary>
    public static class NeptuneMoons
    {
        const double Epoch = 2451545.0;

        public static IBodyMath triton = SatelliteSystem.Create(
            new SatelliteOrbit(354759.0, 0.0, 66.142, 352.257, 156.865, 177.608, 61.2572638, Epoch, 386.4, 687.4, 299.456, 43.414));

        public static IBodyMath larissa = SatelliteSystem.Create(
            new SatelliteOrbit(73548.0, 0.0014, 251.052, 305.711, 0.205, 308.053, 649.0534299, Epoch, 1.26, -2.53, 299.36, 43.46));

        public static IBodyMath proteus = SatelliteSystem.Create(
            new SatelliteOrbit(117646.0, 0.0005, 301.706, 117.050, 0.026, 315.041, 320.7654186, Epoch, 6.5, -13.1, 299.36, 43.46));

        public static IBodyMath nereid = SatelliteSystem.Create(
            new SatelliteOrbit(5513818.0, 0.7507, 281.117, 359.341, 7.090, 335.570, 0.9996276, Epoch, 0.0, 0.0, 269.302, 69.115),
            0.4829, Epoch);
    }
}
