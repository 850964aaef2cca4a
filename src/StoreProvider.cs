/*
 * A lazily created singleton that builds store entries from a JSON file bundled in streaming
 * assets and keeps their state in step with Billing price, purchase and restore callbacks. Entries
 * live in one flat list, and every other structure refers to them by position: the
 * parent-to-children map, the per-tab item lists and the tab banners. Tabs, decorations, sales,
 * unlock modes and interface colours come from a separate prefs JSON. UpdateStore downloads a new
 * copy of that file, validates it and caches it, but it only takes effect when LoadStorePrefs next
 * runs and sees the updateStorePrefs flag set. Purchase and restore results are reported through
 * the static OnSomethingChanged delegate.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using System.Collections;
using Evrerel;
using Evrerel.BillingSystem;
using UnityEngine;
using Evrerel.Metrics;
using Evrerel.Network;
using MiniJSON;

public class StoreProvider {
    public delegate void OnSomethingChangedDelegate();
    /// <summary>
    /// Invoked after every purchase result and after every restore batch, even when no entry
    /// changed state.
    /// </summary>
    public static OnSomethingChangedDelegate OnSomethingChanged = null;

    public static OnSomethingChangedDelegate OnHiddenItemRestored;
    public static Func<string> StoreKey;
    private static StoreProvider _instance;
    public static Action<string> ShareFromStoreAction;
    /// <summary>
    /// Incremented by the constructor and decremented by the finalizer, so it counts instances that
    /// have not yet been finalized.
    /// </summary>
    public static int instanceCounter = 0;

    public event Action<string> OnItemOpen;
    public event Action<Billing.PurchaseResult> OnUnlockFailed;

    /// <summary>
    /// An entry's entryIndex is meant to equal its position here, because children lists, tab
    /// lists, banners and parentIndex all store positions in this list.
    /// </summary>
    private List<StoreEntry> storeEntries = new List<StoreEntry>();
    /// <summary>
    /// Keys are parent entry indices and values are child entry indices. Every entry added from
    /// JSON gets a key, even when its list is empty, but placeholder children created only by name
    /// do not. GetEntryChildren therefore throws a KeyNotFoundException for them.
    /// </summary>
    private Dictionary<int, List<int>> indexPathToChildrenIndeces = new Dictionary<int, List<int>>();
    /// <summary>
    /// tabItems, tabBanners and tabTitles are parallel lists indexed by tab index, and AddTab grows
    /// all three together. A banner slot holds -1 when the tab has none.
    /// </summary>
    private List<List<int>> tabItems = new List<List<int>>();
    private List<int> tabBanners = new List<int>();
    private List<string> tabTitles = new List<string>();
    bool makeAllItemsFree = false;
    bool disableUnlockAllItems = false;
    /// <summary>
    /// LoadStorePrefs re-reads prefs only while this is true, and it clears the flag as it starts.
    /// The initial value true makes the first call always parse.
    /// </summary>
    private bool updateStorePrefs = true;
    private Billing _billing;

    /// <summary>
    /// The setter pushes the value to every existing entry. Entries added later pick it up in
    /// AddStoreEntry.
    /// </summary>
    public bool MakeAllItemsFree {
        get {
            return makeAllItemsFree;
        }
        set {
            makeAllItemsFree = value;
            foreach (var entry in storeEntries)
            {
                entry.IsFree = makeAllItemsFree;
            }
        }
    }

    public bool DisableUnlockAllItems
    {
        get
        {
            return disableUnlockAllItems;
        }

        set
        {
            disableUnlockAllItems = value;
            foreach (var entry in storeEntries)
            {
                entry.unlockMode = UnlockMode.Buy;
            }
        }
    }

    public bool RemoveEnabled {
        get;
        private set;
    }

    public bool AutoResume {
        get;
        private set;
    }

    public bool PackProgressEnabled {
        get;
        private set;
    }

    public StoreProvider()
    {
        instanceCounter++;
    }

    /// <summary>
    /// InitBilling must run before Init. Init calls _billing.GetItemDetail and RestoreItems, and
    /// the detail, purchase and restore handlers need to be attached before those requests go out.
    /// </summary>
    public static StoreProvider Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new StoreProvider();

                InternetChecker.Instance.InternetAvailableAction += _instance.InternetConnectionExists;
                _instance.InitBilling();
                _instance.Init();
            }
            return _instance;
        }
    }

    /// <summary>
    /// For each entry, finds the first slot in storeIDs that equals id and sets the price in that
    /// same slot. An id shared by several entries updates all of them. For example, with storeIDs
    /// [base, sale] and id = sale, the call is SetPrice(1, ...).
    /// </summary>
    private void DetailsUpdated(string id, string price, double priceValue) {
        foreach (var se in storeEntries) {
            for (int i = 0; i < se.storeIDs.Count; i++) {
                if (se.storeIDs[i] == id) {
                    se.SetPrice(i, price, priceValue);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// On Success or Owned, only the first entry holding the id is handled: it and its descendants
    /// become bought, its parent is told its state changed, and it is installed. On any other
    /// result, failures other than UserCancelled are reported and the first matching entry is reset
    /// to Stored.
    /// </summary>
    private void BillingPurchaseItem(string id, Billing.PurchaseResult resultCode) {
        Debug.Log("StoreProvider.OnPurchaseItem id = " + id + ", result code: " + resultCode);

        if (resultCode == Billing.PurchaseResult.Success || resultCode == Billing.PurchaseResult.Owned) {
            Analytics.LogEvent("BuyComplete", id, true);
            Debug.Log("BuyComplete " + id);
                foreach (StoreEntry se in storeEntries) {
                if (se.HasStoreID(id)) {
                    OnPurchaseItem(se.entryIndex, resultCode);
                    if(se.parentIndex != -1) {
                        StoreEntry pse = storeEntries[se.parentIndex];
                        pse.ForceStateChanged();
                    }
                    // An Owned result only changes the state. Install(true) runs for every other
                    // success.
                    if (resultCode != Billing.PurchaseResult.Owned) {
                        se.Install(true);
                    }
                    break;
                }
            }
        } else {
            if(resultCode != Billing.PurchaseResult.UserCancelled && OnUnlockFailed != null) {
                OnUnlockFailed(resultCode);
            }
            foreach (StoreEntry se in storeEntries) {
                if (se.HasStoreID(id)) {
                    se.State = StoreItemState.Stored;
                    break;
                }
            }
        }
        if (OnSomethingChanged != null) {
            OnSomethingChanged();
        }
    }

    /// <summary>
    /// Moves Stored to StoreItemBought and leaves any other state as it is. It then recurses
    /// through the children recorded in the map, so it relies on child links forming a tree.
    /// </summary>
    private void OnPurchaseItem(int index, Billing.PurchaseResult resultCode) {
        var se = storeEntries[index];
        if (se.State == StoreItemState.Stored) {
            se.State = StoreItemState.StoreItemBought;
        }
        Debug.Log("StoreProvider.OnPurchaseItem index = " + index + ", code: " + resultCode
            + ", children = " + se.HasChildren);
        if (se.HasChildren) {
            foreach (int child in indexPathToChildrenIndeces[se.entryIndex]) {
                var chse = storeEntries[child];
                Debug.Log("Buy child " + chse.title);
                OnPurchaseItem(chse.entryIndex, resultCode);
            }
        }
    }

    /// <summary>
    /// Returns false for an entry with no children, and true only when none of its children is
    /// still Stored.
    /// </summary>
    public bool BoughtAllChildren(StoreEntry se) {
        if (!se.HasChildren) {
            return false;
        }
        foreach (int child in indexPathToChildrenIndeces[se.entryIndex]) {
            var chse = storeEntries[child];
            if (chse.State == StoreItemState.Stored) {
                return false;
            }
        }
        return true;
    }

    public List<int> GetEntryChildren(StoreEntry se) {
        return indexPathToChildrenIndeces[se.entryIndex];
    }

    /// <summary>
    /// For each restored id, only the first entry that has the id and is still Stored becomes
    /// bought, together with its children, and is then installed. If any entry changed, tab prefs
    /// are forced to rebuild against the new states, and OnHiddenItemRestored fires afterwards.
    /// </summary>
    public void BillingRestoredItems(string[] itemIDs) {
        var somethingChanged = false;
        foreach (string id in itemIDs) {
            Analytics.LogEvent("RestoreComplete", id, true);
            foreach (StoreEntry se in storeEntries) {
                if (se.HasStoreID(id) && se.State == StoreItemState.Stored) {
                    somethingChanged = true;
                    OnPurchaseItem(se.entryIndex, Billing.PurchaseResult.Owned);
                    se.Install(false);
                    break;
                }
            }
        }

        if (OnSomethingChanged != null) {
            OnSomethingChanged();
        }

        if (somethingChanged) {
            updateStorePrefs = true;
            LoadStorePrefs();
            if(OnHiddenItemRestored != null) {
                OnHiddenItemRestored();
            }
        }
    }

    /// <summary>
    /// InitGoogle is called only when a StoreKey callback is set and it returns a non-empty key.
    /// The event handlers are attached either way.
    /// </summary>
    public void InitBilling()
    {
        _billing = Billing.Instance;
        if (StoreKey != null) {
            string storeKey = StoreKey();
            if (!string.IsNullOrEmpty(storeKey)) {
                _billing.InitGoogle(storeKey);
            }
        }
        _billing.BillingItemUpdated += DetailsUpdated;
        _billing.BillingPurchaseResult += BillingPurchaseItem;
        _billing.BillingRestoredItems += BillingRestoredItems;
    }

    /// <summary>
    /// Parsing must come first because TotalStoreString is built from the parsed entries. The prefs
    /// download started by UpdateStore finishes asynchronously, so its result applies only at a
    /// later LoadStorePrefs call.
    /// </summary>
    public void Init()
    {
        string jsonPath = Path.Combine(Application.streamingAssetsPath, Path.Combine("Store", TuneStore.StoreFileName));
        ParseJSONStore(jsonPath);

        _billing.GetItemDetail(TotalStoreString);
        UpdateStore();

        _billing.RestoreItems();
        CheckContentVersion();
    }

    /// <summary>
    /// Each entry's last seen version is stored in PlayerPrefs under inappID + "_v", with a default
    /// of 1. For example, a stored 1 with Version 2 and LoadedSize &gt; 0 uninstalls the content,
    /// sets PrevInstalled and raises shouldUpdateProduct. The new version is then saved, so the
    /// same upgrade is not repeated on the next launch.
    /// </summary>
    private void CheckContentVersion()
    {
        foreach (var se in storeEntries)
        {
            string key = se.inappID;
            string keyVersion = key + "_v";
            int actualVersion = PlayerPrefs.GetInt(keyVersion, 1);
            
            if(se.ShouldMoveFiles)
            {
                se.UninstallOlderFiles();
            }

            if (actualVersion < se.Version && se.LoadedSize > 0)
            {
                se.Uninstall(true);
                se.PrevInstalled = true;
                shouldUpdateProduct = true;
            }
            PlayerPrefs.SetInt(keyVersion, se.Version);
        }
    }

    /// <summary>
    /// Joins the non-empty storeStrings with single spaces, adding no leading or trailing space.
    /// For example, "a", "" and "b c" give "a b c".
    /// </summary>
    public string TotalStoreString {
        get {
            string res = string.Empty;
            foreach (var se in storeEntries) {
                string itemString = se.storeStrings;
                if (!string.IsNullOrEmpty(itemString)) {
                    if (!string.IsNullOrEmpty(res))
                        res += " ";
                    res += itemString;
                }
            }
            return res;
        }
    }

    /// <summary>
    /// Uses the first entry with a matching inappID and treats any state other than Stored as
    /// bought. An unknown inappID returns true.
    /// </summary>
    public bool ItemBought(string inappID) {
        foreach (StoreEntry se in storeEntries) {
            if (se.inappID == inappID) {
                return se.State != StoreItemState.Stored;
            }
        }
        return true;
    }

    /// <summary>
    /// Uses the first matching entry. As with ItemBought, an unknown inappID returns true.
    /// </summary>
    public bool ItemInstalled(string inappID)
    {
        foreach (StoreEntry se in storeEntries)
        {
            if (se.inappID == inappID)
            {
                return se.State == StoreItemState.Installed;
            }
        }
        return true;
    }

    /// <summary>
    /// Returns without adding anything when the text is not a JSON object or lacks a StoreItems
    /// list. The non-generic IDictionary indexer returns null for a missing key rather than
    /// throwing.
    /// </summary>
    private void ParseJSONStore(string path)
    {
        string str = Utils.LoadTextFromStreamingAssets(path);
        IDictionary json = Json.Deserialize(str) as Dictionary<string, object>;
        if (json == null) {
            return;
        }
        var itemList = json["StoreItems"] as List<object>;
        if(itemList == null) {
            return;
        }
        // Top-level items are added with tab -1. Their tab placement comes later from the prefs
        // file.
        foreach(IDictionary itemInfo in itemList) {
            AddStoreEntry(itemInfo, -1);
        }
        // Children are linked only after every item has been added, because a child can be named
        // before its own definition appears.
        foreach(var se in storeEntries) {
            if(indexPathToChildrenIndeces.ContainsKey(se.entryIndex)) {
                foreach(int child in indexPathToChildrenIndeces[se.entryIndex]) {
                    se.AddChild(storeEntries[child]);
                    storeEntries[child].Parent = se;
                }
            }
        }
        // An explicit ParentStoreID overrides the Parent set by the previous pass. If no entry has
        // that inappID, Parent becomes null.
        foreach(var se in storeEntries) {
            if(se.ParentStoreID != null)
            {
                StoreEntry peArray = GetStoreEntryByInAppID(se.ParentStoreID);
                se.Parent = peArray;
            }
        }
        // LoadState runs only once every entry and every link exists.
        foreach (var se in storeEntries) {
            se.LoadState();
        }

        InternetChecker.Instance.ForceCheck();
    }

    /// <summary>
    /// Without a Tabs key the method returns before touching flags, colours or decorations, so
    /// those keep their previous values. Items that cannot be found are logged and skipped. Hidden
    /// items are left out of tab lists.
    /// </summary>
    private void ParseJSONStorePrefs(string path)
    {
        string str = File.ReadAllText(path);
        IDictionary json = Json.Deserialize(str) as Dictionary<string, object>;
        if(json == null) {
            return;
        }

        if(!json.Contains("Tabs")) {
            return;
        }
        var arr = json["Tabs"] as List<object>;
        foreach(IDictionary tabInfo in arr) {
            string tabTitle = tabInfo["title"] as string;
            int tabIndex = AddTab(tabTitle);
            if(tabInfo.Contains("banner")) {
                string bannerString = tabInfo["banner"] as string;
                int bannerIndex = GetEntryIndexByInAppID(bannerString);
                if(bannerIndex == -1) {
                    Debug.LogError("Not found banner id = " + bannerString + " for tab " + tabTitle);
                } else {
                    tabBanners[tabIndex] = bannerIndex;
                    storeEntries[bannerIndex].tabIndex = tabIndex;
                }
            }
            if(tabInfo.Contains("items")) {
                var itemsArr = tabInfo["items"] as List<object>;
                foreach(string item in itemsArr) {
                    int mainItemIndex = GetEntryIndexByInAppID(item);
                    if(mainItemIndex == -1) {
                        Debug.LogError("Not found item id = " + item + " for tab " + tabTitle);
                    } else if(!storeEntries[mainItemIndex].Hidden) {
                        tabItems[tabIndex].Add(mainItemIndex);
                        storeEntries[mainItemIndex].tabIndex = tabIndex;
                    }
                }
            }
        }
        if(json.Contains("images")) {
            var imageObj = json["images"] as Dictionary<string, object>;
            foreach(var kp in imageObj) {
                var storeEntry = GetStoreEntryByInAppID(kp.Key);
                if(storeEntry != null) {
                    storeEntry.ImageTag = kp.Value as string;
                }
            }
        }
        if(json.Contains("videos")) {
            var videoObj = json["videos"] as Dictionary<string, object>;
            foreach(var kp in videoObj) {
                var storeEntry = GetStoreEntryByInAppID(kp.Key);
                if(storeEntry != null) {
                    storeEntry.VideoTag = kp.Value as string;
                }
            }
        }
        if(json.Contains("removeEnabled")) {
            // Only the value 1 means true, and a missing key also means true. For example,
            // "removeEnabled": 0 gives false.
            RemoveEnabled = Convert.ToInt16(json["removeEnabled"]) == 1;
        } else {
            RemoveEnabled = true;
        }
        
        if(json.Contains("autoResume")) {
            AutoResume = Convert.ToInt16(json["autoResume"]) == 1;
        } else {
            AutoResume = true;
        }
        if(json.Contains("packProgressEnabled")) {
            PackProgressEnabled = Convert.ToInt16(json["packProgressEnabled"]) == 1;
        } else {
            PackProgressEnabled = true;
        }
        // Decorations are reset on every entry before being reapplied, so an item dropped from the
        // prefs loses its border, bubble and sale.
        foreach(var se in storeEntries) {
            se.bordersEnabled = false;
            se.bubbleType = BubbleType.None;
            se.activeStoreIDIndex = 0;
        }
        if(json.Contains("interfaceColorUnlock")) {
            interfaceColorUnlock = StoreHelper.ToColor(json["interfaceColorUnlock"]);
        } else {
            interfaceColorUnlock = null;
        }
        if(json.Contains("interfaceColorShop")) {
            interfaceColorShop = StoreHelper.ToColor(json["interfaceColorShop"]);
        } else {
            interfaceColorShop = null;
        }
        // A missing key yields null here, so the section is simply skipped.
        var bordersArr = json["bordersEnabled"] as List<object>;
        if(bordersArr != null) {
            foreach(string borderItem in bordersArr) {
                int itemIndex = GetEntryIndexByInAppID(borderItem);
                if(itemIndex != -1) {                    
                    storeEntries[itemIndex].bordersEnabled = true;
                }
            }
        }
        var bubblesArr = json["bubbles"] as List<object>;
        if(bubblesArr != null) {
            foreach(IDictionary bubble in bubblesArr) {
                string bubbleItem = bubble["inappID"] as string;
                string bubbleTypeString = bubble["type"] as string;
                string bubbleTextString = bubble["text"] as string;
                int itemIndex = GetEntryIndexByInAppID(bubbleItem);
                if(itemIndex != -1) {                    
                    storeEntries[itemIndex].bubbleText = bubbleTextString;
                    // Any type other than "Star", including a missing one, becomes Special.
                    storeEntries[itemIndex].bubbleType = bubbleTypeString == "Star" ? BubbleType.Star : BubbleType.Special;
                }
            }
        }
        var salesArr = json["sales"] as List<object>;
        if(salesArr != null) {
            foreach(string saleItem in salesArr) {
                int itemIndex = GetEntryIndexByInAppID(saleItem);
                if(itemIndex != -1) {                    
                    // Index 1 selects an entry's second store id. GetStoreItem then also requests
                    // details for the base id at index 0.
                    storeEntries[itemIndex].activeStoreIDIndex = 1;
                }
            }
        }
        if(json.Contains("unlocks")) {
            var unlocksArr = json["unlocks"] as List<object>;
            foreach(IDictionary unlockItem in unlocksArr) {
                string inappId = unlockItem["inappID"] as string;
                string unlockModeStr = unlockItem["mode"] as string;
                // An unknown or missing mode maps to Buy.
                UnlockMode unlockMode = unlockModeStr == "twitter" ? UnlockMode.Twitter : (unlockModeStr == "subscribe" ? UnlockMode.Subscribe : (unlockModeStr == "facebook" ? UnlockMode.Facebook : UnlockMode.Buy));
                int itemIndex = GetEntryIndexByInAppID(inappId);
                if(itemIndex != -1) {                    
                    storeEntries[itemIndex].unlockMode = unlockMode;
                }
            }
        }

        if (json.Contains("AppOfTheDay"))
        {
            // A value of 1 makes every entry free, and any other value makes every entry not free.
            int AppOfTheDayState = Convert.ToInt32(json["AppOfTheDay"]);
            foreach(StoreEntry se in storeEntries)
            {
                se.IsFree = (AppOfTheDayState == 1) ? true : false;
                Debug.Log("StoreEntry " + se.inappID + " is free");
            }

            makeAllItemsFree = true;
        }
    }

    /// <summary>
    /// Deletes the file when it exists but is not a JSON object with a Tabs list, and leaves a
    /// missing file alone. Callers then treat "file exists" as "file is valid".
    /// </summary>
    private void CheckStorePrefs(string prefsPath)
    {
        bool shouldDelete = false;
        if(File.Exists(prefsPath)) {
            string oldContent = File.ReadAllText(prefsPath);
            IDictionary oldJson = Json.Deserialize(oldContent) as Dictionary<string, object>;
            if(oldJson == null) {
                shouldDelete = true;
            } else {
                var arr = oldJson["Tabs"] as List<object>;
                if(arr == null) {
                    shouldDelete = true;
                }
            }
        }
        if(shouldDelete) {
            File.Delete(prefsPath);
        }
    }

    /// <summary>
    /// Uses the cached prefs file and falls back to a copy of the bundled file when the cached one
    /// is missing or was deleted as invalid. All tab lists are emptied and every entry's tabIndex
    /// is reset to -1 before reparsing, so no assignment from the previous prefs survives.
    /// </summary>
    public void LoadStorePrefs()
    {
        Debug.Log("Load Store Prefs");
        if(!updateStorePrefs) {
            Debug.Log("Load Store Prefs returned with no update");
            return;
        }
        
        string jsonPathPersistent = Path.Combine(StoreDir(), TuneStore.StorePrefsName);
        CheckStorePrefs(jsonPathPersistent);

        if(!File.Exists(jsonPathPersistent)) {
            StoreHelper.CopyFileFromStreamingAssets(Path.Combine("Store", TuneStore.StorePrefsName), jsonPathPersistent);
        }                

        updateStorePrefs = false;
        foreach(var arr in tabItems) {
            arr.Clear();
        }
        tabItems.Clear();
        tabBanners.Clear();
        tabTitles.Clear();
        foreach(var se in storeEntries) {
            se.tabIndex = -1;
        }
        ParseJSONStorePrefs(jsonPathPersistent);
    }

    /// <summary>
    /// Returns the index of the new tab, which is the last position in all three parallel lists.
    /// </summary>
    private int AddTab(string title) {
        tabItems.Add(new List<int>());
        tabBanners.Add(-1);
        tabTitles.Add(title);
        return tabItems.Count-1;
    }

    public string GetTabTitle(int i) {
        return tabTitles[i];
    }

    public int GetTabCount() {
        return tabItems.Count;
    }

    /// <summary>
    /// Appends empty item lists only. tabBanners and tabTitles do not grow with it.
    /// </summary>
    public void SetTabCount(int tabCount) {
        for(int i = 0; i < tabCount; i++) {
            tabItems.Add(new List<int>());
        }
    }

    /// <summary>
    /// There is always exactly one section, and GetItemsCount ignores its section argument.
    /// </summary>
    public int GetSectionsCount(int tabIndex) {
        return 1;
    }

    public int GetItemsCount(int tabIndex, int section)
    {
        return tabItems[tabIndex].Count;
    }

    /// <summary>
    /// A section of -1 selects the tab's banner, which is valid only at index 0. Any other section
    /// selects the item at index in the tab. Returns null when out of range. Price details are
    /// requested on demand for the active store id, and also for the base id when a sale id is
    /// active.
    /// </summary>
    public StoreEntry GetStoreItem(int tabIndex, int section, int index)
    {
        int entryIndex = section == -1 ? GetBannerStoreEntryIndex(tabIndex, index) : GetStoreEntryIndex(tabIndex, section, index);
        if(entryIndex == -1) {
            return null;
        }
        if(!storeEntries[entryIndex].SellPriceAvailable) {
            _billing.GetItemDetail(storeEntries[entryIndex].storeIDs[storeEntries[entryIndex].activeStoreIDIndex]);
        }
        if (storeEntries[entryIndex].activeStoreIDIndex != 0)
        {
            if (!storeEntries[entryIndex].BasePriceAvailable)
            {
                _billing.GetItemDetail(storeEntries[entryIndex].storeIDs[0]);
            }
        }
        
        return storeEntries[entryIndex];
    }

    public StoreEntry GetStoreEntryByIndex(int index)
    {
        return storeEntries[index];
    }

    /// <summary>
    /// Linear scan that returns the first position with a matching inappID, or -1.
    /// </summary>
    public int GetEntryIndexByInAppID(string inappID) {
        for(int i = 0; i < storeEntries.Count; i++) {
            if(storeEntries[i].inappID == inappID) {
                return i;
            }
        }
        return -1;
    }

    public StoreEntry GetStoreEntryByInAppID(string inappID) {
        for(int i = 0; i < storeEntries.Count; i++) {
            if(storeEntries[i].inappID == inappID) {
                return storeEntries[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Only the upper bounds are checked, and section plays no part.
    /// </summary>
    private int GetStoreEntryIndex(int tabIndex, int section, int index) {
        if(tabIndex >= tabItems.Count || index >= tabItems[tabIndex].Count) {
            return -1;
        }
        return tabItems[tabIndex][index];
    }

    /// <summary>
    /// A tab has at most one banner, so any index of 1 or more gives -1. A tab without a banner
    /// also gives -1 through its slot value.
    /// </summary>
    private int GetBannerStoreEntryIndex(int tabIndex, int index) {
        if(tabIndex >= tabItems.Count || index >= 1) {
            return -1;
        }
        return tabBanners[tabIndex];
    }

    private void HandleOnItemOpen(string obj) {
        if(OnItemOpen != null) {
            OnItemOpen(obj);
        }
    }

    /// <summary>
    /// Appends an entry with a single store id and an empty price slot. It is placed in no tab and
    /// has no entry in the children map.
    /// </summary>
    public StoreEntry AddStoreEntry(string inapp_id, string store_id)
    {
        StoreEntry storeEntry = new StoreEntry(inapp_id);

        // extras
        storeEntry.storeIDs.Add(store_id);
        storeEntry.prices.Add("");
        storeEntry.activeStoreIDIndex = 0;

        storeEntries.Add(storeEntry);

        storeEntry.entryIndex = storeEntries.Count - 1;
        storeEntry.RequestDetails();
        if(makeAllItemsFree) {
            storeEntry.IsFree = true;
        }
        if (disableUnlockAllItems)
        {
            storeEntry.unlockMode = UnlockMode.Buy;
        }
        return storeEntry;
    }

    /// <summary>
    /// If an entry with the same inappID already exists, usually a placeholder created as someone's
    /// child, the new entry replaces it in place, keeps its parentIndex, and starts as bought when
    /// that parent is not Stored. For example, if A lists child B before B is defined, B is
    /// appended at 1 with parentIndex 0, and B's own definition later replaces storeEntries[1]
    /// while keeping parentIndex 0.
    /// </summary>
    public void AddStoreEntry(IDictionary json, int tabIndex) {
        List<object> childrenArr = json["children"] as List<object>;

        int childrenCapacity = childrenArr != null ? childrenArr.Count : 0;       
        StoreEntry storeEntry = new StoreEntry(json);
        storeEntry.tabIndex = tabIndex;
        storeEntry.OnItemOpen += HandleOnItemOpen;
        if (makeAllItemsFree) {
            storeEntry.IsFree = true;
        }
        if (disableUnlockAllItems)
        {
            storeEntry.unlockMode = UnlockMode.Buy;
        }

        // если упомянут родитель - то вычленяем момент с бандлом и покупаем все
        int entryIndex = -1;
        for (int i = 0; i < storeEntries.Count && entryIndex == -1; i++)
        {
            if (storeEntries[i].inappID == storeEntry.inappID)
            {
                storeEntry.parentIndex = storeEntries[i].parentIndex;
                if (storeEntries[storeEntry.parentIndex].State != StoreItemState.Stored)   
                {                    
                    storeEntry.State = StoreItemState.StoreItemBought;
                }
                storeEntries[i] = storeEntry;                
                entryIndex = i;
                break;
            }
        }
        if(entryIndex == -1) {
            storeEntry.parentIndex = -1;
            entryIndex = storeEntries.Count;
            storeEntries.Add(storeEntry);
        }
        // ParseJSONStore passes -1, so items from the store file are never placed in a tab here.
        if(tabIndex != -1) {
            tabItems[storeEntry.tabIndex].Add(entryIndex);
        }
        storeEntry.entryIndex = entryIndex;
        List<int> children = new List<int>(childrenCapacity);

        if(childrenArr != null) {            
            // A child is found by inappID. An unknown child gets a name-only placeholder, which is
            // replaced when its own definition is parsed. Children take the parent's entry index
            // and tab.
            foreach(string childStr in childrenArr) {
                int childEntryIndex = -1;
                for(int i = 0; i < storeEntries.Count && childEntryIndex == -1; i++) {
                    if(storeEntries[i].inappID == childStr) {
                        childEntryIndex = i;
                        break;
                    }
                }
                if(childEntryIndex == -1) {
                    childEntryIndex = storeEntries.Count;
                    StoreEntry childStoreEntry = new StoreEntry(childStr);
                    storeEntries.Add(childStoreEntry);
                }

                storeEntries[childEntryIndex].parentIndex = entryIndex;
                storeEntries[childEntryIndex].entryIndex = childEntryIndex;
                storeEntries[childEntryIndex].tabIndex = tabIndex;

                children.Add(childEntryIndex);                
            }
        }
        // A repeated key is logged and its children list is overwritten.
        if(indexPathToChildrenIndeces.ContainsKey(entryIndex)) {            
            Debug.LogError("Something WRONG happened in store!");
            indexPathToChildrenIndeces[entryIndex] = children;
        } else {
            indexPathToChildrenIndeces.Add(entryIndex, children);
        }
    }
    
    /// <summary>
    /// Checks only entries listed in tabs and ignores hidden ones. Returns true when no tab has any
    /// items.
    /// </summary>
    public bool AllSimpleItemsBought
    {
        get {
            foreach (var tabArr in tabItems) {
                foreach (int i in tabArr)
                {
                    var storeEntry = GetStoreEntryByIndex(i);
                    if (storeEntry != null && !storeEntry.Hidden && storeEntry.State == StoreItemState.Stored)
                    {                    
                        return false;
                    }
                }
            }
            return true;
        }
    }
    
    /// <summary>
    /// Creates Store under the temporary cache path the first time it is needed.
    /// </summary>
    private static string StoreDir() {
	    string dir = Path.Combine(Application.temporaryCachePath, "Store");
	    if (!Directory.Exists(dir)) {
		    Directory.CreateDirectory(dir);
	    }
        return dir;
    }

    /// <summary>
    /// Downloads into a "_t" file, validates it, then replaces the cached prefs and sets
    /// updateStorePrefs. If the file was invalid, CheckStorePrefs deletes it and the existence
    /// check stops the copy. A status other than Loaded changes nothing.
    /// </summary>
    public void UpdateStore()
    {
		Singleton<Dispatcher>.Instance.Ensure();

		string urlJson = TuneStore.StoreServerURL + TuneStore.StorePrefsName;
		string prefsPath = Path.Combine(StoreDir(), TuneStore.StorePrefsName);
		string prefsPathDownload = Path.Combine(StoreDir(), TuneStore.StorePrefsName + "_t");
		DownloadFile.LoadWithDate(new System.Uri(urlJson), prefsPathDownload, (DownloadFile.DownloadStatus status) => {
            Debug.Log("JSON downloaded with status " + status);
            if (status == DownloadFile.DownloadStatus.Loaded)
            {				
                Debug.Log("StorePrefs loaded to " + prefsPathDownload);
                CheckStorePrefs(prefsPathDownload);
                if (!File.Exists(prefsPathDownload))
                {
                    return;
                }
                if (File.Exists(prefsPath))
                {
                    File.Delete(prefsPath);
                }
                File.Copy(prefsPathDownload, prefsPath);				
                updateStorePrefs = true;
			}	
		});
    }

    /// <summary>
    /// Installs every entry still in StoreItemBought each time the internet checker reports a
    /// connection.
    /// </summary>
    private void InternetConnectionExists()
    {
        foreach (var entry in storeEntries)
        {
            if (entry.State == StoreItemState.StoreItemBought)
            {
                entry.Install(false);
            }
        }
    }

    public bool UnsupportedByDevice(string identificator)
    {
        return false;
    }

    /// <summary>
    /// Detaches every entry's OnItemOpen handler and all Billing handlers, then empties the entry
    /// list.
    /// </summary>
    public void Clear()
    {
        foreach( StoreEntry storeEntry in storeEntries) {
            storeEntry.OnItemOpen -= HandleOnItemOpen;
        }
        storeEntries.Clear();
        _billing.BillingItemUpdated -= DetailsUpdated;
        _billing.BillingPurchaseResult -= BillingPurchaseItem;
        _billing.BillingRestoredItems -= BillingRestoredItems;
    }

    public void ShareFromStore(string inappID) {
        Debug.Log("ShareFromStore " + inappID);
        if(ShareFromStoreAction != null) {
            ShareFromStoreAction(inappID);
        }
    }
        
    ~StoreProvider() {
        Clear();
        instanceCounter--;
    }
    
	public Color? interfaceColorUnlock;
	public Color? interfaceColorShop;
    /// <summary>
    /// Set by CheckContentVersion when installed content is uninstalled because its version
    /// increased. Nothing in this class resets it.
    /// </summary>
    public bool shouldUpdateProduct;
}
