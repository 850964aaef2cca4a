/*
 * Holds the list of known apps, read from a JSON object with an apps array, and answers lookups by
 * name, bundle identifier, URL scheme and market identifier, most of them limited to entries for
 * the current platform. The singleton constructor loads the downloaded copy from the cache path,
 * falling back to the streaming-assets copy, then schedules a network refresh on the Dispatcher.
 * RequestConfig downloads with an ETag into the cache path and, on success, reloads and raises
 * AppListUpdated. AnalyzeURL maps a URL to an app and may rewrite it to that app's scheme or
 * market link.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Evrerel.Network;

using SimpleJSON;

using UnityEngine;

namespace Evrerel.Service.Apps
{
    public class AppIds
    {
        public const string ConfigURL = "http://couchdb.example/app-config/apps";

        public delegate void AppListUpdatedEventHandler();
        /// <summary>
        /// Raised only after a successful network refresh, not for the load done in the
        /// constructor.
        /// </summary>
        public AppListUpdatedEventHandler AppListUpdated;

        /// <summary>
        /// Starts empty so lookups return null or empty arrays until some config loads; LoadConfig
        /// replaces the whole array.
        /// </summary>
        private AppInfo[] _apps;

        #region Singleton
        /// <summary>
        /// The nested static holder delays creating the instance until Instance is first read.
        /// </summary>
        private class Nested
        {
            internal static readonly AppIds instance = new AppIds ();
        }

        private AppIds()
        {
            _apps = new AppInfo[0];

            // The Dispatcher is ensured before the constructor queues RequestConfig on it below.
            Singleton<Dispatcher>.Instance.Ensure();

            // Trying to load ConfigPath.
            // If it didn't work, load from LocalConfigPath.
            // any way try to connect to config and update
            if (LoadConfig(ConfigPath) == false) //загрузка обновлённого списка из файла
                LoadConfig(LocalConfigPath);

            Dispatcher.Add(
                delegate
                {
                    RequestConfig();
                });
        }

        public static AppIds Instance
        {
            get
            {
                return Nested.instance;
            }
        }
#endregion

        #region public members
        public AppInfo AppByName(string appName)
        {
            var result = _apps.FirstOrDefault(x => x.Name == appName && x.IsCurrentPlatform);
            return result;
        }

        public AppInfo AppByBundleIdentifier(string bundleIdentifier)
        {
            var result = _apps.FirstOrDefault(x => x.BundleIdentifier == bundleIdentifier && x.IsCurrentPlatform);
            return result;
        }

        public AppInfo AppByURLScheme(string scheme)
        {
            var result = _apps.FirstOrDefault(x => x.Scheme == scheme && x.IsCurrentPlatform);
            return result;
        }

        public AppInfo AppByMarketIdentifier(string marketIdentifier)
        {
            var result = _apps.FirstOrDefault(x => x.MarketIdentifier == marketIdentifier && x.IsCurrentPlatform);
            return result;
        }

        public string[] SupportedSchemes
        {
            get
            {
                // The HashSet drops duplicate schemes shared by several entries.
                var cache = new HashSet<string>(_apps.Where(x => !string.IsNullOrEmpty(x.Scheme) && x.IsCurrentPlatform).Select(x => x.Scheme));
                return cache.ToArray();
            }
        }

        public AppInfo[] InstalledApps
        {
            get { return _apps.Where(x => x.IsCurrentPlatform && x.IsInstalled).ToArray(); }
        }

        public AppInfo[] CanBeInstalledApps
        {
            // Entries with a scheme that are not installed are the ones offered for installation.
            get { return _apps.Where(x => x.IsCurrentPlatform && !string.IsNullOrEmpty(x.Scheme) && !x.IsInstalled).ToArray(); }
        }

        public string SelfScheme
        {
            get
            {
                var selfApp = SelfApp;
                return selfApp != null ? selfApp.Scheme : null;
            }
        }

        public AppInfo SelfApp
        {
            get { return AppByBundleIdentifier(Versions.BundleId); }
        }
        #endregion

        #region private members

        private string ConfigPath
        {
            get { return Path.Combine(Application.temporaryCachePath, "apps"); }
        }

        public static string LocalConfigPath
        {
            get { return Path.Combine(Application.streamingAssetsPath, "apps"); }
        }

        /// <summary>
        /// Returns false and leaves the current list unchanged when the file is missing, unparsable
        /// or lacks an apps array; one bad entry is logged and skipped rather than failing the
        /// whole load.
        /// </summary>
        private bool LoadConfig(string path)
        {
            try
            {
                string jsonString = Utils.ReadAllText(path);

                if (jsonString == null)
                    return false;

                JSONNode json = JSON.Parse(jsonString);

                if (json == null)
                    return false;

                JSONNode apps = json["apps"];

                if (apps == null)
                    return false;

                JSONArray jsonApps = json["apps"].AsArray;

                if (jsonApps == null)
                    return false;

                var cache = new List<AppInfo>();

                foreach (var item in jsonApps)
                {
                    try
                    {
                        var appInfo = new AppInfo(item as JSONNode);
                        cache.Add(appInfo);
                    }
                    catch (Exception ex)
                    {
                        Debug.LogError("AppCenter.LoadConfig: can't parse app: " + ex.Message);
                    }
                }

                // Even an empty array replaces the list and counts as success.
                _apps = cache.ToArray();

                return true;
            }
            catch (Exception ex)
            {
                Debug.LogError("AppCenter.LoadConfig: can't load json: " + ex.Message);
                return false;
            }
        }

        private void RequestConfig()
        {
            var updateUri = new Uri(ConfigURL);
            DownloadFile.LoadWithEtag(updateUri, ConfigPath, delegate(DownloadFile.DownloadStatus status)
            {
                // Any status other than OK keeps the list already loaded.
                if (status != DownloadFile.DownloadStatus.OK)
                    return;

                if (LoadConfig(ConfigPath) && AppListUpdated != null)
                {
                    AppListUpdated();
                }
            }, false);
        }

        private bool IsMarketURL(string url)
        {
            return url.Contains("play.google.com") || url.Contains("itunes.apple.com");
        }
        #endregion

        /// <summary>
        /// Returns the matching app or null; updatedURL starts as the input and isMarketLink as
        /// false, and both change only on the branches that set them.
        /// </summary>
        public AppInfo AnalyzeURL(string url, out string updatedURL, out bool isMarketLink)
        {
            isMarketLink = false;
            updatedURL = url;

            if (string.IsNullOrEmpty(url))
                return null;
            
            if (IsMarketURL(url))
            {
                // atention: many apps can contain the same identifier
                // example: com.google has many applications
                var candidates = _apps.Where(x => x.MarketIdentifier != null && url.Contains(x.MarketIdentifier));
                // The seeded Aggregate returns null when nothing matches and otherwise keeps the
                // longest identifier found in the URL, so with ids com.a and com.a.b both present,
                // com.a.b wins; unlike the lookups above, no platform filter applies.
                var candidate = candidates.Aggregate((AppInfo)null, (result, next) => result == null || next.MarketIdentifier.Length > result.MarketIdentifier.Length ? next : result);

                isMarketLink = true;
                return candidate;
            }
            
            var schemeEnd = url.IndexOf(':');
            if (schemeEnd < 0)
                return null;

            var urlScheme = url.Substring(0, schemeEnd);

            AppInfo uriCandidate = null;
            // The pseudo-scheme self resolves to this app's own entry; if that is not found, the
            // URL continues through the generic scheme checks.
            if (urlScheme == "self")
            {
                uriCandidate = AppByBundleIdentifier(Versions.BundleId);
            }

            if (uriCandidate != null)
            {
                // Replace swaps every occurrence of the scheme text in the URL, not only the
                // leading one.
                updatedURL = updatedURL.Replace(urlScheme, uriCandidate.Scheme);
                return uriCandidate;
            }

            // The URL is accepted only if some entry's Scheme equals it exactly; the entry then
            // chosen is the first matching by Scheme or BaseScheme, without a platform filter.
            var schemeFound = _apps.Any(x => x.Scheme != null && urlScheme == x.Scheme);
            if (schemeFound == false)
                return null;

            // find app
            var candidateForUri = _apps.FirstOrDefault(x => x.Scheme == urlScheme || x.BaseScheme == urlScheme);
            if (candidateForUri != null && candidateForUri.IsInstalled)
            {
                // update for preferred scheme
                updatedURL = updatedURL.Replace(urlScheme, candidateForUri.Scheme);

                return candidateForUri;
            }
            else if (candidateForUri != null && candidateForUri.IsInstalled == false)
            {
                // For an app that is not installed, the URL becomes its market link so the caller
                // can open the store page.
                updatedURL = candidateForUri.MarketURL;
                isMarketLink = true;

                return candidateForUri;
            }

            Debug.LogError("Analyze url error: " + url);
            return null;
        }
    }
}
