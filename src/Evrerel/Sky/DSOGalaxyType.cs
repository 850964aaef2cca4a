namespace Evrerel.Sky
{
    /// <summary>
    /// Bounds of the kinds of DSOGalaxyInfo.GalaxyType, in their order (S0, Sa ... SBc, E0 ... E7,
    /// Irr): from G to I the ellipticals, which have no disc that turns edge-on; from GC to IAGC the
    /// lenticular and spiral kinds.
    /// </summary>
    public static class DSOGalaxyType
    {
        public const DSOGalaxyInfo.GalaxyType G = DSOGalaxyInfo.GalaxyType.E0;
        public const DSOGalaxyInfo.GalaxyType I = DSOGalaxyInfo.GalaxyType.E7;
        public const DSOGalaxyInfo.GalaxyType GC = DSOGalaxyInfo.GalaxyType.S0;
        public const DSOGalaxyInfo.GalaxyType IAGC = DSOGalaxyInfo.GalaxyType.SBc;
    }
}
