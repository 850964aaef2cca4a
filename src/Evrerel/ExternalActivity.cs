/*
 * Bridges three kinds of external app launches (shortcut, Spotlight, user activity) from native
 * callbacks to managed subscribers. Each kind has its own private event. Subscribe registers the
 * matching static native callback only when the first subscriber arrives, and Unsubscribe
 * unregisters it once the last one leaves. When native code calls a static handler, the handler
 * forwards the payload string to the live singleton, which raises the matching event. Shortcut
 * payloads are parsed as JSON and only their "type" value is passed on, while the other two kinds
 * forward the raw string.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using MiniJSON;

namespace Evrerel
{
  public class ExternalActivity : Singleton<ExternalActivity>
  {
    public enum Type
    {
      Shortcut,
      Spotlight,
      UserActivity
    }

    /// <summary>
    /// Static so it can be handed to native code as a function pointer, with the attribute marking
    /// it for AOT marshalling; calls that arrive while no singleton exists are dropped.
    /// </summary>
    [AOT.MonoPInvokeCallback(typeof(OnActivityApplicationHandler))]
    private static void
    OnShortcutHandler(string userInfo)
    {
      if (Singleton<ExternalActivity>.HasInstance)
      {
        Singleton<ExternalActivity>.Instance.ShortcutCallAccepted(userInfo);
      }
    }

    [AOT.MonoPInvokeCallback(typeof(OnActivityApplicationHandler))]
    private static void
    OnSpotlightHandler(string userInfo)
    {
      if (Singleton<ExternalActivity>.HasInstance)
      {
        Singleton<ExternalActivity>.Instance.SpotlightCallAccepted(userInfo);
      }
    }

    [AOT.MonoPInvokeCallback(typeof(OnActivityApplicationHandler))]
    private static void
    OnUserActivityHandler(string userInfo)
    {
      if (Singleton<ExternalActivity>.HasInstance)
      {
        Singleton<ExternalActivity>.Instance.UserActivityCallAccepted(userInfo);
      }
    }

    /// <summary>
    /// Signature shared by all three native callbacks: one string carrying the activity's user
    /// info.
    /// </summary>
    private delegate void OnActivityApplicationHandler(string userInfo);

    public void
    Subscribe(ExternalActivity.Type type,
              Action<string>        action)
    {
      // Checking the event for null before adding shows whether this is the first subscriber, and
      // only then is the native callback registered. Subscribing twice (first: null, so register;
      // second: non-null, so skip) registers it once.
      var handlerInstalled = false;
      switch (type)
      {
        case ExternalActivity.Type.Shortcut:
            handlerInstalled = OnShortcut != null;
            OnShortcut += action;
            if (! handlerInstalled)
              __RegisterShortcutCallback(OnShortcutHandler);
          break;
        case ExternalActivity.Type.Spotlight:
            handlerInstalled = OnSpotlight != null;
            OnSpotlight += action;
            if (! handlerInstalled)
              __RegisterSpotlightCallback(OnSpotlightHandler);
          break;
        case ExternalActivity.Type.UserActivity:
            handlerInstalled = OnUserActivity != null;
            OnUserActivity += action;
            if (! handlerInstalled)
              __RegisterUserActivityCallback(OnUserActivityHandler);
          break;
      }
    }

    public void
    Unsubscribe(ExternalActivity.Type type,
                Action<string>        action)
    {
      bool handlerInstalled = false;
      switch (type)
      {
        // Removal happens before the null check, so the native callback is unregistered when the
        // last subscriber goes; an unsubscribe on an already empty event also reaches the
        // unregister call.
        case ExternalActivity.Type.Shortcut:
            OnShortcut -= action;
            handlerInstalled = OnShortcut != null;
            if (! handlerInstalled)
              __UnregisterShortcutCallback();
          break;
        case ExternalActivity.Type.Spotlight:
            OnSpotlight -= action;
            handlerInstalled = OnSpotlight != null;
            if (! handlerInstalled)
              __UnregisterSpotlightCallback();
          break;
        case ExternalActivity.Type.UserActivity:
            OnUserActivity -= action;
            handlerInstalled = OnUserActivity != null;
            if (! handlerInstalled)
              __UnregisterUserActivityCallback();
          break;
      }
    }

    private event Action<string> OnShortcut;
    private event Action<string> OnSpotlight;
    private event Action<string> OnUserActivity;

    private void Start()
    {
    }

    public override void
    OnDestroy()
    {
      // Drops all three native registrations, whatever the subscriber counts, before the base
      // singleton teardown.
      if (Singleton<ExternalActivity>.HasInstance)
      {
        __UnregisterShortcutCallback();
        __UnregisterSpotlightCallback();
        __UnregisterUserActivityCallback();
      }
      base.OnDestroy();
    }

    private void
    ShortcutCallAccepted(string userInfo)
    {
      NativeLog.Log("ExternalActivity.ShortcutCallAccepted: " + userInfo);
      try
      {
        // Expects a JSON object; any other JSON value becomes null through the cast and is logged
        // instead of raised.
        var dictionary = Json.Deserialize(userInfo) as Dictionary<string, object>;
        if (dictionary == null)
        {
          Debug.LogError("ExternalActivity.ShortcutCallAccepted: can't parse userInfo");
          return;
        }
        // A missing "type" key makes the indexer throw KeyNotFoundException, which the catch below
        // logs, and a non-string value becomes null and is rejected here. For {"type":"search"},
        // subscribers receive just "search".
        var type = dictionary["type"] as string;
        if (string.IsNullOrEmpty(type))
        {
          Debug.LogError("ExternalActivity.ShortcutCallAccepted: can't parse type");
          return;
        }

        OnShortcut.Raise(type);
      }
      catch (Exception ex)
      {
        Debug.LogError("ExternalActivity.ShortcutCallAccepted: exeption: " + ex.Message);
      }
    }

    private void
    SpotlightCallAccepted(string userInfo)
    {
      // Spotlight and user-activity payloads reach subscribers unparsed.
      OnSpotlight.Raise(userInfo);
    }

    private void
    UserActivityCallAccepted(string userInfo)
    {
      OnUserActivity.Raise(userInfo);
    }


    private static void
    __RegisterShortcutCallback(OnActivityApplicationHandler handler)
    {
      
    }

    private static void
    __RegisterSpotlightCallback(OnActivityApplicationHandler handler)
    {
      
    }

    private static void
    __RegisterUserActivityCallback(OnActivityApplicationHandler handler)
    {
      
    }

    private static void
    __UnregisterShortcutCallback()
    {
      
    }

    private static void
    __UnregisterSpotlightCallback()
    {
      
    }

    private static void
    __UnregisterUserActivityCallback()
    {
      
    }
  }
}
