/*
 * Picks which greeting screen variant the app shows and keeps that choice across launches.
 * InitializeInstance runs Init once, which restores a saved choice from PlayerPrefs. Only when
 * nothing is saved does it download a JSON config into the temporary cache, parse it on a
 * thread-pool thread, pick one listed variant by the current millisecond, and save it.
 * CurrentBehaviour can be read at any time and pins the choice to Tutorial if none exists yet,
 * which the download callback then respects.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class OpenGreetingScreenExperiment : Singleton<OpenGreetingScreenExperiment> {
    private static readonly string PlayerPrefsBehaviourKey = "OpenGreetingScreenExperiment_v1.Config";
    private static readonly string DocumentURLPrefix = "open-greetingscreen-";
    private static readonly string FileName = "OpenGreetingScreenConfig_v1.json";

    private string _appIdentifier;
    private string _serverURL;
    /// <summary>
    /// Null means no choice yet; set by LoadState, the download callback or the CurrentBehaviour
    /// getter.
    /// </summary>
    private GreetingType? _currentBehaviour;

    #region Public functions

    public static void InitializeInstance(string appIdentifier, string serverURL) {
        // When Singleton reports an instance already exists, the call returns and the new
        // identifier and URL are ignored.
        if (Singleton<OpenGreetingScreenExperiment>.HasInstance) {
            return;
        }

        Instance.Init(appIdentifier, serverURL);
    }

    void Init(string appIdentifier, string serverURL) {
        _appIdentifier = appIdentifier;
        _serverURL = serverURL;

        // LoadState must run before the null check, otherwise a saved choice would be ignored and
        // a new variant drawn on every launch.
        LoadState();

        if (_currentBehaviour == null) {
            ChooseBehaviour((behaviour) => {
                // Если за период скачивания конфига был определен уже текущий тип появления greeting-screen,
                // тогда используем текущий
                if (_currentBehaviour == null) {
                    _currentBehaviour = behaviour;
                }

                UnityEngine.Debug.Log("OpenGreetingScreenExperiment.Init: Choose behaviour: " + (_currentBehaviour != null ? Enum.GetName(typeof (GreetingType), _currentBehaviour) : "null"));

                // When the value is still null after a failed download, SaveState deletes the key,
                // so the next Init downloads again.
                SaveState();
            });
        }
    }

    /// <summary>
    /// Reading this before a choice exists fixes Tutorial in memory; it reaches PlayerPrefs only if
    /// a pending download callback later calls SaveState.
    /// </summary>
    public GreetingType CurrentBehaviour {
        get {
            if (_currentBehaviour == null) {
                _currentBehaviour = GreetingType.Tutorial;
            }

            return (GreetingType)_currentBehaviour;
        }
    }

    /// <summary>
    /// Completion receives null when the download fails, the config cannot be parsed, or it lists
    /// no usable entries.
    /// </summary>
    void ChooseBehaviour(Action<GreetingType?> completion) {
        DownloadConfig((downloadRes) => {
            if (!downloadRes) {
                completion?.Invoke(null);
                return;
            }

            string configPath = CombineConfigPath();

            // File reading and JSON parsing run on a pool thread; the pick and the completion run
            // in the action handed to Evrerel.Dispatcher.Add.
            System.Threading.ThreadPool.QueueUserWorkItem((obj) => {
                var behaviours = LoadAndParseConfig(configPath);

                Evrerel.Dispatcher.Add(() => {
                    GreetingType? response = null;

                    UnityEngine.Debug.Log("OpenGreetingScreenExperiment.ChooseBehaviour: " + (behaviours != null ? behaviours.Count.ToString() : "null"));

                    if (behaviours != null && behaviours.Count > 0) {
                        // The current millisecond acts as the draw, e.g. 742 ms with 3 entries
                        // gives index 742 % 3 = 1, the second entry.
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
            string behaviourString = Enum.GetName(typeof (GreetingType), _currentBehaviour);
            PlayerPrefs.SetString(PlayerPrefsBehaviourKey, behaviourString);
        } else {
            // PlayerPrefs.GetString returns an empty string for a missing key, which ParseEnum
            // turns into null on the next LoadState.
            PlayerPrefs.DeleteKey(PlayerPrefsBehaviourKey);
        }

        PlayerPrefs.Save();
    }

    void LoadState() {
        string behaviourString = PlayerPrefs.GetString(PlayerPrefsBehaviourKey);
        _currentBehaviour = ParseEnum<GreetingType>(behaviourString);
    }

    #endregion


    #region Config downloading

    string CombineConfigPath() {
        // DownloadConfig writes the file here and LoadAndParseConfig reads it from here, so both
        // must use this same path.
        return Path.Combine(Path.Combine(UnityEngine.Application.temporaryCachePath, "OpenGreetingScreenExperiment"), FileName);
    }

    string CombineConfigUrl() {
        return Path.Combine(_serverURL, DocumentURLPrefix + _appIdentifier);
    }

    void DownloadConfig(Action<bool> completion) {
        string configPath = CombineConfigPath();
        string configUrl = CombineConfigUrl();
        Evrerel.Network.DownloadFile.Load(new Uri(configUrl), configPath, (status) => {
            // Only Complete and NotModified count as success; every other status reports false.
            completion?.Invoke(status == Evrerel.Network.DownloadFile.DownloadStatus.Complete || status == Evrerel.Network.DownloadFile.DownloadStatus.NotModified);
        });
    }

    #endregion

    #region Config Parsing

    /// <summary>
    /// Expects an object such as {"Behaviours":[{"Type":"Single"},{"Type":"Multipage"}]} and
    /// returns the parsed types in order, here [Single, Multipage].
    /// </summary>
    List<GreetingType> LoadAndParseConfig(string path) {
        if (string.IsNullOrEmpty(path)) {
            return null;
        }

        string content = Utils.ReadAllTextSafe(path);
        if (content == null) {
            UnityEngine.Debug.LogError("OpenGreetingScreenExperiment.LoadAndParseConfig: File with items is not found. ");
            return null;
        }

        object obj = MiniJSON.Json.Deserialize(content);
        if (obj == null) {
            UnityEngine.Debug.LogError("OpenGreetingScreenExperiment.LoadAndParseConfig: JSON parsing error. ");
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

        var response = new List<GreetingType>();
        for (int i = 0; i < behavioursArray.Count; i++) {
            var behaviourDict = behavioursArray[i] as Dictionary<string, object>;
            // One entry that is not an object rejects the whole config, while an entry with a
            // missing or unknown Type is only skipped.
            if (behaviourDict == null) {
                return null;
            }

            object typeObj = null;
            behaviourDict.TryGetValue("Type", out typeObj);
            GreetingType? type = ParseEnum<GreetingType>(typeObj as string);
            if (type == null) {
                continue;
            }

            GreetingType validType = (GreetingType)type;
            response.Add(validType);
        }

        return response;
    }

    /// <summary>
    /// Returns null for null or empty input and for any string Enum.Parse rejects, logging the
    /// exception instead of throwing.
    /// </summary>
    private static T? ParseEnum<T>(string str) where T : struct {
        if (string.IsNullOrEmpty(str)) {
            return null;
        }

        T? result = null;
        try {
            result = (T)Enum.Parse(typeof (T), str);
        } catch (Exception e) {
            UnityEngine.Debug.LogError("OpenGreetingScreenExperiment.ParseEnum: error: " + e.Message + " " + e.StackTrace);
        }

        return result;
    }

    /// <summary>
    /// Member names are stored in PlayerPrefs and matched against the config's Type field, so
    /// renaming one invalidates saved choices and config entries.
    /// </summary>
    public enum GreetingType {
        Tutorial,
        Single,
        Multipage
    }

    #endregion
}
