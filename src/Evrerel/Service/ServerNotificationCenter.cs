/*
 * Keeps a list of server-sent alerts, decides when one may be shown at a named point in the app,
 * and remembers which alert ids were already shown. The constructor loads the seen ids and the
 * cached alert list from the temporary cache folder, then asks the server which ids are current.
 * Ids that are neither held nor seen are downloaded one at a time, parsed by ParseNotification,
 * added to the list and written back by SaveNotifications. TryShowAlert counts calls per named
 * action and hands the first alert whose count has reached its threshold to the caller's handler.
 * It then marks that id as seen, and on the handler's button callback opens a URL or store page
 * and drops the alert. The seen-id list and the alert list are shared by all these paths and are
 * saved to disk as alerts are added, counted or removed.
 */
using MiniJSON;
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using Evrerel.Metrics;
using Evrerel.Network;
using Evrerel.Service.Apps;

/// <summary>
/// Центр отвечает за показ нотификций от сервера. Иногда нужно показать заметку, например "скачай наш новый проект"
/// </summary>
namespace Evrerel.Service
{
public sealed class ServerNotificationCenter
{
    /// <summary>
    /// One trigger point for an alert: name is matched against the identifier given to
    /// TryShowAlert, attemptCount is how many matching calls are needed before showing, and
    /// currentAttemptCount counts the calls so far.
    /// </summary>
    private sealed class ClientAction
    {
        public string name;
        public int currentAttemptCount;
        public int attemptCount;

        public override string ToString()
        {
            // The labels launchCount and currentLaunchCount match the keys SaveNotifications
            // writes, not the field names.
            return string.Format("name: {0}\nlaunchCount: {1}\ncurrentLaunchCount: {2}", name, attemptCount, currentAttemptCount);
        }
    }

    /// <summary>
    /// One alert parsed from server or cache JSON; appTitle is set only when AppIds finds an app in
    /// the ok action, and any instance ParseNotification returns holds at least one action.
    /// </summary>
    private sealed class Notification
    {
        public string identifier;
        public string okTitle;
        public string okAction;
        public string cancelTitle;
        public string appTitle;
        public string title;
        public string text;

        public List<ClientAction> actions;

        public override string ToString()
        {
            var actionsStr = "[";
            if (actions != null)
            {
                foreach (var action in actions)
                {
                    actionsStr += action + " ";
                }
            }
            actionsStr += "]";
            return string.Format("identifier:{0}\ntitle:{1}\ntext:{2}\nactions:{3}", identifier, title, text, actionsStr);
        }
    }

    // {sync}
    /// Callback(ButtonOk)
    public delegate void NotificationAction(string identifier, string title, string text, string okTitle,
                                            string cancelTitle, Action<string> who);

    /// <summary>
    /// Both files sit in Application.temporaryCachePath, as do the downloaded index and the
    /// per-alert "action-" files.
    /// </summary>
    private const string alreadySeenNotificationsFileName = "notifications_already_seen.json";
    private const string notificationsFileName = "notifications.json";

    private string applicationIdentifier;
    private string serverURL;

    /// <summary>
    /// Ids of alerts already handed to a handler; ParseNotification returns null for any id listed
    /// here, so a shown alert is not loaded again from cache or server.
    /// </summary>
    private List<string> alreadySeenNotifications = new List<string>();
    private List<Notification> notifications = new List<Notification>();

    /// <summary>
    /// Set only inside the handler's button callback; once true, TryShowAlert returns false for the
    /// rest of this instance's life.
    /// </summary>
    private bool alreadyShow;

    public ServerNotificationCenter(string applicationIdentifier, string serverURL)
    {
        this.applicationIdentifier = applicationIdentifier;
        this.serverURL = serverURL;

        // Seen ids load first because ParseNotification, called while loading the cached list,
        // filters against them.
        LoadAlreadySeenNotifications();
        LoadNotifications();
        RequestNotifications();
    }

