/*
 * Keeps a catalogue of satellite categories and the satellites in them, read from JSON caches on
 * disk and refreshed from a server. On first use, Instantiate reads a bundled config that defines
 * the sections and their categories. LoadCategory seeds a missing cache from the bundle and parses
 * the file into Satellite objects that are shared through Objects.Instance. When the cache is too
 * old, it also calls SendCategoryRequest, and the server's reply leads to a reread and a
 * RefreshNeeded event. FindMore runs a separate paged search, using isSearching and
 * searchGeneration to keep requests from overlapping or outliving a cancel.
 */
using MiniJSON;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using UnityEngine;
using Evrerel.Network;
using Evrerel.Sky.Network;

namespace Evrerel.Sky
{
    /// <summary>
    /// All members are static. Every public entry point except the search accessors and
    /// GetMainCategory calls Instantiate first, so the shared collections exist before they are
    /// touched.
    /// </summary>
    public class SatellitesCollection
    {
        /// <summary>
        /// Raised by SendCategoryRequest with the category name right after the server request is
        /// started.
        /// </summary>
        public delegate void EventCategoryHandler(string name);
        public static event EventCategoryHandler IsLoading = null;

        /// <summary>
        /// Raised after a category has been reparsed from its cache file. result is false when the
        /// file is missing, unparsable or lacks rows.
        /// </summary>
        public delegate void EventCategoryResultHandler(string name, bool result);
        public static event EventCategoryResultHandler RefreshNeeded = null;

        /// <summary>
        /// Serves only as the flag that Instantiate has run. Nothing reads its members.
        /// </summary>
        private static SatellitesCollection instance = null;
        //
        private static string categoriesNamesPath = "catalogs/satellites.json";
        /// <summary>
        /// Null until Instantiate runs. It holds only the sections named in the bundled config,
        /// each with at most one entry per name.
        /// </summary>
        public static List<SatellitesSection> sections;
        //
        private static string mainCategoryName = "Main_v4";
        /// <summary>
        /// Takes the value of mainCategoryName because static field initialisers run in textual
        /// order and mainCategoryName is declared above.
        /// </summary>
        public static string[] priorityCategories = {
            mainCategoryName
        };
        /// <summary>
        /// Maps category name to category for every category from the config, plus those added by
        /// RegisterCustomCategory. Later entries with the same name overwrite earlier ones.
        /// </summary>
        private static Dictionary<string, SatellitesCategory> _categories;
        //
        private static int DAY_WITHOUT_UPDATE = 2;
        //
        // Search Settings
        private static bool isSearchEnded = false;
        /// <summary>
        /// Offset of the next search page. It grows by SATELLITES_FIND_COUNT for each page
        /// received.
        /// </summary>
        private static int currentSkip = 0;
        /// <summary>
        /// True while a FindMore request is outstanding.
        /// </summary>
        private static bool isSearching = false;
        /// <summary>
        /// Bumped by CancelSearch, so callbacks captured under an older value can tell that they
        /// are stale.
        /// </summary>
        private static int searchGeneration = 0;
        /// <summary>
        /// Page size for the search. A reply shorter than this means the results are exhausted.
        /// </summary>
        private static int SATELLITES_FIND_COUNT = 25;
        public static List<Satellite> foundedSatellites;

        public SatellitesCollection() { }

        private static void Instantiate()
        {
            // Repeated calls return here, so the config is parsed once per run.
            if (null != instance)
                return;

            instance = new SatellitesCollection();
            sections = new List<SatellitesSection>();
            foundedSatellites = new List<Satellite>();
            _categories = new Dictionary<string, SatellitesCategory>(0);
            // Must come after the collections are created, because LoadCategoriesName fills
            // sections and _categories.
            LoadCategoriesName();
        }

        /// <summary>
        /// Adds a category that belongs to no section, so GetExcludedCategories never lists it. It
        /// can still be loaded by name. An existing name is left untouched.
        /// </summary>
        public static void RegisterCustomCategory(string categoryName)
        {
            Instantiate();

            if (_categories.ContainsKey(categoryName))
                return;

            _categories[categoryName] = new SatellitesCategory(name: categoryName, localizedName: null);
        }

