/*
 * Models one purchasable store item. It builds the item from a parsed JSON dictionary, tracks its
 * purchase state and localized prices, and downloads its content files into a shared Storage
 * directory. State and the "_extracted", "_upd" and "_userPaused" flags are persisted in
 * PlayerPrefs under keys derived from inappID. Setting State or ButtonState raises StateChanged
 * and tells the Parent entry, which rebuilds its own state from its children. DownloadContent
 * fetches one incomplete file at a time through RemoteFileLoader, and StoreEntryProgress and
 * StoreEntryComplete report sizes back. Once every size matches its target, a .zip first file is
 * extracted in the background and the entry becomes Installed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Evrerel;
using Evrerel.BillingSystem;
using Evrerel.IO;
using Evrerel.Metrics;
using Evrerel.Share;
using UnityEngine;

public class StoreEntry
{
    /// <summary>
    /// None is another name for StoreItemState.Stored, the state in which the State setter maps the
    /// button to Buy.
    /// </summary>
    public static class StoreEntryState { public const StoreItemState None = StoreItemState.Stored; }
    /// <summary>
    /// Raised by the State and ButtonState setters and by ForceStateChanged. Listeners read the new
    /// values from the entry itself.
    /// </summary>
    public event Action<StoreEntry> StateChanged;
    /// <summary>
    /// Raised by the Progress setter and the State setter, and by PrevInstalled when its value
    /// changes. The float is the loaded fraction, between 0 and 1 for consistent sizes.
    /// </summary>
    public event Action<StoreEntry, float> ProgressChanged;
    public event Action<StoreEntry> BasePriceChanged;
    public event Action<StoreEntry> SellPriceChanged;
    /// <summary>
    /// Receives inappID when an action runs while the button is in the Open state.
    /// </summary>
    public event Action<string> OnItemOpen;

    public string title;
    public string description;
    public string inappID;
    public List<string> storeIDs;
    /// <summary>
    /// prices and priceValues run parallel to storeIDs: index i holds the price for storeIDs[i],
    /// and index 0 is the base price.
    /// </summary>
    public List<string> prices;
    public List<double> priceValues;
    /// <summary>
    /// files, targetSizes and loadedSizes are parallel lists. They are created only when the JSON
    /// has a "files" key; otherwise all three stay null and FilesCount is 0.
    /// </summary>
    public List<string> files;

    private StoreEntry _parent;

    public List<StoreEntry> children = new List<StoreEntry>();
    private string _parentStoreID;

    /// <summary>
    /// Sum of targetSizes for this entry's own files. The DataSize property replaces it with the
    /// children's total when children exist.
    /// </summary>
    public long dataSize;
    public List<long> loadedSizes;
    public List<long> targetSizes;

    public bool canOpen;
    private bool _hidden;

    /// <summary>
    /// Mirrors the PlayerPrefs key "&lt;inappID&gt;_upd". Change it through PrevInstalled so the
    /// value is saved and listeners are told.
    /// </summary>
    public bool _prevInstalled;
    private bool _extractInProgress;

    /// <summary>
    /// Selects which store ID is bought and which price SellPrice shows. SellPrice resets it to 0
    /// when it is out of range.
    /// </summary>
    public int activeStoreIDIndex;
    public string textureName;
    /// <summary>
    /// Written by the Parent setter: the provider index of the parent, or -1 when there is none.
    /// </summary>
    public int parentIndex;
    public int tabIndex;
    public bool enabled;
    public int entryIndex;
    public int bannerIndex;
    public bool bordersEnabled;
    private string imageTag;
    private string videoTag;
    private StoreItemState _state;
    private StoreActionButtonState _buttonState;
    public string bubbleText = string.Empty;
    public BubbleType bubbleType;
    public UnlockMode unlockMode;
    private float _progress;
    public bool IsFree;
    /// <summary>
    /// 1 means the user paused downloading, stored under "&lt;inappID&gt;_userPaused". While it is
    /// 1, Install(false) does nothing.
    /// </summary>
    private int _isUserPaused;

    /// <summary>
    /// Each constructor increments this (the JSON and id constructors through this()), and the
    /// finalizer decrements it, so it counts entries not yet finalized.
    /// </summary>
    public static int instanceCounter = 0;

    public StoreEntry()
    {
        ++instanceCounter;
    }

    /// <summary>
    /// Expects "inappID" and a "storeIDs" list of strings; the other keys are optional.
    /// "parentBundle" only records ParentStoreID and does not set Parent. State is not read here,
    /// so LoadState has to run before State reflects PlayerPrefs.
    /// </summary>
    public StoreEntry(IDictionary json) : this()
    {
        inappID = json["inappID"] as string;
        title = json["title"] as string;
        if (title == null)
        {
            // When no title is given, a key is built from the id; for inappID "pack1" it becomes
            // "pack1_title" before localization.
            title = inappID + "_title";
        }
        title = Localization.Localize(title, "store");
        storeIDs = (json["storeIDs"] as List<object>).Cast<string>().ToList ();
        if (json.Contains("canOpen"))
        {
            // Flags are parsed as integers and only the value 1 counts as true, so 2 or 0 give
            // false.
            canOpen = Convert.ToInt16(json["canOpen"]) == 1;
        }
        if (json.Contains("hidden"))
        {
            _hidden = Convert.ToInt16(json["hidden"]) == 1;
        }
        if (json.Contains("parentBundle"))
        {
            ParentStoreID = json["parentBundle"] as string;
        }
        activeStoreIDIndex = 0;
        // Every price slot starts as an empty string, so the *PriceAvailable checks report false
        // until SetPrice fills it, and SetPrice can assign by index.
        prices = new List<string>(storeIDs.Count);
        priceValues = new List<double>(storeIDs.Count);
        for (int i = 0; i < storeIDs.Count; ++i)
        {
            prices.Add(string.Empty);
            priceValues.Add(0.0);
        }

        if (json.Contains("files"))
        {
            IList filesData = json["files"] as List<object>;
            files = new List<string>();
            targetSizes = new List<long>();
            loadedSizes = new List<long>();

            // Each element needs "filename" and "filesize". The size goes through Convert.ToInt32,
            // so it must fit in an Int32 even though it is stored as long.
            foreach (IDictionary fileElementData in filesData)
            {
                targetSizes.Add(Convert.ToInt32(fileElementData["filesize"]));
                files.Add(fileElementData["filename"] as string);
                loadedSizes.Add(0);
            }
            // Only entries with files subscribe. When the loader creates a remote file at one of
            // this entry's paths, OnCreatedRemoteFile registers the progress and completion
            // callbacks for it.
            RemoteFileLoader.RemoteFileAdded += OnCreatedRemoteFile;

            // Files left on disk from an earlier session seed loadedSizes. Progress then resumes
            // from the bytes already present instead of from zero.
            for (int i = 0; i < FilesCount; ++i)
            {
                string path = GetDataPath(i);
                if (File.Exists(path))
                {
                    loadedSizes[i] = new FileInfo(path).Length;
                }
            }
            dataSize = targetSizes.Sum();
        }

        // A missing key or an unrecognized string falls back to UnlockMode.Buy.
        if (json.Contains("unlockMode"))
        {
            string unlockModeStr = json["unlockMode"] as string;
            switch (unlockModeStr)
            {
                case "twitter":
                    unlockMode = UnlockMode.Twitter;
                    break;
                case "subscribe":
                    unlockMode = UnlockMode.Subscribe;
                    break;
                case "facebook":
                    unlockMode = UnlockMode.Facebook;
                    break;
                default:
                    unlockMode = UnlockMode.Buy;
                    break;
            }
        }
        else
        {
            unlockMode = UnlockMode.Buy;
        }

        string entryDescription = Localization.Localize(inappID + "_detail_desc", "store");
        description = entryDescription;

        // On non-tablets the short text replaces the long description only when Localize returns
        // something other than the key it was given.
        if (!StoreHelper.IsTablet)
        {
            string tagname = inappID + "_detail_desc_short";
            string entryDescriptionShort = Localization.Localize(tagname, "store");
            if (tagname != entryDescriptionShort)
            {
                description = entryDescriptionShort;
            }
        }

        // Entries without the key are enabled. Disabled entries show "COMING_SOON" as their price
        // and ignore both action methods.
        if (json.Contains("enabled"))
        {
            enabled = Convert.ToInt16(json["enabled"]) == 1;
        }
        else
        {
            enabled = true;
        }

        // Computed from the files found on disk; children are not attached yet at this point.
        Progress = CalculateProgress();

        bannerIndex = 0;

        // Read straight into the field rather than through PrevInstalled, so nothing is written
        // back and no event fires during construction.
        _prevInstalled = Convert.ToBoolean(PlayerPrefs.GetInt(inappID + "_upd", 0));
        LoadUserPaused();
    }

    /// <summary>
    /// Minimal entry with no files and no price slots. enabled is false, so SellPrice and BasePrice
    /// return "COMING_SOON" and never index the empty prices list. The state is read into the field
    /// directly, so no events fire and nothing is persisted.
    /// </summary>
    public StoreEntry(string _inappID) : this()
    {
        title = string.Empty;
        inappID = _inappID;
        storeIDs = new List<string>();
        prices = new List<string>();
        description = string.Empty;
        enabled = false;
        _state = (StoreItemState)PlayerPrefs.GetInt(inappID);
    }


    /// <summary>
    /// Runs when the garbage collector finalizes the entry and balances the constructor increment
    /// of instanceCounter.
    /// </summary>
    ~StoreEntry()
    {
        --instanceCounter;
    }

    #region Files
    /// <summary>
    /// Example: file "data.zip" at product version 3 gives
    /// "&lt;StorageURL&gt;/&lt;inappID&gt;/&lt;platform&gt;/3/data.zip".
    /// </summary>
    public string GetDataURL(int fileIndex)
    {
        return String.Format("{0}/{1}/{2}/{3}/{4}", BaseUrl, inappID, Device.PlatformName, Version, files[fileIndex]);
    }

    public int Version
    {
        get
        {
            return TuneStore.GetProductVersion(inappID);
        }
    }

    static private string BaseUrl
    {
        get
        {
            return TuneStore.StorageURL;
        }
    }

    /// <summary>
    /// Downloaded files sit flat in the shared Storage directory, so files of different entries
    /// with the same name resolve to the same path.
    /// </summary>
    private string GetDataPath(int fileIndex)
    {
        return Path.Combine(StorageDir(), files[fileIndex]);
    }

    static public string StorageDirName
    {
        get
        {
            return "Storage";
        }
    }

    /// <summary>
    /// Creates the directory on demand. Every GetDataPath call can therefore touch the file system.
    /// </summary>
    public static string StorageDir()
    {
        string storageDir = Path.Combine(Utils.persistentDataPath, StorageDirName);
        if (!Directory.Exists(storageDir))
        {
            Directory.CreateDirectory(storageDir);
        }
        return storageDir;
    }

    /// <summary>
    /// Recursive: a bundle reports the sum of its children, and it ignores its own dataSize when it
    /// has children.
    /// </summary>
    public long DataSize
    {
        get
        {
            if (HasChildren)
            {
                long size = 0L;
                foreach (StoreEntry child in children)
                {
                    size += child.DataSize;
                }
                return size;
            }
            return dataSize;
        }
    }

    /// <summary>
    /// An Installed leaf reports its full DataSize whatever loadedSizes holds, because a zip is
    /// deleted after extraction and its size would otherwise show as missing. Entries without file
    /// lists report 0.
    /// </summary>
    public long LoadedSize
    {
        get
        {
            if (HasChildren)
            {
                long size = 0L;
                foreach (StoreEntry child in children)
                {
                    size += child.LoadedSize;
                }
                return size;
            }
            if (loadedSizes == null)
            {
                return 0L;
            }
            if (State == StoreItemState.Installed)
            {
                return DataSize;
            }
            long elementsSize = 0L;
            for (int i = 0; i < loadedSizes.Count; ++i)
            {
                elementsSize += loadedSizes[i];
            }
            return elementsSize;
        }
    }

    /// <summary>
    /// With no files of its own, the entry counts as downloaded when every child is, or when it has
    /// no children. With files, the "_extracted" flag alone is enough, because the zip is gone
    /// after extraction. Otherwise every byte must be loaded and no extraction needed; for example,
    /// a zip with 100 of 100 bytes loaded but not yet extracted gives false.
    /// </summary>
    public bool ContentDownloaded
    {
        get
        {
            if (!HasFiles)
            {
                if (HasChildren)
                {
                    foreach (StoreEntry child in children)
                    {
                        if (!child.ContentDownloaded)
                        {
                            return false;
                        }
                    }
                }
                return true;
            } 
            else
            {
                bool allLoaded = LoadedSize == DataSize;
                bool extracted = PlayerPrefs.GetInt(inappID + "_extracted", 0) != 0;
                bool result = ((allLoaded && (!NeedsExtract || extracted)) || extracted);
                Debug.Log("ContentDownloaded for " + inappID + " AllLoaded = " + allLoaded + ", NeedsExtract = " + NeedsExtract + ", Extracted = " + extracted + ", result = " + result);
                return result;
            }
        }
    }
    #endregion

    /// <summary>
    /// Raises StateChanged without changing anything, so listeners can refresh after fields such as
    /// prices or flags change.
    /// </summary>
    public void ForceStateChanged()
    {
        if (StateChanged != null)
        {
            StateChanged(this);
        }
    }

    #region Parent
    /// <summary>
    /// Called by a child's Progress setter. The recomputed progress uses the aggregated child
    /// sizes, and setting Progress passes the change on to this entry's own parent.
    /// </summary>
    public void ChildProgressChanged()
    {
        Progress = CalculateProgress();
    }

    /// <summary>
    /// Recomputes a bundle from its children. If all children are installed, the bundle becomes
    /// Installed unless it was never bought (Stored); with no children this check passes trivially.
    /// If any child is not installed, an Installed bundle drops back to bought. A bought bundle
    /// shows Download if any child is downloading, otherwise Pause if any child is paused. Setting
    /// State here notifies further ancestors in turn.
    /// </summary>
    public void ChildStateChanged()
    {
        bool allChildrenInstalled = true;
        bool hasPausedChild = false;
        bool hasDownloadingChild = false;
        foreach (StoreEntry child in children)
        {
            if (child.State != StoreItemState.Installed)
            {
                allChildrenInstalled = false;
            }
            if (child.ButtonState == StoreActionButtonState.Pause)
            {
                hasPausedChild = true;
            }
            if (child.ButtonState == StoreActionButtonState.Download)
            {
                hasDownloadingChild = true;
            }
        }
        Progress = CalculateProgress();
        if (allChildrenInstalled)
        {
            if (State != StoreItemState.Stored)
            {
                State = StoreItemState.Installed;
            }
        }
        else if (State == StoreItemState.Installed)
        {
            State = StoreItemState.StoreItemBought;
        }
        if (State == StoreItemState.StoreItemBought)
        {
            if (hasDownloadingChild)
            {
                ButtonState = StoreActionButtonState.Download;
            }
            else if (hasPausedChild)
            {
                ButtonState = StoreActionButtonState.Pause;
            }
        }
    }

    #endregion

    #region Other Instance UninstallOlderFiles
    /// <summary>
    /// Removes this entry's copies under otherPersistentDataPath: the extracted folder for zip
    /// content and each raw file. It then zeroes loadedSizes and clears the "_extracted" flag.
    /// Setting the state to bought then yields Pause, unless the entry has no files and so counts
    /// as downloaded.
    /// </summary>
    public void UninstallOlderFiles()
    {
        if (HasFiles)
        {
            if (NeedsExtract)
            {
                string storageDir = Path.Combine(Path.Combine(Utils.otherPersistentDataPath, StorageDirName), inappID);
                if (Directory.Exists(storageDir))
                {
                    Directory.Delete(storageDir, true);
                }
            }

            for (int i = 0; i < FilesCount; ++i)
            {
                string path = Path.Combine(Path.Combine(Utils.otherPersistentDataPath, StorageDirName), files[i]);
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
                loadedSizes[i] = 0;
            }
        }

        PrevInstalled = true;

        PlayerPrefs.SetInt(inappID + "_extracted", 0);
        PlayerPrefs.Save();

        State = (StoreItemState.StoreItemBought);
    }

    /// <summary>
    /// True only when the two data paths differ and the entry has files, and either an extracted
    /// folder exists under the other path, or some file is missing from the current Storage
    /// directory but present in the other one.
    /// </summary>
    public bool ShouldMoveFiles
    {
        get
        {
            if (Utils.otherPersistentDataPath != Utils.persistentDataPath && HasFiles)
            {
                bool extracted = PlayerPrefs.GetInt(inappID + "_extracted", 0) != 0;

                if (NeedsExtract && extracted)
                {
                    string storageDir = Path.Combine(Path.Combine(Utils.otherPersistentDataPath, StorageDirName), inappID);
                    if (Directory.Exists(storageDir))
                    {
                        Debug.Log("ShouldMoveFiles " + inappID);
                        return true;
                    }
                }

                for (int i = 0; i < FilesCount; ++i)
                {
                    string datap = GetDataPath(i);
                    string odatap = Path.Combine(Path.Combine(Utils.otherPersistentDataPath, StorageDirName), files[i]);

                    if (!File.Exists(datap) && File.Exists(odatap))
                    {
                        Debug.Log("ShouldMoveFiles " + inappID);
                        return true;
                    }
                }

            }
            return false;
        }
    }

    #endregion

    #region General
    /// <summary>
    /// Reconciles the persisted state with what is on disk. A saved Installed state whose content
    /// is missing drops back to bought and is marked as paused by the user, so automatic
    /// Install(false) calls will not resume it. PrevInstalled is set, and Stored children are moved
    /// to bought as well.
    /// </summary>
    public void LoadState()
    {
        StoreItemState newState = (StoreItemState)PlayerPrefs.GetInt(inappID);

        if (!HasFiles && newState == StoreItemState.StoreItemBought && !HasChildren) //temp fix item with empty bundle file in album
        {
            newState = StoreItemState.Installed;
        }
        else
        if (newState == StoreItemState.Installed && !ContentDownloaded)
        {
            newState = StoreItemState.StoreItemBought;
            Progress = CalculateProgress();
            IsUserPaused = 1;
            PrevInstalled = true;
            foreach (StoreEntry child in children)
            {
                if (child.State == StoreItemState.Stored)
                {
                    child.IsUserPaused = 1;
                    child.State = StoreItemState.StoreItemBought;
                }
            }
        }
        // Any purchased bundle state makes children that are still Stored count as bought too.
        if (newState != StoreItemState.Stored)
        {
            foreach (StoreEntry storeEntry in children)
            {
                if (storeEntry.State == StoreItemState.Stored)
                {
                    storeEntry.State = StoreItemState.StoreItemBought;
                }
            }
        }
        // Assigning through the setter persists the result, may promote bought to Installed, and
        // notifies listeners and the parent.
        State = (newState);
    }


    /// <summary>
    /// Does not set childEntry.Parent. The child's state and progress changes reach this entry only
    /// once the caller assigns Parent.
    /// </summary>
    public void AddChild(StoreEntry childEntry)
    {
        if (children == null)
        {
            children = new List<StoreEntry>();
        }
        children.Add(childEntry);
        Progress = CalculateProgress();
    }


    /// <summary>
    /// Returns LoadedSize / DataSize, or 0 when there is nothing to load. For example, 30 bytes of
    /// 120 gives 0.25.
    /// </summary>
    private float CalculateProgress()
    {
        long total = DataSize;
        if (total == 0L)
        {
            return 0.0f;
        }
        return (float)LoadedSize / (float)total;
    }

    /// <summary>
    /// Sends one billing detail request per store ID, including the empty ones.
    /// </summary>
    public void RequestDetails()
    {
        for (int i = 0; i < storeIDs.Count; i++)
        {
            Billing.Instance.GetItemDetail(storeIDs[i]);
        }
    }

    /// <summary>
    /// Joins the non-empty store IDs with single spaces; ["a", "", "b"] gives "a b".
    /// </summary>
    public string storeStrings
    {
        get
        {
            string result = string.Empty;

            foreach (String item in storeIDs)
            {
                if (!string.IsNullOrEmpty(item))
                {
                    if (!string.IsNullOrEmpty(result))
                    {
                        result += " ";
                    }

                    result += item;
                }
            }

            return result;
        }
    }

    /// <summary>
    /// Compares against the empty initial slot. The "COMING_SOON" and "Free" captions therefore
    /// count as available.
    /// </summary>
    public bool BasePriceAvailable
    {
        get
        {
            return BasePrice != string.Empty;
        }
    }

    public bool SellPriceAvailable
    {
        get
        {
            return SellPrice != string.Empty;
        }
    }

    /// <summary>
    /// index must be a valid slot, below the storeIDs count. A price made only of zero digits, such
    /// as "0,00 €", becomes the localized "Free" caption. "0.99" stops at the 9 and is kept, and a
    /// digit-free text is kept as it is.
    /// </summary>
    public void SetPrice(int index, string newPrice, double newPriceValue)
    {
        bool allZeros = true; // No nonzero price
        bool atLeastOne = false;
        for (int i = 0; i < newPrice.Length; ++i)
        {
            if (char.IsDigit(newPrice[i]))
            {
                atLeastOne = true; // Has at least one digit.
                if (newPrice[i] != '0')
                {
                    allZeros = false;
                    break;
                }
            }
        }

        if (allZeros && atLeastOne)
        {
            newPrice = LocalizedFreeCaption;
        }
        prices[index] = newPrice;

        priceValues[index] = newPriceValue;

        // The sell price event fires only for the active store ID's slot.
        if (index == activeStoreIDIndex && SellPriceChanged != null)
        {
            SellPriceChanged(this);
        }

        // When the active index is 0, the sell price event above already covers slot 0. The base
        // price event is needed only when base and sell prices come from different slots.
        if (index == 0 && activeStoreIDIndex != 0 && BasePriceChanged != null)
        {
            BasePriceChanged(this);
        }
    }

    /// <summary>
    /// Checks run in order: disabled, then free, then the active slot's price.
    /// </summary>
    public string SellPrice
    {
        get
        {
            if (!enabled)
            {
                return Localization.Localize("COMING_SOON", "store");
            }

            if (IsFree)
            {
                return LocalizedFreeCaption;
            }

            // Repairs the index in place, so later purchases also use slot 0.
            if (activeStoreIDIndex >= prices.Count)
            {
                activeStoreIDIndex = 0;
            }

            return prices[activeStoreIDIndex];
        }
    }

    public string BasePrice
    {
        get
        {
            if (!enabled)
            {
                return Localization.Localize("COMING_SOON", "store");
            }

            if (IsFree)
            {
                return LocalizedFreeCaption;
            }

            return prices[0];
        }
    }

    private string LocalizedFreeCaption
    {
        get
        {
            return Localization.Localize("Free", "store");
        }
    }

    public double BasePriceValue
    {
        get
        {
            if (!enabled)
            {
                return 0.0;
            }
            if (IsFree)
            {
                return 0;
            }

            return priceValues[0];
        }
    }

    /// <summary>
    /// The setter does not clamp or compare. Every assignment notifies listeners and makes the
    /// parent recompute, and that recomputation climbs the whole ancestor chain.
    /// </summary>
    public float Progress
    {
        get
        {
            return _progress;
        }
        set
        {
            _progress = value;
            if (ProgressChanged != null)
            {
                ProgressChanged(this, _progress);
            }
            if (Parent != null)
            {
                Parent.ChildProgressChanged();
            }
        }
    }

    /// <summary>
    /// The assigned state is normalized. Stored shows Buy. Bought becomes Installed when
    /// ContentDownloaded is true; otherwise it shows Pause. Installed shows Open. The button is
    /// written to its field, so a single StateChanged is raised. The normalized value is stored
    /// under the plain inappID key.
    /// </summary>
    public StoreItemState State
    {
        get
        {
            return _state;
        }
        set
        {
            _state = value;
            if (_state == StoreItemState.Stored)
            {
                _buttonState = StoreActionButtonState.Buy;
            }
            if (_state == StoreItemState.StoreItemBought)
            {
                if (ContentDownloaded)
                {
                    _state = StoreItemState.Installed;
                }
                else
                {
                    _buttonState = StoreActionButtonState.Pause;
                }
            }

            if (_state == StoreItemState.Installed)
            {
                _buttonState = StoreActionButtonState.Open;
            }

            PlayerPrefs.SetInt(inappID, (int)_state);

            if (ProgressChanged != null)
            {
                ProgressChanged(this, Progress);
            }

            if (StateChanged != null)
            {
                StateChanged(this);
            }

            if (Parent != null)
            {
                Parent.ChildStateChanged();
            }
        }
    }

    /// <summary>
    /// Unlike State, the button state is not persisted. It is rebuilt from State on load.
    /// </summary>
    public StoreActionButtonState ButtonState
    {
        get
        {
            return _buttonState;
        }
        set
        {
            _buttonState = value;
            if (StateChanged != null)
            {
                StateChanged(this);
            }
            if (Parent != null)
            {
                Parent.ChildStateChanged();
            }
        }
    }

    #endregion

    #region Parent

    public string ParentStoreID
    {
        get
        {
            return _parentStoreID;
        }
        set
        {
            _parentStoreID = value;
        }
    }

    /// <summary>
    /// Resolves parentIndex through StoreProvider whenever a non-null parent is assigned.
    /// </summary>
    public StoreEntry Parent
    {
        get
        {
            return _parent;
        }
        set
        {
            _parent = value;
            if(_parent != null)
            {
                parentIndex = StoreProvider.Instance.GetEntryIndexByInAppID(_parent.inappID);
            }
            else
            {
                parentIndex = -1;
            }
        }
    }

    #endregion

    #region Control functions
    public bool HasChildren
    {
        get
        {
            return children != null && children.Count > 0;
        }
    }

    public bool BorderEnabled
    {
        get { return bordersEnabled; }
    }

    public UnlockMode UnlockMode
    {
        get { return unlockMode; }
    }

    /// <summary>
    /// Falls back to inappID when no tag was set or the tag is empty; VideoTag works the same way.
    /// </summary>
    public string ImageTag
    {
        get { return String.IsNullOrEmpty(imageTag) ? inappID : imageTag; }
        set { imageTag = value; }
    }

    public string VideoTag
    {
        get { return String.IsNullOrEmpty(videoTag) ? inappID : videoTag; }
        set { videoTag = value; }
    }

    /// <summary>
    /// Writes and saves PlayerPrefs on every assignment, but notifies progress listeners only when
    /// the value actually changes.
    /// </summary>
    public bool PrevInstalled
    {
        get
        {
            return _prevInstalled;
        }
        set
        {
            if (_prevInstalled != value)
            {
                _prevInstalled = value;
                if (ProgressChanged != null)
                {
                    ProgressChanged(this, _progress);
                }
            }

            PlayerPrefs.SetInt(inappID + "_upd", _prevInstalled ? 1 : 0);
            PlayerPrefs.Save();
        }
    }

    private int FilesCount
    {
        get
        {
            return files != null ? files.Count : 0;
        }
    }

    private bool HasFiles
    {
        get
        {
            return FilesCount > 0;
        }
    }

    private string FirstFile
    {
        get
        {
            return FilesCount > 0 ? files[0] : null;
        }
    }

    /// <summary>
    /// Only the first file decides. A .zip first file is extracted into Storage/&lt;inappID&gt;
    /// after download and is then deleted.
    /// </summary>
    private bool NeedsExtract
    {
        get
        {
            return FirstFile != null && FirstFile.EndsWith(".zip");
        }
    }

    private bool ExtractInProgress
    {
        get
        {
            return _extractInProgress;
        }
    }

    /// <summary>
    /// Index of the first file whose loaded size differs from its target, or FilesCount when all
    /// match. For targets [10, 20] and loaded [10, 5] it returns 1. A file larger than its target
    /// also counts as incomplete.
    /// </summary>
    private int FileToLoad
    {
        get
        {
            for (int i = 0; i < FilesCount; ++i)
            {
                if (loadedSizes[i] != targetSizes[i])
                {
                    return i;
                }
            }
            return FilesCount;
        }
    }

    private bool AllFilesLoaded
    {
        get
        {
            return FileToLoad == FilesCount;
        }
    }

    /// <summary>
    /// Hiding applies only while the item is unbought; purchased hidden items stay visible.
    /// </summary>
    public bool Hidden
    {
        get { return _hidden && State == StoreItemState.Stored; }
    }

    private void LoadUserPaused()
    {
        _isUserPaused = PlayerPrefs.GetInt(inappID + "_userPaused");
    }

    public int IsUserPaused
    {
        get { return _isUserPaused; }
        set
        {
            _isUserPaused = value;
            PlayerPrefs.SetInt(inappID + "_userPaused", _isUserPaused);
            PlayerPrefs.Save();
        } 
    }

    /// <summary>
    /// Stops any download, deletes the extracted folder, and deletes zip files, or every file when
    /// forcedRemove is set. The deleted files' sizes are zeroed and the "_extracted" flag is
    /// cleared. Setting the state to bought can promote straight back to Installed if the remaining
    /// files still count as downloaded.
    /// </summary>
    public void Uninstall(bool forcedRemove)
    {
        PauseDownloadingContent();

        if (HasFiles)
        {
            if (NeedsExtract)
            {
                string storageDir = Path.Combine(StorageDir(), inappID);
                if (Directory.Exists(storageDir))
                {
                    Directory.Delete(storageDir, true);
                }
            }

            for (int i = 0; i < FilesCount; ++i)
            {
                if (files[i].EndsWith(".zip") || forcedRemove)
                {
                    if (File.Exists(GetDataPath(i)))
                    {
                        File.Delete(GetDataPath(i));
                    }
                    loadedSizes[i] = 0;
                }
            }
        }

        PlayerPrefs.SetInt(inappID + "_extracted", 0);
        PlayerPrefs.Save();

        State = (StoreItemState.StoreItemBought);
        Progress = CalculateProgress();
    }
    #endregion

    #region Store related functions
    public bool HasStoreID(string id)
    {
        return storeIDs.Contains(id);
    }

    /// <summary>
    /// Handles only Buy and Open. Buy moves the button to Wait before calling billing. A free item
    /// is reported to billing as purchased without going through the store.
    /// </summary>
    public void PerformBasicAction()
    {
        if (!enabled)
        {
            return;
        }

        if (_buttonState == StoreActionButtonState.Buy)
        {
            Analytics.LogEvent("Buy", storeIDs[activeStoreIDIndex], "BasicAction");
            ButtonState = StoreActionButtonState.Wait;
            if (IsFree)
            {
                Billing.Instance.OnPurchaseItem(storeIDs[activeStoreIDIndex], Billing.PurchaseResult.Purchased);
            }
            else
            {
                Billing.Instance.PurchaseItem(storeIDs[activeStoreIDIndex]);
            }
        }
        else if (_buttonState == StoreActionButtonState.Open)
        {
            if (OnItemOpen != null)
            {
                OnItemOpen(inappID);
            }
        }
    }

    /// <summary>
    /// Chooses by button state. Buy unlocks according to UnlockMode; Open raises OnItemOpen; Pause
    /// resumes the download manually; Download pauses it while bytes remain.
    /// </summary>
    public void PerformAction(string buttonName)
    {
        if (!enabled)
        {
            return;
        }

        if (_buttonState == StoreActionButtonState.Buy)
        {
            Audio.PlayClick();
            if (UnlockMode == UnlockMode.Buy)
            {
                Analytics.LogEvent("Buy", storeIDs[activeStoreIDIndex], buttonName);
                ButtonState = StoreActionButtonState.Wait;

                if (IsFree)
                {
                    Billing.Instance.OnPurchaseItem(storeIDs[activeStoreIDIndex], Billing.PurchaseResult.Purchased);
                }
                else
                {
                    Billing.Instance.PurchaseItem(storeIDs[activeStoreIDIndex]);
                }
            }
            else if (UnlockMode == UnlockMode.Facebook)
            {
                Analytics.LogEvent("Get", "Facebook", buttonName);
                // Subscribes before sharing. HandleShareFinished removes itself after any result.
                Sharing.Instance.onSharingFinished += HandleShareFinished;
                Sharing.Instance.ShareFacebook(Evrerel.Interface.ShareProvider.PromoTwitter);
            }
            else if (UnlockMode == UnlockMode.Twitter)
            {
                Analytics.LogEvent("Get", "Twitter", buttonName);
                Sharing.Instance.onSharingFinished += HandleShareFinished;
                Sharing.Instance.ShareTwitter(Evrerel.Interface.ShareProvider.PromoFacebook);
            }
            else if (UnlockMode == UnlockMode.Subscribe)
            {
                Analytics.LogEvent("Get", "Subscribe", buttonName);
                Application.OpenURL("http://www.company.example/signup.html");
                // The subscribe unlock grants the bought state right after opening the page,
                // without waiting for any result.
                State = StoreItemState.StoreItemBought;
            }
        }
        else if (_buttonState == StoreActionButtonState.Open)
        {
            Audio.PlayClick();
            if (OnItemOpen != null)
            {
                OnItemOpen(inappID);
            }
        }
        else if (_buttonState == StoreActionButtonState.Pause)
        {
            Audio.PlayClick();
            Install(true);
        }
        else if (_buttonState == StoreActionButtonState.Download)
        {
            if (LoadedSize < DataSize)
            {
                Audio.PlayClick();
                PauseDownloadingContent();
            }
        }
    }

    /// <summary>
    /// Automatic calls (manually false) are skipped while the user has paused. A manual call clears
    /// the pause flag after starting this entry and every child that is not yet installed.
    /// </summary>
    public void Install(bool manually)
    {
        if (!manually && IsUserPaused == 1)
        {
            return;                 // stop downloading "installed by the way"
        }

        PrevInstalled = false;
        DownloadContent();
        foreach (StoreEntry child in children)
        {
            if (child.State != StoreItemState.Installed)
            {
                child.Install(manually);
            }
        }
        if (manually)
        {
            IsUserPaused = 0;
        }
    }


    #endregion

    #region Internal Control functions

    /// <summary>
    /// Installs or continues one step. Downloaded content shows Open. A bundle without files of its
    /// own shows Download and leaves the work to its children. Complete files are extracted or
    /// installed. Otherwise the first incomplete file is handed to the loader.
    /// </summary>
    private void DownloadContent()
    {
        if (ContentDownloaded)
        {
            ButtonState = StoreActionButtonState.Open;
            return;
        }
        if (!HasFiles && HasChildren)
        {
            ButtonState = StoreActionButtonState.Download;
            return;
        }
        if (AllFilesLoaded)
        {
            Progress = 1f;

            if (NeedsExtract && !ExtractInProgress)
            {
                _extractInProgress = true;

                // On success the flag is saved, the state becomes Installed and the zip is
                // deleted. A bad archive is deleted, its size zeroed and downloaded again through
                // Install(true). Any other result pauses the entry.
                ThreadedExtractor.Extract(GetDataPath(0), Path.Combine(StorageDir(), inappID), ThreadedExtractor.ExtractMode.FolderMode,
                    (result) =>
                    {
                        if (result == ThreadedExtractor.ExtractResult.Extracted)
                        {
                            PlayerPrefs.SetInt(inappID + "_extracted", 1);
                            PlayerPrefs.Save();
                            State = (StoreItemState.Installed);
                            File.Delete(GetDataPath(0));
                            _extractInProgress = false;
                        }
                        else if (result == ThreadedExtractor.ExtractResult.ErrorBadArchive)
                        {
                            _extractInProgress = false;
                            File.Delete(GetDataPath(0));
                            loadedSizes[0] = 0;
                            Install(true);
                        }
                        else
                        {
                            _extractInProgress = false;
                            ButtonState = (StoreActionButtonState.Pause);
                        }
                    }
                );
            }
            else if (!ExtractInProgress)
            {
                State = (StoreItemState.Installed);
            }

            return;
        }

        int fileToLoad = FileToLoad;
        string url = GetDataURL(fileToLoad);
        string path = GetDataPath(fileToLoad);

        RemoteFile remoteFile = RemoteFileLoader.Instance.CreateRemoteFile(url, path);
        // A null remote file is treated like an interrupted download, and the entry waits for the
        // user to resume.
        if (remoteFile == null)
        {
            ButtonState = (StoreActionButtonState.Pause);
            return;
        }

        ButtonState = StoreActionButtonState.Download;

        // Only one file is started per call. StoreEntryComplete starts the next one.
        RemoteFileLoader.Instance.StartFileProcessing(path, inappID);
    }

    /// <summary>
    /// Same extract-or-install step that DownloadContent and StoreEntryComplete run once all files
    /// are loaded. Progress is forced to 1 first.
    /// </summary>
    private void ExtractAndInstall()
    {
        Progress = 1f;
        if (NeedsExtract && !ExtractInProgress)
        {
            _extractInProgress = true;

            ThreadedExtractor.Extract(GetDataPath(0), Path.Combine(StorageDir(), inappID), ThreadedExtractor.ExtractMode.FolderMode,
                (result) =>
                {
                    if (result == ThreadedExtractor.ExtractResult.Extracted)
                    {
                        PlayerPrefs.SetInt(inappID + "_extracted", 1);
                        PlayerPrefs.Save();
                        State = StoreItemState.Installed;
                        File.Delete(GetDataPath(0));
                        _extractInProgress = false;
                    }
                    else if (result == ThreadedExtractor.ExtractResult.ErrorBadArchive)
                    {
                        _extractInProgress = false;
                        File.Delete(GetDataPath(0));
                        loadedSizes[0] = 0;
                        Install(true);
                    }
                    else
                    {
                        _extractInProgress = false;
                        ButtonState = StoreActionButtonState.Pause;
                    }
                }
            );
        }
        else if (!ExtractInProgress)
        {
            State = (StoreItemState.Installed);
        }
    }

    /// <summary>
    /// Success refreshes the matching file's size from disk; a size that differs from its target
    /// pauses the entry and stops here. Once every file is complete the content is extracted or
    /// installed. Otherwise the next file starts only if the button still shows Download, so a
    /// pause in between ends the chain. Failures pause the entry only when interrupted and no other
    /// file of this entry is still loading.
    /// </summary>
    public void StoreEntryComplete(RemoteFile.LoadStatus status, string datapath)
    {
        if (status == RemoteFile.LoadStatus.Success)
        {
            for (int i = 0; i < FilesCount; ++i)
            {
                string path = GetDataPath(i);
                if (path == datapath && File.Exists(path))
                {
                    loadedSizes[i] = new FileInfo(path).Length;

                    if (loadedSizes[i] != targetSizes[i])
                    {
                        ButtonState = StoreActionButtonState.Pause;
                        return;
                    }
                    break;
                }
            }
            if (AllFilesLoaded)
            {
                Progress = 1f;
                if (NeedsExtract && !ExtractInProgress)
                {
                    _extractInProgress = true;

                    ThreadedExtractor.Extract(GetDataPath(0), Path.Combine(StorageDir(), inappID), ThreadedExtractor.ExtractMode.FolderMode,
                        (result) =>
                        {
                            if (result == ThreadedExtractor.ExtractResult.Extracted)
                            {
                                PlayerPrefs.SetInt(inappID + "_extracted", 1);
                                PlayerPrefs.Save();
                                State = StoreItemState.Installed;
                                File.Delete(GetDataPath(0));
                                _extractInProgress = false;
                            }
                            else if (result == ThreadedExtractor.ExtractResult.ErrorBadArchive)
                            {
                                _extractInProgress = false;
                                File.Delete(GetDataPath(0));
                                loadedSizes[0] = 0;
                                Install(true);
                            }
                            else
                            {
                                _extractInProgress = false;
                                ButtonState = StoreActionButtonState.Pause;
                            }
                        }
                    );
                }
                else if (!ExtractInProgress)
                {
                    State = (StoreItemState.Installed);
                }
            }
            else
            {
                if (ButtonState == StoreActionButtonState.Download)
                {
                    DownloadContent();
                }
            }
        }
        else
        {
            if (status == RemoteFile.LoadStatus.Interrupted && !RemoteFileLoader.Instance.IsLoadingAnyFile(inappID))
            {
                ButtonState = StoreActionButtonState.Pause;
            }
        }
    }

    /// <summary>
    /// progress is the byte count received so far for the file at datapath. Paths that do not
    /// belong to this entry are logged and ignored.
    /// </summary>
    public void StoreEntryProgress(long progress, string datapath)
    {
        int finded = -1;
        for (int i = 0; i < FilesCount; ++i)
        {
            if (GetDataPath(i) == datapath)
            {
                finded = i;
                break;
            }
        }

        if (finded == -1 || finded == FilesCount)
        {
            Debug.LogError("StoreEntryProgress " + inappID + " progress = " + progress + ", datapath = " + datapath + " returns with FileNotFound");
            return;
        }
        // An unchanged size returns early, so repeated reports do not raise progress events down
        // the parent chain.
        if (loadedSizes[finded] == progress)
        {
            return;
        }
        loadedSizes[finded] = progress;
        Progress = CalculateProgress();
    }

    /// <summary>
    /// Every entry with files receives every creation event. Callbacks are registered only for
    /// paths that belong to this entry.
    /// </summary>
    private void OnCreatedRemoteFile(string filepath)
    {
        if (!HasFiles)
        {
            return;
        }
        for (int i = 0; i < FilesCount; ++i)
        {
            if (GetDataPath(i) == filepath)
            {
                RemoteFileLoader.Instance.RegisterDelegates(inappID, filepath, StoreEntryProgress, StoreEntryComplete);
            }
        }
    }

    /// <summary>
    /// Installed entries are left alone, including installed children reached by the recursion.
    /// Otherwise the user pause flag is set, each file's transfer is stopped, children are paused,
    /// and the button shows Pause.
    /// </summary>
    public void PauseDownloadingContent()
    {
        if (State == StoreItemState.Installed)
        {
            return;
        }
        Debug.LogError("StoreEntry.PauseDownloadingContent " + inappID);
        IsUserPaused = 1;
        for (int i = 0; i < FilesCount; ++i)
        {
            RemoteFileLoader.Instance.StopFileProcessing(GetDataPath(i), inappID);
        }
        foreach (StoreEntry child in children)
        {
            child.PauseDownloadingContent();
        }
        ButtonState = StoreActionButtonState.Pause;
    }

    /// <summary>
    /// Only a successful Twitter or Facebook share grants the bought state. The handler
    /// unsubscribes after any result, so each PerformAction share triggers it once.
    /// </summary>
    private void HandleShareFinished(Sharing.SharingMode mode, Sharing.SharingResult result)
    {
        switch (mode)
        {
            case Sharing.SharingMode.Twitter:
            case Sharing.SharingMode.Facebook:
                {
                    if (result == Sharing.SharingResult.Success)
                    {
                        State = StoreItemState.StoreItemBought;
                    }
                    break;
                }
            default:
                {
                    break;
                }
        }
        Sharing.Instance.onSharingFinished -= HandleShareFinished;
    }

    #endregion
}