    private void LoadAlreadySeenNotifications()
    {
        try
        {
            var filepath = Path.Combine(Application.temporaryCachePath, alreadySeenNotificationsFileName);

            // A null result leaves the list empty; the file is a plain JSON array of id strings,
            // as written by SaveAlreadySeenNotifications.
            var jsonStr = Utils.LoadTextFromStreamingAssets(filepath);
            if (jsonStr == null)
            {
                Debug.Log("ServerNotificationCenter: can't load already seen notifications");
                return;
            }

            var json = Json.Deserialize(jsonStr) as List<object>;
            if (json == null)
            {
                Debug.Log("ServerNotificationCenter: can't parse already seen notifications");
                return;
            }

            alreadySeenNotifications = new List<string>();
            foreach (var idObj in json)
            {
                // A non-string entry makes the cast throw; the catch logs it, and the ids added
                // before it stay in the new list.
                alreadySeenNotifications.Add((string)idObj);
            }
        }
        catch (Exception e)
        {
            Debug.LogError("ServerNotificationCenter: can't parse already seen notifications: " + e.Message);
        }
    }

    private void SaveAlreadySeenNotifications()
    {
        var json = Json.Serialize(alreadySeenNotifications);
        if (json == null)
        {
            Debug.Log("ServerNotificationCenter: can't pack already seen notifications");
            return;
        }

        var filepath = Path.Combine(Application.temporaryCachePath, alreadySeenNotificationsFileName);
        Utils.WriteAllTextSafe(filepath, json);
    }

    private void UpdateAlreadySeenNotifications(string identifier)
    {
        // Duplicates are not checked, and the whole list is rewritten on each call.
        alreadySeenNotifications.Add(identifier);
        SaveAlreadySeenNotifications();
    }

    private void LoadNotifications()
    {
        var filepath = Path.Combine(Application.temporaryCachePath, notificationsFileName);

        var jsonStr = Utils.ReadAllTextSafe(filepath);
        if (string.IsNullOrEmpty(jsonStr))
        {
            Debug.Log("ServerNotificationCenter: can't load notifications");
            return;
        }

        var json = Json.Deserialize(jsonStr) as Dictionary<string, object>;
        if (json == null)
        {
            Debug.Log("ServerNotificationCenter: can't parse notifications json\n" + jsonStr);
        }

        try
        {
            // Expects {"notifications": [...]} as written by SaveNotifications; if this indexing
            // throws (json null or key absent) the catch logs and the list stays as it was, while
            // a throw from a later entry keeps the entries parsed before it.
            var notificationJsonArray = (System.Collections.IList)json["notifications"];

            notifications = new List<Notification>();
            foreach (var notificationObj in notificationJsonArray)
            {
                var notificationJson = notificationObj as Dictionary<string, object>;
                // Entries that ParseNotification rejects (already seen, no actions, null button
                // title, app already installed) come back null and are skipped.
                var notification = ParseNotification(notificationJson);

                if (notification != null)
                {
                    notifications.Add(notification);
                    Debug.Log("ServerNotificationCenter:LoadNotifications\n" + notification);
                }
            }
        }
        catch (Exception e)
        {
            Debug.Log("ServerNotificationCenter: can't parse notification " + e + "\n" + jsonStr);
        }
    }

    private void LoadNotification(string identifier)
    {
        // Same path that DownloadNotification stores the server response at, so this reads the
        // file just downloaded.
        var filepath = Path.Combine(Application.temporaryCachePath, "action-" + identifier);
        if (!IsInsideFolder(Application.temporaryCachePath, filepath))
        {
            Debug.Log("ServerNotificationCenter: wrong notification identifier " + identifier);
            return;
        }

        var jsonStr = Utils.ReadAllTextSafe(filepath);
        if (string.IsNullOrEmpty(jsonStr))
        {
            Debug.Log("ServerNotificationCenter: can't load notifications");
            return;
        }

        var json = Json.Deserialize(jsonStr) as Dictionary<string, object>;
        if (json == null)
        {
            Debug.Log("ServerNotificationCenter: can't parse notifications json\n" + jsonStr);
        }

        try
        {
            var notification = ParseNotification(json);
            if (notification != null)
            {
                notifications.Add(notification);
                // Saving right away puts the new alert into notifications.json, so
                // LoadNotifications finds it in the list on the next start.
                SaveNotifications();
            }
        }
        catch (Exception e)
        {
            Debug.Log("ServerNotificationCenter: can't parse notification " + e + "\n" + jsonStr);
        }
    }

