namespace Evrerel.Astronomy.Planets.Celestia
{
    /// <summary>
    /// JPL mean elements on the local Laplace planes, epoch J2000. Mimas and Tethys carry the
    /// Mimas-Tethys libration of their IAU prime meridians. Iapetus's mean anomaly is the table's
    /// plus 9.7°, which puts it where JPL Horizons has it. Hyperion's chaotic, resonant motion is
    /// only followed to about 15°; its eccentricity is the mean 0.1042.
    /// The apsis periods of Enceladus to Rhea, whose orbits are nearly circular, are half
    /// their node periods.
    /// </summary>
    public static class SaturnMoons
    {
        const double Epoch = 2451545.0;

        public static IBodyMath mimas = SatelliteSystem.Create(
            new SatelliteOrbit(185539.0, 0.0196, 332.499, 14.848, 1.574, 173.027, 381.9944948, Epoch, 0.493, -0.986, 40.589, 83.536)
                .WithLibration(-44.85, 316.45, 506.2));

        public static IBodyMath enceladus = SatelliteSystem.Create(
            new SatelliteOrbit(238042.0, 0.0, 0.076, 199.686, 0.003, 342.507, 262.7318978, Epoch, 1.18, -2.363, 40.589, 83.537));

        public static IBodyMath tethys = SatelliteSystem.Create(
            new SatelliteOrbit(294672.0, 0.0001, 45.202, 243.367, 1.091, 259.842, 190.6979109, Epoch, 2.43, -4.867, 40.589, 83.537)
                .WithLibration(2.23, 316.45, 506.2));

        public static IBodyMath dione = SatelliteSystem.Create(
            new SatelliteOrbit(377415.0, 0.0022, 284.315, 322.232, 0.028, 290.415, 131.5349307, Epoch, 6.0, -12.0, 40.589, 83.537));

        public static IBodyMath rhea = SatelliteSystem.Create(
            new SatelliteOrbit(527068.0, 0.0002, 241.619, 179.781, 0.333, 351.042, 79.6900459, Epoch, 17.9, -35.832, 40.589, 83.537));

        public static IBodyMath titan = SatelliteSystem.Create(
            new SatelliteOrbit(1221865.0, 0.0288, 180.532, 163.310, 0.306, 28.060, 22.5769756, Epoch, 352.2, -704.6, 36.214, 83.949));

        public static IBodyMath hyperion = SatelliteSystem.Create(
            new SatelliteOrbit(1500933.0, 0.1042, 303.178, 86.342, 0.615, 263.847, 16.9199503, Epoch, 0.0, 0.0, 36.214, 83.949));

        public static IBodyMath iapetus = SatelliteSystem.Create(
            new SatelliteOrbit(3560854.0, 0.0293, 271.606, 211.489, 8.298, 81.105, 4.5379416, Epoch, 1676.69, -3438.73, 284.715, 78.749));
    }
}
