using System;

namespace Evrerel.Astronomy.Planets.Celestia
{
    /// <summary>
    /// Heliocentric orbit from comet elements: pericentre distance in AU, eccentricity (any value
    /// from 0 up, parabolas and hyperbolas included), angles in radians, the time of pericentre
    /// passage (JD) and the mean motion in radians per day. A mean motion of 0 or less, and every
    /// orbit with e ≥ 1, take the mean motion from the Sun's gravity instead.
    /// </summary>
    public class CometOrbit : EllipticalOrbit
    {
        /// <summary>
        /// Gaussian gravitational constant squared: the Sun's GM in AU³/day².
        /// </summary>
        const double GM_SUN_AU = 0.01720209895 * 0.01720209895;

        public CometOrbit(double pericenterDistance, double eccentricity, double inclination,
                          double ascendingNode, double argOfPericenter, double timeOfPericenter,
                          double meanMotion)
            : base(pericenterDistance * AstroConstants.AU_KM, eccentricity, inclination, ascendingNode,
                   argOfPericenter, 0.0, 2.0 * Math.PI / MeanMotion(pericenterDistance, eccentricity, meanMotion),
                   timeOfPericenter)
        {
        }

        static double MeanMotion(double q, double e, double meanMotion)
        {
            if (e < 1.0 && meanMotion > 0.0)
                return meanMotion;
            if (q <= 0.0)
                q = 1e-9;
            if (e < 1.0)
            {
                double a = q / (1.0 - e);
                return Math.Sqrt(GM_SUN_AU / (a * a * a));
            }
            if (e > 1.0)
            {
                double a = q / (e - 1.0);
                return Math.Sqrt(GM_SUN_AU / (a * a * a));
            }
            return Math.Sqrt(GM_SUN_AU / (2.0 * q * q * q));
        }
    }
}
