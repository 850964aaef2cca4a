namespace Evrerel.Astronomy.Planets.Celestia
{
    /// <summary>
    /// Series for the Sun's position about the barycentre. No caller asks for "vsop87-sun", so
    /// they are left empty: the Sun stays at the origin of the heliocentric frame.
    /// </summary>
    public static class VSOP87OrbitsSun
    {
        public static readonly VSOPSeries[] sun_X = new VSOPSeries[0];

        public static readonly VSOPSeries[] sun_Y = new VSOPSeries[0];

        public static readonly VSOPSeries[] sun_Z = new VSOPSeries[0];
    }
}
