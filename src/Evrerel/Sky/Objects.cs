/*
 * A singleton registry of the sky's objects, grouped by type in map, with typed lists kept beside
 * it. The constructor creates the solar-system bodies first and caches sun, earth and moon in
 * statics, then loads stars, constellations, deep-sky objects and meteor showers, so each object
 * sits both in its own list and in map under its type. Missions are added per planet and cleared
 * together, and each change raises SolarObjectsUpdate. Reset drops the instance and the statics,
 * so the next access rebuilds everything.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Evrerel.Sky
{
    /// <summary>
    /// The live registry of the sky's objects, filled from the sky database on first use: the
    /// solar system from SolarConstructor, the rest from ObjectsDB. Update moves them to a JD.
    /// </summary>
    public partial class Objects
    {
        static Objects instance;

        public static SolarObject sun;
        public static SolarObject earth;
        public static SolarObject moon;

        /// <summary>
        /// Holds a list for every type from None up to but not including LastSkyObjectType, so
        /// indexing by any of those types always finds one.
        /// </summary>
        public readonly Dictionary<SkyObjectType, List<SkyObject>> map = new Dictionary<SkyObjectType, List<SkyObject>>();
        public readonly List<SolarObject> solarObjects = new List<SolarObject>();
        public readonly List<MissionSolarObject> missionObjects = new List<MissionSolarObject>();
        public readonly List<Meteor> meteorShowers;
        public readonly List<DeepSpaceObject> deepSpaceObjects;
        public readonly List<Constellation> constellations;
        public Santa santa;
        public Orville orville;

        /// <summary>
        /// Keyed by star id; ToDictionary throws if two stars share an id.
        /// </summary>
        readonly Dictionary<int, Star> stars;

        /// <summary>
        /// Raised with the registry when its solar objects change.
        /// </summary>
        public event Action<object> SolarObjectsUpdate;

        public static Objects Instance
        {
            get
            {
                // Built on first access; the constructor does all of the loading then.
                if (instance == null)
                    instance = new Objects();
                return instance;
            }
        }

        /// <summary>
        /// Forgets the registry; the next Instance fills a new one.
        /// </summary>
        public static void Reset()
        {
            instance = null;
            sun = earth = moon = null;
            // The statics and SolarConstructor.baseSun are cleared along with the instance and
            // stay null until the next Instance rebuilds the registry.
            SolarConstructor.baseSun = null;
        }

        Objects()
        {
            for (var type = SkyObjectType.None; type != SkyObjectType.LastSkyObjectType; type++)
                map[type] = new List<SkyObject>();

            // Solar bodies precede ellipticals; the tag lookups below give null for any tag
            // missing from both.
            solarObjects.AddRange(SolarConstructor.CreateSolar().Cast<SolarObject>());
            solarObjects.AddRange(SolarConstructor.CreateEllipticals());
            foreach (var solar in solarObjects)
                map[solar.type].Add(solar);
            sun = SolarObjectByTag("Sun");
            earth = SolarObjectByTag("Earth");
            moon = SolarObjectByTag("Moon");

            stars = ObjectsDB.StarNamedObjects().ToDictionary(x => x.id);
            constellations = ObjectsDB.ConstellationObjects().ToList();
            deepSpaceObjects = ObjectsDB.DeepSpaceObjects().ToList();
            meteorShowers = ObjectsDB.MeteorObjects().ToList();
            map[SkyObjectType.Star].AddRange(stars.Values.Cast<SkyObject>());
            map[SkyObjectType.Constellation].AddRange(constellations.Cast<SkyObject>());
            map[SkyObjectType.DeepSpace].AddRange(deepSpaceObjects.Cast<SkyObject>());
            map[SkyObjectType.MeteorShower].AddRange(meteorShowers.Cast<SkyObject>());

            santa = new Santa();
            orville = new Orville();
        }

        public SolarObject SolarObjectByTag(string tag)
        {
            // The first body with the tag, or null.
            return solarObjects.Find(x => x.tag == tag);
        }

        public SkyObject SkyObjectByTag(string tag)
        {
            // Scans every type's list, stars included; if a tag occurs twice, which one is
            // returned depends on the dictionary's enumeration order.
            foreach (var list in map.Values)
                foreach (var obj in list)
                    if (obj.tag == tag)
                        return obj;
            return null;
        }

        public Star StarById(int id)
        {
            Star star;
            // An unknown id gives null.
            stars.TryGetValue(id, out star);
            return star;
        }

        /// <summary>
        /// Builds the missions of a planet and registers them.
        /// </summary>
        public void FillMissionObjects(SolarObject planet)
        {
            // Calling again for the same planet adds a second set rather than replacing the first.
            foreach (var mission in SolarConstructor.CreateMissions(planet))
            {
                missionObjects.Add(mission);
                map[SkyObjectType.Mission].Add(mission);
            }
            OnSolarObjectsUpdate();
        }

        public void ClearMissionObjects(SolarObject planet)
        {
            // All missions are removed from both the list and map.
            missionObjects.Clear();
            map[SkyObjectType.Mission].Clear();
            OnSolarObjectsUpdate();
        }

        public void OnSolarObjectsUpdate()
        {
            if (SolarObjectsUpdate != null)
                SolarObjectsUpdate(this);
        }

        /// <summary>
        /// Places every object at JD for the navigator's observer; Santa and Orville fly around the
        /// viewer.
        /// </summary>
        public void Update(double JD, INavigator navigator, IViewer viewer)
        {
            // Everything in map is moved, missions included; Santa and Orville are not in map and
            // are placed next from the navigator's position and look rotation at JD.
            foreach (var list in map.Values)
                foreach (var obj in list)
                    obj.Update(JD, navigator);
            var position = navigator.Position(JD);
            var rotation = navigator.LookRotation(JD);
            santa.Update(position, rotation, viewer);
            orville.Update(position, rotation, viewer);
        }
    }
}
