/*
 * Picks which store layout the app shows and keeps that choice across launches. InitializeInstance
 * builds the single instance and runs Init, which restores a saved layout from PlayerPrefs. If
 * none is saved, it downloads a JSON config into the temporary cache, parses it on a thread-pool
 * thread, picks one listed layout by the current millisecond, and saves the result. Until a layout
 * is chosen, CurrentBehaviour reports Table without storing it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class OpenStoreExperiment {
    private static readonly string PlayerPrefsBehaviourKey = "OpenStoreExperiment_v2.Config";
    private static readonly string DocumentURLPrefix = "open-store-";
    private static readonly string FileName = "Config_v2.json";

    private string _appIdentifier;
    private string _serverURL;

    OpenStoreExperiment(string appIdentifier, string serverURL) {
        _appIdentifier = appIdentifier;
        _serverURL = serverURL;
    }

    /// <summary>
    /// Stays null until InitializeInstance runs, so Instance returns null before that call.
    /// </summary>
    private static OpenStoreExperiment _instance;
    private StoreType? _currentBehaviour;

    #region Public functions


    public static OpenStoreExperiment Instance {
        get {
            return _instance;
        }
    }

    public static void InitializeInstance(string appIdentifier, string serverURL) {
        // Later calls keep the first instance and ignore their arguments.
        if (_instance != null) {
            return;
        }

        _instance = new OpenStoreExperiment(appIdentifier, serverURL);
        _instance.Init();
    }

    void Init() {
        // Must run before the null check, otherwise a saved layout would be replaced by a new draw
        // on each launch.
        LoadState();

        if (_currentBehaviour == null) {
            ChooseBehaviour((behaviour) => {
                // Assigned unconditionally because the CurrentBehaviour getter never writes the
                // field; a null result deletes the saved key so the next launch retries.
                _currentBehaviour = behaviour;

                UnityEngine.Debug.Log("OpenStoreExperiment.Init: Choose behaviour: " + (_currentBehaviour != null ? Enum.GetName(typeof (StoreType), _currentBehaviour) : "null"));

                SaveState();
            });
        }
    }

    /// <summary>
    /// Falls back to Table while no layout is chosen, including while the download is still
    /// pending.
    /// </summary>
    public StoreType CurrentBehaviour {
        get {
            return _currentBehaviour != null ? (StoreType)_currentBehaviour : StoreType.Table;
        }
    }

    /// <summary>
    /// Completion gets null on download failure, unreadable config or an empty list of usable
    /// entries.
    /// </summary>
    void ChooseBehaviour(Action<StoreType?> completion) {
        DownloadConfig((downloadRes) => {
            if (!downloadRes) {
                completion?.Invoke(null);
                return;
            }

            string configPath = CombineConfigPath();

            // Parsing runs on a pool thread; the pick and completion run in the action passed to
            // Evrerel.Dispatcher.Add.
            System.Threading.ThreadPool.QueueUserWorkItem((obj) => {
                var behaviours = LoadAndParseConfig(configPath);

                Evrerel.Dispatcher.Add(() => {
                    StoreType? response = null;
                    if (behaviours != null && behaviours.Count > 0) {
                        // E.g. 505 ms with 2 entries gives 505 % 2 = 1, the second entry.
                        int chance = DateTime.UtcNow.Millisecond % behaviours.Count;
                        response = behaviours[chance];
                    }

                    completion?.Invoke(response);
                });

            });
        });
    }    

    #endregion

    #region Saving/Loading

    void SaveState() {
        if (_currentBehaviour != null) {
            string behaviourString = Enum.GetName(typeof (StoreType), _currentBehaviour);
            PlayerPrefs.SetString(PlayerPrefsBehaviourKey, behaviourString);
        } else {
            PlayerPrefs.DeleteKey(PlayerPrefsBehaviourKey);
        }

        PlayerPrefs.Save();
    }

    void LoadState() {
        string behaviourString = PlayerPrefs.GetString(PlayerPrefsBehaviourKey);
        _currentBehaviour = ParseEnum<StoreType>(behaviourString);
    }

    #endregion


    #region Config downloading

    string CombineConfigPath() {
        // Shared by the download target and the parser, so both read and write the same file.
        return Path.Combine(Path.Combine(UnityEngine.Application.temporaryCachePath, "OpenStoreExperiment"), FileName);
    }

    string CombineConfigUrl() {
        return Path.Combine(_serverURL, DocumentURLPrefix + _appIdentifier);
    }

    void DownloadConfig(Action<bool> completion) {
        string configPath = CombineConfigPath();
        string configUrl = CombineConfigUrl();
        Evrerel.Network.DownloadFile.Load(new Uri(configUrl), configPath, (status) => {
            // Complete and NotModified mean success; any other status reports false.
            completion?.Invoke(status == Evrerel.Network.DownloadFile.DownloadStatus.Complete || status == Evrerel.Network.DownloadFile.DownloadStatus.NotModified);
        });
    }

    #endregion

    #region Config Parsing

    /// <summary>
    /// Expects {"Behaviours":[{"Type":"List"},...]}; returns the parsed types in order, or null if
    /// the file, JSON or Behaviours array is unusable.
    /// </summary>
    List<StoreType> LoadAndParseConfig(string path) {
        if (string.IsNullOrEmpty(path)) {
            return null;
        }

        string content = Utils.ReadAllTextSafe(path);
        if (content == null) {
            UnityEngine.Debug.LogError("OpenStoreExperiment.LoadAndParseConfig: File with items is not found. ");
            return null;
        }

        object obj = MiniJSON.Json.Deserialize(content);
        if (obj == null) {
            UnityEngine.Debug.LogError("OpenStoreExperiment.LoadAndParseConfig: JSON parsing error. ");
            return null;
        }

        var dict = obj as Dictionary<string, object>;
        if (dict == null) {
            return null;
        }

        object doc = null;
        dict.TryGetValue("Behaviours", out doc);
        var behavioursArray = doc as System.Collections.IList;
        if (behavioursArray == null) {
            return null;
        }

        var response = new List<StoreType>();
        for (int i = 0; i < behavioursArray.Count; i++) {
            var behaviourDict = behavioursArray[i] as Dictionary<string, object>;
            // One non-object entry discards the whole list, while an unknown or missing Type only
            // skips that entry.
            if (behaviourDict == null) {
                return null;
            }

            object typeObj = null;
            behaviourDict.TryGetValue("Type", out typeObj);
            StoreType? type = ParseEnum<StoreType>(typeObj as string);
            if (type == null) {
                continue;
            }

            StoreType validType = (StoreType)type;
            response.Add(validType);
        }

        return response;
    }

    /// <summary>
    /// Null or empty input and strings Enum.Parse rejects give null, with the exception logged
    /// rather than thrown.
    /// </summary>
    private static T? ParseEnum<T>(string str) where T : struct {
        if (string.IsNullOrEmpty(str)) {
            return null;
        }

        T? result = null;
        try {
            result = (T)Enum.Parse(typeof (T), str);
        } catch (Exception e) {
            UnityEngine.Debug.LogError("OpenStoreExperiment.ParseEnum: error: " + e.Message + " " + e.StackTrace);
        }

        return result;
    }

    /// <summary>
    /// Names are matched against saved PlayerPrefs values and config Type strings, so renaming
    /// breaks both.
    /// </summary>
    public enum StoreType {
        List,
        Table
    }

    #endregion
}
