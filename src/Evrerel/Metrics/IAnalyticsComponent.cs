/*
 * Defines the backend kinds and the two contracts that Analytics drives. Each backend receives
 * events, screens and pause and quit calls. The filter is consulted for each backend type, so the
 * same event can be dropped for one backend, sent as is to another, and reshaped for a third.
 */
using System;
using System.Collections.Generic;
using System;

namespace Evrerel.Metrics
{
  public enum AnalyticsComponentType
  {
    Google,
    Flurry,
    Debug,
  }

  public interface IAnalyticsComponent
  {
    void LogEvent(string eventCategory, string eventAction, bool useScreenAsParameter);
    void LogEvent(string eventCategory, string eventAction, string eventLabel, bool useScreenAsParameter);
    void LogEvent(string eventCategory, string eventAction, string eventLabel, long value, bool useScreenAsParameter);
    /// <summary>
    /// Analytics.Send uses this overload only when the filter returns a non-null map, and then
    /// passes just the category and that map, leaving out action, label and value.
    /// </summary>
    void LogEvent(string eventCategory, Dictionary<string, string> parameters);
    void LogEventBegin(string eventCategory, Dictionary<string, string> parameters);
    void LogEventEnd(string eventCategory, Dictionary<string, string> parameters);

    void LogError(Exception exception, bool isFatal);
    void LogError(string message, bool isFatal);
    
    void LogScreen(string name);

    void OnApplicationPause(bool pause);
    void OnApplicationQuit();

    AnalyticsComponentType ComponentType { get; }
  }

  public interface IAnalyticsFilter
  {
    /// <summary>
    /// Send calls this for each backend before TuneParameters; returning true skips only that
    /// backend for this event.
    /// </summary>
    bool ShouldSkipEvent(AnalyticsComponentType componentType, string eventCategory, string eventAction);
    /// <summary>
    /// Both out values must be assigned. Send logs the returned category in place of the original,
    /// so an implementation that means no change has to return eventCategory itself.
    /// </summary>
    void TuneParameters(AnalyticsComponentType componentType, string eventCategory, string eventAction, string eventLabel, out string newEventCategory, out Dictionary<string, string> parameters);
  }
}
