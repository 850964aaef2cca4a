/*
 * Three record kinds extend MissionObject. One adds latitude and longitude. Another adds an epoch,
 * a period and the classical orbital elements (semi-major axis, eccentricity, inclination,
 * ascending node, argument of pericenter and mean anomaly). The third adds latitude, longitude and
 * an orbit value.
 */
using SQLite;
namespace Evrerel.Sky
{
    public class LandingMissionObject : MissionObject
    {
        public double latitude { get; set; }
        public double longitude { get; set; }
    }

    public class OrbitMissionObject : MissionObject
    {
        public double epoch { get; set; }
        public double period { get; set; }
        public double semiMajorAxis { get; set; }
        public double eccentricity { get; set; }
        public double inclination { get; set; }
        public double ascendingNode { get; set; }
        public double argOfPericenter { get; set; }
        public double meanAnomaly { get; set; }
    }

    public class PassingMissionObject : MissionObject
    {
        public double latitude { get; set; }
        public double longitude { get; set; }
        public double orbit { get; set; }
    }

}
