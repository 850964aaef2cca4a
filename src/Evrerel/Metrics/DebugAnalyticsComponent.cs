using Evrerel.Metrics;

namespace Evrerel.Metrics
{
#if DEBUG_ANALYTICS_ON

    using System;
    using System.Text;
    using System.Collections.Generic;
    using UnityEngine;

    public class DebugAnalyticsComponent : IAnalyticsComponent
    {
        private const string unityLogTemplate = "<color=yellow>{0}</color>";
        private const string logEventTemplate2 = "Analytics.event: category: {0} action: {1}";
        private const string logEventTemplate3 = "Analytics.event: category: {0} action: {1} label: {2}";
        private const string logEventTemplate4 = "Analytics.event: category: {0} action: {1} label: {2} value: {3}";
        private const string logEventTemplate5 = "Analytics.event: category: {0} params: {1}";
        private const string logErrorTemplate = "Analytics.error: {0} isFatal: {1}";
        private const string logScreenTemplate = "Analytics.screen: {0}";

        public DebugAnalyticsComponent ()
        {
            
        }

        #region IAnalyticsComponent implementation

        public AnalyticsComponentType ComponentType {
            get {
                return AnalyticsComponentType.Debug;
            }
        }

        public void LogEvent (string eventCategory, string eventAction, bool useScreenAsParameter)
        {
            LogEvent (eventCategory, eventAction, null, useScreenAsParameter);
        }

        public void LogEvent (string eventCategory, string eventAction, string eventLabel, bool useScreenAsParameter)
        {
            if (string.IsNullOrEmpty (eventLabel)) {
                LogEventMessage (string.Format (logEventTemplate2, eventCategory, eventAction));
            } else {
                LogEventMessage (string.Format (logEventTemplate3, eventCategory, eventAction, eventLabel));
            }
        }

        public void LogEvent (string eventCategory, string eventAction, string eventLabel, long value, bool useScreenAsParameter)
        {
            if (string.IsNullOrEmpty (eventLabel)) {
                LogEvent (eventCategory, eventAction, useScreenAsParameter);
            } else {
                LogEventMessage (string.Format (logEventTemplate4, eventCategory, eventAction, eventLabel, value));
            }
        }

        public void LogEvent (string eventCategory, Dictionary<string, string> parameters)
        {
            StringBuilder sb = new StringBuilder ();
            sb.Append ("\n");
            if (parameters != null) {
                foreach (KeyValuePair<string, string> pair in parameters) {
                    sb.AppendFormat ("[{0} : {1}] ", pair.Key, pair.Value);
                }
            }
            LogEventMessage (string.Format (logEventTemplate5, eventCategory, sb));
        }

        public void LogEventBegin (string eventCategory, Dictionary<string, string> parameters)
        {
            LogEvent (eventCategory, parameters);
        }

        public void LogEventEnd (string eventCategory, Dictionary<string, string> parameters)
        {
            LogEvent (eventCategory, parameters);
        }

        public void LogScreen (string name)
        {
            LogEventMessage (string.Format (logScreenTemplate, name));
        }

        public void LogError (Exception exception, bool isFatal)
        {
            LogError (exception.Message, isFatal);
        }

        public void LogError (string message, bool isFatal)
        {
            LogEventMessage (string.Format(logErrorTemplate, message, isFatal));
        }

        public void OnApplicationPause (bool pause)
        {
        }

        public void OnApplicationQuit ()
        {
        }

        #endregion

        private void LogEventMessage(string message)
        {
#if DEBUG_ANALYTICS_USE_UNITY_CONSOLE
            Debug.Log (string.Format (unityLogTemplate, message));            
#else
            NativeLog.Log (message);
#endif
        }
    }

#endif
}
