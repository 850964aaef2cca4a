/*
 * Supplies search data and behaviour for the sky app. It builds five content tabs, gives the
 * results tab its "load more" and "no more" placeholder rows and an external satellite source, and
 * then loads each tab. Each sky object maps to one cached search item per identity, and the item
 * is added to the shared SearchIndex when it is first created. Filtering is an exact-substring
 * lookup in that index. SelectItem handles a tapped row: placeholder rows are consumed, offer
 * rows, unlock rows and locked content open the store, and any other object is selected in the
 * sky, the camera moves to it, and the view closes. The remaining overrides choose row colour
 * tags, icons, height and group detail type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Evrerel.Sky;
using Evrerel.Interface;
using static Evrerel.Interface.ListItemDetails;

namespace Evrerel.StarWalk
{
    public class StarWalkSearchProvider: SearchProvider
    {
        public StarWalkSearchProvider()
        {
            _itemsByIdentity = new Dictionary<SkyObjectIdentity, StarWalkSearchItem>();

            Tabs.Add(new ConstellationsSearchTab(this));
            Tabs.Add(new SolarSystemSearchTab(this));
            Tabs.Add(new DSOSearchTab(this));
            Tabs.Add(new StarsSearchTab(this));
            Tabs.Add(new SatellitesSearchTab(this));

            // The placeholder rows use their localization key as the name and the localized text
            // as the display name, so SelectItem can recognise them by reference.
            SearchResults.FindMoreItem = CreateFakeSearchItem(LOAD_MORE_SATELLITES, Localization.Localize(LOAD_MORE_SATELLITES));
            SearchResults.NoMoreItem = CreateFakeSearchItem(NO_MORE_SATELLITES, Localization.Localize(NO_MORE_SATELLITES));
            SearchResults.ExternalSearchSource = new SatellitesSearchSource(this);

            foreach (var tab in Tabs)
                tab.Load();
        }

        public SearchView SearchView { get; set; }
        public ISelection SelectionScript { private get; set; }
        public StarSpotterSwitcher SpotterSwitcher { get; set; }
        public SkyViewerScript SkyViewerScript { get; set; }
        public InterfaceScript InterfaceScript { get; set; }
        public SatellitesScript SatellitesScript { get; set; }

        /// <summary>
        /// Keeps one search item per SkyObjectIdentity, so repeated lookups for the same object
        /// reuse the item and its index entry.
        /// </summary>
        private Dictionary<SkyObjectIdentity, StarWalkSearchItem> _itemsByIdentity;

        public SearchItem GetOrCreateItem(SkyObject skyObject)
        {
            StarWalkSearchItem item;
            var identity = new SkyObjectIdentity(skyObject);
            if (!_itemsByIdentity.TryGetValue(identity, out item))
            {
                item = new StarWalkSearchItem(skyObject, true, true, true);
                AddToSearchableItems(item);	
                _itemsByIdentity[identity] = item;
            }
            else
            {
                // For an identity that is already cached, the item is kept but optionalParam is
                // pointed at the object passed in most recently.
                item.optionalParam = skyObject;
            }

            return item;
        }

        public void ResetComments(SkyObjectType type)
        {
            // Only the comments of items with the given type are cleared; all other items keep
            // theirs.
            foreach (var v in _itemsByIdentity)
            {
                if (v.Key.Type == type)
                    v.Value.comment = null;
            }
        }

        // ---------------------------------------------------------------------

        public override void AddToSearchableItems(SearchItem item)
        {
            SearchIndex.Instance.AddItem(item);
        }

        public override void FilterItems(string filterString, ref List<SearchItem> result)
        {
            SearchIndex.Instance.FindExactSubsting(filterString, ref result);
        }

        // ---------------------------------------------------------------------

        public IEnumerable<SearchItem> GetOrCreateItems<T>(IEnumerable<T> skyObjects) where T: SkyObject
        {
            // Select is lazy, so items are created only when the sequence is enumerated.
            // Enumerating it again calls GetOrCreateItem again, but the identity cache stops
            // duplicates.
            return skyObjects.Select(x => GetOrCreateItem(x)).Cast<SearchItem>();
        }

        const string NO_MORE_SATELLITES = "NO_MORE_SATELLITES";
        const string LOAD_MORE_SATELLITES = "LOAD_MORE_SATELLITES";

        public SearchItem CreateFakeSearchItem(string name, string displayName, string comment = null)
        {
            var obj = new SearchObjectGroup(name, SkyObjectType.None);
            // Placeholder items wrap a group object of type None and are never passed to
            // AddToSearchableItems.
            var item = new StarWalkSearchItem(obj, true, true, false);
            item.displayName = displayName;
            item.comment = comment ?? string.Empty;
            // With its search texts cleared, the placeholder carries no text to match against a
            // filter.
            item.searchTexts.Clear();

            return item;
        }

        public override ItemDetailsType GetItemDetailType(SearchItem searchItem, SearchTab searchTab)
        {
            // Group rows outside the results tab are selectable in three cases: in the
            // constellations tab, in the solar-system tab when they have a comment, and for the
            // item named "Pluto". Other groups are plain groups, and every row in the results tab
            // or without children gets None.
            if(searchItem.HasChildren && searchTab != SearchResults)
            {
                if (searchTab is ConstellationsSearchTab || 
                    (searchTab is SolarSystemSearchTab && !string.IsNullOrEmpty(searchItem.comment)) ||
                    searchItem.name == "Pluto")
                    return ItemDetailsType.SelectableGroup;

                return ItemDetailsType.Group;
            }
            return ItemDetailsType.None;
        }

        public override bool SelectItem(SearchItem searchItem)
        {
            // If the base class rejects the item, the call stops here before any routing.
            if(!base.SelectItem(searchItem))
                return false;

            // Tapping the "no more" row is consumed with no action.
            if(searchItem == SearchResults.NoMoreItem)
            {
                return true;
            }


            if(searchItem == SearchResults.FindMoreItem)
            {
                Evrerel.Metrics.Analytics.LogEvent("LoadMore", "Click");
                SearchResults.FindMore();

                // Row 0 of section 1 in the current list is taken as the load-more row, and its
                // left icon is replaced.
                var moreItem = SearchView.CurrentList.GetItem(1, 0) as ListItem;
                if(moreItem != null)
                {
                    if(moreItem.Left != null)
                    {
                        // The old icon is detached before Destroy because Unity destroys objects
                        // only at the end of the frame, and the stale icon would otherwise stay in
                        // the row until then.
                        moreItem.Left.transform.parent = null;
                        GameObject.Destroy(moreItem.Left.gameObject);
                    }
    
                    // The load-more item's name does not start with "UNLOCK_", so this returns the
                    // base provider's icon.
                    moreItem.Left = GetCustomIcon(searchItem);
                    var p = moreItem.Left.transform.localPosition;
                    // The new icon's local z is reset to 0, and then it is tinted with the style
                    // colours.
                    p.z = 0;
                    moreItem.Left.transform.localPosition = p;
                    moreItem.Left.transform.ColorizeRecursively(Styles.Instance.ColorByKey);
                }

                return true;
            }

            // The sale offer row is recognised by name and opens the offer with the "SEARCH"
            // source instead of the store.
            if(searchItem.name == StoreStrings.UnlockString(StoreStrings.UnlockAndSkypackSaleStoreID))
            {
                InterfaceScript.OpenOffer("SEARCH");
                return true;
            }

            var obj = searchItem.optionalParam as SkyObject;
            var type = obj != null ? obj.type : SkyObjectType.None;

            // For unlock rows, the text after the prefix is the store ID; for example,
            // "UNLOCK_SWStore.DSO" opens "SWStore.DSO".
            if(searchItem.name.StartsWith("UNLOCK_"))
            {
                StoreItemClicked(searchItem.name.Substring("UNLOCK_".Length));
                return true;
            }

            if(obj != null)
            {
                // Each lock check returns before the selection code, so a locked object is never
                // selected. Satellites are checked with ItemBought, while the other packs are
                // checked with ItemInstalled.
                if(obj.type == SkyObjectType.Satellite && !StoreProvider.Instance.ItemBought("SWStore.Satellites"))
                {
                    StoreItemClicked("SWStore.Satellites");
                    return true;
                }

                if(obj.type == SkyObjectType.DeepSpace && !StoreProvider.Instance.ItemInstalled("SWStore.DSO"))
                {
                    StoreItemClicked("SWStore.DSO");
                    return true;
                }

                if(obj.type == SkyObjectType.MeteorShower || obj.type == SkyObjectType.Asteroid || obj.type == SkyObjectType.Dwarf || obj.name == "Pluto" || obj.type == SkyObjectType.Comet)
                {
                    if(!StoreProvider.Instance.ItemInstalled("SWStore.ExtSS"))
                    {
                        StoreItemClicked("SWStore.ExtSS");
                        return true;
                    }
                }

                // Missions never reach sky selection: they open the store or select the mission by
                // its id string, and both paths return true.
                if(type == SkyObjectType.Mission)
                {
                    if(!StoreProvider.Instance.ItemInstalled("SWStore.PlanetsUpgrade"))
                    {
                        StoreItemClicked("SWStore.PlanetsUpgrade");
                    }
                    else
                    {
                        var missionObj = obj as MissionSolarObject;
                        InterfaceScript.SelectMission(missionObj.id.ToString());
                    }
                    return true;
                }

                // UFO objects need the planets upgrade, except for the one named "Santa" and any
                // OrbitalReflector.
                if(type == SkyObjectType.UFO && obj.name != "Santa" && !(obj is OrbitalReflector) && !StoreProvider.Instance.ItemInstalled("SWStore.PlanetsUpgrade"))
                {
                    StoreItemClicked("SWStore.PlanetsUpgrade");
                    return true;
                }

                if(type == SkyObjectType.Planet)
                {
                    var planet = obj as PlanetSolarObject;
                    // Moons other than the one named "Moon" need the extended solar-system pack.
                    if(planet != null && planet.IsMoon && planet.name != "Moon" && !StoreProvider.Instance.ItemInstalled("SWStore.ExtSS"))
                    {
                        StoreItemClicked("SWStore.ExtSS");
                        return true;
                    }
                }

                if( obj.type == SkyObjectType.Satellite && SatellitesScript != null)
                {
                    // A satellite is added to the satellite script, and the sky time is set to now
                    // before the satellite is selected.
                    SatellitesScript.AddSatellite(obj as Satellite);
                    SkyCore.SetTimeIsNow();  
                }

                // Assigning null first makes the selection pass through an empty state before the
                // new object, including when obj is already the selected one.
                SelectionScript.SelectedObject = null;

                SelectionScript.SelectedObject = obj;

                if(! SpotterSwitcher.On)
                {
                    // The camera is moved to the object only when the spotter switcher is off; the
                    // completion callback does nothing.
                    SkyViewerScript.SetObserverCamera(obj, 0f, () => {});
                }

                this.SearchView.Close();
            }

            // Items whose optionalParam is not a SkyObject still return true without selecting
            // anything.
            return true;
        }
        
        public override SearchColorTags GetColorTags(SearchItem searchItem, SearchTab searchTab)
        {
            var full = "cellTextColor";
            var bottom = "cellBottomTextColor";
            string img = null;
            var obj = searchItem.optionalParam as SkyObject;
            if(obj != null && !(obj is SearchObjectGroup))
            {
                // Real objects below the horizon get the dark colour tags, except satellites;
                // group objects skip this check.
                var isUnderHorizon = IsUnderHorizon(obj);
                if(isUnderHorizon && obj.type != SkyObjectType.Satellite)
                {
                    full = "cellDarkTextColor";
                    bottom = "cellDarkBottomTextColor";
                }
            }
            else if(TuneStore.HasSpecialSuffix && searchItem.name.StartsWith("UNLOCK_") && searchItem.name.EndsWith("." + TuneStore.SpecialSuffix))
            {
                // Unlock rows that end in "." plus the special suffix get suffixed text tags and
                // an image tint tag; for example, the suffix "X" gives "cellTextColor_X".
                full = "cellTextColor_" + TuneStore.SpecialSuffix;
                bottom = "cellBottomTextColor_" + TuneStore.SpecialSuffix;
                img = "cellImageColor_" + TuneStore.SpecialSuffix;
            }
            return new SearchColorTags(full, bottom, img);
        }

        public override Control GetCustomIcon(SearchItem searchItem)
        {
            if(searchItem.name.StartsWith("UNLOCK_"))
            {
                // Unlock rows whose name ends with the sale store ID load the offer icon, and all
                // other unlock rows load the store icon.
                var prefab = searchItem.name.EndsWith(StoreStrings.UnlockAndSkypackSaleStoreID) ? "OfferIcon" : "StoreIcon";
                GameObject go = Resources.Load<GameObject>("Prefabs/Interface/Search/" + prefab);
                return MonoBehaviour.Instantiate(go).GetComponent<Control>();
            }
            return base.GetCustomIcon(searchItem);
        }

        public override float GetItemSpace(SearchItem searchItem, SearchTab searchTab)
        {
            return 56f;
        }

        private void StoreItemClicked(string unlockID)
        {
            InterfaceScript.OpenStore(unlockID);
        }

        private bool IsUnderHorizon(SkyObject obj)
        {
            // An object is below the horizon when its altitude relative to the navigator's up
            // vector is negative.
            return SkyUtils.Altitude(obj.position, SkyCore.navigator.Up()) < 0;
        }
    }
}
