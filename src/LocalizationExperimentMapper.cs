/*
 * Maps localization tags to text variants chosen per device by experiments defined in a downloaded
 * JSON array. The constructor starts an ETag download into the persistent data folder. Whenever a
 * local copy exists afterwards, it is parsed into cells and OnMappingUpdated is raised. MapTag
 * asks the first cell holding the tag for its value, and AllKeys yields every tag of every cell in
 * the same way. Each cell picks one variant index per experiment name, stores it in PlayerPrefs
 * and logs the choice to analytics on its first read, and text falls back to "en" when the active
 * language is missing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MiniJSON;
using UnityEngine;
using Evrerel.Metrics;
using Evrerel.Network;

public class LocalizationExperimentMapper : ILocalizationMapper
{
    public event Action OnMappingUpdated;

    private readonly string _url;
    private List<LocalizationExperimentCell> _mappedData;

    public LocalizationExperimentMapper(string url)
    {
        _url = url;
        DownloadFile();
    }

    private string JSONFileName { get { return "text-experiment.json"; } }
    private string LocalFilePath { get { return Path.Combine(Application.persistentDataPath, JSONFileName); } }

    private void DownloadFile()
    {
        Evrerel.Network.DownloadFile.LoadWithEtag(new Uri(_url), LocalFilePath, status =>
        {
            // The status is ignored, so a failed or unmodified download still parses the existing
            // cached copy.
            if (File.Exists(LocalFilePath))
            {
                ParseFile();
            }
        }, false);
    }

    private void ParseFile()
    {
        try
        {
            string jsonString = File.ReadAllText(LocalFilePath);
            var deserialized = Json.Deserialize(jsonString) as List<object>;
            if (deserialized == null)
            {
                Debug.LogError("LocalizationExperimentMapper: error parsing json file");
                return;
            }

            // Entries that are not objects, or that fail validation, become null and are dropped.
            _mappedData = deserialized
                .Select(x => LocalizationExperimentCell.FromJson(x as Dictionary<string, object>))
                .Where(x => x != null)
                .ToList();

            // The event fires only after a successful parse. An exception, such as a failed file
            // read, leaves the previous mapping in place.
            OnMappingUpdated.Raise();
        }
        catch (Exception exception)
        {
            Debug.LogException(exception);
        }
    }

    public bool MapTag(string tag, out string mappedString)
    {
        // Null means no mapping: nothing has been parsed yet, no cell has the tag, or neither the
        // active language nor "en" has text.
        mappedString = _mappedData == null ? null : GetValueFromCell(_mappedData.FirstOrDefault(x => x.Tags.ContainsKey(tag)), tag);
        return mappedString != null;
    }

    private static string GetValueFromCell(LocalizationExperimentCell cell, string tag)
    {
        return cell == null || string.IsNullOrEmpty(tag) ? null : cell.GetValue(tag);
    }

    public IEnumerable<KeyValuePair<string, string>> AllKeys
    {
        get
        {
            if (_mappedData != null)
            {
                foreach (var cell in _mappedData)
                {
                    foreach (var cellTag in cell.Tags)
                    {
                        yield return new KeyValuePair<string, string>(
                            cellTag.Key,
                            GetValueFromCell(cell, cellTag.Key)
                        );
                    }
                }
            }
        }
    }

    /// <summary>
    /// One experiment: each tag maps to a list of variants, and each variant maps language codes to
    /// text.
    /// </summary>
    private class LocalizationExperimentCell
    {
        private int? _chosenIndex;

        public LocalizationExperimentCell(string experiment, Dictionary<string, List<Dictionary<string, string>>> tags)
        {
            Experiment = experiment;
            Tags = tags;
        }

        public string Experiment { get; private set; }
        public Dictionary<string, List<Dictionary<string, string>>> Tags { get; private set; }

        public static LocalizationExperimentCell FromJson(Dictionary<string, object> json)
        {
            if (json == null)
            {
                return null;
            }

            string experiment = json.GetOrElse("experiment", null) as string;
            var tagsJson = json.GetOrElse("tags", null) as Dictionary<string, object>;

            if (tagsJson == null)
            {
                return null;
            }

            try
            {
                // The casts throw if a tag's value is not a list of objects. The exception is
                // caught below, and the cell is rejected. Non-string texts become null.
                Dictionary<string, List<Dictionary<string, string>>> tags = tagsJson.ToDictionary(tag => tag.Key, tagInfo =>
                    ((List<object>)tagInfo.Value).Select(tagVariant =>
                        ((Dictionary<string, object>)tagVariant).ToDictionary(langKey => langKey.Key, langKey => langKey.Value as string))
                        .ToList()
                );

                // One index must serve every tag, so variant counts must match. Three and three
                // pass, while three and two fail. No tags at all gives zero distinct counts, which
                // is also rejected.
                if (tags.Values.Select(tagInfo => tagInfo.Count).Distinct().Count() != 1)
                {
                    Debug.LogError("LocalizationExperimentCell error: all tags for experiment " + experiment + "  must have same options list size!");
                    return null;
                }

                // A missing or empty experiment name rejects the cell without logging.
                if (!string.IsNullOrEmpty(experiment))
                {
                    return new LocalizationExperimentCell(experiment, tags);
                }
            }
            catch (Exception exception)
            {
                Debug.LogException(exception);
            }

            return null;
        }

        public string GetValue(string tag)
        {
            if (Tags.Count == 0)
            {
                return null;
            }

            List<Dictionary<string, string>> tagContent = Tags.GetOrElse(tag, null);
            if (tagContent == null)
            {
                return null;
            }

            if (!_chosenIndex.HasValue)
            {
                // The stored choice is keyed by experiment name, so cells sharing that name share
                // the index.
                _chosenIndex = PlayerPrefs.GetInt("TextExperiment" + Experiment, -1);
                // A missing or out-of-range index is redrawn. Random.Range with ints excludes the
                // maximum, so it returns 0 to Count-1.
                if (_chosenIndex.Value < 0 || _chosenIndex.Value >= tagContent.Count)
                {
                    _chosenIndex = UnityEngine.Random.Range(0, tagContent.Count);
                    PlayerPrefs.SetInt("TextExperiment" + Experiment, _chosenIndex.Value);
                    PlayerPrefs.Save();
                }

                // Analytics receives the variant's "identifier", or the index as text when that is
                // absent.
                string selectedVariant = tagContent[_chosenIndex.Value].GetOrElse("identifier", _chosenIndex.ToString());
                Analytics.LogEvent("TextExperiment", Experiment, selectedVariant, false);
            }

            var tagVariants = tagContent[_chosenIndex.Value];
            string activeLanguageShort = Localization.activeLanguageShort;
            return tagVariants.GetOrElse(activeLanguageShort, null) ?? tagVariants.GetOrElse("en", null);
        }
    }
}