    /// <summary>
    /// Keys _id, ok_button, cancel_button, title and text are read with the indexer, so a missing
    /// one throws and the caller's catch logs it; a present but null value is handled by the checks
    /// below.
    /// </summary>
    private Notification ParseNotification(Dictionary<string, object> djson)
    {
        var identifier = (string)djson["_id"];

        // Если идентификатор уже просмотрен, то не надо показывать
        if (alreadySeenNotifications.Contains(identifier))
        {
            return null;
        }

        var notification = new Notification
        {
            identifier = identifier,
        };

        // Если появляется раньше, то по идее все остальное не важно
        if (djson.ContainsKey("appear_after"))
        {
            // Server format: each entry is a string "name_N" meaning show after N matching calls,
            // e.g. "launch_3" gives name "launch" with attemptCount 3.
            var data = (System.Collections.IList)djson["appear_after"];

            notification.actions = new List<ClientAction>();
            foreach (var jsonVal in (System.Collections.IEnumerable)data)
            {
                string actionName = (string)jsonVal;
                // If the text after the last underscore is not a number, Convert throws, the empty
                // catch swallows it, and the whole string stays the name with attemptCount 0, e.g.
                // "main_menu" stays "main_menu" and shows on its first call.
                int lastUnderscore = actionName.LastIndexOf("_");
                int attemptCount = 0;
                if (lastUnderscore != -1)
                {
                    var attemptStr = actionName.Substring(lastUnderscore + 1);
                    try
                    {
                        attemptCount = Convert.ToInt32(attemptStr);
                        actionName = actionName.Substring(0, lastUnderscore);
                    }
                    catch
                    {
                    }
                }

                var action = new ClientAction
                {
                    name = actionName,
                    attemptCount = attemptCount,
                };
                notification.actions.Add(action);
            }

            // А так не выделили actions, нам они тоже нужны
            if (notification.actions.Count == 0)
            {
                return null;
            }
        }
        else
        {
            // Cache format written by SaveNotifications, which also carries currentLaunchCount so
            // counting progress survives a restart.
            var actionsArray = (System.Collections.IList)djson["actions"];
            notification.actions = new List<ClientAction>();
            foreach (var val in (System.Collections.IEnumerable)actionsArray)
            {
                var actionDjson = val as Dictionary<string, object>;
                if (actionDjson == null)
                    continue;

                var name = (string)actionDjson["name"];
                var launchCount = 0;
                var currentLaunchCount = 0;
                // If launchCount is missing or not numeric both counts stay 0; if only
                // currentLaunchCount fails, launchCount is kept.
                try
                {
                launchCount = Convert.ToInt32(actionDjson["launchCount"]);
                currentLaunchCount = Convert.ToInt32(actionDjson["currentLaunchCount"]);
                }
                catch
                {
                }

                var action = new ClientAction
                {
                    name = name,
                    attemptCount = launchCount,
                    currentAttemptCount = currentLaunchCount,
                };
                notification.actions.Add(action);
            }

            // А так не выделили actions, нам они тоже нужны
            if (notification.actions.Count == 0)
            {
                return null;
            }
        }

        var okButton = djson["ok_button"] as Dictionary<string, object>;
        notification.okTitle = (string)okButton["title"];
        notification.okAction = (string)okButton["action"];
        // Если нет заголовка кнопки, то плохо
        if (notification.okTitle == null)
        {
            return null;
        }

        var cancelButton = djson["cancel_button"] as Dictionary<string, object>;
        notification.cancelTitle = (string)cancelButton["title"];
        // Нет отменяюшей кнопки -- плохо
        if (notification.cancelTitle == null)
        {
            return null;
        }

        notification.title = (string)djson["title"];
        if (notification.title == null)
            notification.title = string.Empty;
        notification.text = (string)djson["text"];
        if (notification.text == null)
            notification.text = string.Empty;

        {
        var realAction = string.Empty;
        var hasApp = false;
        // AnalyzeURL gives the app found in the ok action, flags it in hasApp and puts the action
        // to use in realAction; an alert for an app already installed is dropped, otherwise the
        // app name goes to appTitle for the store lookup in TryShowAlert.
        var app = AppIds.Instance.AnalyzeURL(notification.okAction, out realAction, out hasApp);

        if (app != null && hasApp)
        {
            if (app.IsInstalled)
            {
                return null;
            }
            notification.appTitle = app.Name;
        }

        // For every kept alert okAction becomes realAction, whether or not an app was found.
        notification.okAction = realAction;
        }

        return notification;
    }

