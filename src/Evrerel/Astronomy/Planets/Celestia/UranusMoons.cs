namespace Evrerel.Astronomy.Planets.Celestia
{
    /// <summary>
    /// JPL mean elements on Uranus's equator, epoch 1980 Jan 1.0 TT. The moons go round the pole
    /// of the right-hand rule (RA 77.311°, Dec +15.175°), so the nodes are counted from that pole's
    /// plane node, 180° from the table's. Apsis and node periods other than Titania's and
    /// Miranda's node are estimates from Uranus's J2; the orbits are nearly circular and flat, so
    /// they hardly matter.
    /// </summary>
    public static class UranusMoons
    {
        const double Epoch = 2444239.5;
        const double PoleRA = 77.311;
        const double PoleDec = 15.175;

        public static IBodyMath miranda = SatelliteSystem.Create(
            new SatelliteOrbit(129900.0, 0.0013, 68.312, 311.330, 4.338, 146.438, 254.6906892, Epoch, 8.86, -17.727, PoleRA, PoleDec));

        public static IBodyMath ariel = SatelliteSystem.Create(
            new SatelliteOrbit(190900.0, 0.0012, 115.349, 39.481, 0.041, 202.394, 142.8356681, Epoch, 38.0, -77.0, PoleRA, PoleDec));

        public static IBodyMath umbriel = SatelliteSystem.Create(
            new SatelliteOrbit(266000.0, 0.0039, 84.709, 12.469, 0.128, 213.485, 86.8688923, Epoch, 122.0, -245.0, PoleRA, PoleDec));

        public static IBodyMath titania = SatelliteSystem.Create(
            new SatelliteOrbit(436300.0, 0.0011, 284.400, 24.614, 0.079, 279.771, 41.3514246, Epoch, 161.6, -195.5, PoleRA, PoleDec));

        public static IBodyMath oberon = SatelliteSystem.Create(
            new SatelliteOrbit(583500.0, 0.0014, 104.400, 283.088, 0.068, 99.771, 26.7394932, Epoch, 1900.0, -3833.0, PoleRA, PoleDec));
    }
}
