/*
 * Builds the simulation's solar objects from database records. CreateSolar pairs each planet
 * record with a body-math entry keyed by id and links it to a parent built earlier in the same
 * pass. The asteroid, dwarf and generic builders turn orbital elements into an EllipticalOrbit,
 * and comets use a CometOrbit, all around one Sun object created lazily and cached in a static
 * field. CreateMissions builds orbiting, landed and passing mission objects around a given parent,
 * each with radius 10.
 */
using System;
using System.Collections.Generic;
using Evrerel.Astronomy;
using Evrerel.Astronomy.Planets.Celestia;
using Evrerel.Astronomy.Planets.Celestia.Rotation;
using UnityEngine;
using Evrerel.MathLib;

namespace Evrerel.Sky
{
    public static class SolarConstructor
    {
        /// <summary>
        /// This is set on the first call to CreateBaseSun and then reused, so every small body
        /// built here shares one Sun parent instance.
        /// </summary>
        public static BaseSolarObject baseSun = null;

        public static List<PlanetSolarObject> CreateSolar()
        {
            // Keys are planet ids; moons use their planet's number followed by an index, so 31
            // sits under 3. An id missing from this table makes the lookup below throw
            // KeyNotFoundException.
            var planetsDict = new Dictionary<int, IBodyMath>()
            {
                {0, PrimaryPlanets.sun },
                {1, PrimaryPlanets.mercury },
                {2, PrimaryPlanets.venus },
                {3, PrimaryPlanets.earth },
                {31, PrimaryPlanets.moon },
                {4, PrimaryPlanets.mars },
                {41, MarsMoons.phobos },
                {42, MarsMoons.deimos },
                {5, PrimaryPlanets.jupiter },
                {51, JupiterMoons.callisto },
                {52, JupiterMoons.ganymede },
                {53, JupiterMoons.europa },
                {54, JupiterMoons.io },
                {6, PrimaryPlanets.saturn },
                {61, SaturnMoons.hyperion },
                {62, SaturnMoons.iapetus },
                {63, SaturnMoons.titan },
                {64, SaturnMoons.rhea },
                {65, SaturnMoons.dione },
                {66, SaturnMoons.tethys },
                {67, SaturnMoons.enceladus},
                {68, SaturnMoons.mimas },
                {7, PrimaryPlanets.uranus },
                {71, UranusMoons.oberon },
                {72, UranusMoons.titania },
                {73, UranusMoons.umbriel },
                {74, UranusMoons.ariel },
                {75, UranusMoons.miranda },
                {8, PrimaryPlanets.neptune },
                {81, NeptuneMoons.triton },
                {82, NeptuneMoons.larissa },
                {83, NeptuneMoons.proteus },
                {84, NeptuneMoons.nereid },
                {9, PrimaryPlanets.pluto },
                {91, PlutoSystem.pluto },
                {92, PlutoSystem.charon },
            };

            var planets = new List<PlanetObject>(ObjectsDB.PlanetObjects());
            // Parents are found by scanning this list. A parent therefore has to come earlier in
            // ObjectsDB order than its children, or the child gets a null parent.
            var planetDict = new List<PlanetSolarObject>();

            foreach (var planet in planets)
            {
                SolarObject parent = null;
                bool special = false;
                // A record whose parentID equals its own id is treated as a root and gets no
                // parent.
                if (planet.parentID != planet.id)
                {
                    // special is true for every parented body, except those whose parent id is 0
                    // and id 91. Example: the Moon (31, parent 3) gets true, and Earth (3, parent
                    // 0) gets false.
                    special = planet.parentID != 0 && planet.id != 91;

                    // The scan does not stop at the first match, so with duplicate ids the last
                    // match becomes the parent.
                    foreach (var master in planetDict)
                    {
                        if (planet.parentID == master.id)
                        {
                            parent = master;
                        }
                    }
                }
                var bodyMath = planetsDict[planet.id];
                var solaObj = new PlanetSolarObject(planet, (parent == null ? null : parent.baseObject), bodyMath, special);
                planetDict.Add(solaObj);
            }

            return planetDict;
        }