    private void SaveNotifications()
    {
        // Writes the shape read by the actions branch of ParseNotification; appTitle is not
        // written.
        var notificationJsonArray = new List<Dictionary<string, object>>();

        foreach (var notification in notifications)
        {
            var actionDataArray = new List<Dictionary<string, object>>();
            foreach (var action in notification.actions)
            {
                actionDataArray.Add(new Dictionary<string, object>
                        {
                            {"name", action.name},
                            {"launchCount", action.attemptCount},
                            {"currentLaunchCount", action.currentAttemptCount}
                        });
            }

            var notificationData = new Dictionary<string, object>
                {
                    {"_id", notification.identifier},
                    {"title", notification.title},
                    {"text", notification.text},
                    {"actions", actionDataArray},
                    {"ok_button", new Dictionary<string, object> {
                        {"title", notification.okTitle},
                        {"action", notification.okAction}
                    }},
                    {"cancel_button", new Dictionary<string, object> {
                        {"title", notification.cancelTitle}
                    }}
                };
            notificationJsonArray.Add(notificationData);
        }

        var json = Json.Serialize(new Dictionary<string, object> {
            {"notifications", notificationJsonArray},
        });

        if (json == null)
        {
            Debug.Log("ServerNotificationCenter: can't pack notifications");
            return;
        }

        var filepath = Path.Combine(Application.temporaryCachePath, notificationsFileName);

        Utils.WriteAllTextSafe(filepath, json);
    }

    private void RequestNotifications()
    {
        // The index is stored in the cache under the same name as its URL path.
        var rel = "active-message-" + applicationIdentifier;
        var url = new Uri(serverURL + "/" + rel);
        var path = Path.Combine(Application.temporaryCachePath, rel);

        DownloadFile.LoadWithEtag(url, path, (status) =>
        {
            // NotModified also reads the file at path, so the current ids are rechecked each time
            // this runs, even when the index is unchanged.
            if (status == DownloadFile.DownloadStatus.OK || (status == DownloadFile.DownloadStatus.NotModified))
            {
                var jsonStr = Utils.ReadAllTextSafe(path);
                if (jsonStr == null)
                {
                    Debug.Log("ServerNotificationCenter: can't load active notification identifier");
                    return;
                }

                var json = Json.Deserialize(jsonStr) as Dictionary<string, object>;
                if (json == null)
                {
                    Debug.Log("ServerNotificationCenter: can't parse active notification identifier\n" + jsonStr);
                    return;
                }

                object currentArrayObj;
                var gotCurrentIds = json.TryGetValue("current_ids", out currentArrayObj);
                if (gotCurrentIds)
                {
                    var currentArray = currentArrayObj as System.Collections.IList;
                    foreach (var sidObj in currentArray)
                    {
                        var sid = (string)sidObj;
                        // Если нотификация не обработана, которую нажал пользователь, то надо ее обработать, она хранится локально в виде json
                        if (!string.IsNullOrEmpty(sid))
                        {
                            // An id is fetched only if it is neither in the loaded list nor
                            // already seen, so a cached or shown alert is not downloaded again.
                            var alreadyMathed = notifications.Find(x => x.identifier == sid);
                            if (alreadyMathed == null)
                            {
                                if (!alreadySeenNotifications.Contains(sid))
                                {
                                    DownloadNotification(sid);
                                }
                            }
                        }
                    }
                }

                // Не нашли актуальных сообщений
                if (!gotCurrentIds)
                {
                    Debug.Log("ServerNotificationCenter: wrong active notification identifier\n" + jsonStr);
                    return;
                }
            }
            else
            {
                Debug.Log("ServerNotificationCenter: can't load active notification identifier from server "
                        + status + "\n" + url + "\n" + path);
            }
        });
    }

