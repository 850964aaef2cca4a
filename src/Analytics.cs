using Evrerel;
using Evrerel.Astronomy;
using Evrerel.Metrics;
using Evrerel.Sky;
using Evrerel.LocationService;
using System.Collections.Generic;
using UnityEngine;

namespace Evrerel.Metrics
{
	/// <summary>
	/// Hands each event to the analytics backends this build has (Flurry, Google, the debug log),
	/// through the filter, which may drop it or reshape it for one backend. Made on the first event;
	/// a hidden object hands the backends the application's pause and quit.
	/// </summary>
	public static class Analytics
	{
		private static List<IAnalyticsComponent> components;
		private static IAnalyticsFilter filter;

		private static List<IAnalyticsComponent> Components
		{
			get
			{
				if (components == null)
				{
					components = new List<IAnalyticsComponent>();
#if FLURRY_ENABLED
					components.Add(new FlurryAnalyticsComponent());
#endif
#if GOOGLE_ENABLED
					components.Add(new GoogleAnalyticsComponent());
#endif
#if DEBUG_ANALYTICS_ON
					components.Add(new DebugAnalyticsComponent());
#endif
					GameObject go = new GameObject("Analytics");
					Object.DontDestroyOnLoad(go);
					go.AddComponent<Lifecycle>();
					// The filter reads remote config, which may log an event while it is being
					// made: that event goes out unfiltered.
					filter = new StarWalkAnalyticsFilter();
				}
				return components;
			}
		}

		public static void LogEvent(string eventCategory, string eventAction, bool useScreenAsParameter)
		{
			Send(eventCategory, eventAction, null, null, useScreenAsParameter);
		}

		public static void LogEvent(string eventCategory, string eventAction, string eventLabel = null, bool useScreenAsParameter = false)
		{
			Send(eventCategory, eventAction, eventLabel, null, useScreenAsParameter);
		}

		public static void LogEventWithValue(string eventCategory, string eventAction, string eventLabel, long value, bool useScreenAsParameter)
		{
			Send(eventCategory, eventAction, eventLabel, value, useScreenAsParameter);
		}

		public static void LogScreen(string name)
		{
			foreach (IAnalyticsComponent component in Components)
				component.LogScreen(name);
		}

		private static void Send(string eventCategory, string eventAction, string eventLabel, long? value, bool useScreenAsParameter)
		{
			foreach (IAnalyticsComponent component in Components)
			{
				string category = eventCategory;
				Dictionary<string, string> parameters = null;
				if (filter != null)
				{
					if (filter.ShouldSkipEvent(component.ComponentType, eventCategory, eventAction))
						continue;
					filter.TuneParameters(component.ComponentType, eventCategory, eventAction, eventLabel, out category, out parameters);
				}

				if (parameters != null)
					component.LogEvent(category, parameters);
				else if (value.HasValue)
					component.LogEvent(category, eventAction, eventLabel, value.Value, useScreenAsParameter);
				else if (eventLabel != null)
					component.LogEvent(category, eventAction, eventLabel, useScreenAsParameter);
				else
					component.LogEvent(category, eventAction, useScreenAsParameter);
			}
		}

		private class Lifecycle : MonoBehaviour
		{
			private void OnApplicationPause(bool pause)
			{
				foreach (IAnalyticsComponent component in components)
					component.OnApplicationPause(pause);
			}

			private void OnApplicationQuit()
			{
				foreach (IAnalyticsComponent component in components)
					component.OnApplicationQuit();
			}
		}
	}
}
