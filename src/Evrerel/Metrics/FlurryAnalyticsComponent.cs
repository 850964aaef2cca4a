using System.Collections.Generic;

namespace Evrerel.Metrics
{
#if FLURRY_ENABLED

    using System;
    using UnityEngine;

    public class FlurryAnalyticsComponent : IAnalyticsComponent
    {
        private const string logEventTemplate = "{0} - {1}";
        private const string logErrorTemplate = "Error";

        private string currentScreen = string.Empty;

        public FlurryAnalyticsComponent ()
        {
            if (string.IsNullOrEmpty (FlurryIdentifier.FlurryID)) {
                throw new Exception ("FlurryAnalyticsComponent: Invalid Flurry ID. Disable Flurry analitycs or set valid FlurryID");
            }
            FlurryAgent.Instance.setReportLocation (true);
            FlurryAgent.Instance.onStartSession (FlurryIdentifier.FlurryID, Version);
        }

        public AnalyticsComponentType ComponentType {
            get {
                return AnalyticsComponentType.Flurry;
            }
        }

        private string Version {
            get {
                return string.Format ("{0}.{1}.{2}", Versions.Version.Major, Versions.Version.Minor, Versions.Version.Build);
            }
        }

        #region IAnalyticsComponent implementation

public void LogEvent (string eventCategory, string eventAction, bool useScreenAsParameter)
        {
            LogEventWithParameters (eventCategory, eventAction, null);
        }

        public void LogEvent (string eventCategory, string eventAction, string eventLabel, bool useScreenAsParameter)
        {
            if (string.IsNullOrEmpty (eventLabel)) {
                LogEventWithParameters (eventCategory, eventAction, null);
            } else {
                LogEventWithParameters (eventCategory, eventAction, new Dictionary<string, string> { { "Label", eventLabel } });
            }
        }

        public void LogEvent (string eventCategory, string eventAction, string eventLabel, long value, bool useScreenAsParameter)
        {
            if (string.IsNullOrEmpty (eventLabel)) {
                LogEventWithParameters (eventCategory, eventAction, null);
            } else {
                LogEventWithParameters (eventCategory, eventAction, new Dictionary<string, string> { { "Label", eventLabel }, { "Value", value.ToString () } });
            }
        }

        private void LogEventWithParameters (string eventCategory, string eventAction, Dictionary<string, string> parameters)
        {
            string eventName = string.Format (logEventTemplate, eventCategory, eventAction);
            if (!string.IsNullOrEmpty (currentScreen)) {
                if (parameters != null) {
                    parameters ["Screen"] = currentScreen;
                } else {
                    parameters = new Dictionary<string, string>{ { "Screen", currentScreen } };
                }
            }
            
            if (parameters == null) {
                FlurryAgent.Instance.logEvent (eventName);
            } else {
                FlurryAgent.Instance.logEvent (eventName, parameters);
            }
        }

        public void LogEvent (string eventCategory, Dictionary<string, string> parameters)
        {
            if (!string.IsNullOrEmpty (currentScreen)) {
                if (parameters != null) {
                    parameters ["Screen"] = currentScreen;
                } else {
                    parameters = new Dictionary<string, string> { { "Screen", currentScreen } };
                }
            }

            if (parameters == null) {
                FlurryAgent.Instance.logEvent (eventCategory);
            } else {
                FlurryAgent.Instance.logEvent (eventCategory, parameters);
            }
        }

        public void LogEventBegin (string eventCategory, Dictionary<string, string> parameters)
        {
            FlurryAgent.Instance.beginLogEvent (eventCategory, parameters);
        }

        public void LogEventEnd (string eventCategory, Dictionary<string, string> parameters)
        {
            FlurryAgent.Instance.endLogEvent (eventCategory, parameters);
        }

        public void LogError (Exception exception, bool isFatal)
        {
            LogError (exception.Message, isFatal);
        }

        public void LogError (string message, bool isFatal)
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>{
                { "Message", message },
                { "IsFatal", isFatal.ToString () }
            };
            if (!string.IsNullOrEmpty (currentScreen)) {
                parameters ["Screen"] = currentScreen;
            }
            FlurryAgent.Instance.logEvent (logErrorTemplate, parameters);
        }

        public void LogScreen (string name)
        {
            currentScreen = name;
        }

        public void OnApplicationPause (bool pause)
        {
            if (!pause) {
                FlurryAgent.Instance.onStartSession (FlurryIdentifier.FlurryID, Version);
            }
        }

        public void OnApplicationQuit ()
        {
            FlurryAgent.Instance.onEndSession ();
        }

        #endregion
    }

#endif
}
