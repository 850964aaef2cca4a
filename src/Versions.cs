/*
 * Reads the version, git hash and bundle id from versions.json in streaming assets when the class
 * is first used, falling back to 0.0.0 and "Unknown". It compares the version with the one stored
 * in PlayerPrefs to detect the first launch of a new version.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

	public static class  Versions
	{
		static Versions()
		{
			Init();
		}

		public static System.Version Version { get; private set; }

		public static System.Version PreviousVersion { get; private set; }

		public static string GitHash { get; private set; }

		public static string BundleId { get; private set; }

		public static string FilePath { get; private set; }

		private static bool IsInited { get; set; }

		private static bool? isNewVersionLaunch;
		public static bool IsNewVersionLaunch
		{
			get
			{
				if (isNewVersionLaunch != null)
				{
					return (bool) isNewVersionLaunch;
				}
				// Computed once per run. The stored version, default "0.0", becomes
				// PreviousVersion, and the current version is stored. With nothing stored and
				// Version 0.0.0 the result is true, because 0.0 and 0.0.0 differ in their build
				// part.
				var key = "Version";
                string versionStr = PlayerPrefs.GetString(key, "0.0");
                System.Version prevVersion = new System.Version(versionStr);
				isNewVersionLaunch = (PreviousVersion = prevVersion) != Version;
				PlayerPrefs.SetString(key, Version.ToString());
				return (bool) isNewVersionLaunch;
			}
		}

		public static bool Init()
		{
			FilePath = Application.streamingAssetsPath + "/versions.json";

            string json = Utils.LoadTextFromStreamingAssets(FilePath);
            if (json != null)
			{
				Dictionary<string, object> data = (Dictionary<string, object>)MiniJSON.Json.Deserialize(json);
                // A missing version ends up as 0.0.0 through the catch below, as does an
                // unparseable one.
                if (!data.ContainsKey("version"))
				{
					data["version"] = new System.Version("0.0.0");
				}
				try
				{
                    Version = new System.Version((string)data["version"]);
				}
				catch (Exception)
				{
                    Version = new System.Version("0.0.0");
				}
                if (!data.ContainsKey("gitHash"))
				{
					data["gitHash"] = "Unknown";
				}
				GitHash = (string) data["gitHash"];
                if (!data.ContainsKey("bundleId"))
				{
					data["bundleId"] = "Unknown";
				}
				BundleId = (string) data["bundleId"];
				// IsInited becomes true only when the file was read, and Init returns it.
				IsInited = true;
			}
			else
			{
				Version = new System.Version("0.0.0");
				GitHash = "Unknown";
				BundleId = "Unknown";
			}
			return IsInited;
		}
	}