        private static AsteroidSolarObject CreateAsteroid(EllipticalObject ellipticalObject)
        {
            var baseSun = CreateBaseSun();

            // The first argument is the perihelion distance a(1 - e), converted from AU to km.
            // Example: a = 2.5 AU and e = 0.2 give 2.0 AU, which is 299195741.4 km. Angles go from
            // degrees to radians, and the period from years to days at 365.25 days per year.
            var trajectory = new EllipticalOrbit(
                ellipticalObject.semiMajorAxis * (1 - ellipticalObject.eccentricity) * 149597870.7,
                ellipticalObject.eccentricity,
                ellipticalObject.inclination * (System.Math.PI / 180),
                ellipticalObject.ascendingNode * (System.Math.PI / 180),
                ellipticalObject.argOfPericenter * (System.Math.PI / 180),
                ellipticalObject.meanAnomaly * (System.Math.PI / 180),
                ellipticalObject.period * 365.25,
                ellipticalObject.epoch);

            // Every small body here gets the same uniform rotation (10, 0), anchored at its own
            // epoch.
            var rotationModel = new UniformRotationModel(10, 0, ellipticalObject.epoch);

            // The orbit is centered on the Sun's body math, matching the cached Sun object passed
            // as parent below.
            var bodyMath = new BodyMath(trajectory, rotationModel, Evrerel.Astronomy.BodyMath.EquatorFrame, PrimaryPlanets.sun);

            var baseObj = new BaseSolarObject(ellipticalObject.name, bodyMath, baseSun, (double)ellipticalObject.radius);

            var solar = new AsteroidSolarObject(ellipticalObject, baseObj);
            return solar;
        }

        /// <summary>
        /// This is built exactly like an asteroid; only the wrapper type differs.
        /// </summary>
        private static DwarfSolarObject CreateDwarf(EllipticalObject ellipticalObject)
        {
            var baseSun = CreateBaseSun();

            var trajectory = new EllipticalOrbit(
                ellipticalObject.semiMajorAxis * (1 - ellipticalObject.eccentricity) * 149597870.7,
                ellipticalObject.eccentricity,
                ellipticalObject.inclination * (System.Math.PI / 180),
                ellipticalObject.ascendingNode * (System.Math.PI / 180),
                ellipticalObject.argOfPericenter * (System.Math.PI / 180),
                ellipticalObject.meanAnomaly * (System.Math.PI / 180),
                ellipticalObject.period * 365.25,
                ellipticalObject.epoch);

            var rotationModel = new UniformRotationModel(10, 0, ellipticalObject.epoch);

            var bodyMath = new BodyMath(trajectory, rotationModel, Evrerel.Astronomy.BodyMath.EquatorFrame, PrimaryPlanets.sun);

            var baseObj = new BaseSolarObject(ellipticalObject.name, bodyMath, baseSun, (double)ellipticalObject.radius);

            var dwarf = new DwarfSolarObject(ellipticalObject, baseObj);
            return dwarf;
        }

        private static CometSolarObject CreateComet(EllipticalObject ellipticalObject)
        {
            var baseSun = CreateBaseSun();

            // Unlike the elliptical builders, the pericenter distance is passed without the
            // AU-to-km factor. Time of pericenter is also passed as is, and mean motion is
            // converted from degrees to radians.
            var comet = new CometOrbit(
                ellipticalObject.pericenterDistance,
                ellipticalObject.eccentricity,
                ellipticalObject.inclination * (System.Math.PI / 180),
                ellipticalObject.ascendingNode * (System.Math.PI / 180),
                ellipticalObject.argOfPericenter * (System.Math.PI / 180),
                ellipticalObject.timeOfPericenter,
                ellipticalObject.meanMotion * (System.Math.PI / 180));

            var rotationModel = new UniformRotationModel(10, 0, ellipticalObject.epoch);

            var bodyMath = new BodyMath(comet, rotationModel, Evrerel.Astronomy.BodyMath.EquatorFrame, PrimaryPlanets.sun);

            var baseObj = new BaseSolarObject(ellipticalObject.name, bodyMath, baseSun, (double)ellipticalObject.radius);

            var solar = new CometSolarObject(ellipticalObject, baseObj);
            return solar;
        }

        /// <summary>
        /// This uses the same orbit construction as asteroids, but returns the bare base object
        /// without any type-specific wrapper.
        /// </summary>
        public static BaseSolarObject CreateBaseSolarObject(EllipticalObject ellipticalObject)
        {
            var baseSun = CreateBaseSun();

            var trajectory = new EllipticalOrbit(
                ellipticalObject.semiMajorAxis * (1 - ellipticalObject.eccentricity) * 149597870.7,
                ellipticalObject.eccentricity,
                ellipticalObject.inclination * (System.Math.PI / 180),
                ellipticalObject.ascendingNode * (System.Math.PI / 180),
                ellipticalObject.argOfPericenter * (System.Math.PI / 180),
                ellipticalObject.meanAnomaly * (System.Math.PI / 180),
                ellipticalObject.period * 365.25,
                ellipticalObject.epoch);

            var rotationModel = new UniformRotationModel(10, 0, ellipticalObject.epoch);

            var bodyMath = new BodyMath(trajectory, rotationModel, Evrerel.Astronomy.BodyMath.EquatorFrame, PrimaryPlanets.sun);

            var baseObj = new BaseSolarObject(ellipticalObject.name, bodyMath, baseSun, (double)ellipticalObject.radius);

            return baseObj;
        }

