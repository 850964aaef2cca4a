/*
 * Coordinates the app's modal alerts and rating prompts, and wraps an Android speech recognizer.
 * AlertManager builds its OK, OK/Cancel and rate alerts in Start and keeps them in a list. That
 * list drives the open and animating checks and back-button handling, while one IsAlertOpened flag
 * refuses a new alert while one it opened is still up. Rate prompts and server notifications are
 * checked at launch and each time the panel manager closes a panel, using that panel's tag.
 * SpeechRecognition is a lazily created singleton whose native callbacks forward to instance
 * events; its Start and Stop reach the Java plugin through the current activity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using AOT;
using UnityEngine;
using UnityEngine.UI;
using Evrerel;
using Evrerel.Interface;
using Evrerel.Metrics;
using Evrerel.Service;
using Evrerel.Share;
using Object = UnityEngine.Object;

namespace Evrerel.Interface
{
    public class AlertManager : MonoBehaviour
    {
        /// <summary>
        /// Source of panel-close events; each closed panel's NotificationTag becomes the id passed
        /// to ShowServerAlert.
        /// </summary>
        [SerializeField] private PanelManager _panelManager;
        [SerializeField] private Alert _okPrefab;
        [SerializeField] private Alert _okCancelPrefab;
        [SerializeField] private Rate _ratePrefab;
        /// <summary>
        /// Every loaded alert is reparented here with worldPositionStays false, so it keeps the
        /// prefab's local layout values.
        /// </summary>
        [SerializeField] public Transform _parentTransform;
        /// <summary>
        /// Used by ShowAlert when the cancel title is null; OkCancel is used otherwise.
        /// </summary>
        public Alert Ok { get; private set; }

        public Alert OkCancel { get; private set; }

        /// <summary>
        /// ShowRate only works when this instance is actually a Rate component.
        /// </summary>
        public Alert RateView { get; private set; }

        private ServerNotificationCenter _notificationCenter;
        private RateNotificationCenter _rateCenter;


        /// <summary>
        /// Alerts scanned by IsAnyOpened, IsAnyAnimating and OnBackButtonPressed. Start replaces it
        /// with the built-in alerts, and ShowAlert(Alert, ...) appends custom ones.
        /// </summary>
        private List<Alert> _panelList = new List<Alert>();
        /// <summary>
        /// Alerts shown through ShowAlert(Alert, ...). When one closes it is removed from both
        /// lists and its GameObject is destroyed, so each is single-use.
        /// </summary>
        private List<Alert> _temporatyAlerts = new List<Alert>(); 
        protected AlertManager()
        {
        }


        /// <summary>
        /// When set and returning true, ShowServerAlert shows neither a rate prompt nor a server
        /// notification.
        /// </summary>
        [NonSerialized]
        public Func<bool> IgnoreAlert;

        /// <summary>
        /// Filter by notification identifier; when null, every server notification the center
        /// offers is shown.
        /// </summary>
        [NonSerialized]
        public Func<string, bool> ShouldShowServerAlert;

        /// <summary>
        /// Set when a 1–3 rating opens a feedback email. The next email sharing result clears it
        /// and reports FeedbackSending or FeedbackCancelling to the rate center.
        /// </summary>
        bool waitRateFeedback = false;


        /// <summary>
        /// Unity calls this once before the first frame, so the alerts and both notification
        /// centers exist only after it has run.
        /// </summary>
        void Start()
        {
			// Each prefab is cloned hidden. A null prefab leaves its property null and keeps it
			// out of _panelList.
			Ok = LoadAlert(_okPrefab);
			OkCancel = LoadAlert(_okCancelPrefab);
			RateView = LoadAlert(_ratePrefab);

            _panelList = new List<Alert>();
            if (Ok != null)
            {
                _panelList.Add(Ok);
            }
            if (OkCancel != null)
            {
                _panelList.Add(OkCancel);
            }
            if (RateView != null)
            {
                _panelList.Add(RateView);
            }

            // Both centers must exist before the launch check below, because ShowServerAlert
            // dereferences _rateCenter.
            _notificationCenter = new ServerNotificationCenter(AppIdentifier.ApplicationIdentifier, "http://couchdb.example/evrerel-notifications");
            _rateCenter = new RateNotificationCenter(AppIdentifier.ApplicationIdentifier, "http://couchdb.example/evrerel-rate");

            // "launch" is the id for app start; later ids come from closed panels.
            ShowServerAlert("launch");

            _panelManager.OnPanelDidClose += HandleOnPanelDidClose;

            Sharing.Instance.onSharingFinished += HandleOnSharingFinished;
        }

        private void HandleOnPanelDidClose(Panel x)
        {
            ShowServerAlert(x.NotificationTag);
        }

        private void HandleOnSharingFinished(Sharing.SharingMode mode, Sharing.SharingResult result)
        {
            // Only email results count, and only while a feedback mail is pending. Other sharing
            // modes leave the flag set.
            if (waitRateFeedback && mode == Sharing.SharingMode.Email)
            {
                waitRateFeedback = false;
                var granted = (Sharing.SharingResult.Success == result);
                _rateCenter.ChangeState(granted ? RateNotificationCenter.UserActionType.FeedbackSending : RateNotificationCenter.UserActionType.FeedbackCancelling);
            }
        }

        /// <summary>
        /// Priority order: the native rate prompt is tried first, and the custom rate alert only
        /// when native rating is unsupported. The server notification is tried only if neither rate
        /// prompt was shown. Example: native unsupported and TryShow returns false, so the
        /// notification center gets the id.
        /// </summary>
        void ShowServerAlert(string id)
        {
            if (IgnoreAlert != null && IgnoreAlert())
            {
                return;
            }
            bool isNativeRateShown = _rateCenter.TryShowNativeRate(id, ShowNativeRate);
            bool isCustomRateShown = false;
            if (!_rateCenter.IsNativeRateSupported)
            {
                // In the custom rate alert, OK goes to RateResult, which opens the store and
                // records Like. Cancel passes rating 0, which falls to the Ignore branch of
                // RateResultWithValue.
                isCustomRateShown = _rateCenter.TryShow(id, ()=>
                    ShowAlert("Rate", Localization.Localize("HELP_RATE"), Localization.Localize("RATE_MESSAGE"), Localization.Localize("OK"), Localization.Localize("Cancel"), response =>
                {
                    if (response == "ButtonOk")
                    {
                        RateResult();
                    }
                    else if (response == "ButtonCancel")
                    {
						RateResultWithValue(0);
                    }
                }));
            }

            if (!isCustomRateShown && !isNativeRateShown)
            {
                _notificationCenter.TryShowAlert(id, TryShowServerAlertHandler);
            }
        }


        /// <summary>
        /// Clones the prefab's GameObject and takes its Alert component. Returns null for a null
        /// prefab, so Start can skip missing prefabs.
        /// </summary>
        private Alert LoadAlert(Alert prefab)
        {
            if (prefab == null)
            {
                return null;
            }
            var instance = Object.Instantiate(prefab.gameObject) as GameObject;

            var alert = instance.GetComponent<Alert>();

            InitAlert(alert);

            return alert;
        }

		/// <summary>
		/// Creates a fresh alert from a resource path. Returns null for a null or empty path.
		/// </summary>
		public Alert LoadAlert(string path)
		{
			if (string.IsNullOrEmpty(path))
			{
				return null;
			}
            var alert = Utils.CreateComponent<Alert>(path);

            InitAlert(alert);

            return alert;
        }

        /// <summary>
        /// Parents the alert, hides it, and applies style colors and font sizes to its whole
        /// hierarchy. It then hooks its close event.
        /// </summary>
        private void InitAlert(Alert alert)
        {
            alert.transform.SetParent(_parentTransform, false);
			alert.gameObject.SetActive(false);
            UIUtils.ChangeStyleRecursively(alert.transform, Styles.Instance.ColorByKey, Styles.Instance.FontSizeByKey);

			alert.OnDidClose += x =>
			{
				// Raised for every loaded alert, built-in or custom, before any cleanup.
				Extensions.Raise(OnAlertDidClose, x);

				// Built-in alerts are never added to _temporatyAlerts, so they are reused; only
				// alerts passed to ShowAlert(Alert, ...) are destroyed here.
				if (_temporatyAlerts.Contains(alert))
				{
					_temporatyAlerts.Remove(alert);
					_panelList.Remove(alert);
					Destroy(alert.gameObject);
				}
			};
		}

		/// <summary>
		/// Raised after any alert created through LoadAlert finishes closing, with the closed panel
		/// as argument.
		/// </summary>
		public event Action<Panel> OnAlertDidClose;
		public bool ShowAlertOkCancel(string type, string title, string text, Action<string> onAlert = null)
        {
            return ShowAlert(type, title, text, Localization.Localize("OK"), Localization.Localize("Cancel"), onAlert);
        }

        public bool ShowAlertOk(string type, string title, string text, Action<string> onAlert = null)
        {
            return ShowAlert(type, title, text, Localization.Localize("OK"), null, onAlert);
        }

        /// <summary>
        /// Loads a new instance on every call. If it is shown, it is destroyed after it closes.
        /// </summary>
        public bool ShowCustomAlert(string type, string prefabPath, Action<string> onAlert = null)
        {
			var alert = LoadAlert(prefabPath);
			alert.type = type;
			return ShowAlert(alert, onAlert);
        }

		/// <summary>
		/// Adapter for the notification center callback. Filtered alerts are dropped silently, and
		/// shown ones are logged under the type "ServerNotification".
		/// </summary>
		private void TryShowServerAlertHandler(string identifier, string title, string text, string okTitle, string cancelTitle, Action<string> who)
		{
            if (ShouldShowServerAlert == null || ShouldShowServerAlert(identifier))
            {
                ShowAlert("ServerNotification", title, text, okTitle, cancelTitle, who);
            }
		}

        /// <summary>
        /// Checks the panels' own IsOpened state, independent of the IsAlertOpened flag.
        /// </summary>
        public bool IsAnyOpened
        {
            get
            {
                for (int i = 0; i != _panelList.Count(); i++)
                {
                    if (_panelList[i].IsOpened)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        public bool IsAnyAnimating
        {
            get
            {
                for (int i = 0; i != _panelList.Count(); i++)
                {
                    if (_panelList[i].IsAnimating)
                    {
                        return true;
                    }
                }

                return false;
            }
        }
        /// <summary>
        /// Set by OpenAlert and cleared by CloseAlert. Every Show method returns false while it is
        /// true.
        /// </summary>
        public bool IsAlertOpened { get; private set; }

        /// <summary>
        /// Reuses the shared Ok or OkCancel instance and overwrites its fields. Example:
        /// ShowAlertOk passes a null cancel title, so Ok is used; ShowAlertOkCancel passes
        /// "Cancel", so OkCancel is used.
        /// </summary>
        public bool ShowAlert(string type, string title, string text, string okTitle, string cancelTitle, Action<string> onAlert)
        {
            if (IsAlertOpened)
            {
                return false;
            }

            var alert = cancelTitle == null ? Ok : OkCancel;

            alert.type = type;
            alert.Title = title;
            alert.Text = text;
            alert.OkTitle = okTitle;
            alert.CancelTitle = cancelTitle;
            alert.OnAlert = who =>
            {
                // Closing first clears IsAlertOpened, so the caller's onAlert callback can open
                // another alert successfully.
                CloseAlert(alert);
                Extensions.Raise(onAlert, who);
            };
            OpenAlert(alert);
            return true;
        }

		/// <summary>
		/// Any alert passed here is marked temporary and will be destroyed after it closes. It is
		/// added to _panelList once so back-button and open checks see it.
		/// </summary>
		public bool ShowAlert(Alert alert, Action<string> onAlert)
		{
			if (IsAlertOpened)
			{
				return false;
			}

            if (!_panelList.Contains(alert))
            {
                _panelList.Add(alert);
            }

            _temporatyAlerts.Add(alert);
			alert.OnAlert = who =>
			{
				CloseAlert(alert);
				Extensions.Raise(onAlert, who);
			};
			OpenAlert(alert);
			return true;
		}

		/// <summary>
		/// OpenAlert and CloseAlert are the only places that change IsAlertOpened, and each logs an
		/// analytics event with the alert's type.
		/// </summary>
		private void OpenAlert(Alert alert)
        {
            IsAlertOpened = true;
            Analytics.LogEvent("Alert", "Open", alert.type, true);
            alert.Open();
        }

        private void CloseAlert(Alert alert)
        {
            IsAlertOpened = false;
            Analytics.LogEvent("Alert", "Close", alert.type, true);
            alert.Close();
        }

		/// <summary>
		/// Replaces %APP_NAME% in the localized message with the product name. The chosen star
		/// value goes to RateResultWithValue.
		/// </summary>
		public void ShowRate()
		{ 
			ShowRate(Localization.Localize("HELP_RATE"), Localization.Localize("RATE_MESSAGE_PATTERN").Replace("%APP_NAME%", Application.productName), Localization.Localize("SUBMIT"), 
                     Localization.Localize("NoThanks"), RateResultWithValue);
		}

        public void ShowNativeRate()
        {
            
        }

        /// <summary>
        /// Filtering defaults to on unless the rate center overrides it.
        /// </summary>
        public void RateResultWithValue(int rating)
        {
            RateResultWithValue(rating, true);
        }
        /// <summary>
        /// The rate center's filteringEnabled, when it has a value, overrides the argument.
        /// </summary>
        public void RateResultWithValue(int rating, bool filtering)
        {
            Debug.Log("RateResultWithValue: " + rating);
            if (_rateCenter.filteringEnabled.HasValue)
            {
                filtering = _rateCenter.filteringEnabled.Value;
            }

            // Analytics records "Cancel" only for rating 0, so an out-of-range value such as 6
            // logs "Ok" yet takes the Ignore branch.
            Analytics.LogEvent("Rate", "Click", rating == 0 ? "Cancel" : "Ok", false);
            switch (rating)
            {
                // Ratings 4 and 5 open the store's rating page and record Like.
                case 4:
                case 5:
                    Market.OpenMarketToRate(Versions.BundleId);
                    _rateCenter.ChangeState(RateNotificationCenter.UserActionType.Like);
                    break;
                // Example: rating 2 with filtering on opens a feedback email; with filtering off
                // it opens the store page and records NoFeedback.
                case 1:
                case 2:
                case 3:
                    if (filtering)
                    {
                        waitRateFeedback = true;
                        var subject = Localization.Localize("RATE_MAIL_SUBJECT");
                        subject = subject.Replace("%%APPNAME%%", Application.productName);
                        // The rating is written as a fraction, e.g. 2 becomes "2/5".
                        subject = subject.Replace("%%VALUE%%", rating + "/5");
                        var body = Localization.Localize("RATE_MAIL_BODY");
                        body = body.Replace("%%VALUE%%", rating + "/5");
                        // The device description is appended after blank lines so it stays apart
                        // from the user's text.
                        body += "\n\n\n" + Device.GetDeviceDescription();
                        Evrerel.Share.Sharing.Instance.ShareEmail(body, null, subject, "support@helpdesk.example");
                    }
                    else
                    {
                        Market.OpenMarket(Versions.BundleId);
                        _rateCenter.ChangeState(RateNotificationCenter.UserActionType.NoFeedback);
                    }
                    break;
                default:
                    _rateCenter.ChangeState(RateNotificationCenter.UserActionType.Ignore);
                    break;
            }
        }

        /// <summary>
        /// Same effect as a 4–5 rating, without the filtering or rating switch.
        /// </summary>
        public void RateResult()
        {
            Debug.Log("RateResult");
            Analytics.LogEvent("Rate", "Click", "Ok", false);
            Market.OpenMarketToRate(Versions.BundleId);
            _rateCenter.ChangeState(RateNotificationCenter.UserActionType.Like);
        }

		/// <summary>
		/// Callback receives a UserActionType through Rate.OnSubmit. The overload below receives
		/// the star value through OnSubmitWithValue.
		/// </summary>
		public bool ShowRate(string title, string text, string submitTitle, string cancelTitle, Action<RateNotificationCenter.UserActionType> onSubmit)
		{
			if (IsAlertOpened)
			{
				return false;
			}
            var alert = RateView as Rate;
            if (alert == null)
            {
                Debug.Log("Can't show rate");
                return false;
            }

            alert.type = "Rate";
			alert.Title = title;
			alert.Text = text;
            alert.CancelTitle = cancelTitle;
			alert.OkTitle = submitTitle;
            alert.OnSubmit = x =>
			{
				CloseAlert(alert);
				Extensions.Raise(onSubmit, x);
			};
			OpenAlert(alert);
			return true;
		}

		/// <summary>
		/// Used by ShowRate(), passing the chosen integer rating to the callback after closing the
		/// alert.
		/// </summary>
		public bool ShowRate(string title, string text, string submitTitle, string cancelTitle, Action<int> onSubmit)
        {
            if (IsAlertOpened)
            {
                return false;
            }
            var alert = RateView as Rate;
            if (alert == null)
            {
                Debug.Log("Can't show rate");
                return false;
            }

            alert.type = "Rate";
            alert.Title = title;
            alert.Text = text;
            alert.CancelTitle = cancelTitle;
            alert.OkTitle = submitTitle;
            alert.OnSubmitWithValue = x =>
            {
                CloseAlert(alert);
                Extensions.Raise(onSubmit, x);
            };
            OpenAlert(alert);
            return true;
        }

        /// <summary>
        /// Null until Start has run.
        /// </summary>
        public RateNotificationCenter RateCenter
        {
            get
            {
                return _rateCenter;
            }
        }

        /// <summary>
        /// Forwards the press to every open alert in the list, not just the first. Returns true if
        /// at least one was open.
        /// </summary>
        public bool OnBackButtonPressed()
        {
            var backPressHandled = false;
            for (var i = 0; i < _panelList.Count();i++)
            {
                if (_panelList[i].IsOpened)
                {
                    _panelList[i].OnBackButtonPressed();
                    backPressHandled = true;
                }
            }
            return backPressHandled;
        }

        /// <summary>
        /// Unsubscribes both handlers so the long-lived Sharing singleton and the panel manager
        /// stop calling into this destroyed component.
        /// </summary>
        public void OnDestroy(){
            _panelManager.OnPanelDidClose -= HandleOnPanelDidClose;
            _panelManager = null;
            Sharing.Instance.onSharingFinished -= HandleOnSharingFinished;
        }

        ~AlertManager()
        {
        }
    }
}


/// <summary>
/// Plain class rather than a component. Its single instance is created on first use of Instance.
/// </summary>
public class SpeechRecognition
{
    static SpeechRecognition _instance;
    /// <summary>
    /// These fields hold the delegates whose function pointers are given to native code. Keeping
    /// them referenced stops the garbage collector from freeing them while native code can still
    /// call them.
    /// </summary>
    OnRecognitionError callbackError;
    OnRecognitionAvailabilityChange callbackAvailability;
    OnPartialRecognitionResult callbackPartial;
    OnRecognitionResult callbackResult;

    #region Native
    /// <summary>
    /// Registration entry points in the native plugin library; each takes a function pointer to a
    /// static managed callback.
    /// </summary>
    [DllImport("SpeechRecognitionPluginJNI", EntryPoint = "_Recognizer_RegisterErrorCallback")]
    private static extern void _Recognizer_RegisterErrorCallback(IntPtr onError);

    [DllImport("SpeechRecognitionPluginJNI", EntryPoint = "_Recognizer_RegisterResultCallback")]
    private static extern void _Recognizer_RegisterResultCallback(IntPtr onResult);

    [DllImport("SpeechRecognitionPluginJNI", EntryPoint = "_Recognizer_RegisterPartialResultCallback")]
    private static extern void _Recognizer_RegisterPartialResultCallback(IntPtr onPartialResult);
    #endregion

    /// <summary>
    /// Registers the error, result and partial-result callbacks. It runs once, on first Instance
    /// access.
    /// </summary>
    public SpeechRecognition()
    {
        callbackError = new OnRecognitionError(OnErrorStatic);
        callbackAvailability = new OnRecognitionAvailabilityChange(OnAvailabilityStatic);
        callbackPartial = new OnPartialRecognitionResult(OnPartialResultStatic);
        callbackResult = new OnRecognitionResult(OnResultStatic);



        _Recognizer_RegisterErrorCallback(Marshal.GetFunctionPointerForDelegate(callbackError));
        _Recognizer_RegisterResultCallback(Marshal.GetFunctionPointerForDelegate(callbackResult));
        _Recognizer_RegisterPartialResultCallback(Marshal.GetFunctionPointerForDelegate(callbackPartial));
    }

    public delegate void OnRecognitionError(int errorcode, string errorMessage);

    public delegate void OnRecognitionPermission(bool granted);

    public delegate void OnRecognitionAvailabilityChange(bool isAvailable);

    /// <summary>
    /// Marshals an array of C strings whose length is taken from the second parameter
    /// (SizeParamIndex = 1).
    /// </summary>
    public delegate void OnRecognitionResult([MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPStr, SizeParamIndex = 1)] string[] values, int valueCount);

    public delegate void OnPartialRecognitionResult([MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPStr, SizeParamIndex = 1)] string[] values, int valueCount);

    /// <summary>
    /// Created lazily on first access. The static callbacks go through it, so native events reach
    /// the same instance that owns the events.
    /// </summary>
    public static SpeechRecognition Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new SpeechRecognition();
            }
            return _instance;
        }
    }

    /// <summary>
    /// Asks the Java plugin's static Available method, passing the current Unity activity. The
    /// using blocks dispose each JNI reference afterwards.
    /// </summary>
    public bool isAvailable()
    {
        bool res = false;
        using (AndroidJavaClass playerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        {
            using (var obj_Activity = playerClass.GetStatic<AndroidJavaObject>("currentActivity"))
            {
                using (AndroidJavaClass pluginClass = new AndroidJavaClass("com.renranix.speechrecognition.SpeechRecognitionPlugin"))
                {
                    res = pluginClass.CallStatic<bool>("Available", obj_Activity);
                }
            }
        }
        return res;
    }

    #region RequestAuthorization
    public delegate void SpeechRecognitionPermission(bool granted);

    public event SpeechRecognitionPermission onSpeechRecognitionPermission;

    /// <summary>
    /// The attribute lets the static method be called back from native code under AOT compilation,
    /// where instance delegates cannot be used directly.
    /// </summary>
    [MonoPInvokeCallback(typeof(OnRecognitionPermission))]
    public static void OnRecognitionPermissionStatic(bool granted)
    {
        Instance.OnPermission(granted);
    }

    public void OnPermission(bool granted)
    {
        Debug.Log("OnPermission " + granted);

        if (onSpeechRecognitionPermission != null)
        {
            onSpeechRecognitionPermission(granted);
        }
    }

    /// <summary>
    /// If RECORD_AUDIO is already held, it reports true synchronously. Otherwise it subscribes a
    /// one-shot handler and requests the permission.
    /// </summary>
    public void RequestAuthorization()
    {
        AndroidPermissions.PermissionResult onPermissionResultDelegate = null;

        bool permissionSettingComplete = false;
        bool waitingForPermission = false;
        onPermissionResultDelegate = (AndroidPermissions.RequestCode permissionCode, AndroidPermissions.Result resultCode) =>
        {
            // Unsubscribing first makes the handler run once. It reacts to the first permission
            // result whatever its request code.
            AndroidPermissions.OnPermissionResult -= onPermissionResultDelegate;

            if (resultCode != AndroidPermissions.Result.PermissionGranted)
            {
                // A denial raises error code 1 before reporting permission false, so error
                // subscribers see it first.
                OnErrorStatic(1, "No RECORD_AUDIO permission");
                OnRecognitionPermissionStatic(false);
            }
            else
            {
                OnRecognitionPermissionStatic(true);
            }
        };

        if (!AndroidPermissions.HasPermissions(AndroidPermissions.RECORD_AUDIO))
        {
            AndroidPermissions.OnPermissionResult += onPermissionResultDelegate;
            AndroidPermissions.RequestPermissions(AndroidPermissions.RECORD_AUDIO, AndroidPermissions.RequestCode.RECORD_AUDIO);
        }
        else
        {
            OnRecognitionPermissionStatic(true);
        }
    }
    #endregion

    #region OnError
    public delegate void SpeechRecognitionError(int code, string message);

    public event SpeechRecognitionError onSpeechRecognitionError;

    [MonoPInvokeCallback(typeof(OnRecognitionError))]
    public static void OnErrorStatic(int code, string message)
    {
        Instance.OnError(code, message);
    }

    public void OnError(int code, string message)
    {
        Debug.Log("OnError " + message);

        if (onSpeechRecognitionError != null)
        {
            onSpeechRecognitionError(code, message);
        }
    }
    #endregion

    #region OnAvailability
    public delegate void SpeechRecognitionAvailabilityChange(bool available);

    public event SpeechRecognitionAvailabilityChange onSpeechRecognitionAvailabilityChange;

    [MonoPInvokeCallback(typeof(OnRecognitionAvailabilityChange))]
    public static void OnAvailabilityStatic(bool available)
    {
        Instance.OnAvailability(available);
    }

    public void OnAvailability(bool available)
    {
        Debug.Log("OnAvailability " + available);

        if (onSpeechRecognitionAvailabilityChange != null)
        {
            onSpeechRecognitionAvailabilityChange(available);
        }
    }
    #endregion

    #region OnResult
    public delegate void SpeechRecognitionResult(string[] transcriptions);

    public event SpeechRecognitionResult onSpeechRecognitionResult;

    [MonoPInvokeCallback(typeof(OnRecognitionResult))]
    public static void OnResultStatic(string[] transcriptions, int count)
    {
        Instance.OnResult(transcriptions, count);
    }

    /// <summary>
    /// The count is not forwarded; subscribers get only the array.
    /// </summary>
    public void OnResult(string[] transcriptions, int count)
    {
        if (onSpeechRecognitionResult != null)
        {
            onSpeechRecognitionResult(transcriptions);
        }
    }
    #endregion

    #region OnPartialResult
    public delegate void SpeechRecognitionPartialResult(string[] transcriptions);

    public event SpeechRecognitionPartialResult onSpeechRecognitionPartialResult;

    [MonoPInvokeCallback(typeof(OnPartialRecognitionResult))]
    public static void OnPartialResultStatic(string[] transcriptions, int count)
    {
        Instance.OnPartialResult(transcriptions, count);
    }

    public void OnPartialResult(string[] transcriptions, int count)
    {
        if (onSpeechRecognitionPartialResult != null)
        {
            onSpeechRecognitionPartialResult(transcriptions);
        }
    }
    #endregion

    /// <summary>
    /// Gets the plugin's shared instance through getInstance with the current activity, then calls
    /// its Start with the locale id. Every JNI reference is disposed after the call.
    /// </summary>
    public void Start(string localeId)
    {
        using (AndroidJavaClass playerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        {
            using (var obj_Activity = playerClass.GetStatic<AndroidJavaObject>("currentActivity"))
            {
                using (AndroidJavaClass pluginClass = new AndroidJavaClass("com.renranix.speechrecognition.SpeechRecognitionPlugin"))
                {
                    using (var pluginInstance = pluginClass.CallStatic<AndroidJavaObject>("getInstance", obj_Activity))
                    {
                        pluginInstance.Call("Start", localeId);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Mirrors Start: it fetches the plugin instance again and calls its Stop.
    /// </summary>
    public void Stop()
    {
        using (AndroidJavaClass playerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        {
            using (var obj_Activity = playerClass.GetStatic<AndroidJavaObject>("currentActivity"))
            {
                using (AndroidJavaClass pluginClass = new AndroidJavaClass("com.renranix.speechrecognition.SpeechRecognitionPlugin"))
                {
                    using (var pluginInstance = pluginClass.CallStatic<AndroidJavaObject>("getInstance", obj_Activity))
                    {
                        pluginInstance.Call("Stop");
                    }
                }
            }
        }
    }
}
