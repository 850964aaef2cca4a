/*
 * Gives the app one lazily opened sky database and reads catalogue objects, missions, locations
 * and constellation figures from it. The static ObjectsDB opens a SQLiteObjectsDB at the
 * persistent-data path on first use and forwards every call to it. Close drops that instance, so
 * the next call opens it again. SQLiteObjectsDB first builds the file from the shipped SQL script
 * if it is absent, then answers each call with a fresh query on its one connection. It also writes
 * back edited constellation and deep-space rows, and merges server-sent elliptical objects,
 * reporting which ones were added, changed or removed.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SQLite;
using UnityEngine;
using Evrerel.LocationService;
using Evrerel.SQLite;

namespace Evrerel.Sky
{
    /// <summary>
    /// The sky database. It lives in the persistent folder; when it is not there yet it is built
    /// from the SQL text shipped in the streaming assets.
    /// </summary>
    public static class ObjectsDB
    {
        /// <summary>
        /// File name under Application.persistentDataPath; its absence is what makes
        /// SQLiteObjectsDB build the database anew.
        /// </summary>
        public const string FileName = "objects.db";
        /// <summary>
        /// Script under Application.streamingAssetsPath that Build runs to create the database.
        /// </summary>
        public const string SourceName = "objects.sql";

        /// <summary>
        /// Null until the first access through DB, and null again after Close.
        /// </summary>
        static IObjectsDB db;

        /// <summary>
        /// Opens the database on first access, so the first query (not app start) pays for building
        /// the file from the script when it is missing.
        /// </summary>
        static IObjectsDB DB
        {
            get
            {
                if (db == null)
                    db = new SQLiteObjectsDB(Path.Combine(Application.persistentDataPath, FileName));
                return db;
            }
        }

        /// <summary>
        /// Closes and forgets the connection; a later call through DB opens a new one and rebuilds
        /// the file if it was removed meanwhile.
        /// </summary>
        public static void Close()
        {
            if (db != null)
                db.Close();
            db = null;
        }

        /// <summary>
        /// Each call below forwards straight to the current instance, opening it first when needed;
        /// lists are read anew on every call.
        /// </summary>
        public static IEnumerable<PlanetObject> PlanetObjects() { return DB.PlanetObjects; }
        public static IEnumerable<EllipticalObject> EllipticalObjects() { return DB.EllipticalObjects; }
        public static IEnumerable<DeepSpaceObject> DeepSpaceObjects() { return DB.DeepSpaceObjects; }
        public static IEnumerable<Constellation> ConstellationObjects() { return DB.ConstellationObjects; }
        public static IEnumerable<Meteor> MeteorObjects() { return DB.MeteorObjects; }
        public static IEnumerable<Star> StarNamedObjects() { return DB.StarNamedObjects; }
        public static IEnumerable<Location> Locations() { return DB.Locations; }
        public static IEnumerable<LandingMissionObject> LandingMissionObjectsByPlanet(SolarObject obj) { return DB.LandingMissionObjectsByPlanet(obj); }
        public static IEnumerable<OrbitMissionObject> OrbitMissionObjectsByPlanet(SolarObject obj) { return DB.OrbitMissionObjectsByPlanet(obj); }
        public static IEnumerable<PassingMissionObject> PassingMissionObjectsByPlanet(SolarObject obj) { return DB.PassingMissionObjectsByPlanet(obj); }
        public static IEnumerable<string> MissionsTags(SolarObject obj) { return DB.MissionsTags(obj); }
        public static string MissionModelTag(int id, SolarOrbit orbit) { return DB.MissionModelTag(id, orbit); }
        public static EllipticalObject GetElliptical(int id) { return DB.GetElliptical(id); }
        public static Graph<Star> GetStarsPairs(Constellation constellation) { return DB.GetStarsPairs(constellation); }
        public static SatelliteObject GetSatellite(int noradID) { return DB.GetSatellite(noradID); }
        public static Location GetLocation(int id) { return DB.GetLocation(id); }
        public static IEnumerable<InteriorObject> GetInteriorObjectsBySolarObject(SolarObject solarObject) { return DB.GetInteriorObjectsBySolarObject(solarObject); }
        public static DSONebulaInfo GetDSONebulaInfo(int id) { return DB.GetDSONebulaInfo(id); }
        public static DSOGlobularInfo GetDSOGlobularInfo(int id) { return DB.GetDSOGlobularInfo(id); }
        public static DSOGalaxyInfo GetDSOGalaxyInfo(int id) { return DB.GetDSOGalaxyInfo(id); }
        public static Star GetStarObject(int id) { return DB.GetStarObject(id); }
    }

    /// <summary>
    /// IObjectsDB over a sqlite-net connection.
    /// </summary>
    public class SQLiteObjectsDB : IObjectsDB
    {
        /// <summary>
        /// Row shape of the Location table; rows are read into it and turned into Location objects
        /// by ToLocation, which gives every result the Default type.
        /// </summary>
        class LocationRow
        {
            public int id { get; set; }
            public string name { get; set; }
            public string country { get; set; }
            public string search { get; set; }
            public double latitude { get; set; }
            public double longitude { get; set; }
            public double altitude { get; set; }

            public Location ToLocation()
            {
                return new Location(latitude, longitude, altitude, Location.Type.Default) { id = id, Name = name, Country = country, Search = search };
            }
        }

        readonly ISQLiteConnection connection;

        /// <summary>
        /// Builds the file only when none exists at path, so an existing file is kept as it is; the
        /// connection is then opened on the finished file.
        /// </summary>
        public SQLiteObjectsDB(string path)
        {
            if (!File.Exists(path))
                Build(path);
            connection = SQLiteFactory.Instance.CreateConnection(path);
        }

        /// <summary>
        /// Runs the shipped SQL text into a new database file at path.
        /// </summary>
        static void Build(string path)
        {
            string source = Path.Combine(Application.streamingAssetsPath, ObjectsDB.SourceName);
            string sql;
            // On Android the streaming assets sit inside the application package and cannot be
            // read with File, so the text is fetched through WWW; the empty loop blocks the caller
            // until the fetch is done.
            if (Application.platform == RuntimePlatform.Android)
            {
                var request = new WWW(source);
                while (!request.isDone) {}
                sql = request.text;
            }
            else
            {
                sql = File.ReadAllText(source);
            }
            // The script runs into a side file that is moved onto path only after it has committed
            // and closed, so a failed build never leaves a file at path that the constructor would
            // take as finished; a side file left by an earlier failed run is deleted first.
            string building = path + ".part";
            File.Delete(building);
            var builder = SQLiteFactory.Instance.CreateConnection(building);
            builder.RunInTransaction(() =>
            {
                // Statements are split where a semicolon ends a line, so every statement in the
                // script must end with ';' followed by a newline; blank pieces are skipped, and
                // all statements run in one transaction.
                foreach (var statement in sql.Split(new[] { ";\n" }, System.StringSplitOptions.RemoveEmptyEntries))
                    if (statement.Trim().Length > 0)
                        builder.Execute(statement);
            });
            builder.Close();
            File.Move(building, path);
        }

        public void Close()
        {
            connection.Close();
        }

        /// <summary>
        /// Each of these properties runs its query when read and returns all matching rows; nothing
        /// is cached between reads.
        /// </summary>
        public IEnumerable<DeepSpaceObject> DeepSpaceObjects { get { return connection.Query<DeepSpaceObject>("select * from DeepSpaceObject"); } }
        public IEnumerable<Constellation> ConstellationObjects { get { return connection.Query<Constellation>("select * from Constellation"); } }
        public IEnumerable<Meteor> MeteorObjects { get { return connection.Query<Meteor>("select * from Meteor"); } }
        public IEnumerable<EllipticalObject> EllipticalObjects { get { return connection.Query<EllipticalObject>("select * from EllipticalObject"); } }
        /// <summary>
        /// Locations come sorted by name.
        /// </summary>
        public IEnumerable<Location> Locations { get { return connection.Query<LocationRow>("select * from Location order by name").Select(x => x.ToLocation()); } }
        /// <summary>
        /// Only stars that have a name are returned.
        /// </summary>
        public IEnumerable<Star> StarNamedObjects { get { return connection.Query<Star>("select * from Star where name is not null"); } }
        public IEnumerable<PlanetObject> PlanetObjects { get { return connection.Query<PlanetObject>("select * from PlanetObject"); } }

        /// <summary>
        /// Mission lookups match rows whose parent equals the solar object's id.
        /// </summary>
        public IEnumerable<LandingMissionObject> LandingMissionObjectsByPlanet(SolarObject obj)
        {
            return connection.Query<LandingMissionObject>("select * from LandingMissionObject where parent = ?", obj.id);
        }

        public IEnumerable<OrbitMissionObject> OrbitMissionObjectsByPlanet(SolarObject obj)
        {
            return connection.Query<OrbitMissionObject>("select * from OrbitMissionObject where parent = ?", obj.id);
        }

        public IEnumerable<PassingMissionObject> PassingMissionObjectsByPlanet(SolarObject obj)
        {
            return connection.Query<PassingMissionObject>("select * from PassingMissionObject where parent = ?", obj.id);
        }

        /// <summary>
        /// Names from all three mission tables for the object, in table order and with duplicates
        /// kept, each with '/' turned into '_'; for example 'A/B' becomes 'A_B'.
        /// </summary>
        public IEnumerable<string> MissionsTags(SolarObject obj)
        {
            return connection.QueryScalars<string>(
                "select name from LandingMissionObject where parent = ? union all select name from OrbitMissionObject where parent = ? " +
                "union all select name from PassingMissionObject where parent = ?", obj.id, obj.id, obj.id).Select(x => x.Replace("/", "_"));
        }

        /// <summary>
        /// The orbit type picks the table: Stationary reads LandingMissionObject, Passing reads
        /// PassingMissionObject, and every other type reads OrbitMissionObject.
        /// </summary>
        public string MissionModelTag(int id, SolarOrbit obj)
        {
            string table = obj.orbitType == SolarOrbit.OrbitType.Stationary ? "LandingMissionObject"
                : obj.orbitType == SolarOrbit.OrbitType.Passing ? "PassingMissionObject" : "OrbitMissionObject";
            return connection.ExecuteScalar<string>("select modelTag from " + table + " where id = ?", id);
        }

        public EllipticalObject GetElliptical(int id)
        {
            return connection.FindWithQuery<EllipticalObject>("select * from EllipticalObject where id = ?", id);
        }

        public PlanetObject GetPlanet(int id)
        {
            return connection.FindWithQuery<PlanetObject>("select * from PlanetObject where id = ?", id);
        }

        /// <summary>
        /// Builds the constellation's line figure from all its StarsPair rows and every star found
        /// at either end of a pair, keyed by id. The graph is sized by the number of distinct stars
        /// and gets one arc from star1 to star2 per pair. A pair naming a star id that has no Star
        /// row makes the dictionary lookup throw.
        /// </summary>
        public Graph<Star> GetStarsPairs(Constellation constellation)
        {
            var pairs = connection.Query<StarsPair>("select * from StarsPair where constellationID = ?", constellation.id);
            var stars = connection.Query<Star>("select * from Star where id in (select star1 from StarsPair where constellationID = ? " +
                "union select star2 from StarsPair where constellationID = ?)", constellation.id, constellation.id).ToDictionary(x => x.id);
            var graph = new Graph<Star>(stars.Count);
            foreach (var pair in pairs)
                graph.AddArc(stars[pair.star1], stars[pair.star2]);
            return graph;
        }

        public SatelliteObject GetSatellite(int noradID)
        {
            return connection.FindWithQuery<SatelliteObject>("select * from SatelliteObject where noradID = ?", noradID);
        }

        /// <summary>
        /// Returns null when no Location row has the id, else the converted row.
        /// </summary>
        public Location GetLocation(int id)
        {
            var row = connection.FindWithQuery<LocationRow>("select * from Location where id = ?", id);
            return row == null ? null : row.ToLocation();
        }

        public string GetSatelliteIcon(int noradID)
        {
            return connection.ExecuteScalar<string>("select icon from SatelliteObject where noradID = ?", noradID);
        }

        public float GetSatelliteMagnitude(int noradID)
        {
            return connection.ExecuteScalar<float>("select magnitude from SatelliteObject where noradID = ?", noradID);
        }

        public DeepSpaceObject GetDeepSpaceObject(int id)
        {
            return connection.FindWithQuery<DeepSpaceObject>("select * from DeepSpaceObject where id = ?", id);
        }

        public IEnumerable<InteriorObject> GetInteriorObjectsBySolarObject(SolarObject solarObject)
        {
            return connection.Query<InteriorObject>("select * from InteriorObject where parentID = ? order by layer", solarObject.id);
        }

        public DSONebulaInfo GetDSONebulaInfo(int id)
        {
            return connection.FindWithQuery<DSONebulaInfo>("select * from DSONebulaInfo where id = ?", id);
        }

        public DSOGlobularInfo GetDSOGlobularInfo(int id)
        {
            return connection.FindWithQuery<DSOGlobularInfo>("select * from DSOGlobularInfo where id = ?", id);
        }

        public DSOGalaxyInfo GetDSOGalaxyInfo(int id)
        {
            return connection.FindWithQuery<DSOGalaxyInfo>("select * from DSOGalaxyInfo where id = ?", id);
        }

        public Meteor GetMeteorObject(int id)
        {
            return connection.FindWithQuery<Meteor>("select * from Meteor where id = ?", id);
        }

        public Star GetStarObject(int id)
        {
            return connection.FindWithQuery<Star>("select * from Star where id = ?", id);
        }

        /// <summary>
        /// Update writes every mapped column of the row that has the object's primary key.
        /// </summary>
        public void UpdateConstellation(Constellation constellation)
        {
            connection.Update(constellation);
        }

        public void UpdateDSO(DeepSpaceObject dso)
        {
            connection.Update(dso);
        }

        /// <summary>
        /// Only concentration and concentrationIndex are written; other columns keep their stored
        /// values.
        /// </summary>
        public void UpdateDSOClusterInfo(DSOGlobularInfo info)
        {
            connection.Execute("update DSOGlobularInfo set concentration = ?, concentrationIndex = ? where id = ?", info.concentration, info.concentrationIndex, info.id);
        }

        /// <summary>
        /// Writes only the nebula display fields listed here, for the row with the given id.
        /// </summary>
        public void UpdateDSONebulaInfo(DSONebulaInfo info)
        {
            connection.Execute("update DSONebulaInfo set fade = ?, scale = ?, angle = ?, axisX = ?, axisY = ?, axisZ = ?, ra = ?, dec = ? where id = ?",
                info.fade, info.scale, info.angle, info.axisX, info.axisY, info.axisZ, info.ra, info.dec, info.id);
        }

        /// <summary>
        /// The server's list replaces the rows that came from the server before; rows of the shipped
        /// catalogue stay.
        /// </summary>
        public void UpdateEllipticalsFromServer(List<EllipticalObject> ellipticals, OnUpdateEllipticalsDelegate completion)
        {
            // Server-sourced rows now stored, by id; any id still left in this dictionary after
            // the loop is one the server no longer sends.
            var old = connection.Query<EllipticalObject>("select * from EllipticalObject where fromServer = 1").ToDictionary(x => x.id);
            var inserted = new List<EllipticalObject>();
            var updated = new List<EllipticalObject>();
            connection.RunInTransaction(() =>
            {
                foreach (var elliptical in ellipticals)
                {
                    // Each incoming object is marked as coming from the server, changing the
                    // caller's objects in place, so the next update finds it among the old rows.
                    elliptical.fromServer = true;
                    // An id found among the old server rows counts as updated; anything else
                    // counts as inserted, including an id that matches a shipped row, which
                    // InsertOrReplace then overwrites. Example: old server ids {1, 2} and incoming
                    // {2, 3} give updated [2], inserted [3] and removed [1].
                    if (old.Remove(elliptical.id))
                        updated.Add(elliptical);
                    else
                        inserted.Add(elliptical);
                    connection.InsertOrReplace(elliptical);
                }
                foreach (var elliptical in old.Values)
                    connection.Delete(elliptical);
            });
            // The completion runs after the transaction has committed; the removed list is
            // whatever remains in old.
            completion(inserted, updated, new List<EllipticalObject>(old.Values));
        }
    }
}
