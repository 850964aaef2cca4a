/*
 * Collects URLs the app was opened with, from a native open-URL callback, Firebase dynamic links
 * and the Android launch intent, and hands them to OpenedByURL subscribers. Every source funnels
 * into OnOpenedByURL, which queues an action on the Dispatcher that stores the URL and tries to
 * deliver it. A URL that arrives before anyone subscribes stays pending, and Update retries
 * delivery every frame until a subscriber exists.
 */
using System;
using System.Collections;
using UnityEngine;
using Evrerel.Service.Apps;

namespace Evrerel
{
  public class OpenURLManager : Singleton<OpenURLManager>
  {
    [AOT.MonoPInvokeCallback(typeof(OnOpenURL))]
    private static void
    OnOpenedByURL(string url,
                  string sourceApplication = null)
    {
      Debug.Log("OnOpenedByURL: " + url + " app: " + sourceApplication);
      if (string.IsNullOrEmpty(url) == true)
        return;
      // Only the latest undelivered URL is kept, so a second URL arriving before delivery
      // overwrites the first.
      Dispatcher.Add(() =>
        {
          Instance.lastURL = url;
          Instance.StartCoroutine(Instance.CheckLastURLCoroutine());
        });
    }

    private void OnDynamicLink(object sender, EventArgs args)
    {
      var e = args as Firebase.DynamicLinks.ReceivedDynamicLinkEventArgs;
      Debug.LogFormat("Received dynamic link {0}", e.ReceivedDynamicLink.Url.OriginalString);
      // Dynamic links carry no source application, so the default null is used.
      OnOpenedByURL(e.ReceivedDynamicLink.Url.OriginalString);
    }

    private string             lastURL;

    private OpenURLManager()
    {
    }

    private delegate void OnOpenURL(string url, string sourceApplication);

    private void
    Awake()
    {
      Debug.Log("OpenURLManager.Awake");
      // The Dispatcher must exist before the first URL arrives, and that can happen inside the
      // registration call below, which reads the intent at once.
      Dispatcher.Instance.Ensure();
      __RegisterOpenURLCallback(OnOpenedByURL);
      Firebase.DynamicLinks.DynamicLinks.DynamicLinkReceived += OnDynamicLink;
    }

    public event Action<string> OpenedByURL;

    public bool
    CanOpenURL(string scheme)
    {
      return __CanOpenURL(scheme);
    }

    public bool
    CanOpenSettings()
    {
      return __CanOpenSettings();
    }

    public void
    OpenSettings()
    {
      __OpenSettings();
    }


    private void
    Update()
    {
      CheckLastURL();
    }

    private void
    CheckLastURL()
    {
      // lastURL is cleared only after a delivery, so an undelivered URL stays for the next Update
      // or coroutine check.
      if (string.IsNullOrEmpty(lastURL) == false)
      {
        Debug.Log("CheckLastURL: " + lastURL);
        if (OpenedByURL != null)
        {

          Debug.Log("CheckLastURL.sended: " + lastURL);
          OpenedByURL(lastURL);
          lastURL = null;
        }
      }
    }

    private IEnumerator
    CheckLastURLCoroutine()
    {
      CheckLastURL();
      yield return null;
    }

    private void
    OnApplicationPause(bool pause)
    {
      // On resume (pause == false), the activity's intent is read again.
      if (pause == false)
        __CheckURL();
    }

    private static void
    __RegisterOpenURLCallback(OnOpenURL onOpenURL)
    {
      __CheckURL();
    }

    private static void
    __CheckURL()
    {
      try
      {
        // Reads the current activity's intent data through JNI; outside Android, or on any JNI
        // failure, the exception is logged and nothing is reported.
        using (var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        {
            using (var activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
            {
                using (var intent = activity.Call<AndroidJavaObject>("getIntent"))
                {
                    string appLinkData = intent.Call<string>("getDataString");
                    if (!string.IsNullOrEmpty(appLinkData))
                    {
                        OnOpenedByURL(appLinkData);
                        // Clearing the intent data keeps the same link from being reported again
                        // by a later resume check.
                        intent.Call<AndroidJavaObject>("setData", null);
                    }
                }
            }
        }
      }
      catch (Exception ex)
      {
        Debug.Log("OpenURLScript.__CheckURL: " + ex.Message);
      }
    }

    private static bool
    __CanOpenURL(string scheme)
    {
      try
      {
        var hasProtocol = scheme.IndexOf("://");
        if (hasProtocol < 0)
          return false;

        var urlScheme = scheme.Substring(0, hasProtocol);
        var App = AppIds.Instance.AppByURLScheme(urlScheme);
        return (App != null) && App.IsInstalled;
      }
      catch (Exception ex)
      {
        Debug.LogError("OpenURLScript.__CanOpenURL: " + ex.Message);
      }
      return false;
    }

    private static bool
    __CanOpenSettings()
    {    
      return false;
    }

    private static void
    __OpenSettings()
    {

    }
  }
}