        /// <summary>
        /// Expects an object with a "sections" array of names and a "categories" array of objects
        /// with name, section and localizedName. An empty file or a non-object top level leaves
        /// both collections empty.
        /// </summary>
        private static void LoadCategoriesName()
        {
            var path = Path.Combine(Application.streamingAssetsPath, categoriesNamesPath);
            var s = Utils.LoadTextFromStreamingAssets(path);
            if (string.IsNullOrEmpty(s))
                return;

            IDictionary dict = Json.Deserialize(s) as Dictionary<string, object>;
            if (null == dict)
                return;

            // section create
            var jsections = dict["sections"] as List<object>;
            if (null != jsections)
            {
                foreach (var section in jsections)
                {
                    var sectionName = Convert.ToString(section);
                    // Duplicate section names in the config collapse into one section.
                    if (IsSectionExist(sectionName))
                        continue;

                    sections.Add(new SatellitesSection(name: sectionName));
                }
            }

            // categories create
            var jcategories = dict["categories"] as List<object>;
            if (jcategories != null)
            {
                foreach (IDictionary category in jcategories)
                {
                    var categoryName = Convert.ToString(category["name"]);
                    var categorySection = Convert.ToString(category["section"]);
                    var categoryLocalizedName = Convert.ToString(category["localizedName"]);
                    // An empty localized name falls back to the internal name, so the UI always
                    // has text to show.
                    if (string.IsNullOrEmpty(categoryLocalizedName))
                        categoryLocalizedName = categoryName;

                    if (null == categoryName)
                        continue;

                    if (null == categorySection)
                        continue;

                    // A category is kept only if its section was declared in "sections". Otherwise
                    // it is skipped entirely and FindCategory will not know it.
                    SatellitesSection section = FindSection(categorySection);
                    if (section == null)
                        continue;

                    SatellitesCategory categoryObj = new SatellitesCategory(name: categoryName, localizedName: categoryLocalizedName);
                    section.categories.Add(categoryObj);
                    _categories[categoryName] = categoryObj;
                }
            }
        }

        private static bool IsSectionExist(string name)
        {
            foreach (SatellitesSection section in sections)
            {
                if (section.name == name)
                    return true;
            }
            return false;
        }

        public static void SendCategoryRequest(string name)
        {
            Instantiate();

            if (null == FindCategory(name))
                return;

            // EscapeDataString turns "/" inside a name into %2F, so a nested category name stays
            // one path segment of the URL.
            var uriCheck = new Uri($"{Paths.SatellitesCouchServerURL}/-/categories/{Uri.EscapeDataString(name)}/satellites");
            var path = GetCategoryPath(name);

            DownloadFile.CompleteDelegate complete = delegate (DownloadFile.DownloadStatus status)
            {
                // Every status other than NotModified rereads the cache and raises RefreshNeeded.
                // An unchanged server copy causes no reparse.
                if (status != DownloadFile.DownloadStatus.NotModified)
                    RefreshCategory(name);
            };
            DownloadFile.LoadWithEtag(uriCheck, path, complete, false);

            if (IsLoading != null)
                IsLoading(name);
        }

        /// <summary>
        /// With loadFileCacheAsync false, the cache is parsed before this returns and RefreshNeeded
        /// fires synchronously on success. With it true, parsing and the request happen later, from
        /// the async callback.
        /// </summary>
        public static void LoadCategory(string name, bool withRequest, bool loadFileCacheAsync = false)
        {
            Instantiate();

            if (null == FindCategory(name))
                return;

            // A missing cache is seeded from the bundle; the server is asked only when the cache is stale.
            withRequest &= CheckCategoryLastUpdate(name);

            if (!loadFileCacheAsync)
            {
                if (LoadCategoryFromFile(name) && RefreshNeeded != null)
                    RefreshNeeded(name, true);

                if (withRequest)
                    SendCategoryRequest(name);

                return;
            }

            // The server request is sent only after the cached copy has been applied, so the cache
            // and a later download are not parsed concurrently.
            LoadCategoryFromFileAsync(name, res =>
            {
                if (res && RefreshNeeded != null)
                    RefreshNeeded(name, res);

                if (withRequest)
                    SendCategoryRequest(name);
            });
        }

