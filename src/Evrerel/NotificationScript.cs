/*
 * Tracks whether the app is registered for push notifications and passes opened remote and local
 * notifications to subscribers as NotificationEventArgs. RegisterForNotifications runs once per
 * instance. It wires UTNotifications clicks to OnLocalPushAccepted and OneSignal opens to
 * OnRemotePushAccepted, and both raise events on the singleton instance. Local notifications are
 * scheduled through UTNotifications and mirrored in an id-keyed dictionary. That dictionary is
 * loaded lazily from a JSON file in persistent data and rewritten after a schedule or cancel adds
 * or removes entries, dropping entries whose fire date has passed. Local ids come from a counter
 * kept in PlayerPrefs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Evrerel
{
	public partial class NotificationScript : Singleton<NotificationScript>
	{
		#region Internal

		/// <summary>
		/// Guards RegisterForNotifications so handlers are attached and the libraries initialised
		/// only once per instance.
		/// </summary>
		private bool isRegisterFunctionCalled;
		private bool waitForResponse;
		/// <summary>
		/// Cached registration state. It stays null until the first read, which lets
		/// UpdateRegisterNotifications treat its first check as a change.
		/// </summary>
		private bool? isRegisteredNotifications;
		private bool? isAskedForRegistration;
		/// <summary>
		/// Last local id handed out. It is static, so it outlives a single instance, and it is
		/// loaded from PlayerPrefs by the first InitLocalNotificationsData; it is null before that.
		/// </summary>
		private static int? _localNotificationId;
		/// <summary>
		/// Store of scheduled local notifications keyed by Id. Null means not yet loaded, and
		/// InitLocalNotificationsData and LoadLocalNotifications use that as their loaded flag.
		/// </summary>
		private Dictionary<int, LocalNotification> _idToLocalNotification;
		/// <summary>
		/// List view of the dictionary, rebuilt by ScheduledLocalNotifications only while
		/// _localNotificationsListNeedsUpdate is set by a dictionary change.
		/// </summary>
		private List<LocalNotification> _localNotifications;
		private bool _localNotificationsListNeedsUpdate = true;

		private static readonly string LocalNotificationIdKey = "NotificationScript.LocalNotificationId";

		/// <summary>
		/// Raised when IsAskedForRegistration is set or when UpdateRegisterNotifications sees the
		/// registration state change.
		/// </summary>
		public event Action OnRegisterNotificationStateChanded;
		public event EventHandler<NotificationEventArgs> OnRemoteNotificationReceived;
		public event EventHandler<NotificationEventArgs> OnLocalNotificationReceived;

		protected NotificationScript()
		{
		}

		private void Awake()
		{
			// Resumes registration at startup when the app already counts as registered; otherwise
			// registration waits for an explicit call.
			if (IsRegisteredNotifications)
			{
				RegisterForNotifications();
			}
		}

		public void RegisterForNotifications()
		{
			if (isRegisterFunctionCalled)
			{
				return;
			}

			isRegisterFunctionCalled = true;

			__RegisterLocalNotificationCallback(OnLocalPushAccepted);

			UTNotifications.Manager.Instance.OnNotificationClicked += UTNotificationsManager_OnNotificationClicked;

			// Initialize library
			UTNotifications.Manager.Instance.Initialize();

			// Loads stored local notifications and the id counter before any schedule or cancel
			// call needs them.
			InitLocalNotificationsData();

			OneSignal.StartInit(OneSignalIdentifier.AppID).HandleNotificationOpened(HandleNotificationOpened).EndInit();

			// Shows OneSignal notifications that arrive while the app is in focus as system
			// notifications.
			OneSignal.inFocusDisplayType = OneSignal.OSInFocusDisplayOption.Notification;
		}

		public override void OnDestroy()
		{
			// Detaches every subscriber from the state-changed event, one delegate of the
			// invocation list at a time.
			if (OnRegisterNotificationStateChanded != null)
			{
				var list1 = OnRegisterNotificationStateChanded.GetInvocationList();
				foreach (var d in list1)
				{
					OnRegisterNotificationStateChanded -= (Action)d;
				}
			}

			// The native local callback is unregistered only while a singleton instance still
			// exists.
			if (Singleton<NotificationScript>.HasInstance)
			{
				__UnregisterLocalNotificationCallback();
			}

			base.OnDestroy();
		}

		private delegate void OnActivityApplicationHandler(string userInfo);

		/// <summary>
		/// Static and marked MonoPInvokeCallback so it can be handed to native code. It reaches the
		/// instance through the singleton and raises nothing when there is no instance or no
		/// subscriber. UTNotifications clicks also arrive here as JSON.
		/// </summary>
		[AOT.MonoPInvokeCallback(typeof(OnActivityApplicationHandler))]
		private static void OnLocalPushAccepted(string userInfo)
		{
			Debug.Log("OnLocalPushAccepted");

			if (Singleton<NotificationScript>.HasInstance && Singleton<NotificationScript>.Instance.OnLocalNotificationReceived != null)
			{
				var args = new NotificationEventArgs(userInfo);
				Singleton<NotificationScript>.Instance.OnLocalNotificationReceived(Singleton<NotificationScript>.Instance, args);
			}
		}

		/// <summary>
		/// Wraps the OneSignal additional-data dictionary in NotificationEventArgs, which also
		/// serialises it to JSON, and raises OnRemoteNotificationReceived on the singleton.
		/// </summary>
		private static void OnRemotePushAccepted(System.Collections.IDictionary d)
		{
			Debug.Log("OnRemotePushAccepted");

			if (Singleton<NotificationScript>.HasInstance && Singleton<NotificationScript>.Instance.OnRemoteNotificationReceived != null)
			{
				var args = new NotificationEventArgs(d);
				Singleton<NotificationScript>.Instance.OnRemoteNotificationReceived(Singleton<NotificationScript>.Instance, args);
			}
		}

		/// <summary>
		/// Queries the platform once and caches the answer. Later changes reach the cache only
		/// through UpdateRegisterNotifications.
		/// </summary>
		public bool IsRegisteredNotifications
		{
			get
			{
				if (isRegisteredNotifications != null)
				{
					return (bool)isRegisteredNotifications;
				}
				isRegisteredNotifications = __IsRegisteredForRemoteNotifications();
				return (bool)isRegisteredNotifications;
			}
		}

		public bool IsAskedForRegistration
		{
			get
			{
				// On first read the saved flag is loaded, and an app that is already registered
				// counts as asked even if the flag was never saved.
				if (isAskedForRegistration == null)
				{
					isAskedForRegistration = PlayerPrefsEx.GetBool("IsAskedForRegistration", false);
					if (IsRegisteredNotifications)
					{
						isAskedForRegistration = true;
					}
				}
				return (bool) isAskedForRegistration;
			}

			set
			{
				// Setting saves the flag and notifies subscribers even when the value is
				// unchanged.
				isAskedForRegistration = value;
				PlayerPrefsEx.SetBool("IsAskedForRegistration", (bool) isAskedForRegistration);
				if (OnRegisterNotificationStateChanded != null)
					OnRegisterNotificationStateChanded();
			}
		}

		/// <summary>
		/// Re-queries the platform and raises the state-changed event when the cached state was
		/// unset or differs. A switch to registered also sets IsAskedForRegistration, whose setter
		/// raises the event too, so subscribers can be notified twice.
		/// </summary>
		void UpdateRegisterNotifications()
		{
			var wasRegister = isRegisteredNotifications;
			isRegisteredNotifications = __IsRegisteredForRemoteNotifications();
			if (wasRegister == null || wasRegister != isRegisteredNotifications)
			{
				if ((bool)isRegisteredNotifications)
				{
					IsAskedForRegistration = true;
				}
	
				if (OnRegisterNotificationStateChanded != null)
					OnRegisterNotificationStateChanded();
			}
		}

		private void OnApplicationPause(bool isPaused)
		{
			// On resume a polling coroutine starts. The state is also rechecked at once, on both
			// pause and resume.
			if (!isPaused)
			{
				waitForResponse = false;
				StartCoroutine(WaitForResponse());
			}
			UpdateRegisterNotifications();
		}

		/// <summary>
		/// Polls every 0.1 seconds for about two seconds, roughly 20 steps. It stops early with an
		/// update once the platform reports registration, and otherwise updates once more at the
		/// end.
		/// </summary>
		IEnumerator WaitForResponse()
		{
			float timer = 0;
			const float step = 0.1f;
			while (timer < 2)
			{
				timer += step;
				if (__IsRegisteredForRemoteNotifications())
				{
					Debug.Log("WaitForResponse.UpdateRegisterNotifications");
					UpdateRegisterNotifications();
					yield break;
				}
				yield return new WaitForSeconds(step);
			}
			UpdateRegisterNotifications();
		}

		// Gets called when the player opens the notification.
		private void HandleNotificationOpened(OSNotificationOpenedResult result)
		{
			Debug.Log("NotificationScript:HandleNotificationOpened: " + result.notification.payload.title);

			// Only the payload's additionalData is forwarded; the title is just logged.
			Dictionary<string, object> dictionary = result.notification.payload.additionalData;

			OnRemotePushAccepted(dictionary);
		}

		#endregion

		#region Native Bindings

		private static void __RegisterLocalNotificationCallback(OnActivityApplicationHandler handler)
		{
		}

		private static void __UnregisterLocalNotificationCallback()
		{
		}

		private static bool __IsRegisteredForRemoteNotifications()
		{
			// Returns true unconditionally, so IsRegisteredNotifications is true and Awake calls
			// RegisterForNotifications.
			return true;
		}

		#endregion

		#region LocalNotification

		/// <summary>
		/// Returns null when the id is absent. The dictionary must already be loaded.
		/// </summary>
		private LocalNotification GetLocalNotificationFromCollection(int id)
		{
			LocalNotification notification = null;
			_idToLocalNotification.TryGetValue(id, out notification);
			return notification;
		}

		private void SetLocalNotificationInCollection(LocalNotification notification)
		{
			// Adds the notification or replaces the one with the same Id, and marks the list view
			// stale.
			_idToLocalNotification[notification.Id] = notification;
			_localNotificationsListNeedsUpdate = true;
		}

		private void RemoveLocalNotificationFromCollection(LocalNotification notification)
		{
			_idToLocalNotification.Remove(notification.Id);
			_localNotificationsListNeedsUpdate = true;
		}

		private void InitLocalNotificationsData()
		{
			// Loads at most once per instance. The id counter is read with a default of 0 and
			// written straight back, so the key exists from the first run on.
			if (_idToLocalNotification != null)
			{
				return;
			}

			LoadLocalNotifications();
			LoadIosLocalNotifications();

			if (_localNotificationId == null)
			{
				const int DefaultId = 0;
				_localNotificationId = PlayerPrefs.GetInt(LocalNotificationIdKey, DefaultId);
				PlayerPrefs.SetInt(LocalNotificationIdKey, (int) _localNotificationId);
				PlayerPrefs.Save();
			}

			NativeLog.Log("NotificationScript.InitLocalNotificationsData: " + _idToLocalNotification.Count + " " + _localNotificationId.Value);
		}

		private int NextLocalNotificationId()
		{
			// Advances the counter, wraps it below one billion and saves it at once. For example,
			// 5 gives 6 and 999999999 wraps to 0. It requires InitLocalNotificationsData to have
			// set the counter, because .Value throws on null.
			_localNotificationId = (_localNotificationId.Value + 1) % 1000000000;
			PlayerPrefs.SetInt(LocalNotificationIdKey, (int) _localNotificationId);
			PlayerPrefs.Save();
			return (int) _localNotificationId;
		}

		private void LoadIosLocalNotifications()
		{
		}

		private string CombineLocalNotificationsPath()
		{
			return System.IO.Path.Combine(Application.persistentDataPath, "local_notifications.json");
		}

		/// <summary>
		/// Leaves an empty dictionary when the file is missing, unreadable, empty or not a JSON
		/// array. Only entries that LocalNotification.Parse accepts are added, and a later
		/// duplicate Id replaces an earlier one.
		/// </summary>
		private void LoadLocalNotifications()
		{
			if (_idToLocalNotification != null)
			{
				return;
			}

			_idToLocalNotification = new Dictionary<int, LocalNotification>();

			var filename = CombineLocalNotificationsPath();
			if (!FileExists(filename))
			{
				return;
			}

			var json = Utils.ReadAllTextSafe(filename);
			if (String.IsNullOrEmpty(json))
			{
				return;
			}

			var obj = MiniJSON.Json.Deserialize(json);
			var notifications = obj as IList;
			if (notifications == null)
			{
				return;
			}

			for (var i = 0; i < notifications.Count; i++)
			{
				var notification = LocalNotification.Parse(notifications[i]);
				if (notification != null)
				{
					SetLocalNotificationInCollection(notification);
				}
			}
		}

		/// <summary>
		/// Writes only notifications whose fire date is still after the current UTC time and
		/// removes the rest from memory. Expired entries are collected first because the dictionary
		/// cannot be changed while it is enumerated.
		/// </summary>
		private void SaveLocalNotifications()
		{
			var utcNow = DateTime.UtcNow;

			var expiredLocalNotifications = new List<LocalNotification>();
			var notificationDataList = new List<IDictionary>();
			foreach (var item in _idToLocalNotification)
			{
				var notification = item.Value;
				if (notification.FireDate > utcNow)
				{
					notificationDataList.Add(notification.ToDictionary());
				}
				else
				{
					expiredLocalNotifications.Add(notification);
				}
			}
			for (var i = 0; i < expiredLocalNotifications.Count; i++)
			{
				RemoveLocalNotificationFromCollection(expiredLocalNotifications[i]);
			}

			var json = MiniJSON.Json.Serialize(notificationDataList);
			if (String.IsNullOrEmpty(json))
			{
				return;
			}

			var filename = CombineLocalNotificationsPath();

			Utils.WriteAllTextSafe(filename, json);
		}

		public LocalNotification GetScheduledLocalNotification(int id)
		{
			InitLocalNotificationsData();
			return GetLocalNotificationFromCollection(id);
		}

		/// <summary>
		/// Returns the same list instance each time, refilled from the dictionary only after a
		/// change. Callers therefore share it, and its order is the dictionary's enumeration order.
		/// </summary>
		public List<LocalNotification> ScheduledLocalNotifications
		{
			get
			{
				InitLocalNotificationsData();

				if (_localNotificationsListNeedsUpdate)
				{
					if (_localNotifications == null)
					{
						_localNotifications = new List<LocalNotification>();
					}
					_localNotifications.Clear();
					foreach (var item in _idToLocalNotification)
					{
						_localNotifications.Add(item.Value);
					}
					_localNotificationsListNeedsUpdate = false;
				}
				return _localNotifications;
			}
		}

		public void ScheduleLocalNotifications(List<LocalNotification> notifications)
		{
			InitLocalNotificationsData();

			var wasAdded = false;

			for (var i = 0; i < notifications.Count; i++)
			{
				var notification = notifications[i];

				// A notification whose Id is already stored is skipped, so scheduling it again
				// does not duplicate it. Ids of zero or below are replaced from the counter after
				// this check.
				if (GetLocalNotificationFromCollection(notification.Id) != null)
				{
					continue;
				}

				if (notification.Id <= 0)
				{
					notification.Id = NextLocalNotificationId();
				}

				// FireDate is converted to local time for UTNotifications, while the stored copy
				// keeps its original value.
				UTNotifications.Manager.Instance.ScheduleNotification(
					notification.FireDate.ToLocalTime(), notification.Title, notification.AlertBody, notification.Id, notification.UserInfo);

				var didScheduleLocalNotification = true;

				if (didScheduleLocalNotification)
				{
					SetLocalNotificationInCollection(notification);

					wasAdded = wasAdded || didScheduleLocalNotification;
				}
			}

			// Save the changes to the filesystem.
			if (wasAdded)
			{
				// Saving also purges notifications that have already fired.
				SaveLocalNotifications();
			}
		}

		public void CancelLocalNotifications(List<LocalNotification> notifications)
		{
			InitLocalNotificationsData();

			var wasRemoved = false;

			for (var i = 0; i < notifications.Count; i++)
			{
				var notification = notifications[i];

				// Only Ids present in the store are cancelled; unknown ones are ignored.
				if (GetLocalNotificationFromCollection(notification.Id) == null)
				{
					continue;
				}

				UTNotifications.Manager.Instance.CancelNotification(notification.Id);

				var didCancelLocalNotification = true;

				if (didCancelLocalNotification)
				{
					RemoveLocalNotificationFromCollection(notification);
					wasRemoved = wasRemoved || didCancelLocalNotification;
				}
			}

			// Save the changes to the filesystem.
			if (wasRemoved)
			{
				SaveLocalNotifications();
			}
		}

		/// <summary>
		/// Returns null and logs when the ticks fall outside DateTime's range, so Parse drops such
		/// an entry instead of throwing.
		/// </summary>
		private static DateTime? UtcDateTimeFromTicks(long ticks)
		{
			DateTime? date = null;
			try
			{
				date = new DateTime(ticks, DateTimeKind.Utc);
			}
			catch (Exception e)
			{
				Debug.LogError("NotificationScript.UtcDateTimeFromTicks: error: " + ticks + " " + e.Message + " " + e.StackTrace);
			}
			return date;
		}

		private static string GetString(IDictionary dict, string key)
		{
			if (dict == null || string.IsNullOrEmpty(key))
			{
				return null;
			}
			if (!dict.Contains(key))
			{
				return null;
			}
			return dict[key] as string;
		}

		/// <summary>
		/// Yields a value only when the stored object is boxed exactly as T. For
		/// GetValue&lt;long&gt;, a boxed long 5 gives 5, but a boxed int or double gives null.
		/// </summary>
		private static T? GetValue<T>(IDictionary dict, string key) where T : struct
		{
			if (dict == null || string.IsNullOrEmpty(key) || !dict.Contains(key))
			{
				return null;
			}
			return dict[key] as T?;
		}

		/// <summary>
		/// Any exception from the existence check is logged and treated as a missing file.
		/// </summary>
		private static bool FileExists(string path)
		{
			var fileExists = false;
			try
			{
				fileExists = Utils.IsFileExists(path);
			}
			catch (Exception e)
			{
				Debug.LogError("NotificationScript.FileExists: error: " + e.Message + " " + e.StackTrace);
			}
			return fileExists;
		}

		#endregion

		#region Other Platform

		/// <summary>
		/// Copies the click's user data into a dictionary, serialises it and sends it down the
		/// native local path, so subscribers get OnLocalNotificationReceived. A null notification
		/// still raises it, with an empty JSON object.
		/// </summary>
		private void UTNotificationsManager_OnNotificationClicked(UTNotifications.ReceivedNotification notification)
		{
			Debug.Log("NotificationScript.UTNotificationsManager_OnNotificationClicked");
			var userInfo = new Dictionary<string, object>();
			if (notification != null && notification.userData != null)
			{
				foreach (var item in notification.userData)
				{
					Debug.Log("NotificationScript.UTNotificationsManager_OnNotificationClicked: Data: " + item.Key + " : " + item.Value);
					userInfo[item.Key] = item.Value;
				}
			}
			var json = MiniJSON.Json.Serialize(userInfo);
			OnLocalPushAccepted(json);
		}

		#endregion

		#region Local Notification

		/// <summary>
		/// Immutable apart from Id, which scheduling assigns when it is zero or negative.
		/// </summary>
		public class LocalNotification
		{
			public LocalNotification(
				int id,
				DateTime fireDate,
				string alertBody,
				string title,
				Dictionary<string, string> userInfo)
			{
				// A null userInfo becomes an empty dictionary, so UserInfo is never null after
				// construction.
				if (userInfo == null)
				{
					userInfo = new Dictionary<string, string>();
				}
				Id = id;
				FireDate = fireDate;
				AlertBody = alertBody;
				Title = title;
				UserInfo = userInfo;
			}

			public LocalNotification(
				DateTime fireDate,
				string alertBody,
				string title,
				Dictionary<string, string> userInfo)
				: this(0, fireDate, alertBody, title, userInfo)
			{
			}

			public int Id { get; set; }

			public DateTime FireDate { get; private set; }

			public string AlertBody { get; private set; }

			public string Title { get; private set; }
			
			public Dictionary<string, string> UserInfo { get; private set; }

			/// <summary>
			/// Produces the shape Parse reads back: id as a long, the fire date as raw ticks, empty
			/// strings for null texts and user info as a nested JSON string. Ticks keep no
			/// DateTimeKind, and Parse restores them as UTC.
			/// </summary>
			public Dictionary<string, object> ToDictionary()
			{
				var dictionary = new Dictionary<string, object>
				{
					{"id", (long) Id},
					{"fireDateTicks", FireDate.Ticks},
					{"alertBody", AlertBody ?? string.Empty},
					{"title", Title ?? string.Empty}
				};
				if (UserInfo != null)
				{
					dictionary["userInfoJson"] = MiniJSON.Json.Serialize(UserInfo);
				}
				return dictionary;
			}

			/// <summary>
			/// Returns null unless id and fireDateTicks are present as longs and alertBody is
			/// non-empty, so a notification with an empty body is lost on reload. A missing or
			/// unparseable userInfoJson leaves userInfo null, which the constructor turns into an
			/// empty dictionary.
			/// </summary>
			public static LocalNotification Parse(object obj)
			{
				var dict = obj as Dictionary<string, object>;
				if (dict == null)
				{
					return null;
				}

				var idValue = GetValue<long>(dict, "id");
				var fireDateTicksValue = GetValue<long>(dict, "fireDateTicks");
				var alertBodyValue = GetString(dict, "alertBody");

				if (idValue == null || fireDateTicksValue == null || string.IsNullOrEmpty(alertBodyValue))
				{
					return null;
				}

				var fireDate = NotificationScript.UtcDateTimeFromTicks((long)fireDateTicksValue);
				if (fireDate == null)
				{
					return null;
				}

				var title = GetString(dict, "title");

				var userInfoString = GetString(dict, "userInfoJson");
				var deserialized = MiniJSON.Json.Deserialize(userInfoString) as Dictionary<string, object>;
				Dictionary<string, string> userInfo = null;
				if (deserialized != null)
				{
					userInfo = new Dictionary<string, string>();
					foreach (var item in deserialized)
					{
						userInfo[item.Key] = item.Value.ToString();
					}
				}

				return new LocalNotification(
					(int)((long)idValue),
					(DateTime)fireDate,
					alertBodyValue,
					title,
					userInfo);
			}
		}

		#endregion
	}

	/// <summary>
	/// Holds the payload in both forms. Built from JSON, it parses a dictionary, which is null when
	/// the JSON is not an object. Built from a dictionary, it serialises the JSON.
	/// </summary>
	public class NotificationEventArgs : EventArgs
	{
		public NotificationEventArgs(string json)
		{
			Json = json;
			dict = MiniJSON.Json.Deserialize(json) as Dictionary<string, object>;
		}

		public NotificationEventArgs(System.Collections.IDictionary dict)
		{
			Json = MiniJSON.Json.Serialize(dict);
			this.dict = dict;
		}

		public System.Collections.IDictionary dict { get; private set; }

		public string Json { get; private set; }
	}
}
