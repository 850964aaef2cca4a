namespace Evrerel.Metrics
{
#if GOOGLE_ENABLED

    using System;
    using UnityEngine;

    public class GoogleAnalyticsComponent : IAnalyticsComponent
    {
        public GoogleAnalyticsComponent()
        {
            if (string.IsNullOrEmpty (GoogleAnalyticsIdentifier.ID)) 
            {
                throw new Exception ("GoogleAnalyticsComponent: Invalid GoogleAnalitycsID. Disable Google analitycs or set valid GoogleAnalitycsID");
            }

            GameObject ga_obj = new GameObject ();
            ga_obj.SetActive (false);
            ga_obj.name = "GoogleAnalytics";

            GoogleAnalyticsV4 ga = ga_obj.AddComponent <GoogleAnalyticsV4> ();
            Initialize (ga);
            ga.enableAdId = GoogleAnalyticsIdentifier.EnableIDFA;
            ga_obj.SetActive (true);
        }

        #region IAnalyticsComponent implementation

        public AnalyticsComponentType ComponentType
        {
            get
            {
                return AnalyticsComponentType.Google;
            }
        }

        #endregion

        private void Initialize(GoogleAnalyticsV4 ga)
        {
            string id = GoogleAnalyticsIdentifier.ID;
            ga.androidTrackingCode = id;
            ga.IOSTrackingCode = id;
            ga.otherTrackingCode = id;
            ga.productName = Application.productName;
            ga.bundleIdentifier = Application.identifier;
            ga.bundleVersion = string.Format("{0}.{1}.{2}", Versions.Version.Major, Versions.Version.Minor, Versions.Version.Build);
            ga.sendLaunchEvent = true;
            ga.UncaughtExceptionReporting = true;
            ga.logLevel = GoogleAnalyticsV4.DebugMode.WARNING;
        }

        #region IAnalyticsComponent implementation

        public void LogEvent (string eventCategory, string eventAction, bool useScreenAsParameter)
        {
            LogEvent (eventCategory, eventAction, null, 0, useScreenAsParameter);
        }

        public void LogEvent (string eventCategory, string eventAction, string eventLabel, bool useScreenAsParameter)
        {
            LogEvent (eventCategory, eventAction, eventLabel, 0, useScreenAsParameter);
        }

        public void LogEvent (string eventCategory, string eventAction, string eventLabel, long value, bool useScreenAsParameter)
        {
            GoogleAnalyticsV4.instance.LogEvent (eventCategory, eventAction, eventLabel, value);
        }

        public void LogEvent (string eventCategory, System.Collections.Generic.Dictionary<string, string> parameters)
        {
        }

        public void LogEventBegin (string eventCategory, System.Collections.Generic.Dictionary<string, string> parameters)
        {
        }

        public void LogEventEnd (string eventCategory, System.Collections.Generic.Dictionary<string, string> parameters)
        {
        }

        public void LogError (System.Exception exception, bool isFatal)
        {
            LogError (exception.Message, isFatal);
        }

        public void LogError (string message, bool isFatal)
        {
            GoogleAnalyticsV4.instance.LogException (message, isFatal);
        }

        public void LogScreen (string name)
        {
            GoogleAnalyticsV4.instance.LogScreen (name);
        }

        public void OnApplicationPause (bool pause)
        {
            if (pause) 
            {
                GoogleAnalyticsV4.instance.DispatchHits ();
            }
        }

        public void OnApplicationQuit ()
        {
            GoogleAnalyticsV4.instance.StopSession ();
            GoogleAnalyticsV4.instance.DispatchHits ();
        }

        #endregion
    }

#endif

}