        private static void RefreshCategory(string name)
        {
            // Unlike LoadCategory, this raises RefreshNeeded even on failure, passing false, so
            // listeners hear about every finished download.
            LoadCategoryFromFileAsync(name, res =>
            {
                if (RefreshNeeded != null)
                    RefreshNeeded(name, res);
            });
        }

        private static string GetFileNameFromCategory(string categoryName)
        {
            return categoryName.Replace("/", "_");
        }

        /// <summary>
        /// Inverse of GetFileNameFromCategory. Every underscore is read back as a slash.
        /// </summary>
        private static string GetCategoryFromFileName(string fileName)
        {
            return fileName.Replace("_", "/");
        }

        private static bool LoadCategoryFromFile(string name)
        {
            var path = GetCategoryPath(name);
            IDictionary dict = LoadJsonCategoryFromFileForPath(path);
            if (null == dict)
                return false;

            return LoadCategoryFromJSON(name: name, dict: dict);
        }

        /// <summary>
        /// Returns null when the file is absent, empty, or its top level is not a JSON object.
        /// </summary>
        private static IDictionary LoadJsonCategoryFromFileForPath(string path)
        {
            if (!File.Exists(path))
                return null;

            var s = Utils.ReadAllTextSafe(path, Encoding.UTF8);
            if (string.IsNullOrEmpty(s))
                return null;

            IDictionary dict = Json.Deserialize(s) as Dictionary<string, object>;

            return dict;
        }

        private static void LoadCategoryFromFileAsync(string name, Action<bool> complete)
        {
            var path = GetCategoryPath(name);

            // Only the file read and JSON parse happen on the pool thread. The category is filled
            // inside the Dispatcher callback, so the shared satellite tables are not modified from
            // the worker.
            ThreadPool.QueueUserWorkItem(_ =>
            {
                Thread.Sleep(250);
                IDictionary jsonCategory = LoadJsonCategoryFromFileForPath(path);
                Dispatcher.Add(() =>
                {
                    bool result = false;
                    if (null != jsonCategory)
                        result = LoadCategoryFromJSON(name: name, dict: jsonCategory);

                    if (complete != null)
                        complete(result);
                });
            });
        }

