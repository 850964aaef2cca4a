/*
 * Keeps a persisted on/off flag that a remote JSON config can change. UpdateBehaviour downloads
 * the config into the temporary cache and parses it on a thread-pool thread. Through
 * Dispatcher.Add it then saves any boolean found to PlayerPrefs and reports the current flag. A
 * failed download or an unusable config leaves the flag as it was.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using MiniJSON;
using Evrerel;
using Evrerel.Network;

namespace Evrerel {
	public class OrvilleHelper {
		private OrvilleHelper() { }

		private static OrvilleHelper _instance;
		public static OrvilleHelper Instance {
			get {
				if (_instance == null) {
					_instance = new OrvilleHelper();
					// Init restores the saved flag before the instance is handed out, so Enabled
					// reflects earlier runs.
					_instance.Init();
				}
				return _instance;
			}
		}

		void Init() {
			LoadState();
		}

		bool? _enabled;
		public bool Enabled {
			get {
				return _enabled ?? false;
			}
		}

		public void UpdateBehaviour(string configUrl, System.Action<bool> completion) {
			DownloadConfig(configUrl, downloadRes => {
				if(!downloadRes) {
					if(completion != null) {
						// The download failed or no URL was given: the existing flag is reported
						// and the stored state is not touched.
						completion(Enabled);
					}
				} else {
					string configPath = CombineConfigPath();
					System.Threading.ThreadPool.QueueUserWorkItem(obj => {
						bool? enabled = LoadAndParseConfig(configPath);

                        // Saving and the completion are queued through Dispatcher.Add instead of
                        // running on the pool thread.
                        Dispatcher.Add (() => {

                            if (enabled.HasValue) {
                                _enabled = enabled;
                                SaveState();
                            }

                            if (completion != null) {
                                completion (Enabled);
                            }

                        });
					});
				}
			});
		}

		static readonly string PlayerPrefsEnabledKey = "OrvilleHelper.Enabled";
		void SaveState() {
			if(_enabled.HasValue) {
				PlayerPrefs.SetInt(PlayerPrefsEnabledKey, (_enabled.Value) ? 1 : 0);
			} else {
				PlayerPrefs.DeleteKey(PlayerPrefsEnabledKey);
			}
			PlayerPrefs.Save();
		}

		void LoadState() {
			// A missing key reads as 0, so _enabled becomes false rather than null.
			_enabled = PlayerPrefs.GetInt(PlayerPrefsEnabledKey, 0) != 0;
		}

		private static readonly string FileName = "Orville.json";

		string CombineConfigPath() {
			return Path.Combine(Application.temporaryCachePath, FileName);
		}

		void DownloadConfig(string url, System.Action<bool> completion) {
			if (string.IsNullOrEmpty (url)) {
				if(completion != null)
					completion(false);
				return;
			}

			var path = CombineConfigPath();

			DownloadFile.Load (new System.Uri (url), path, (status) => {
			    if(completion != null) {
					completion((status == DownloadFile.DownloadStatus.Success) || (status == DownloadFile.DownloadStatus.NotModified));
				}
			});
		}

		bool? LoadAndParseConfig(string path) {
			if(string.IsNullOrEmpty(path)) {
				return null;
			}

			string json = ReadAllText(path);

			if (json == null) {
				UnityEngine.Debug.LogError ("OrvilleHelper.LoadAndParseConfig: File with items is not found. ");
				return null;
			}
			
			var rootObject = Json.Deserialize(json);
			if (rootObject == null) {
				UnityEngine.Debug.LogError ("OrvilleHelper.LoadAndParseConfig: JSON parsing error. ");
				return null;
			}

			var rootDictionary = rootObject as Dictionary<string, object>;
			if (rootDictionary == null) {
				return null;
			}

			object enabledObject = null;
			rootDictionary.TryGetValue ("enabled", out enabledObject);
			// Returns null unless enabled is a JSON boolean. For example, {"enabled": 1} gives
			// null and the stored state stays unchanged.
			return enabledObject as bool?;
		}

		static string ReadAllText(string path) {
			string json = null;
			try {
				json = Utils.ReadAllText(path);
			} catch (System.Exception e) {
				// Read errors are logged and turned into null, which LoadAndParseConfig reports as
				// a missing file.
				Debug.LogError("OpenStoreExperiment.ReadAllText: error: "+e.Message+" "+e.StackTrace);
			}
			return json;
		}
	}
}
