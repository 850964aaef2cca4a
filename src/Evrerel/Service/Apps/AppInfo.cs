/*
 * Parses one app entry from a SimpleJSON node into read-only properties, and derives from them a
 * scheme URL, a store URL for Android entries, and whether the app is installed. The installed
 * check uses a static cache of package names. The cache is filled through Unity's Java bridge from
 * the Android package manager on the first check, so every later check is a list lookup.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Evrerel.Service.Apps
{
    public class AppInfo
    {
        public String Name { get; private set; }
        public String Title { get; private set; }
        public String Identifier { get; private set; }
        public PlatformType Platform { get; private set; }


        public String BundleIdentifier { get; private set; }
        public String Scheme { get; private set; }
        public String BaseScheme { get; private set; }
        public String MarketIdentifier { get; private set; }
        public String IconName { get; private set; }
        public String AdCoreIdentifier { get; private set; }

        public String FormatedScheme
        {
            get
            {
                if (String.IsNullOrEmpty(this.Scheme))
                    return null;

                return this.Scheme + "://";
            }
        }

        /// <summary>
        /// Only Android entries get a store link, built from MarketIdentifier; entries for other
        /// platforms return null.
        /// </summary>
        public String MarketURL
        {
            get
            {
                return Platform == PlatformType.Android ? "https://play.google.com/store/apps/details?id=" + this.MarketIdentifier : null;
            }
        }

        /// <summary>
        /// True only for Android entries; the actual running platform is not checked.
        /// </summary>
        public bool IsCurrentPlatform
        {
            get
            {
                return Platform == PlatformType.Android;
            }
        }

        public bool IsInstalled
        {
            get
            {
                return IsAppInstalledByIDFast(MarketIdentifier);
            }
        }

        /// <summary>
        /// Bundle id, name and platform are required, and each throws FormatException when empty.
        /// Platform must be exactly one of the three lowercase strings. All other keys are
        /// optional.
        /// </summary>
        public AppInfo(SimpleJSON.JSONNode node)
        {
            BundleIdentifier = node["bundle_id"];
            if (String.IsNullOrEmpty(BundleIdentifier))
                throw new FormatException("Bundle identifier is empty");

            Name = node["name"];
            if (String.IsNullOrEmpty(Name))
                throw new FormatException("Name is empty");

            var platformNode = node["platform"].Value;
            if (String.IsNullOrEmpty(platformNode))
                throw new FormatException("Platform is empty");
            if (platformNode == "ios")
                Platform = PlatformType.iOS;
            else if (platformNode == "android")
                Platform = PlatformType.Android;
            else if (platformNode == "wsa")
                Platform = PlatformType.WSA;
            else
                throw new FormatException("Platform is wrong");

            Title = node["title"];
            Identifier = node["identifier"];

            Scheme = node["scheme"];
            // When the base_scheme cast yields null, BaseScheme takes Scheme's value, so entries
            // without their own base scheme compare by their scheme.
            BaseScheme = (string)node["base_scheme"] ?? Scheme;

            MarketIdentifier = node["market_id"];
            IconName = node["icon_name"];
            AdCoreIdentifier = node["adcore_id"];
        }

        /// <summary>
        /// Null until the first installed check. Once filled it is never rebuilt, so apps installed
        /// or removed later are not seen.
        /// </summary>
        static List<string> installedItems = null;

        static void PrepareInstalledItems()
        {
            installedItems = new List<string>();

            using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            using (AndroidJavaObject currentActivity = jc.GetStatic<AndroidJavaObject>("currentActivity"))
            using (AndroidJavaObject applicationContext = currentActivity.Call<AndroidJavaObject>("getApplicationContext"))
            using (AndroidJavaObject packageManager = applicationContext.Call<AndroidJavaObject>("getPackageManager"))
            using (AndroidJavaObject item = packageManager.Call<AndroidJavaObject>("getInstalledPackages", 0))
            {
                int count = item.Call<int>("size");
                for (int i = 0; i < count; ++i)
                {
                    using (AndroidJavaObject packageInfo = item.Call<AndroidJavaObject>("get", i))
                    {
                        string packageName = packageInfo.Get<String>("packageName");
                        // Only packages under this prefix are kept, stored lowercase so the lookup
                        // can match regardless of case.
                        if (packageName.StartsWith("com.evrerel"))
                            installedItems.Add(packageName.ToLower());
                    }
                }
            }
        }

        static bool IsAppInstalledByIDFast(string appid)
        {
            if (installedItems == null)
                PrepareInstalledItems();

            // The id is lowercased to match how the names were stored.
            return installedItems.Contains(appid.ToLower());
        }

        public enum PlatformType
        {
            iOS,
            Android,
            WSA,
        }
    }
}
