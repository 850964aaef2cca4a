/*
 * Builds menu item objects from string-keyed dictionaries that describe a menu, choosing the
 * concrete item by the dictionary's "type" entry. The static CustomCreator hook is asked first,
 * and whatever non-null item it returns is used as is. Otherwise a switch maps each known type to
 * a constructor, reading that item's fields through GetString and GetBool. An unrecognised type
 * throws, while an "appItem" whose index cannot be parsed or whose app is not found yields null
 * instead of an item.
 */
using System;
using System.Collections.Generic;
using Evrerel.Service;
using Evrerel.Service.Apps;

namespace Evrerel.Interface.Menu
{
    public class MenuUtils
    {
        /// <summary>
        /// Receives the type string and the whole dictionary; returning null hands the entry back
        /// to the built-in switch, so the hook can override or extend any type.
        /// </summary>
        public static Func<string, Dictionary<string, object>, IMenuItem> CustomCreator;
        public static string LocalizationTag = string.Empty;

        public static string GetString(Dictionary<string, object> dict, string key)
        {
            // The as cast turns any stored value that is not a string, such as a boxed number,
            // into null.
            return dict.GetOrElse(key, null) as string;
        }

        /// <summary>
        /// Convert.ToBoolean accepts "true"/"false" in any case and gives false for null; any other
        /// string throws, which the catch turns into false, so "yes" reads as false.
        /// </summary>
        public static bool GetBool(Dictionary<string, object> dict, string key)
        {
            try
            {
                return Convert.ToBoolean(dict.GetOrElse(key, null));
            }
            catch
            {
                return false;
            }
        }

        public static IMenuItem CreateItem(Dictionary<string, object> dict)
        {
            // A missing type gives null, which matches no case and reaches the default throw.
            var type = GetString(dict, "type");

            IMenuItem item = null;
            if (CustomCreator != null)
            {
                item = CustomCreator(type, dict);
                if (item != null)
                    return item;
            }

            switch (type)
            {
                case "item":
                {
                    item = new SimpleMenuItem(GetString(dict, "text"), GetString(dict, "textColorTag"), GetString(dict, "icon"), 
                        GetString(dict, "button"), GetString(dict, "action"), GetString(dict, "parameter"));
                    break;
                }
                case "newsFeed":
                {
                    item = new NewsFeedMenuItem(GetString(dict, "text"), GetString(dict, "textColorTag"), GetString(dict, "icon"),
                        GetString(dict, "button"), GetString(dict, "action"), GetString(dict, "parameter"));
                    break;
                }
                case "rateItem":
                {
                    item = new RateMenuItem(GetString(dict, "text"), GetString(dict, "textColorTag"));
                    break;
                }
                case "appItem":
                {
                    // The index is read as a string: a missing entry converts to 0, and a
                    // non-numeric string throws FormatException and drops the item.
                    int ind = 0;
                    try
                    {
                        ind = Convert.ToInt32(GetString(dict, "index"));
                    }
                    catch (Exception)
                    {
                        return null;
                    }

                    var appInfo = OurApps.GetAppInfo(ind);
                    if (appInfo == null)
                        return null;
                    // App entries are synthesised from OurApps data, with the app name passed as
                    // the parameter of the "OpenMarket" action.
                    item = new SimpleMenuItem(appInfo.Title, null, appInfo.IconName, null, "OpenMarket", appInfo.Name);
                    break;
                }
                case "copyright":
                {
                    item = new CopyrightMenuItem(GetString(dict, "text"));
                    break;
                }
                case "switcher":
                {
                    item = new SwitcherMenuItem(GetString(dict, "text"), GetString(dict, "name"),
                        GetString(dict, "comment"));
                    break;
                }
                case "tabControl":
                {
                    item = new TabControlMenuItem(GetString(dict, "name"));
                    break;
                }
                case "slider":
                {
                    item = new SliderMenuItem(GetString(dict, "name"));
                    break;
                }
                case "rangeSlider":
                {
                    item = new RangeSliderMenuItem(GetString(dict, "name"), GetBool(dict, "usePrefabHeight"));
                    break;
                }
                case "location":
                {
                    item = new LocationMenuItem();
                    break;
                }
                case "link":
                {
                    item = new LinkItem(GetString(dict, "name"), GetString(dict, "beforeLink"), GetString(dict, "link"),
                        GetString(dict, "afterLink"), GetString(dict, "url"), GetString(dict, "linkColorTag"));
                    break;
                }
                case "text":
                {
                    item = new TextItem(GetString(dict, "name"), GetString(dict, "text"));
                    break;
                }
                case "web":
                {
                    item = new WebItem(GetString(dict, "url"), GetString(dict, "name"), GetBool(dict, "local"), GetBool(dict, "request"));
                    break;
                }
                case "SWKVideos":
                {
                    item = new SWKVideosMenuItem(GetString(dict, "text"), GetString(dict, "action"));
                    break;
                }
                case "language":
                    {
                        item = new LanguageMenuItem();
                        break;
                    }
                
                default:
                    throw new InvalidOperationException(string.Format("Unknown item type '{0}' in menu descriprion", type));
            }
            return item;
        }
    }
}