    private void DownloadNotification(string notificationIdentifier)
    {
        // The id becomes part of a file name, so IsInsideFolder rejects ids that would resolve
        // outside the cache folder.
        var path = Path.Combine(Application.temporaryCachePath, "action-" + notificationIdentifier);
        if (!IsInsideFolder(Application.temporaryCachePath, path))
        {
            Debug.Log("ServerNotificationCenter: wrong notification identifier " + notificationIdentifier);
            return;
        }
        var url = new Uri(serverURL + "/" + notificationIdentifier);

        DownloadFile.LoadWithEtag(url, path, (status) =>
        {
            // Only OK leads to LoadNotification; NotModified adds nothing, so a file left from an
            // earlier run is not parsed again here.
            if (status == DownloadFile.DownloadStatus.OK)
            {
                LoadNotification(notificationIdentifier);
            }
            else if (status == DownloadFile.DownloadStatus.NotModified)
            {
                return;
            }
            else
            {
                Debug.Log("ServerNotificationCenter: can't load notification from server "
                        + status + "\n" + url + "\n" + path);
            }
        });
    }

    /// <summary>
    /// Resolves both paths and checks that the full path starts with the base plus a trailing
    /// separator; e.g. an id "a/../../x" resolves beside the cache folder and fails, and the
    /// separator keeps a base of /tmp/cache from accepting /tmp/cache2/file.
    /// </summary>
    private static bool IsInsideFolder(string baseFolder, string path)
    {
        var baseFull = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder)
            .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
        var full = Path.GetFullPath(path);
        return full.StartsWith(baseFull, StringComparison.Ordinal);
    }

    /// <summary>
    /// Counts one call for every alert that has an action named identifier, picks the first alert
    /// in list order whose count has reached attemptCount, and returns false if none did. E.g.
    /// attemptCount 3 shows on the third call: current goes 1, 2, 3 and 3 &lt;= 3.
    /// </summary>
    public bool TryShowAlert(string identifier, NotificationAction handler)
    {
        if (alreadyShow)
            return false;

        if (notifications == null)
            return false;

        Notification notificationToShow = null;

        for (int i = 0; i < notifications.Count; i++)
        {
            var notification = notifications[i];

            var action = notification.actions.Find(x => x.name == identifier);
            if (action == null)
            {
                continue;
            }

            action.currentAttemptCount++;
            // Saved after each increment so the count persists across restarts through the actions
            // branch of ParseNotification.
            SaveNotifications();

            if (action.attemptCount <= action.currentAttemptCount)
            {
                if (notificationToShow == null)
                {
                    notificationToShow = notification;
                }
            }
        }

        if (notificationToShow == null)
        {
            return false;
        }

        // Title and text are localized here, while the button titles are passed as stored.
        handler(identifier, Localization.Localize(notificationToShow.title), Localization.Localize(notificationToShow.text),
                notificationToShow.okTitle, notificationToShow.cancelTitle, (who) =>
        {
            // Only "ButtonOk" opens anything; any other value just closes the alert.
            if (who == "ButtonOk")
            {
                Analytics.LogEvent("ServerNotification", "OpenURL", notificationToShow.okAction, false);

                var bundle = string.Empty;
                if (!string.IsNullOrEmpty(notificationToShow.appTitle))
                {
                    // With an app title, the store page for its bundle id is opened; if no bundle
                    // is found, okAction is opened as a URL instead.
                    bundle = AppIds.Instance.AppByName(notificationToShow.appTitle)?.BundleIdentifier;
                }

                if (string.IsNullOrEmpty(bundle))
                {
                    Application.OpenURL(notificationToShow.okAction);
                }
                else
                {
                    Market.OpenMarket(bundle, true,
                                      AppIdentifier.ApplicationIdentifier, "sn-" + notificationToShow.identifier, false);
                }
            }

            // Whatever button was pressed, the alert leaves the list and no further alert shows
            // from this instance.
            alreadyShow = true;
            notifications.Remove(notificationToShow);
            SaveNotifications();
        });

        // Runs as soon as handler returns, before any button press, so the id counts as seen even
        // if the callback is never called.
        UpdateAlreadySeenNotifications(notificationToShow.identifier);

        return true;
    }
}
}
