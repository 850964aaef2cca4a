namespace Evrerel.Astronomy.Planets.Celestia
{
    /// <summary>
    /// Pluto and Charon about their barycentre, from JPL's mean elements of Charon's orbit about
    /// Pluto (epoch J2000), split by the mass ratio Charon/Pluto.
    /// </summary>
    public static class PlutoSystem
    {
        const double Epoch = 2451545.0;
        const double MassRatio = 0.1220485755631374;

        static SatelliteOrbit CharonRelative()
        {
            return new SatelliteOrbit(19591.0, 0.0002, 146.106, 131.070, 0.080, 26.928, 56.3625210, Epoch, 10184.0, -9021.0, 132.993, -6.163);
        }

        public static IBodyMath pluto = SatelliteSystem.Create(CharonRelative().WithScale(-MassRatio / (1.0 + MassRatio)));

        public static IBodyMath charon = SatelliteSystem.Create(CharonRelative().WithScale(1.0 / (1.0 + MassRatio)));
    }
}
