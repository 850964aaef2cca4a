/*
 * Turns downloaded ad rules into per-placement interstitial waterfalls, loads them, and decides
 * when and how a placement's ad is shown. AdCenter supplies the rules and the delay/ignore
 * decisions; LoadInfos parses the rules into AdInfo entries and rebuilds waterfalls whenever they
 * change. Each waterfall is built from IInterstitialAd instances that are cached by unit ID.
 * CanShowAd and TryToShowInterstitial gate showing on AdCenter and load state. Showing then goes
 * through a timed coroutine, an optional panel callback, or straight to the waterfall.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Evrerel.Service
{
    public class InterstitialsController
    {
		/// <summary>
		/// Show-time hooks and timing. IsSupported defaults to false, so a controller built with a
		/// default Settings never creates an AdCenter.
		/// </summary>
		public class Settings
		{
        	public Func<bool> IsSupported = () => false;

        	public Action OnBeforeAdShow;
			public Action OnAfterAdShow;

			public float TimeoutBeforeAd = 1f;
			public float TimeoutAfterAd;

			public MonoBehaviour Caller;

			/// <summary>
			/// Receives the controller, the placement ID and the loaded unit ID when that unit has
			/// UsePanel set. It is used only on the non-coroutine path.
			/// </summary>
			public Action<InterstitialsController, string, string> OpenAdPanel;

			public Settings() {}

			public Settings(Func<bool> IsSupported)
			{
        		this.IsSupported = IsSupported;
			}

			public Settings(Func<bool> IsSupported,
				Action<InterstitialsController, string, string> openAdsPanel) : this(IsSupported)
			{
				OpenAdPanel = openAdsPanel;
			}

			public Settings(Func<bool> IsSupported,
				Action OnBeforeAdShow, float TimeoutBeforeAd,
				MonoBehaviour Caller) : this(IsSupported)
			{
				this.OnBeforeAdShow = OnBeforeAdShow;
				this.TimeoutBeforeAd = TimeoutBeforeAd;
				this.Caller = Caller;
			}

			public Settings(Func<bool> IsSupported,
				Action OnBeforeAdShow, float TimeoutBeforeAd,
				Action OnAfterAdShow, float TimeoutAfterAd,
				MonoBehaviour Caller) : this(IsSupported, OnBeforeAdShow, TimeoutBeforeAd, Caller)
			{
				this.OnAfterAdShow = OnAfterAdShow;
				this.TimeoutAfterAd = TimeoutAfterAd;
			}
		}

		AdCenter adCenter;

		Settings settings;
		const string mediumSessionKey = "MediumSession";

		/// <summary>
		/// One waterfall entry parsed from the rules: ID is the rule's "value" and Name is its
		/// "unitID". Equality compares only Type and ID.
		/// </summary>
		class AdUnit : IEquatable<AdUnit>
		{
			public enum Types
			{
				GOOGLE,
				OGURY,
				UNITY
			}

			public Types Type { get; set; }
			public string ID { get; set; }
			public string Name { get; set; }
			public bool UsePanel { get; set; }

			public AdUnit(Types type, string id, string name = "", bool usePanel = false)
			{
				this.Type = type;
				this.ID = id;
				this.Name = name;
				this.UsePanel = usePanel;
			}

			public bool Equals(AdUnit other)
			{
				return Type.Equals(other.Type) && ID.Equals(other.ID);
			}
		}

		/// <summary>
		/// A placement and its ordered units. Equality needs the same adID and the same units in
		/// the same order, which is how LoadInfos detects changed rules.
		/// </summary>
		class AdInfo : IEquatable<AdInfo>
		{
			public List<AdUnit> adUnits;
			public int delayed;
			public int shown;

			public string adID { get; private set; }

			public AdInfo(string adID, List<AdUnit> units)
			{
				this.adID = adID;
				this.adUnits = units;
			}

			public bool Equals(AdInfo other)
			{
				return adID.Equals(other.adID) && adUnits.SequenceEqual(other.adUnits);
			}
		}

		Dictionary<string, AdInfo> adInfos = new Dictionary<string, AdInfo>();
		Dictionary<string, InterstitialWaterfall> interstitials = new Dictionary<string, InterstitialWaterfall>();
		/// <summary>
		/// Ad instances cached by unit ID alone, so waterfalls that name the same unit share one
		/// instance and it survives rule reloads.
		/// </summary>
		Dictionary<string, IInterstitialAd> adUnitToAd = new Dictionary<string, IInterstitialAd>();

		bool AdSupported
		{
			get {
				bool result = false;
				if(settings.IsSupported != null)
					result = settings.IsSupported();
				return result;
			}
		}

		[Obsolete("ServerURL is deprecated")]
		public InterstitialsController(Func<bool> IsSupported = null, string serverURL = null) : this(new Settings(IsSupported))
		{ }

		public InterstitialsController(Settings settings = null)
		{
			// When AdSupported is false, adCenter stays null and adInfos stays empty. CanShowAd
			// then returns false and ShowInterstitialForced does nothing.
			this.settings = settings != null ? settings : new Settings();

			if(!AdSupported)
				return;

			CreateAdCenter();
		}

		void CreateAdCenter()
		{
			// The stored average session length, in seconds, defaults to 60 and is kept up to date
			// by SaveSessionLength.
			float sessionLength = PlayerPrefs.GetFloat(mediumSessionKey, 60f);
			this.adCenter = new AdCenter(sessionLength);
			LoadInfos();

			// Subscribing after the first load means every later rule update re-runs the parse and
			// the change check.
			adCenter.OnRulesUpdated += LoadInfos;
		}

		void LoadInfos()
		{
			var infos = new Dictionary<string, AdInfo>();
			string problem = null;

			try
			{
				var rules = adCenter.Rules;
				// Rules that are not a List<object> cause a return before any logging, and the
				// current adInfos and waterfalls are kept.
				var downloaded = rules as List<object>;
				if(downloaded == null)
					return;

				foreach(var obj in downloaded)
				{
					var dict = obj as Dictionary<string, object>;
					object adID0;
					var adID = string.Empty;
					if(dict.TryGetValue("adID", out adID0))
					{
						adID = adID0 as string;
					}
					else
					{
						Debug.LogError("No Ad ID set");
						continue;
					}
					// A rule that lacks "adID" or "adUnits" is skipped. Other rules in the same
					// list still load.
					if(!dict.ContainsKey("adUnits"))
					{
						Debug.LogError("Ad " + adID + " has no adUnits tag");
						continue;
					}

					var units = new List<AdUnit>();
					var adUnits = (dict["adUnits"] as List<object>).OfType<Dictionary<string, object>>();
					foreach(var adUnit in adUnits)
					{
						object type0;
						adUnit.TryGetValue("type", out type0);
						if(type0 == null)
						{
							Debug.LogError(adID + ": ad unit has no type");
							continue;
						}
						var type = type0 as string;

						// The type is compared in upper case against the enum names and then
						// parsed ignoring case, so "google" becomes GOOGLE.
						if(!Enum.GetNames(typeof(AdUnit.Types)).Contains(type.ToUpper()))
						{
							Debug.LogError("Unknown ad type: " + type);
							continue;
						}

						var adType = (AdUnit.Types)Enum.Parse(typeof(AdUnit.Types), type, true);

						object value0;
						if(!adUnit.TryGetValue("value", out value0))
						{
							Debug.LogError(adID + ": ad unit has no id");
							continue;
						}
						var value = value0 as string;

						object unitID0;
						var unitID = string.Empty;
						if(adUnit.TryGetValue("unitID", out unitID0))
						{
							unitID = unitID0 as string;
						}

						object usePanel0;
						bool usePanel = false;
						if(adUnit.TryGetValue("usePanel", out usePanel0) && usePanel0 is bool)
						{
							usePanel = (bool)usePanel0;
						}

						int ? androidSDK = Evrerel.Device.GetAndroidSDKInt();
						// A unit is dropped when its unitID contains "chartboost" in any letter
						// case and the reported Android SDK level is above 25. A null SDK level
						// keeps it.
						if(unitID.ToLower().Contains("chartboost") && androidSDK != null && androidSDK > 25)
						{
							Debug.LogWarning("ADS: Skipping chartboost adUnit");
							continue;
						}

						units.Add(new AdUnit(adType, value, unitID, usePanel));
					}

					// An empty or non-string adID is checked only after its units are parsed. It
					// is recorded as a problem, and the rule is left out.
					if(string.IsNullOrEmpty(adID))
					{
						problem = "No Ad ID";
						continue;
					}

					var info = new AdInfo(adID, units);
					infos.Add(adID, info);
				}
			}
			catch(Exception e)
			{
				problem = "Exception: " + e.Message;
				Debug.LogError(e.Message);
			}


			if(!string.IsNullOrEmpty(problem) || infos.Count == 0)
			{
				// An error event is logged when any problem was recorded or when nothing parsed,
				// including after an exception.
				Metrics.Analytics.LogEvent("Ad", "Error", string.IsNullOrEmpty(problem) ? "No infos" : problem, true);
			}

			// A rebuild happens only when some parsed entry is new or differs from the current
			// one. An empty result, or one that only drops entries, leaves the current state in
			// place.
			if(infos.Any(x => !adInfos.ContainsKey(x.Key) || !adInfos[x.Key].Equals(x.Value)))
			{
				Debug.Log("Ads: Interstital controller [New AdInfos were found]");

				// Destroy
				foreach(var value in interstitials.Values)
				{
					value.Destroy();
				}
				interstitials.Clear();

				adInfos = infos;
				RequestInterstitials();
			}
			else
			{
				Debug.Log("Ads: Interstital controller [Same AdInfos were found]");
			}
		}

		public void SaveSessionLength()
		{
			var sessionLength = PlayerPrefs.GetFloat(mediumSessionKey, 60f);
			// Weighted moving average: one part uptime to five parts old value. Example: old 60
			// and uptime 120 give (120 + 300) / 6 = 70.
			sessionLength = (Time.realtimeSinceStartup + sessionLength * 5f) / 6f;
			PlayerPrefs.SetFloat(mediumSessionKey, sessionLength);
		}

		void RequestInterstitials()
		{
			foreach(var adId in adInfos.Keys)
			{
				RequestInterstitial(adId);
			}
		}

		/// <summary>
		/// Creates the placement's waterfall and its handlers the first time. Every call then
		/// refreshes it and starts a load.
		/// </summary>
		void RequestInterstitial(string adId)
		{
			InterstitialWaterfall waterfall;
			if(!interstitials.TryGetValue(adId, out waterfall) || waterfall == null)
			{
				waterfall = CreateWaterfall(adInfos[adId]);
				// Logs the shown unit's Name and its position in the placement's unit list. A unit
				// not in the list logs nothing.
				waterfall.OnShowAd += adUnit =>
				{
					AdInfo info;
					if(adInfos.TryGetValue(adId, out info))
					{
						var index = -1;
						for(int i = 0; i < info.adUnits.Count; i++)
						{
							if(info.adUnits[i].ID.Equals(adUnit))
							{
								index = i;
								break;
							}
						}
						if(index != -1)
						{
							Debug.Log("AdsWaterfall " + info.adUnits[index].Name + " " + index);
							Metrics.Analytics.LogEventWithValue("AdsWaterfall", "Show", info.adUnits[index].Name, index, true);
						}
					}
				};
				// Reloading after each close keeps a fresh ad ready for the next show.
				waterfall.OnAdClosed += (sender, e) => 
				{
					RequestInterstitial(adId);
				};
				waterfall.OnAdFailedToLoad += (sender, e) =>
				{
					Evrerel.Metrics.Analytics.LogEvent("Ad", "FailedToLoad", true);
				};

				interstitials[adId] = waterfall;
			}

			waterfall.Refresh();
			waterfall.LoadAd();
		}

		InterstitialWaterfall CreateWaterfall(AdInfo info)
		{
			var ads = new List<IInterstitialAd>();
			foreach(var adUnit in info.adUnits)
			{
				var ad = GetOrCreateAd(adUnit.Type, adUnit.ID);
				if(ad != null)
					ads.Add(ad);
			}
			var waterfall = new InterstitialWaterfall(ads);
			// This controller-level handler raises the public OnAdClosed. It is separate from the
			// per-placement reload handler that RequestInterstitial adds.
			waterfall.OnAdClosed += AdClosed;

			return waterfall;
		}

		public event Action OnAdClosed;

		void AdClosed(object sender, EventArgs e)
		{
			if(OnAdClosed != null)
				OnAdClosed();
		}

		IInterstitialAd GetOrCreateAd(AdUnit.Types type, string adUnit)
		{
			IInterstitialAd result;
			// A cache hit returns the existing instance whatever the requested type is.
			if(adUnitToAd.TryGetValue(adUnit, out result))
			{
				return result;
			}

			// Only GOOGLE yields an ad. Other types log a warning and return null, and
			// CreateWaterfall leaves them out.
			switch(type)
			{
			case AdUnit.Types.GOOGLE:
				result = new GoogleInterstitialAd(adUnit);
				break;
			case AdUnit.Types.OGURY:
				Debug.LogWarning("Ad type \"ogury\" is present in config but ogury ads are not enabled in project");
				break;
			case AdUnit.Types.UNITY:
				Debug.LogWarning("Ad type \"unity\" is present in config but unity ads are not enabled in project");
				break;
			default:
				Debug.LogWarning("Unsupported ad type: " + type);
				break;
			}

			// Null results are not cached, so each new waterfall that names an unsupported unit
			// logs the error again.
			if(result != null)
			{
				adUnitToAd.Add(adUnit, result);
			}
			else
			{
				Evrerel.Metrics.Analytics.LogEvent("AdsWaterfall", "Error", "Unsupported ad type: " + type, false);
			}

			return result;
		}

		#region Support for legacy methods
		public bool CanShowAd(string adID)
		{
			if(!AdSupported)
				return false;

			AdInfo info;
			if(!adInfos.TryGetValue(adID, out info))
			{
				return false;
			}

			return CanShowAd(info);
		}

		/// <summary>
		/// Returns the unit the placement's waterfall reports as loaded, or null for an empty ID or
		/// an unknown placement.
		/// </summary>
		string LoadedAdUnit(string adID)
		{
			if(string.IsNullOrEmpty(adID))
				return null;

			InterstitialWaterfall waterfall;
			if(!interstitials.TryGetValue(adID, out waterfall))
				return null;

			return waterfall.AdUnit;
		}

		// Right now we are not using AdUnits separatly
		bool CanShowAd(AdInfo info)
		{
			Evrerel.Metrics.Analytics.LogEvent("Ad", "Try", info.adID, true);

			if(adCenter.ShouldDelayAd(info.adID))
			{
				Evrerel.Metrics.Analytics.LogEvent("Ad", "Delay", info.adID, true);
				info.delayed++;
				return false;
			}

			if(adCenter.ShouldIgnoreAd(info.adID))
			{
				Evrerel.Metrics.Analytics.LogEvent("Ad", "Ignore", info.adID, true);
				return false;
			}

			InterstitialWaterfall waterfall;
			if(interstitials.TryGetValue(info.adID, out waterfall) && waterfall != null && waterfall.IsLoaded)
					return true;

			Evrerel.Metrics.Analytics.LogEvent("Ad", "NotLoaded", info.adID, true);
			RequestInterstitial(info.adID);
			return false;
		}

		// Right now we are not using AdUnits separatly
		public void TryToShowInterstitial(string adID)
		{
			if(CanShowAd(adID))
			{
				TryToShowInterstitial(adInfos[adID]);
			}
		}
		#endregion

		/// <summary>
		/// Skips the AdCenter delay and ignore checks but still needs known placement and waterfall
		/// entries. immediately bypasses both the coroutine and the panel.
		/// </summary>
		public void ShowInterstitialForced(string adID, string adUnit = null, bool immediately = false)
		{
			if(adInfos.ContainsKey(adID) && interstitials.ContainsKey(adID))
			{
				TryToShowInterstitial(adInfos[adID], adUnit, immediately);
			}
		}

		void TryToShowInterstitial(AdInfo info, string adUnit = null, bool immediately = false)
		{
			Evrerel.Metrics.Analytics.LogEvent("Ad", "Show", info.adID, true);

			// When adUnit is given, it must be one of the placement's unit IDs.
			if(!interstitials.ContainsKey(info.adID) || (adUnit != null && !info.adUnits.Any(x => x.ID.Equals(adUnit))))
			{
				Debug.LogError("InterstitialsController: unknown ad info or ad unit passed!");
				return;
			}

			var interstitial = interstitials[info.adID];
			info.shown++;

			if(settings.Caller != null && !immediately)
			{
				settings.Caller.StartCoroutine(ShowAdCoroutine(info, interstitial));
			}
			else
			{
                if(settings.OpenAdPanel != null && !immediately)
                {
                    var localAdUnit = interstitial.AdUnit;
                    // The panel takes over the show only when the loaded unit's rule has UsePanel
                    // set. The callback is then responsible for showing the ad.
                    if(!string.IsNullOrEmpty(localAdUnit) && info.adUnits.First(x => x.ID.Equals(localAdUnit)).UsePanel)
                    {
                        settings.OpenAdPanel(this, info.adID, localAdUnit);
                        return;
                    }
                }
				interstitial.Show(adUnit);
			}
		}

		/// <summary>
		/// Runs the before hook, waits TimeoutBeforeAd seconds (default 1), and shows the ad. It
		/// then waits for a close before running the after hook and waiting TimeoutAfterAd (default
		/// 0).
		/// </summary>
		IEnumerator ShowAdCoroutine(AdInfo info, InterstitialWaterfall interstitial)
		{
			if(settings.OnBeforeAdShow != null)
				settings.OnBeforeAdShow();

			yield return new WaitForSeconds(settings.TimeoutBeforeAd);
			info.shown++;
			interstitial.Show();

			var closed = false;
			// A temporary handler sets the flag on close, and it is removed once the wait ends.
			EventHandler<EventArgs> Close = delegate(object sender, EventArgs e) {
				closed = true;
			};

			interstitial.OnAdClosed += Close;
			yield return new WaitWhile(() => !closed);
			interstitial.OnAdClosed -= Close;

			if(settings.OnAfterAdShow != null)
				settings.OnAfterAdShow();

			yield return new WaitForSeconds(settings.TimeoutAfterAd);
		}

		public void Destroy()
		{
			Debug.Log("Ads: Destroy controller");
			if(adCenter != null)
			{
				// Unsubscribing before destroying the center stops any further rule update from
				// reaching LoadInfos.
				adCenter.OnRulesUpdated -= LoadInfos;
				adCenter.Destroy();
			}
		}
    }
}
