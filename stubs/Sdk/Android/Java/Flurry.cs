// Stand-in for Flurry's Android SDK (com.flurry.android.FlurryAgent and its Builder): sessions and events are recorded, nothing is sent.
using System.Collections.Generic;
using UnityEngine;

namespace SdkStandIns.Android
{
    [JavaClass("com.flurry.android.FlurryAgent")]
    public static class FlurryStandIn
    {
        public sealed class LoggedEvent
        {
            public string Name;
            public Dictionary<string, string> Parameters;
            public bool Timed;
            public bool Ended;

            public override string ToString()
            {
                return (Ended ? "end " : Timed ? "begin " : string.Empty) + Name + (Parameters != null && Parameters.Count > 0 ? " " + MiniJSON.Json.Serialize(Parameters) : string.Empty);
            }
        }

        // For tests: what the app reported, in order.
        public static readonly List<LoggedEvent> Events = new List<LoggedEvent>();
        public static readonly List<string> Errors = new List<string>();
        public static string ApiKey;
        public static string VersionName;
        public static string UserId;
        public static int Age;
        public static bool ReportLocation;
        public static int SessionsStarted;
        public static int SessionsEnded;
        public static int PageViews;

        public static void setVersionName(string versionName)
        {
            VersionName = versionName;
        }

        public static void onStartSession(ActivityStandIn context)
        {
            SessionsStarted++;
        }

        public static void onEndSession(ActivityStandIn context)
        {
            SessionsEnded++;
        }

        public static FlurryEventRecordStatusStandIn logEvent(string eventId)
        {
            return Record(eventId, null, false, false);
        }

        public static FlurryEventRecordStatusStandIn logEvent(string eventId, HashMapStandIn parameters)
        {
            return Record(eventId, parameters, false, false);
        }

        public static FlurryEventRecordStatusStandIn logEvent(string eventId, HashMapStandIn parameters, bool timed)
        {
            return Record(eventId, parameters, timed, false);
        }

        public static void endTimedEvent(string eventId, HashMapStandIn parameters)
        {
            Record(eventId, parameters, false, true);
        }

        public static void onError(string errorId, string message, JavaLangThrowable exception)
        {
            Errors.Add(errorId + ": " + message + (exception != null ? " (" + exception.Message + ")" : string.Empty));
        }

        public static void onPageView()
        {
            PageViews++;
        }

        public static void setUserID(string userId)
        {
            UserId = userId;
        }

        public static void setAge(int age)
        {
            Age = age;
        }

        public static void setReportLocation(bool reportLocation)
        {
            ReportLocation = reportLocation;
        }

        static FlurryEventRecordStatusStandIn Record(string eventId, HashMapStandIn parameters, bool timed, bool ended)
        {
            lock (Events)
            {
                Events.Add(new LoggedEvent { Name = eventId, Parameters = parameters != null ? parameters.ToStringDictionary() : new Dictionary<string, string>(), Timed = timed, Ended = ended });
            }
            // Every event is reported as recorded, whereas the Flurry SDK can also answer with
            // other statuses, such as a failure or a limit being exceeded.
            return FlurryEventRecordStatusStandIn.kFlurryEventRecorded;
        }

        static void ResetStandIn()
        {
            lock (Events)
            {
                Events.Clear();
            }
            Errors.Clear();
            ApiKey = null;
            VersionName = null;
            UserId = null;
            Age = 0;
            ReportLocation = false;
            SessionsStarted = 0;
            SessionsEnded = 0;
            PageViews = 0;
        }
    }

    [JavaClass("com.flurry.android.FlurryEventRecordStatus")]
    public sealed class FlurryEventRecordStatusStandIn
    {
        public static readonly FlurryEventRecordStatusStandIn kFlurryEventRecorded = new FlurryEventRecordStatusStandIn("kFlurryEventRecorded");

        readonly string m_Name;

        FlurryEventRecordStatusStandIn(string name)
        {
            m_Name = name;
        }

        public override string ToString()
        {
            return m_Name;
        }
    }

    [JavaClass("com.flurry.android.FlurryAgent$Builder")]
    public class FlurryBuilderStandIn
    {
        public bool LogEnabled;
        public bool CaptureUncaughtExceptions;

        public FlurryBuilderStandIn()
        {
        }

        public FlurryBuilderStandIn withLogEnabled(bool enabled)
        {
            LogEnabled = enabled;
            return this;
        }

        public FlurryBuilderStandIn withCaptureUncaughtExceptions(bool capture)
        {
            CaptureUncaughtExceptions = capture;
            return this;
        }

        /// <summary>
        /// Only the API key is kept and the context is ignored; nothing is started here, and the
        /// log and crash-capture settings stay on the builder, while the SDK's build initializes
        /// the agent with them.
        /// </summary>
        public void build(ActivityStandIn context, string apiKey)
        {
            FlurryStandIn.ApiKey = apiKey;
        }
    }
}