        /// <summary>
        /// Expects {"rows":[{"doc":{...}}]}. The category's list is cleared first, so the file
        /// replaces rather than appends. Rows that are not objects or lack "doc" are skipped.
        /// </summary>
        private static bool LoadCategoryFromJSON(string name, IDictionary dict)
        {
            try
            {
                SatellitesCategory category = FindCategory(name);
                if (null == category)
                    return false;

                IList<object> rows = dict["rows"] as IList<object>;

                if (null == rows)
                    return false;

                category.satellites.Clear();
                foreach (var v in rows)
                {
                    dict = v as Dictionary<string, object>;
                    if (null == dict)
                        continue;

                    Dictionary<string, object> satellite = dict["doc"] as Dictionary<string, object>;
                    if (null == satellite)
                        continue;

                    LoadSatellite(satellite, category);
                }
            }
            catch (Exception e)
            {
                // An exception midway leaves the category holding only the satellites added before
                // it, and false is returned.
                UnityEngine.Debug.Log($"SatellitesCollection.LoadCategoryFromJSON something go wrong: name: {name} message: {e.Message}");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns one entry per input element, including nulls where LoadSatellite rejects a
        /// record. A non-dictionary element throws on the cast.
        /// </summary>
        private static ICollection<Satellite> LoadSatellites(IList jsatellites, SatellitesCategory category)
        {
            List<Satellite> results = new List<Satellite>();
            foreach (IDictionary satellite in jsatellites)
                results.Add(LoadSatellite(satellite, category));

            return results;
        }

        /// <summary>
        /// Satellites are shared across categories and keyed by the NORAD ID taken from the second
        /// TLE line, so a satellite in two categories is a single object. Returns null if parsing
        /// fails or the constructor throws. In both cases nothing is registered.
        /// </summary>
        private static Satellite LoadSatellite(IDictionary satellite, SatellitesCategory category)
        {
            string name;
            string tle1;
            string tle2;
            int noradId;

            if (!ParseSatellite(satellite, out name, out tle1, out tle2))
                return null;

            noradId = Satellite.GetNoradID(tle2);

            Satellite satelitteObj;
            if (!Objects.Instance.satellites.TryGetValue(noradId, out satelitteObj))
            {
                try
                {
                    Satellite losedSatelitte = new Satellite(noradId, name, tle1, tle2);

                    if (null != category)
                    {
                        losedSatelitte.categories.Add(category);
                        category.satellites.Add(losedSatelitte);
                    }

                    // A new satellite is registered both in the id lookup and in the per-type
                    // object map.
                    Objects.Instance.satellites[losedSatelitte.id] = losedSatelitte;
                    Objects.Instance.map[SkyObjectType.Satellite].Add(losedSatelitte);

                    satelitteObj = losedSatelitte;
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.LogError($"SatellitesCollection.LoadSatellite.loadCorrupted: {noradId} {e.Message}");
                }
            }
            else
            {
                if (null != category)
                {
                    // The satellite's own category list is kept free of duplicates. The category
                    // side is not checked, but LoadCategoryFromJSON clears it before refilling.
                    if (!satelitteObj.categories.Contains(category))
                        satelitteObj.categories.Add(category);

                    category.satellites.Add(satelitteObj);
                }

                // An already known satellite gets the newly read name and TLE lines, so the latest
                // category or search result wins.
                satelitteObj.UpdateData(name, tle1, tle2);
            }

            return satelitteObj;
        }

        private static bool ParseSatellite(IDictionary satellite, out string name, out string tle1, out string tle2)
        {
            name = Convert.ToString(satellite["name"]);
            tle1 = Convert.ToString(satellite["tle1"]);
            tle2 = Convert.ToString(satellite["tle2"]);

            if (name == null || tle1 == null || tle2 == null)
                return false;

            return true;
        }

        private static string GetCategoryFileName(string name)
        {
            return name.Replace("/", "_");
        }

        /// <summary>
        /// Cache files live flat under persistentDataPath/satellites, with "/" in the name replaced
        /// by "_", e.g. "a/b" is stored as "a_b".
        /// </summary>
        private static string GetCategoryPath(string name)
        {
            var basePath = Path.Combine(Utils.persistentDataPath, "satellites");
            return Path.Combine(basePath, GetCategoryFileName(name));
        }

        public static SatellitesCategory FindCategory(string name)
        {
            Instantiate();

            SatellitesCategory category;
            if (!_categories.TryGetValue(name, out category))
                return null;

            return category;
        }

        public static SatellitesSection FindSection(string name)
        {
            Instantiate();

            foreach (SatellitesSection section in sections)
            {
                if (section.name == name)
                    return section;
            }
        
            return null;
        }

        /// <summary>
        /// Returns true when the cache is stale or was missing. TimeSpan.Days truncates, so an age
        /// of 2 days 23 hours gives 2, which is not over DAY_WITHOUT_UPDATE. Three full days give
        /// 3, which is stale.
        /// </summary>
        private static bool CheckCategoryLastUpdate(string name)
        {
            var path = GetCategoryPath(name);

            if (!File.Exists(path))
            {
                // Returns true whether or not the bundle copy succeeded, so a missing cache always
                // triggers a request.
                CopyCategoryFromBundle(name);
                return true;
            }

            var info = new FileInfo(path);
            double totalDaysSinceLastWrite = (DateTime.UtcNow - info.LastWriteTimeUtc).Days;

            return totalDaysSinceLastWrite > DAY_WITHOUT_UPDATE;
        }

        private static bool CopyCategoryFromBundle(string name)
        {
            // The bundle path uses the raw category name, whereas the cache path uses the
            // slash-to-underscore form.
            var path = Path.Combine(Application.streamingAssetsPath, "catalogs");
            path = Path.Combine(path, name);

            var s = Utils.LoadTextFromStreamingAssets(path);
            if (null == s || 0 == s.Length)
                return false;

            var catalogPath = GetCategoryPath(name);

            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(catalogPath));
                Utils.WriteAllText(catalogPath, s);
                // The copy is dated as stale, so the server is asked until it answers.
                File.SetLastWriteTimeUtc(catalogPath, DateTime.UtcNow.AddDays(-DAY_WITHOUT_UPDATE - 1));
            }
            catch
            {
                // Any IO failure reports false and leaves whatever was written in place.
                return false;
            }

            return true;
        }

