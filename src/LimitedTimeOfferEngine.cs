/*
 * Runs a limited-time sale offer. It loads tuning from a JSON file (product IDs, delay,
 * notification hour, forced offers), keeps persisted start times in day units, and each frame
 * decides whether an offer window is open. Init creates the single instance, prepares the tuning
 * file, wires host delegates and schedules a local notification. Update then loads stored times
 * after ten seconds of runtime and advances them. Start times change only through setter rules:
 * the earliest value for first launch and the scheduled offer, and a later start with a new ID for
 * forced offers. Each change is written through CloudManager, whose change events are merged back
 * through the same setters.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Evrerel;
using Evrerel.Network;
using Evrerel.Sky;

public class LimitedTimeOfferEngine : MonoBehaviour {
    /// <summary>
    /// Storage keys shared by local reads, writes and the cloud change callback; the forced offer
    /// key holds a string of the form "ID JD".
    /// </summary>
    public static string FirstLaunchJDKey = "FirstLaunchJD";
    public static string StartScheduledOfferJDKey = "StartOfferJD";
    public static string StartForcedOfferDataKey = "StartForcedOfferData";

    /// <summary>
    /// Extra user-info keys; RemoveNotification cancels any scheduled notification carrying one of
    /// them together with the offer's own notifications.
    /// </summary>
    public static List<string> idsToRemove = new List<string>();

    /// <summary>
    /// User-info key that tags this engine's notifications so they can be found again for printing
    /// and cancelling.
    /// </summary>
    public static string LimitedTimeOfferIDKey = "LimitedTimeOfferID";

    /// <summary>
    /// Holds one day-unit time; the merging constructor keeps the earlier of the cloud and user
    /// values, so synced times can only move earlier.
    /// </summary>
    public class JDData {
        private double _JDValue = 0;

        public JDData() {
        }

        public JDData(JDData cloud, JDData user) {
            this._JDValue = Math.Min(cloud._JDValue, user._JDValue);
        }

        public double JDValue {
            get { return this._JDValue; }
            set { this._JDValue = value; }
        }
    }

    /// <summary>
    /// Forced offer pair; the default of ID -1 with JD double.MaxValue means no offer.
    /// </summary>
    public class OfferData {
        private double _JDValue = double.MaxValue;
        private int _IDValue = -1;

        public OfferData() {
        }

        // Server related law:
        // if offerID == -1, no offer (set jd to max)
        // if old.ID != new.ID, take the one with the later jd
        // if old.ID == new.ID, get minimum jd
        public OfferData(OfferData cloud, OfferData user) {
            if (cloud.IDValue == -1) {
                _JDValue = user.JDValue;
                _IDValue = user.IDValue;
            } else if (user.IDValue == -1) {
                _JDValue = cloud.JDValue;
                _IDValue = cloud.IDValue;
            } else if (user.IDValue == cloud.IDValue) {
                _IDValue = user.IDValue;
                _JDValue = Math.Min(cloud.JDValue, user.JDValue);
            } else if (user.JDValue > cloud.JDValue) {
                _JDValue = user.JDValue;
                _IDValue = user.IDValue;
            } else {
                _JDValue = cloud.JDValue;
                _IDValue = cloud.IDValue;
            }
        }

        public double JDValue {
            get { return this._JDValue; }
            set { this._JDValue = value; }
        }
        public int IDValue {
            get { return this._IDValue; }
            set { this._IDValue = value; }
        }
    }

    public delegate string PriceDelegate(string productID);
    public delegate void BuyDelegate(string productID);

    /// <summary>
    /// One entry from the tuning file's ForcedOffers list: the offer is live from the day start of
    /// offerJD plus hoursDelay hours, for hoursDuration hours.
    /// </summary>
    public struct ForcedOffer {
        public int offerID;
        public double offerJD;
        public double hoursDelay;
        public double hoursDuration;
    }

    // INIT

    // PRIVATE FIELDS
    bool _firstLaunchLoaded = false;
    double _firstLaunchJD;
    /// <summary>
    /// Set once by Init; the static Instance property and the cloud callback reach state through
    /// it.
    /// </summary>
    static LimitedTimeOfferEngine _instance;

    // setup previous ==========
    bool _initialized = false;

    string _baseProductID;
    string _saleProductID;
    /// <summary>
    /// Tuning values are whole hours, divided by 24 wherever they are added to day-unit times.
    /// </summary>
    int _hoursDelay;
    int _notificationHour;
    /// <summary>
    /// Local zone offset in days, refreshed by Init and when the app resumes.
    /// </summary>
    double localZoneShift;

    // END OF VARS

    // PUBLIC FACILITIES

    public Action LimitedOfferAccepted;  // Action when the offer is accepted.

    public BuyDelegate Buy;
    public PriceDelegate GetPrice;

    public Func<bool> ShouldUpdateTimer;  // Condition to Update Special Offer Timer
    public Func<bool> ShouldMakeOffer;    // Condition to Make Special Offer

    // END

    double _scheduledOfferDidStartJD = double.MaxValue;
    /// <summary>
    /// MaxValue marks that no forced start has been recorded; SetForcedOffer and
    /// CurrentOfferStartJD test for it.
    /// </summary>
    double _forcedOfferDidStartJD = double.MaxValue;
    int _forcedOfferDidStartID = -1;

    /// <summary>
    /// Rebuilt from the tuning file by TuneFromFile and scanned in order by Update.
    /// </summary>
    List<ForcedOffer> offers = new List<ForcedOffer>();
    List<string> _interfaceElements = new List<string>();

    /// <summary>
    /// Does nothing while the host's ShouldUpdateTimer is missing or returns false.
    /// </summary>
    void Update() {
        if (ShouldUpdateTimer == null || !ShouldUpdateTimer()) {
            return;
        }

        TimeLogger.Instance.Start("LimitedTimeOfferEngine", 300L);

        // Stored times are loaded once, after ten seconds of real time; assigning through the
        // properties takes the minimum with what InitJDValues read, and the FirstLaunchJD setter
        // also saves and reschedules the notification.
        if (!_firstLaunchLoaded && Time.realtimeSinceStartup > 10) {
            FirstLaunchJD = LoadFirstLaunch();
            StartScheduledOfferJD = LoadScheduledOffer();

            int offerID;
            double offerJD;
            LoadForcedOffer(out offerID, out offerJD);

            SetForcedOffer(offerID, offerJD);

            _firstLaunchLoaded = true;
        }

        double nowJD = TimeUtils.GetNowJD();

        if (_firstLaunchLoaded) {
            // CHECK FOR SCHEDULED OFFER START
            double offerStartJD = TimeUtils.StartOfDay(FirstLaunchJD + _hoursDelay / 24d, localZoneShift) + _notificationHour / 24d;
            // The difference is in days, as are all JD values here.
            double secondsAfterStart = nowJD - offerStartJD;
            if (secondsAfterStart > 0) {
                // Assigned on every frame once the start has passed, but the setter keeps the
                // minimum, so the first frame's time sticks and later frames change nothing.
                StartScheduledOfferJD = nowJD;
            }


            // CHECK FOR FORCED OFFER START
            foreach (ForcedOffer offer in offers) {
                double forcedOfferStartJGD = TimeUtils.StartOfDay(offer.offerJD, localZoneShift) + offer.hoursDelay / 24d;
                double forcedSecondsAfterStart = nowJD - forcedOfferStartJGD;
                if (forcedSecondsAfterStart > 0 && forcedSecondsAfterStart < offer.hoursDuration / 24d) {
                    SetForcedOffer(offer.offerID, nowJD);
                    break;
                }
            }
        }

        // An offer is active for one day after its recorded start. Example: start 100.2 and now
        // 100.9 give 0.7, active; now 101.3 gives 1.1, inactive. A MaxValue start gives a negative
        // difference and never counts.
        double secondsSinceOffer = nowJD - _scheduledOfferDidStartJD;
        double secondsSinceForcedOffer = nowJD - _forcedOfferDidStartJD;

        if (ShouldMakeOffer == null || !ShouldMakeOffer()) {
            // The setter raises OfferActiveChanged only on an actual change, so assigning on every
            // frame fires nothing while the state holds.
            IsOfferActive = false;
        } else {
            IsOfferActive = (secondsSinceOffer >= 0 && secondsSinceOffer <= 1)
                         || (secondsSinceForcedOffer >= 0 && secondsSinceForcedOffer <= 1);
        }

        TimeLogger.Instance.Stop("LimitedTimeOfferEngine");
    }

    /// <summary>
    /// Accepts only earlier values; an actual change is logged and saved with
    /// CloudManager.WriteDoubleValue.
    /// </summary>
    public double StartScheduledOfferJD {
        get { return _scheduledOfferDidStartJD; }
        set {
            double old = _scheduledOfferDidStartJD;
            _scheduledOfferDidStartJD = Math.Min(value, old);
            if (_scheduledOfferDidStartJD != old) {
                NativeLog.Log("Set StartOfferJD: " + old + " -> " + _scheduledOfferDidStartJD);
                SaveScheduledOffer();
            }
        }
    }

    public double StartForcedOfferJD {
        get { return _forcedOfferDidStartJD; }
    }

    public int StartForcedOfferID {
        get { return _forcedOfferDidStartID; }
    }

    // newJD must be always greater than previous
    void SetForcedOffer(int offerID, double newStartJD) {
        // With nothing recorded, any offer is taken. Otherwise a later start replaces it only when
        // the ID differs, so the same offer seen again on later frames keeps its first start and
        // its one-day window is not extended.
        if (_forcedOfferDidStartJD == double.MaxValue) {
            NativeLog.Log("Set ForcedOfferJD: " + _forcedOfferDidStartJD + " -> " + newStartJD + " (offer = " + offerID + ")");
            _forcedOfferDidStartID = offerID;
            _forcedOfferDidStartJD = newStartJD;
            SaveForcedOffer();
        } else {
            if (newStartJD > _forcedOfferDidStartJD) {
                if (offerID != _forcedOfferDidStartID) {
                    NativeLog.Log("Replace ForcedOfferJD: " + _forcedOfferDidStartJD + " -> " + newStartJD + " (offer = " + offerID + ")");
                    _forcedOfferDidStartID = offerID;
                    _forcedOfferDidStartJD = newStartJD;
                    SaveForcedOffer();
                }
            }
        }
    }

    /// <summary>
    /// Returns the later of the two recorded starts and ignores one that is still MaxValue; when
    /// both are unset it returns MaxValue.
    /// </summary>
    public double CurrentOfferStartJD {
        get {
            if (_forcedOfferDidStartJD == double.MaxValue)
                return _scheduledOfferDidStartJD;
            if (_scheduledOfferDidStartJD == double.MaxValue)
                return _forcedOfferDidStartJD;

            return Math.Max(_forcedOfferDidStartJD, _scheduledOfferDidStartJD);
        }
    }

    /// <summary>
    /// Falls back to "..." when no price delegate is set or it returns null, so callers always get
    /// a string.
    /// </summary>
    string GetPriceForProductWithDefault(string productID) {
        string price = GetPrice != null ? GetPrice(productID) : null;
        if (price == null) {
            price = "...";
        }
        return price;
    }

    public string SalePrice {
        get { return GetPriceForProductWithDefault(_saleProductID); }
    }

    public string BasePrice {
        get { return GetPriceForProductWithDefault(_baseProductID); }
    }

    // SETUP
    public string ServerURL {
        get;
        private set;
    }
    public string ApplicationIdentifier {
        get;
        private set;
    }

    /// <summary>
    /// Example: identifier "abc" gives offer-abc.json in persistent data, Store/offer-abc.json in
    /// streaming assets, and ServerURL/offer-abc remotely.
    /// </summary>
    string JSONFileName {
        get { return string.Format("offer-{0}.json", this.ApplicationIdentifier); }
    }

    string LocalTuneFilePath {
        get { return Path.Combine(Application.persistentDataPath, JSONFileName); }
    }

    string InitialTuneFilePath {
        get { return Path.Combine(Application.streamingAssetsPath, Path.Combine("Store", JSONFileName)); }
    }

    string RemoteTuneFileURL {
        get { return ServerURL + "/" + Path.GetFileNameWithoutExtension(JSONFileName); }
    }

    /// <summary>
    /// Seeds the persistent copy from streaming assets when none exists, applies the local file,
    /// then starts a download. ApplicationIdentifier and ServerURL must be set first, because every
    /// path derives from them.
    /// </summary>
    void PrepareFile() {
        string tunePath = this.LocalTuneFilePath;

        if (!File.Exists(tunePath)) {
            string initFile = this.InitialTuneFilePath;
            if (File.Exists(initFile)) {
                Utils.CopyFileFromStreamingAssets(initFile, tunePath);
            }
        }

        TuneFromFile(tunePath);

        DownloadTuneFile();
    }

    /// <summary>
    /// Downloads to a _tmp sibling, such as offer-abc_tmp.json, and replaces the local file only if
    /// the download parses as a JSON object. TuneFromFile returns early once a file has been
    /// applied, so a newly downloaded file normally takes effect on the next launch.
    /// </summary>
    public void DownloadTuneFile() {
        Singleton<Dispatcher>.Instance.Ensure();
        string tmp_path = LocalTuneFilePath.Replace(".json", "_tmp.json");
        DownloadFile.LoadWithDate(new Uri(RemoteTuneFileURL), tmp_path, delegate (DownloadFile.DownloadStatus status) {
            Debug.Log("TuneLimitedOffer json downloaded with status " + status);
            if (status == DownloadFile.DownloadStatus.Success) {
                IDictionary dict = null;
                try {
                    string data = Utils.LoadTextFromStreamingAssets(tmp_path);
                    dict = MiniJSON.Json.Deserialize(data) as Dictionary<string, object>;
                } catch {
                    dict = null;
                }
                if (dict != null) {
                    string tunePath = LocalTuneFilePath;
                    if (File.Exists(tunePath)) {
                        File.Delete(tunePath);
                    }
                    File.Copy(tmp_path, tunePath);
                    TuneFromFile(tunePath);
                }
            }
        });
    }

    /// <summary>
    /// Tells the host through LimitedOfferAccepted, then rebuilds the scheduled notification.
    /// </summary>
    public void OfferAvailabilityChanged() {
        if (LimitedOfferAccepted != null) LimitedOfferAccepted();
        UpdateNotification();
    }


    /// <summary>
    /// Creates the engine object only on the first call. Later calls reuse it, but each one adds
    /// another notification handler and cloud callback and replaces the delegates.
    /// </summary>
    public static LimitedTimeOfferEngine Init(string app, string serverURL, Func<bool> _canMakeOffer, Func<bool> _shouldMakeOffer, BuyDelegate _buy, PriceDelegate _price) {
        if (_instance == null) {
            var go = new GameObject();
            go.name = "LimitedTimeOffer";
            _instance = go.AddComponent<LimitedTimeOfferEngine>();
            // Identifier and URL are assigned before PrepareFile, which builds its paths from
            // them.
            _instance.ApplicationIdentifier = app;
            _instance.ServerURL = serverURL;
            _instance.PrepareFile();
            _instance.RecalculateTimeZoneHour();
        }

        NativeLog.Log("LimitedOfferEngine.Init");

        Singleton<NotificationScript>.Instance.OnLocalNotificationReceived += NotificationScript_Receive;
        _instance.RegisterCloudCallback();

        // Delegates are stored before InitJDValues and UpdateNotification, which consult
        // ShouldMakeOffer.
        _instance.ShouldUpdateTimer = _canMakeOffer;
        _instance.ShouldMakeOffer = _shouldMakeOffer;

        _instance.Buy = _buy;
        _instance.GetPrice = _price;

        NativeLog.Log("LimitedOfferEngine.Init ShouldMakeOffer: " + _instance.ShouldMakeOffer());

        _instance.InitJDValues();
        _instance.UpdateNotification();

        NativeLog.Log("LimitedOfferEngine.Init Done");

        return _instance;
    }

    // PUBLIC PROPERTIES
    public static LimitedTimeOfferEngine Instance {
        get { return _instance; }
    }

    /// <summary>
    /// Keeps the earlier of the stored and new values, then saves and reschedules the notification
    /// on every assignment, even when the value is unchanged.
    /// </summary>
    public double FirstLaunchJD {
        get { return _firstLaunchJD; }
        set {
            double old = _firstLaunchJD;
            _firstLaunchJD = Math.Min(value, old);
            NativeLog.Log("Set FirstLaunchJD: " + old + " -> " + _firstLaunchJD);
            SaveFirstLaunch();
            UpdateNotification();
        }
    }

    // PUBLIC HELPERS

    public void BuyProductWithSale() {
        if (Buy != null) Buy(_saleProductID);
    }

    bool _isOfferActive = false;
    /// <summary>
    /// Raises OfferActiveChanged only when the value flips.
    /// </summary>
    public bool IsOfferActive {
        get { return this._isOfferActive; }
        set {
            if (value != this._isOfferActive) {
                this._isOfferActive = value;
                if (this.OfferActiveChanged != null)
                    this.OfferActiveChanged();
            }
        }
    }

    public Action OfferActiveChanged;

    // DOWNLOAD

    void InitJDValues() {
        _firstLaunchJD = LoadFirstLaunch();
        _scheduledOfferDidStartJD = LoadScheduledOffer();
        NativeLog.Log("LimitedTimeOfferEngine.InitJDValues: First launch = " + _firstLaunchJD + ", formatted = " + FormatUtils.FormatDateAndTime(_firstLaunchJD) + ", Start offer = " + _scheduledOfferDidStartJD + ", formatted = " + FormatUtils.FormatDateAndTime(StartScheduledOfferJD));
    }

    /// <summary>
    /// Applies tuning at most once per run: a successful parse sets _initialized and blocks later
    /// calls, while a failed parse leaves it false so another file can still be applied.
    /// </summary>
    void TuneFromFile(string tunePath) {
        if (_initialized) return;

        string data = Utils.LoadTextFromStreamingAssets(tunePath);
        IDictionary dict = MiniJSON.Json.Deserialize(data) as Dictionary<string, object>;

        if (dict == null) {
            Debug.LogError("Error parsing " + tunePath);
            return;
        }
        _baseProductID = dict["BaseProductID"] as string;
        _saleProductID = dict["SaleProductID"] as string;
        _hoursDelay = Convert.ToInt32(dict["HoursDelay"]);
        _notificationHour = Convert.ToInt32(dict["NotificationHour"]);

        // Each listed item must be a string, because the foreach casts each element to string.
        IList interfaceItems = dict["InterfaceItems"] as List<object>;

        _interfaceElements.Clear();
        if (interfaceItems != null) {
            foreach (string itemID in interfaceItems) {
                _interfaceElements.Add(itemID);
            }
        }

        NativeLog.Log("SaleProductID: " + _saleProductID + ", Hours Delay: " + _hoursDelay + ", Notification Hour: " + _notificationHour);

        // Each ForcedOffers entry is read as an object with offerID, offerJD, hoursDelay and
        // hoursDuration, and the numbers are converted with Convert.
        IList forcedOffers = dict["ForcedOffers"] as List<object>;

        offers.Clear();
        if (forcedOffers != null) {
            foreach (IDictionary json in forcedOffers) {
                ForcedOffer offer;
                offer = new ForcedOffer();

                offer.offerID = Convert.ToInt32(json["offerID"]);
                offer.offerJD = Convert.ToDouble(json["offerJD"]);
                offer.hoursDelay = Convert.ToDouble(json["hoursDelay"]);
                offer.hoursDuration = Convert.ToDouble(json["hoursDuration"]);

                offers.Add(offer);
            }
        }

        _initialized = true;
    }

    /// <summary>
    /// True only while an offer is active and the element is listed in InterfaceItems.
    /// </summary>
    public bool ShouldShowInterfaceElement(string elementID) {
        return _interfaceElements.Contains(elementID) && IsOfferActive;
    }

    // call this in OnApplicationPause
    void RecalculateTimeZoneHour() {
        // The zone hour divided by 24 gives a day fraction; for example, +3 hours becomes 0.125.
        localZoneShift = TimeUtils.LocalZoneHour(TimeUtils.GetNowJD()) / 24f;
    }

    /// <summary>
    /// Recomputes only on resume, when pause is false.
    /// </summary>
    void OnApplicationPause(bool pause) {
        if (pause) { return; }

        RecalculateTimeZoneHour();
    }

    /// <summary>
    /// Merges cloud changes for the three keys into local state through the same setters, so their
    /// min and replace rules also apply to synced values.
    /// </summary>
    void RegisterCloudCallback() {
        CloudManager.Instance.OnValueChanged += delegate (string keyValue) {
            if (keyValue == FirstLaunchJDKey) {
                JDData cloud = new JDData();

                // A missing cloud first launch defaults to now, which the min merge can only pull
                // earlier.
                cloud.JDValue = CloudManager.Instance.ReadCloudKeyDoubleValue(FirstLaunchJDKey, TimeUtils.GetNowJD());
                JDData user = new JDData();
                user.JDValue = Instance.FirstLaunchJD;
                JDData merge = new JDData(cloud, user);

                NativeLog.Log("LimitedTimeOffer.Sync FirstLaunchJD: user = " + user.JDValue + ", cloud = " + cloud.JDValue + ", merged = " + merge.JDValue + ", formatted = " + FormatUtils.FormatDateAndTime(merge.JDValue));
                _instance.FirstLaunchJD = merge.JDValue;
            } else if (keyValue == StartScheduledOfferJDKey) {
                JDData cloud = new JDData();
                cloud.JDValue = CloudManager.Instance.ReadCloudKeyDoubleValue(StartScheduledOfferJDKey, double.MaxValue);
                JDData user = new JDData();
                user.JDValue = Instance.StartScheduledOfferJD;
                JDData merge = new JDData(cloud, user);

                NativeLog.Log("LimitedTimeOffer.Sync StartOfferJD: user = " + user.JDValue + ", cloud = " + cloud.JDValue + ", merged = " + merge.JDValue + ", formatted = " + FormatUtils.FormatDateAndTime(merge.JDValue));
                _instance.StartScheduledOfferJD = merge.JDValue;
            } else if (keyValue == StartForcedOfferDataKey) {

                OfferData cloud = new OfferData();

                // The cloud value uses the "ID JD" format written by SaveForcedOffer; an empty or
                // unparsable value becomes no offer.
                string userValue = CloudManager.Instance.ReadCloudKeyStringValue(StartForcedOfferDataKey, string.Empty);

                try {
                    string[] parts = userValue.Split(' ');
                    cloud.IDValue = Convert.ToInt32(parts[0]);
                    cloud.JDValue = Convert.ToDouble(parts[1]);
                } catch (Exception) {
                    cloud.IDValue = -1;
                    cloud.JDValue = double.MaxValue;
                }

                OfferData user = new OfferData();
                user.JDValue = Instance.StartForcedOfferJD;
                user.IDValue = Instance.StartForcedOfferID;

                // OfferData picks the merged pair, then SetForcedOffer applies its own rule, so a
                // merged offer with the current ID or an earlier start leaves the local one in
                // place.
                OfferData merge = new OfferData(cloud, user);
                NativeLog.Log("LimitedTimeOffer.Sync ForcedOffer: user = " + user.JDValue + "(" + user.IDValue + "), cloud = " + cloud.JDValue + "(" + cloud.IDValue + "), merged = " + merge.JDValue + "(" + merge.IDValue + "), formatted = " + FormatUtils.FormatDateAndTime(merge.JDValue));

                _instance.SetForcedOffer(merge.IDValue, merge.JDValue);
            }
        };
    }

    // read first launch stuff
    double LoadFirstLaunch() {
        // Defaults first launch to now when nothing is stored locally.
        return CloudManager.Instance.ReadLocalKeyDoubleValue(FirstLaunchJDKey, TimeUtils.GetNowJD());
    }

    void SaveFirstLaunch() {
        NativeLog.Log("SAVE FIRST LAUNCH " + FormatUtils.FormatDateAndTime(FirstLaunchJD));
        CloudManager.Instance.WriteDoubleValue(FirstLaunchJDKey, FirstLaunchJD);
    }

    double LoadScheduledOffer() {
        return CloudManager.Instance.ReadLocalKeyDoubleValue(StartScheduledOfferJDKey, double.MaxValue);
    }

    void SaveScheduledOffer() {
        NativeLog.Log("SAVE SCHEDULED OFFER " + FormatUtils.FormatDateAndTime(StartScheduledOfferJD));
        CloudManager.Instance.WriteDoubleValue(StartScheduledOfferJDKey, StartScheduledOfferJD);
    }

    /// <summary>
    /// Parses "ID JD". An empty string splits into one empty part, so Convert.ToInt32 throws and
    /// the catch yields ID -1 and MaxValue.
    /// </summary>
    void LoadForcedOffer(out int offerID, out double offerJD) {
        string data = CloudManager.Instance.ReadLocalKeyStringValue(StartForcedOfferDataKey, string.Empty);

        try {
            string[] parts = data.Split(' ');
            offerID = Convert.ToInt32(parts[0]);
            offerJD = Convert.ToDouble(parts[1]);
        } catch {
            offerID = -1;
            offerJD = double.MaxValue;
        }
    }

    void SaveForcedOffer() {
        NativeLog.Log("SAVE FORCED OFFER JD = " + FormatUtils.FormatDateAndTime(StartForcedOfferJD) + ", ID = " + StartForcedOfferID);
        // The "R" round-trip format lets LoadForcedOffer and the cloud callback read back the
        // exact double.
        CloudManager.Instance.WriteStringValue(StartForcedOfferDataKey, StartForcedOfferID.ToString() + " " + StartForcedOfferJD.ToString("R"));
    }

    // notification script

    static void NotificationScript_Receive(object sender, NotificationEventArgs args) {
        string json = args.Json;
        NativeLog.Log("LimitedTimeOfferEngine.LocalPushAccepted: " + json);

        try {
            Dictionary<string, object> dict = args.dict as Dictionary<string, object>;
            if (dict != null && dict.ContainsKey(LimitedTimeOfferIDKey)) {
                NativeLog.Log("LimitedTimeOffer Notification OPENED");
            }
        } catch {
            NativeLog.Log("LocalPushAccepted: can't parse notification");
        }
    }

    public void PrintNotification() {
        List<NotificationScript.LocalNotification> notifications = Singleton<NotificationScript>.Instance.ScheduledLocalNotifications;
        for (int i = 0; i < notifications.Count; i++) {
            NotificationScript.LocalNotification LN = notifications[i];
            if (LN.UserInfo == null)
                continue;
            if (LN.UserInfo.ContainsKey(LimitedTimeOfferIDKey)) {
                Debug.Log("Notification: " + LN.AlertBody + ", date = " + LN.FireDate);
            }
        }
    }
    // adding
    void UpdateNotification() {
        // Cancels existing offer notifications first, then schedules a new one only if
        // ShouldMakeOffer allows, so repeated calls do not stack notifications from this engine.
        NativeLog.Log("LimitedTimeOfferEngine.UpdateNotification");
        RemoveNotification();
        if (ShouldMakeOffer == null || !ShouldMakeOffer()) {
            NativeLog.Log("LimitedTimeOfferEngine.UpdateNotification (should not add)");
        } else {
            NativeLog.Log("LimitedTimeOfferEngine.UpdateNotification (with add)");
            AddNotification();
        }
        NativeLog.Log("LimitedTimeOfferEngine.UpdateNotification Done");
    }

    void AddNotification() {
        NativeLog.Log("LimitedTimeOfferEngine.AddNotification");

        if (ShouldMakeOffer == null || !ShouldMakeOffer()) {
            return;
        }
        try {
            // Uses the same start formula as Update, but calls StartOfDay without the zone shift;
            // only a future time is scheduled.
            double jd = TimeUtils.StartOfDay(FirstLaunchJD + _hoursDelay / 24d) + _notificationHour / 24d;
            if (jd > TimeUtils.GetNowJD()) {
                int seconds = (int)(TimeUtils.JDToUTC(jd) - DateTime.UtcNow).TotalSeconds;

                // Skips delays above int.MaxValue / 1000 seconds, which is 2147483 seconds, about
                // 24.8 days.
                if (seconds > (int.MaxValue / 1000)) {
                    return;
                }


                string name = "Star Walk 2 Free";

                // The LimitedTimeOfferIDKey entry in user info lets RemoveNotification and
                // PrintNotification recognize this notification.
                NotificationScript.LocalNotification notification = new NotificationScript.LocalNotification(TimeUtils.JDToUTC(jd), AlertBody(), name, new Dictionary<string, string> { { LimitedTimeOfferIDKey, "0" } });

                Singleton<NotificationScript>.Instance.ScheduleLocalNotifications(new List<NotificationScript.LocalNotification> { notification });

                NativeLog.Log("AddNotification Done (" + jd + ")");
            }
        } catch (Exception e) {
            Debug.Log("LimitedTimeOfferEngine.AddNotification: exception: " + e.Message + "\n" + e.StackTrace);
        }
    }

    // notification removing

    void RemoveNotification() {
        NativeLog.Log("LimitedTimeOfferEngine.RemoveNotification");
        try {
            // Matches are gathered first and cancelled in a single call; a notification matches on
            // the offer key or on any key in idsToRemove, and is added at most once.
            List<NotificationScript.LocalNotification> toRemove = new List<NotificationScript.LocalNotification>();

            List<NotificationScript.LocalNotification> notifications = Singleton<NotificationScript>.Instance.ScheduledLocalNotifications;
            for (int i = 0; i < notifications.Count; i++) {
                NotificationScript.LocalNotification ln = notifications[i];
                if (ln.UserInfo == null) continue;

                if (ln.UserInfo.ContainsKey(LimitedTimeOfferIDKey)) {
                    toRemove.Add(ln);
                    continue;
                }
                foreach (string id in idsToRemove) {
                    if (ln.UserInfo.ContainsKey(id)) {
                        toRemove.Add(ln);
                        break;
                    }
                }
            }

            if (toRemove.Count > 0) {
                Singleton<NotificationScript>.Instance.CancelLocalNotifications(toRemove);
                NativeLog.Log("RemoveNotification Done");
            }
        } catch (Exception e) {
            Debug.Log("LimitedTimeOfferEngine.RemoveNotifications: exception: " + e.Message + "\n" + e.StackTrace);
        }
    }

    string AlertBody() {
        // The localization key is suffixed with the application identifier, so each app has its
        // own alert text.
        return Localization.Localize("LIMITED_TIME_OFFER_NOTIFICATION_" + this.ApplicationIdentifier);
    }
}
