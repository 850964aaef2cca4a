/*
 * Provides an IObjectsDB implementation that holds no data, plus two record types for planets and
 * satellites. FakeObjectsDB answers each enumerable query with a new empty list and each
 * single-item lookup with null, or zero for a magnitude. It does nothing on updates, so callers
 * must cope with null lookups and empty results. SatelliteObject stores its orientation as four
 * floats and rebuilds a Quaternion from them on each read.
 */
using UnityEngine;
using Evrerel.MathLib;
using Evrerel.LocationService;
using SQLite;
using System.Collections;
using System.Collections.Generic;

namespace Evrerel.Sky{
    public class FakeObjectsDB:IObjectsDB
    {
        public FakeObjectsDB()
        {
        }

        public void Close(){
        }

        /// <summary>
        /// Each property read allocates a fresh empty list, so a caller that modifies the result
        /// cannot affect later reads.
        /// </summary>
        public IEnumerable<DeepSpaceObject> DeepSpaceObjects { get { return new List<DeepSpaceObject>(); } }
        public IEnumerable<Constellation> ConstellationObjects { get { return new List<Constellation>(); } }
        public IEnumerable<Meteor> MeteorObjects { get { return new List<Meteor>(); } }
        public IEnumerable<EllipticalObject> EllipticalObjects { get { return new List<EllipticalObject>(); } }
        public IEnumerable<Location> Locations {get { return new List<Location>();}}
        public IEnumerable<Star> StarNamedObjects { get { return new List<Star>(); } }
        public IEnumerable<PlanetObject> PlanetObjects { get { return new List<PlanetObject>(); } }

        public IEnumerable<LandingMissionObject> LandingMissionObjectsByPlanet(SolarObject obj)
        {
            return new List<LandingMissionObject>();
        }

        public IEnumerable<OrbitMissionObject> OrbitMissionObjectsByPlanet(SolarObject obj)
        {
            return new List<OrbitMissionObject>();
        }

        public IEnumerable<PassingMissionObject> PassingMissionObjectsByPlanet(SolarObject obj)
        {
            return new List<PassingMissionObject>();
        }

        public IEnumerable<string> MissionsTags(SolarObject obj)
        {
            return new List<string>();
        }

        /// <summary>
        /// Returns null rather than an empty string, so callers must null-check the tag.
        /// </summary>
        public string MissionModelTag(int id, SolarOrbit obj)
        {
            return null;
        }

        public EllipticalObject GetElliptical(int id) { return null; }
        public PlanetObject GetPlanet(int id) { return null; }
        /// <summary>
        /// Returns a new Graph&lt;Star&gt;(0) with nothing added instead of null, unlike the other
        /// single-result lookups here.
        /// </summary>
        public Graph<Star> GetStarsPairs(Constellation constellation) { return new Graph<Star>(0); }
        public SatelliteObject GetSatellite(int noradID) { return null; }
        public Location GetLocation(int id) { return null; }
        public string GetSatelliteIcon(int noradID) { return null; }
        /// <summary>
        /// Zero comes back for every NORAD ID, so an unknown satellite cannot be told apart from
        /// one whose magnitude is 0.
        /// </summary>
        public float GetSatelliteMagnitude(int noradID) { return 0; }
        public DeepSpaceObject GetDeepSpaceObject(int id) { return null; }
        public IEnumerable<InteriorObject> GetInteriorObjectsBySolarObject(SolarObject solarObject) { return new List<InteriorObject>(); }
        public DSONebulaInfo GetDSONebulaInfo(int id) { return null; }
        public DSOGlobularInfo GetDSOGlobularInfo(int id) { return null; }
        public DSOGalaxyInfo GetDSOGalaxyInfo(int id) { return null; }
        public Meteor GetMeteorObject(int id) { return null; }
        public Star GetStarObject(int id) { return null; }
        public void UpdateConstellation(Constellation constellation) { }
        public void UpdateDSO(DeepSpaceObject dso) { }
        public void UpdateDSOClusterInfo(DSOGlobularInfo info) { }
        public void UpdateDSONebulaInfo(DSONebulaInfo info) { }
        /// <summary>
        /// The completion delegate is never invoked, so code waiting on it to continue will not be
        /// notified.
        /// </summary>
        public void UpdateEllipticalsFromServer(List<EllipticalObject> ellipticals, OnUpdateEllipticalsDelegate completion) { }
    };

    public class PlanetObject
    {
        public PlanetObject(){
        }

        public int id {get;set;}
        public string name {get;set;}
        public int parentID {get;set;}
        public float radius {get;set;}
        public float fakeRadiusScale {get;set;}
        public bool selectable {get;set;}
        public int hasModel {get;set;}
        public bool hasMissions { get; set; }

        public override string ToString()
        {
            // For example, id 3, parentID 0, name Earth, radius 1 and fakeRadiusScale 2 give
            // "3:0:Earth radius:1 fakeRadiusScale:2".
            return id + ":" + parentID + ":" + name + " radius:" + radius + " fakeRadiusScale:" + fakeRadiusScale;
        }
    };

    public class SatelliteObject
    {
        public SatelliteObject(){}
        public int noradID {get;set;}
        public string modelTag {get;set;}
        public float baseRotationX {get;set;}
        public float baseRotationY {get;set;}
        public float baseRotationZ {get;set;}
        public float baseRotationAngle {get;set;}

        /// <summary>
        /// SQLite's Ignore attribute keeps this computed property from being mapped to a column;
        /// only the four float fields are stored.
        /// </summary>
        [Ignore]
        public Quaternion baseRotation
        {
            // AngleAxis takes the angle in degrees, so angle 90 with axis (0,1,0) yields a quarter
            // turn about Y.
            get{ return Quaternion.AngleAxis(baseRotationAngle,new Vector3(baseRotationX,baseRotationY,baseRotationZ));}
        }
    };
}
