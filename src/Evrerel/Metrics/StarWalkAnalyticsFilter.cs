/*
 * Filters and reshapes analytics events before they are sent. For the Google component,
 * ShouldSkipEvent drops listed events outright, always keeps excepted categories, and randomly
 * drops everything else with GoogleSkipProbability. For Flurry, TuneParameters renames some
 * categories and moves parts of the action and label into a parameter dictionary. The probability
 * is clamped to [0,1] and, when subscribed, reloaded from remote config on every completed fetch,
 * until Destroy detaches the handler.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Evrerel.Service;
using UnityEngine;

namespace Evrerel.Metrics
{
	public class StarWalkAnalyticsFilter : IAnalyticsFilter
	{
		private float _googleSkipProbability;

		public StarWalkAnalyticsFilter (float googleSkipProbability = 0.0f, bool subscribeToRemoteConfig = true)
		{
			// Passing the value through the property clamps it, so 1.5 becomes 1 and -0.2 becomes
			// 0.
			GoogleSkipProbability = googleSkipProbability;
			if (subscribeToRemoteConfig) {
				// Reading remote config right away replaces the constructor argument with the
				// remote value.
				UpdateFromRemote ();
				SubscribeToRemote ();
			}
		}

		public float GoogleSkipProbability {
			get { return _googleSkipProbability; }
			set { _googleSkipProbability = Mathf.Clamp01 (value);}
		}
			
		/// <summary>
		/// Maps a category to the actions that are always dropped for Google; a null array, as for
		/// "Screen", drops every action in that category.
		/// </summary>
		private Dictionary<string, string[]> googleSkippedEvents = new Dictionary<string, string[]>
		{
			{ "Ad", new string[] { "Try", "Delay", "Ignore" } },
			{ "Settings", new string[] { "StarSpotter", "UnityVideoPlayerSupported" } },
			{ "Screen",  null },
		};

		/// <summary>
		/// Categories listed here are never subject to random dropping; every entry is null, so
		/// each covers all of its actions.
		/// </summary>
		private Dictionary<string, string[]> googleSkipExceptions = new Dictionary<string, string[]>
			{
				{ "Experiment", null },
				{ "Buy", null },
				{ "BuyComplete", null },
				{ "External", null },
				{ "SearchAds", null },
				{ "Market", null },
				{ "NewsFeed", null },
				{ "Share", null },
			};
			
		public bool ShouldSkipEvent (AnalyticsComponentType componentType, string eventCategory, string eventAction)
		{
			if (componentType != AnalyticsComponentType.Google)
				return false;

			string[] actions;

			// The forced-skip table is checked first, so it wins over the exceptions; "Ad"/"Try"
			// is dropped, while "Ad"/"Show" falls through to the later checks.
			if (googleSkippedEvents.TryGetValue (eventCategory, out actions))
				if (actions == null || actions.Contains (eventAction))
					return true;

			if (googleSkipExceptions.TryGetValue (eventCategory, out actions))
				if (actions == null || actions.Contains (eventAction))
					return false;

			// At probability 0 no draw is below it, so nothing is dropped at random.
			float probability = UnityEngine.Random.Range (0.0f, 1.0f);
			return probability < GoogleSkipProbability;
		}

		public void TuneParameters (AnalyticsComponentType componentType, string eventCategory, string eventAction, string eventLabel, out string newEventCategory, out Dictionary<string, string> parameters)
		{
			// Components other than Flurry get the category unchanged and null parameters.
			newEventCategory = eventCategory;
			parameters = null;

			if (componentType != AnalyticsComponentType.Flurry)
				return;

			if (eventCategory == "External") {
				newEventCategory += " - Open";
				parameters = new Dictionary<string, string> {
					{ "Source", eventAction }
				};
				if (!string.IsNullOrEmpty (eventLabel))
					parameters.Add ("URL", eventLabel);
			} else if (eventCategory == "Market") {
				newEventCategory += " - Open";
				// Replace strips every "Open", so the action "OpenSettings" becomes Source
				// "Settings".
				parameters = new Dictionary<string, string> {
					{ "Source", eventAction.Replace ("Open", string.Empty) }
				};
				if (!string.IsNullOrEmpty (eventLabel))
					parameters.Add ("Path", eventLabel);
			} else if (eventCategory == "NewsFeed") {
				string source = null;
				// For example, "OpenExternalURLMenu" with a URL label gives the category "NewsFeed
				// - OpenExternalURL" with Source "Menu" and URL set. Actions starting with
				// "OpenNews" keep the category and get no Source, and any other action returns
				// with null parameters.
				if (eventAction.StartsWith ("OpenExternalURL")) {
					newEventCategory += " - OpenExternalURL";
					source = eventAction.Replace ("OpenExternalURL", string.Empty);
				} else if (eventAction.StartsWith ("OpenInternalURL")) {
					newEventCategory += " - OpenInternalURL";
					source = eventAction.Replace ("OpenInternalURL", string.Empty);
				} else if (eventAction.StartsWith ("OpenMarket")) {
					newEventCategory += " - OpenMarket";
					source = eventAction.Replace ("OpenMarket", string.Empty);
				} else if (eventAction.StartsWith ("OpenNews")) {
				} else {
					return;
				}
				parameters = new Dictionary<string, string> ();
				if (!string.IsNullOrEmpty (source))
					parameters ["Source"] = source;

				if (!string.IsNullOrEmpty (eventLabel)) {
					// The label is filed as ID only when the action is exactly "OpenNews"; for
					// every other case it is stored as URL.
					if (eventAction == "OpenNews")
						parameters.Add ("ID", eventLabel);
					else
						parameters.Add ("URL", eventLabel);
				}
			} else if (eventCategory == "RemoteConfig" || eventCategory == "Settings") {
				parameters = new Dictionary<string, string> { { "Key", eventAction } };
				if (!string.IsNullOrEmpty (eventLabel))
					parameters.Add ("Value", eventLabel);
			} else if (eventCategory == "Share") {
				parameters = new Dictionary<string, string> { { "Source", eventAction } };
				if (!string.IsNullOrEmpty (eventLabel))
					parameters.Add ("Activity", eventLabel);
			} else if (eventCategory == "SWKMovie") {
				String movieState;

				// The "ShowState - " prefix is tested before the bare "ShowState" so that the
				// separator is stripped too: "ShowState - Playing" gives State "Playing".
				if (eventAction.StartsWith ("ShowState - ")) {
					newEventCategory += " - ShowState";
					movieState = eventAction.Replace ("ShowState - ", string.Empty);
				} else if (eventAction.StartsWith ("StartOffer - ")) {
					newEventCategory += " - StartOffer";
					movieState = eventAction.Replace ("StartOffer - ", string.Empty);
				} else if (eventAction.StartsWith ("ShowState")) {
					newEventCategory += " - ShowState";
					movieState = eventAction.Replace ("ShowState", string.Empty);
				} else {
					return;
				}
				parameters = new Dictionary<string, string> { 
					{ "State", movieState }
				};
				if (!string.IsNullOrEmpty (eventLabel))
					parameters.Add ("Label", eventLabel);
			} else if (eventCategory == "SkyTonight" && eventAction == "Intent") {
				// The category is replaced entirely, and the label becomes State even when it is
				// null or empty.
				newEventCategory = "SkyTonightIntent";
				parameters = new Dictionary<string, string> { 
					{ "State", eventLabel }
				};
			}
		}
		#region remote configuration

		private void SubscribeToRemote ()
		{
			RemoteConfig.Instance.OnFetchComplete += UpdateFromRemote;	
		}
		private void UnsubscribeFromRemote ()
		{
			// IsDestroyed is checked before touching Instance, so tearing down after remote config
			// is gone skips unsubscribing.
			if (!RemoteConfig.IsDestroyed)
				RemoteConfig.Instance.OnFetchComplete -= UpdateFromRemote;		
		}
		private void UpdateFromRemote ()
		{
			GoogleSkipProbability = RemoteConfig.Instance.GetValue<float> ("google_event_skip_probability");
		}
		#endregion
		public void Destroy()
		{
			UnsubscribeFromRemote ();
		}
	}
}
