/*
 * Fills the platform Spotlight index with planets, constellations and two selected satellites.
 * Reindex checks that indexing is available, then, when forced or when reindexing is required,
 * deletes all existing items. If the delete succeeds, it collects the items and indexes them.
 * Reindexing is required after a new version launch, after an unfinished indexing pass, or after a
 * change of language. The result is stored in States and PlayerPrefs and reported through
 * OnIndexingComplete. Each item gets a type-and-id string, localized name and description,
 * comma-separated keywords, and a thumbnail path under streaming assets.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using Evrerel.Sky;

namespace Evrerel.StarWalk
{
    public class StarWalkSpotlight
    {
        /// <summary>
        /// For example, type 3 and id 7 give "typeID=3&amp;objectID=7".
        /// </summary>
        const string idTemplate = @"typeID={0}&objectID={1}";

        /// <summary>
        /// Reindex proceeds only while this flag is true. It starts true and is set false when a
        /// delete fails or an indexing pass ends, after which later calls return at once.
        /// </summary>
        private bool indexing = true;

        public StarWalkSpotlight()
        {	
        }

        public event Action<bool> OnIndexingComplete;

        public void Reindex(bool force = false)
        {
            if (!Singleton<Spotlight>.Instance.IsIndexingAvailable)
                return;

            if (!indexing)
                return;

            if ((force || IsReindexRequired))
            {
                indexing = true;
                // The completion flag is cleared before the delete, so IsReindexRequired stays
                // true if the pass does not finish.
                States.isSpotlightIndexingCompleted = false;
                Singleton<Spotlight>.Instance.DeleteAllItems((bool result) => 
                    {
                        if (result)
                            AddNewItems();
                        else
                        {
                            Debug.LogError("StarWalkSpotlight: can't remove items");
                            indexing = false;
                            OnIndexingComplete.Raise(false);
                        }
                    });
            }
        }

        public bool IsReindexRequired
        {
            get 
            {
                // Any one of the three conditions is enough to require a reindex.
                return Versions.IsNewVersionLaunch || !States.isSpotlightIndexingCompleted || IsNewLanguage;
            }
        }

        private bool IsNewLanguage
        {
            get
            {
                // When no language has been stored, lang is null and differs from the active
                // language, so a reindex is required.
                var lang = PlayerPrefs.GetString(lastLanguageKey, null);
                return lang != Localization.activeLanguage;
            }
            set
            {
                // Setting true records the current language. Setting false stores null, so the
                // next check reports a new language.
                PlayerPrefs.SetString(lastLanguageKey, value? Localization.activeLanguage : null);
                PlayerPrefs.Save();                
            }
        }

        private void AddNewItems()
        {
            var items = CollectItems();
            Singleton<Spotlight>.Instance.IndexItems(items, (bool status) => 
                {
                    if (!status)
                        Debug.LogError("StarWalkSpotlight: can't index items");
                    // On failure, the completion flag is stored as false and the stored language
                    // is cleared, so IsReindexRequired reports true afterwards.
                    States.isSpotlightIndexingCompleted = status;
                    IsNewLanguage = status;
                    States.Save();
                    indexing = false;
                    OnIndexingComplete.Raise(status);
                });
        }

        const string lastLanguageKey = "LastSpotlightLanguage";

        private Spotlight.Item[] CollectItems()
        {
            List<Spotlight.Item> items = new List<Spotlight.Item>();

            items.AddRange (CollectPlanets ());
            items.AddRange (CollectConstellations ());
            items.AddRange (CollectSatellites ());

            return items.ToArray ();
        }

        private Spotlight.Item[] CollectPlanets()
        {
            List<Spotlight.Item> items = new List<Spotlight.Item>();

            foreach (var s in SkyCore.objects.solarObjects) 
            {
                // Non-planets, the object tagged "Ninth" and unselectable objects are skipped.
                if (s.type != SkyObjectType.Planet ||  s.tag == "Ninth" || !s.IsSelectable)
                    continue;

                string soId = SkyObjectID (s);

                var item = new Spotlight.Item(soId);
                item.name = new Spotlight.LocalizedAttribute(s.Title);

                string descr = ShortDescription(s);
                if (!string.IsNullOrEmpty(descr))
                    item.description = new Spotlight.LocalizedAttribute(descr);

                var keyphrasesList = new List<string>(Keywords("key_" + s.tag));

                // keywords "star" and "planet" needed for collecting all in searching
                if (s.tag == "Sun")
                    keyphrasesList.AddRange(Keywords ("key_Star"));
                else if (s.tag != "Moon")
                    keyphrasesList.AddRange(Keywords ("key_Planet"));

                // Each keyword becomes its own localized attribute.
                item.keywords = keyphrasesList.ConvertAll (x => new Spotlight.LocalizedAttribute (x)).ToArray ();

                item.thumbnailPath = ThumbnailPath (s);

                items.Add (item);
            }

            return items.ToArray ();
        }

        private Spotlight.Item[] CollectConstellations()
        {
            List<Spotlight.Item> items = new List<Spotlight.Item>();

            foreach (var v in SkyCore.objects.constellations) 
            {

                string objId = SkyObjectID (v);

                var item = new Spotlight.Item(objId);
                item.name = new Spotlight.LocalizedAttribute(v.Title);

                string descr = ShortDescription(v);
                if (!string.IsNullOrEmpty(descr))
                    item.description = new Spotlight.LocalizedAttribute(descr);

                var keyphrasesList = new List<string>(Keywords ("key_Constellation"));
                item.keywords = keyphrasesList.ConvertAll (x => new Spotlight.LocalizedAttribute (x)).ToArray ();

                // Alternate names come out as an empty array when no "syn_" entry is localized.
                item.alternateNames = new List<string>(AlternativeNames (v) ?? new string[0]).ConvertAll (x => new Spotlight.LocalizedAttribute (x)).ToArray ();

                item.thumbnailPath = ThumbnailPath (v);

                items.Add (item);
            }

            return items.ToArray ();
        }

        private Spotlight.Item[] CollectSatellites()
        {
            List<Spotlight.Item> items = new List<Spotlight.Item>();

            foreach (var s in SkyCore.objects.map[SkyObjectType.Satellite]) 
            {
                // Only satellites whose tag is one of the two listed values are indexed.
                if (!(s.tag == "20580" || s.tag == "25544"))
                    continue;

                string soId = SkyObjectID (s);
                var item = new Spotlight.Item(soId);

                string locTag = "name_" + s.tag;
                // The display name comes from the "name_" plus tag entry, not from the object's
                // Title.
                string descrName = Localization.Localize (locTag, "name");
                item.name = new Spotlight.LocalizedAttribute (descrName);

                string descr = ShortDescription(s);
                if (!string.IsNullOrEmpty(descr))
                    item.description = new Spotlight.LocalizedAttribute(descr);

                var keyphrasesList = new List<string>(Keywords ("key_Satellite"));
                item.keywords = keyphrasesList.ConvertAll (x => new Spotlight.LocalizedAttribute (x)).ToArray ();

                item.thumbnailPath = ThumbnailPath (s);

                items.Add (item);
            }

            return items.ToArray ();
        }

        private string SkyObjectID(SkyObject so)
        {
            return string.Format (idTemplate, (int) so.type, so.id);
        }

        private string ShortDescription(SkyObject so)
        {
            string infoKey = "info_" + so.tag;
            var descrWithoutLinks = Localization.Localize (infoKey, "info");
            // A result equal to the key itself counts as missing, so there is no description.
            if (string.IsNullOrEmpty (descrWithoutLinks) || descrWithoutLinks == infoKey)
                return null;

            // Only the first sentence is kept. For example, "A planet. Large." becomes "A
            // planet.", and text without a dot is returned whole.
            int dot = descrWithoutLinks.IndexOf ('.');
            if (dot < 0)
                return descrWithoutLinks;

            var p1 = descrWithoutLinks.Substring (0, dot + 1);
            return p1;
        }

        private string[] AlternativeNames(SkyObject so)
        {
            string key = "syn_" + so.tag;
            var keys = Localization.Localize (key, "name");
            if (string.IsNullOrEmpty (keys) || keys == key)
                return null;
            return new string[]{ keys };
        }

        private string[] Keywords(string key)
        {
            var keys = Localization.Localize (key, "name");
            if (string.IsNullOrEmpty (keys) || keys == key)
                return new string[]{};
            // The string is split on commas without trimming, so "a, b" gives "a" and " b".
            return keys.Split (new char[]{ ',' });
        }

        private string ThumbnailPath(SkyObject so)
        {
            string iconsDir = Path.Combine (Application.streamingAssetsPath, "SpotlightIcons");
            // The path is <streaming assets>/SpotlightIcons/<tag>.png; the file's existence is not
            // checked.
            return Path.Combine (iconsDir, so.tag + ".png") ;
        }
    }
}