        public static SolarObject CreateEllipticalObject(EllipticalObject ellipticalObject)
        {
            // Any type other than asteroid, dwarf or comet falls through and returns null.
            switch (ellipticalObject.type)
            {
                case SkyObjectType.Asteroid:
                    return CreateAsteroid(ellipticalObject);

                case SkyObjectType.Dwarf:
                    return CreateDwarf(ellipticalObject);

                case SkyObjectType.Comet:
                    return CreateComet(ellipticalObject);
            }
            return null;
        }

        public static List<SolarObject> CreateEllipticals()
        {
            var solars = new List<SolarObject>();
            var ellipticals = new List<EllipticalObject>(ObjectsDB.EllipticalObjects());

            if (ellipticals.Count == 0)
            {
                return solars;
            }

            foreach (var ellipticalObject in ellipticals)
            {
                var solar = CreateEllipticalObject(ellipticalObject);
                // Records of unsupported types come back null and are dropped, so the result can
                // be shorter than the database list.
                if (solar != null)
                {
                    solars.Add(solar);
                }
            }
            return solars;
        }

        public static List<MissionSolarObject> CreateMissions(SolarObject parent)
        {
            var missions = new List<MissionSolarObject>();
            var orbitMissions = ObjectsDB.OrbitMissionObjectsByPlanet(parent);

            foreach (var item in orbitMissions)
            {
                // These angles are passed straight through, with no degree-to-radian conversion,
                // unlike the small-body builders. The distance and period still get the AU-to-km
                // and year-to-day factors.
                var trajectory = new EllipticalOrbit(
                    item.semiMajorAxis * (1 - item.eccentricity) * 149597870.7,
                    item.eccentricity, item.inclination, item.ascendingNode, item.argOfPericenter, item.meanAnomaly, item.period * 365.25,
                    item.epoch);

                //Rotations not setted since mission's been set as body with indeterminate radius
                var bodyMath = new BodyMath(trajectory, null, BodyMath.EquatorFrame, parent.baseObject.OrbitByJD(0).bodyMath);

                // Radius 10 is passed as the size of the mission object.
                var baseObj = new BaseSolarObject(item.name, bodyMath, parent.baseObject, 10);

                missions.Add(new MissionSolarObject(item.id, item.name, baseObj));
            }

            var landingMissions = ObjectsDB.LandingMissionObjectsByPlanet(parent);
            foreach (var landing in landingMissions)
            {
                // A landing site is fixed at its latitude and longitude, 2% above the parent's
                // radius. Example: radius 6371 gives 6498.42.
                var stationaryBodyMath = new StationaryBodyMath(
                    parent.baseObject.OrbitByJD(0).bodyMath,
                    landing.latitude,
                    landing.longitude,
                    parent.baseObject.Radius * 1.02);

                var orbit = new SolarOrbit(landing.name, parent.baseObject, SolarOrbit.OrbitType.Stationary, stationaryBodyMath, false);
                var baseObj = new BaseSolarObject(landing.name, orbit, 10);

                missions.Add(new MissionSolarObject(landing.id, landing.name, baseObj));
            }

            var passingMissions = ObjectsDB.PassingMissionObjectsByPlanet(parent);
            foreach (var passing in passingMissions)
            {
                // A passing mission uses the same fixed-point model, but its distance is the
                // parent radius multiplied by passing.orbit.
                var stationaryBodyMath = new StationaryBodyMath(
                    parent.baseObject.OrbitByJD(0).bodyMath,
                    passing.latitude,
                    passing.longitude,
                    parent.baseObject.Radius * passing.orbit);

                var orbit = new SolarOrbit(passing.name, parent.baseObject, SolarOrbit.OrbitType.Passing, stationaryBodyMath, false);
                var baseObj = new BaseSolarObject(passing.name, orbit, 10);

                missions.Add(new MissionSolarObject(passing.id, passing.name, baseObj));
            }

            return missions;
        }

        private static BaseSolarObject CreateBaseSun()
        {
            // The Sun is created once with radius 696300 and returned on every later call.
            if (baseSun == null)
                baseSun = new BaseSolarObject("Sun", PrimaryPlanets.sun, null, 696300);

            return baseSun;
        }
    }
}