        public static SatellitesCategory GetMainCategory()
        {
            return FindCategory(mainCategoryName);
        }

        /// <summary>
        /// Collects names of sectioned categories that currently hold at least one satellite. It
        /// reads sections directly, so Instantiate must already have run.
        /// </summary>
        static private List<string> GetExcludedCategories()
        {
            List<string> names = new List<string>();
            foreach (var section in sections)
            {
                foreach (var category in section.categories)
                {
                    if (category.satellites.Count == 0)
                        continue;

                    names.Add(category.name);
                }
            }

            return names;
        }
        
        /// <summary>
        /// Clearing isSearching here lets a new search start at once. The generation bump makes the
        /// old reply ignore itself.
        /// </summary>
        public static void CancelSearch()
        {
            Instantiate();
            foundedSatellites.Clear();
            
            isSearchEnded = false;
            isSearching = false;
            currentSkip = 0;
            searchGeneration++;
        }
        public static bool IsSearchEnded()
        {
            return isSearchEnded;
        }

        public static bool IsSearching()
        {
            return isSearching;
        }

        /// <summary>
        /// The returned enumerator carries the request and must be iterated by the caller.
        /// isSearching is set before that, and the early return hands back an empty enumerator that
        /// does nothing.
        /// </summary>
        public static IEnumerator FindMore(string searchText, Action<ICollection<Satellite>> complete)
        {
            // A page on its way is not asked for again, since both replies would move currentSkip.
            if (isSearching)
                return new object[0].GetEnumerator();
            isSearching = true;
            int generation = searchGeneration;
            return SatellitesLoader.FindSatellites(searchText, SATELLITES_FIND_COUNT, currentSkip, delegate (BaseConnectionPool.RequestStatus status, IDictionary dictionary)
            {
                // The reply to a search cancelled meanwhile is dropped.
                if (generation != searchGeneration)
                    return;

                List<Satellite> newLoadeds = null;

                if (status == BaseConnectionPool.RequestStatus.Received && null != dictionary)
                {

                    var routes = dictionary as Dictionary<string, object>;
                    if (null != routes && routes.TryGetValue("rows", out object items) && items != null)
                    {
                        List<object> list = items as List<object>;
                        if (null != list)
                        {
                            // Paging example: a full page of 25 rows moves currentSkip from 0 to
                            // 25 and keeps searching open. A following page of 7 rows moves it to
                            // 50 and sets isSearchEnded.
                            if (list.Count < SATELLITES_FIND_COUNT)
                            {
                                isSearchEnded = true;
                            }

                            currentSkip += SATELLITES_FIND_COUNT;
                            newLoadeds = new List<Satellite>();
                            foreach (IDictionary routesAndComplexes in list)
                            {
                                IDictionary satellite = routesAndComplexes["doc"] as IDictionary;
                                if (null != satellite)
                                {
                                    // A null category only registers or updates the satellite
                                    // globally, without tying it to any category.
                                    var satelliteObj = LoadSatellite(satellite, null);
                                    if (null != satelliteObj)
                                        newLoadeds.Add(satelliteObj);
                                }
                            }

                            // Runs once per received page, after all its satellites are loaded,
                            // rather than per satellite.
                            Objects.Instance.UpdateSatellites();
                        }
                    }
                }

                isSearching = false;
                if (null != complete)
                {
                    // complete gets null on failure, or on a received reply without a usable rows
                    // list. Other statuses do not invoke it at all.
                    if (status == BaseConnectionPool.RequestStatus.Received || status == BaseConnectionPool.RequestStatus.Failed)
                    {
                        complete(newLoadeds);
                    }
                }
            });
        }
    }
}
