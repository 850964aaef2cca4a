/*
 * Singleton that loads limited time offer layout configs from a JSON file and picks one to show.
 * Init must run before Current is read. It loads the local copy, seeding it from streaming assets
 * the first time, and restores the previous choice from PlayerPrefs. It then starts an ETag-based
 * download that replaces the local file and reloads on success. Each load requests backgrounds for
 * layouts not yet ready. Current picks a layout at random only after every layout is ready, and
 * saves its ID so later launches reuse it.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Evrerel.Network;
using System.Linq;
using MiniJSON;

namespace Evrerel.StarWalk {
	public class LimitedTimeOfferLayoutProvider {
		private static LimitedTimeOfferLayoutProvider instance;
		private LimitedTimeOfferLayoutConfig[] layouts;
		private string applicationIdentifier;
		private string serverURL;

		public static LimitedTimeOfferLayoutProvider Instance {
			get {
				if(instance == null) {
					instance = new LimitedTimeOfferLayoutProvider();
				}
				return instance;
			}
		}

		private LimitedTimeOfferLayoutProvider() {
			
		}

		public void Init(string applicationIdentifier, string serverURL) {
			this.applicationIdentifier = applicationIdentifier;
			this.serverURL = serverURL;
			LoadLayouts();
			LoadCurrent();
			RequestLayouts();
		}


		/// <summary>
		/// Null until a ready layout is restored or picked; once set, it is kept even when the
		/// layouts reload.
		/// </summary>
		private LimitedTimeOfferLayoutConfig current;
		private const string CurrentKey = "LimitedTimeOfferLayoutCurrentID";

		public LimitedTimeOfferLayoutConfig Current {
			get { 
				// Requires Init, because layouts is only assigned there. Returns null without
				// picking while any layout is not ready; with three layouts and one still pending,
				// IsReady stays false.
				if(current == null) {
					if(layouts.Length == 0) {
						return null;
					}
					foreach(var layout in layouts) {						
						if(!layout.IsReady) {
							return null;
						}
					}
					System.Random r = new System.Random();
					int randomId = r.Next(layouts.Length);
				 	current = layouts[randomId];
					// Persisting the ID lets LoadCurrent restore the same choice on the next Init.
					UnityEngine.PlayerPrefs.SetString(CurrentKey, current.ID);
				}
				return current;
			}
		}
		
		public bool IsReady {
			get {
				return Current != null;
			}
		}

		private string JSONFileName {
			get { return string.Format("layout-{0}.json", applicationIdentifier); }
		}


		private string InitialFilePath {
			get {
				// The bundled read-only copy lives under Store in streaming assets; the writable
				// copy lives in persistent data.
				return Path.Combine(UnityEngine.Application.streamingAssetsPath, Path.Combine("Store", JSONFileName));
			}
		}

		private string LocalFilePath {
			get {
				return Path.Combine(UnityEngine.Application.persistentDataPath, JSONFileName);
			}
		}

		private string RemoteURL {
			get {
				// The remote name drops the .json extension, e.g. identifier "abc" gives serverURL
				// + "/layout-abc".
				return serverURL + "/" + Path.GetFileNameWithoutExtension(JSONFileName);
			}
		}

		private void LoadLayouts() {
			
			// Reset first so any early return or exception below leaves an empty array rather than
			// stale data.
			layouts = new LimitedTimeOfferLayoutConfig[] {};
			UnityEngine.Debug.Log("LimitedTimeOfferLayoutProvider.LoadLayouts");
			if(!File.Exists(LocalFilePath)) {
				if(!File.Exists(InitialFilePath)) {					
					UnityEngine.Debug.LogError("LimitedTimeOfferLayoutProvider: can't find initial file "+ InitialFilePath);
					return;
				}
				// On first run, copies the bundled file so a local file exists for parsing and for
				// the download to replace.
				Utils.CopyFileFromStreamingAssets(InitialFilePath, LocalFilePath);
			}
			try {
				string fileContents = Utils.ReadAllText(LocalFilePath);
				if(fileContents == null) {
					UnityEngine.Debug.LogError("LimitedTimeOfferLayoutProvider: can't read file "+ LocalFilePath);
					return;
				}
				Dictionary<string, object> dic = Json.Deserialize(fileContents) as Dictionary<string, object>;
				if(dic == null) {
					UnityEngine.Debug.LogError("LimitedTimeOfferLayoutProvider: can't parse file "+ LocalFilePath);
					return;				
				}
				object arrayObj;
				var array = dic.TryGetValue("layouts", out arrayObj) ? arrayObj as List<object> : null;
				if(array == null || array.Count == 0) {
					UnityEngine.Debug.LogError("Can't find any layout in file: "+ LocalFilePath);
					return;
				}
				List<LimitedTimeOfferLayoutConfig> loyoutsList = new List<LimitedTimeOfferLayoutConfig>();
				foreach(var item in array) {
					Dictionary<string, object> dict = item as Dictionary<string, object>;
					// Entries that are not objects, or that Parse rejects with null, are skipped.
					if(dict == null) {
						continue;
					}
					var config = LimitedTimeOfferLayoutConfig.Parse(dict);
					if(config != null) {
						loyoutsList.Add(config);
					}
				}
				layouts = loyoutsList.ToArray();
				RequestBackgrounds();
				UnityEngine.Debug.Log("LimitedTimeOfferLayouts loaded: "+ layouts.Length);
			} catch(Exception e) {
				UnityEngine.Debug.LogError("Can't parse file: "+ LocalFilePath + " exception: "+ e.Message);
			}
		}

		void LoadCurrent() {
			var currentKey = UnityEngine.PlayerPrefs.GetString(CurrentKey);
			if (currentKey == null) {
				return;
			}
			// A stored ID that matches no layout, or whose layout is not ready, leaves current
			// null, so Current picks afresh.
			var current = layouts.FirstOrDefault(x => x.ID == currentKey);
			if(current == null) {
				return;
			}
			if(current.IsReady == true) {
				this.current = current;
			}
		}

		private void RequestLayouts() {
			DownloadFile.LoadWithEtag(new Uri(RemoteURL), LocalFilePath, (DownloadFile.DownloadStatus status) => {
				// Any status other than Success keeps the loaded data; on success, the newly
				// written local file is parsed again.
				if(status != DownloadFile.DownloadStatus.Success) {
					return;
				}
				LoadLayouts();
			}, false);	
		}

		private void RequestBackgrounds() {
			foreach(var layout in layouts) {
				// Layouts that are already ready are not requested again.
				if(layout.IsReady) {
					continue;
				}
				layout.RequestBackground();
			}
		}
	}
}
