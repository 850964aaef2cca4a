/*
 * Keeps a JSON configuration that is fetched from a server and cached in the persistent data
 * folder, and hands out typed values with a per-device random choice of variant. Init runs once.
 * It ensures the dispatcher, loads any cached file, then asks DownloadFile to refresh the cache
 * using an ETag, and a completed download reloads the file. GetValue calls Init on first use,
 * looks up the key through GetOption and converts the chosen variant, returning default(T) when
 * nothing is loaded, the key is absent or conversion fails. A chosen variant index is stored in
 * PlayerPrefs per key and version, so the device keeps it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MiniJSON;
using UnityEngine;
using Evrerel.Metrics;
using Evrerel.Network;

namespace Evrerel.Service
{
	public class RemoteConfig : Singleton<RemoteConfig>
	{
		public event Action OnFetchComplete;

		private RemoteConfig ()
		{}

		private Dictionary<string, object> json;
		private bool isInit = false;

		private readonly string configFileName = "remote_config.json";
		
		private string serverURL = "http://couchdb.config.example/app-config";

		public void Init()
		{
			// isInit is set before the config is loaded, so an OnFetchComplete handler that calls
			// GetValue does not re-enter Init.
			if (isInit) {
				return;
			}
			
			Dispatcher.Instance.Ensure ();

			isInit = true;

			Debug.Log("RemoteConfig: create remote config");

			LoadConfig ();
			// The cached copy is usable at once; the request may later replace json with newer
			// content.
			RequestConfig (AppIdentifier.ApplicationIdentifier, serverURL);
		}

		private void LoadConfig()
		{
			string configPath = Path.Combine (Application.persistentDataPath, configFileName);
			if (!File.Exists(configPath)) {
				Debug.Log ("RemoteConfig: no file found");
				return;
			}

			string fileContent = Utils.ReadAllTextSafe(configPath);
			if (string.IsNullOrEmpty (fileContent)) {
				PrintError ("LoadConfig", "Can't load file");
				return;
			}

			// The top level must be a JSON object. Anything else leaves json null, even if an
			// earlier load had succeeded, and GetValue then returns defaults.
			json = Json.Deserialize (fileContent) as Dictionary<string, object>;
			if (json == null) {
				PrintError ("LoadConfig", "Can't parse file");
				return;
			}

			// This fires after every successful parse, both for the cached file and after each
			// completed download.
			if (OnFetchComplete != null) 
			{
				OnFetchComplete();
			}
		}

		private void RequestConfig(string applicationIdentifier, string serverURL)
		{
			var configUrl = new Uri(serverURL + "/" + applicationIdentifier);

			string configPath = Path.Combine (Application.persistentDataPath, configFileName);

			Debug.Log ("RemoteConfig: request file: " + configUrl.AbsoluteUri);
			DownloadFile.LoadWithEtag (configUrl, configPath, status => {
				// NotModified means the cached copy is current, so it is neither reloaded nor
				// reported.
				if (status == DownloadFile.DownloadStatus.Complete) {
					Debug.Log ("RemoteConfig: file loaded!");
					LoadConfig ();
				}
				else if (status != DownloadFile.DownloadStatus.NotModified) {
					PrintError ("RequestNewConfig", "can't load new rules");
				}
			}, false);
		}

		private void PrintError(string name, string message)
		{
			Debug.LogError (string.Format("RemoteConfig.{0}: {1}", name, message));
		}

		public T GetValue<T>(string key)
		{
			if (!isInit) {
				Init ();
			}

			if (json == null) {
				return default(T);
			}

			try {
				object configValue = GetOption(key);
				if (configValue == null) {
					return default(T);
				}

				// ChangeType lets a parsed number become int, float and so on. A failed conversion
				// is caught below and yields default(T).
				return (T) System.Convert.ChangeType(configValue, typeof(T));
			} catch (Exception e) {
				PrintError("GetValue", e.Message);
				return default(T);
			}
		}

		/// <summary>
		/// Expects each key to map to an object with an optional "version" string and a "variants"
		/// list, where each variant has "variant_weight" and "variant_value".
		/// </summary>
		private object GetOption(string key)
		{
			object optionInfoObj;
			string version = string.Empty;
			if (!json.TryGetValue(key, out optionInfoObj)) {
				return null;
			}

			var optionInfoJson = optionInfoObj as Dictionary<string, object>;
			if (optionInfoJson == null) {
				return null;
			}
			
			object versionObj;
			if (optionInfoJson.TryGetValue("version", out versionObj))
			{
				version = (versionObj as string) ?? string.Empty;
			}
			

			// Because the version is part of the key, a new version string triggers a fresh draw.
			// The old choice stays under the old key.
			string selectionPlayPrefsKey = "config-" + key + "-" + version;
			int chosenIndex = PlayerPrefs.GetInt(selectionPlayPrefsKey, -1);

			object variantsObj;
			if(!optionInfoJson.TryGetValue("variants", out variantsObj) || 
				!(variantsObj is List<object>))
			{
				return null;
			}
			
			// Non-object entries are dropped, so indices refer to this filtered list.
			var options = (variantsObj as List<object>).OfType<Dictionary<string,object>>().ToList();
			if (options.Count == 0)
			{
				return null;
			}
			
			if (chosenIndex == -1)
			{
				var weights = new List<float>();
				foreach (var option in options)
				{
					object weightObj;
					if (option.TryGetValue("variant_weight", out weightObj))
					{
						try
						{
							weights.Add(Convert.ToSingle(weightObj));
						} 
						catch
						{
							Debug.LogError("Error converting weight "+weightObj+". Using the default value.");
							// A missing or unconvertible weight counts as an equal share, 1/count.
							weights.Add(1f / options.Count);
						}
					}
					else
					{
						weights.Add(1f / options.Count);
					}
				}

				// Example: weights 1 and 3 sum to 4. With a draw of 2.5, index 0 reaches 1, which
				// is below 2.5, and index 1 reaches 4, so index 1 is picked. Near-zero weights are
				// skipped, so they are never chosen, even on a draw of 0.
				var randomWeightValue = UnityEngine.Random.Range(0f, weights.Sum());
				float currentWeight = 0f;
				for (int i = 0; i < weights.Count; i++)
				{
					if(weights[i] < 0.00001){
						continue;
					}
					currentWeight += weights[i];
					if (randomWeightValue <= currentWeight)
					{
						chosenIndex = i;
						break;
					}
				}

				// Reached when no weight qualifies, for example when all are near zero.
				if (chosenIndex == -1)
				{
					chosenIndex = 0;
				}
				
				Debug.Log("RemoteConfig: For optional value [" + key + "] the [" + chosenIndex + "] key is selected.");
				Analytics.LogEvent("RemoteConfig", key, chosenIndex.ToString(), true);
				PlayerPrefs.SetInt(selectionPlayPrefsKey, chosenIndex);
				PlayerPrefs.Save();
			}

			// Keeps a stored index valid after the list shrinks. For example, a stored 3 with two
			// variants becomes 1.
			chosenIndex = Mathf.Clamp (chosenIndex, 0, options.Count - 1);
			
			if(!options[chosenIndex].ContainsKey("variant_value")){
				return null;
			}
			
			return options[chosenIndex]["variant_value"];
		}
	}

}
