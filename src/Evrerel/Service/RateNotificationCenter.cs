using System;
using System.Linq;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using MiniJSON;
using Evrerel.Network;

namespace Evrerel.Service
{
/// <summary>
/// Центр отвечает за механику показа окна Rate Us пользователю
/// </summary>
public class RateNotificationCenter
{
    private enum ConditionType
    {
        TimeAfterUpdate = 0,
        TimeAfterLastShow,
        LaunchAfterUpdateCount,
        LaunchAfterLastShow,
        OpenContentCount,
        IsNewVersion,
    }

    public enum UserActionType
    {
        // Нажал ignore
        Ignore = RuleType.Ignore,
        // Нажал like
        Like = RuleType.Like,
        // Нажал Feedback
        Feedback = RuleType.Feedback,
        // Нажал NoFeedback
        NoFeedback = RuleType.NoFeedback,
        // Нажал Native Rate
        Native = RuleType.Native,
        FeedbackSending = RuleType.Feedback,
        FeedbackCancelling = RuleType.NoFeedback,
    }

    // Тип действия на который подписано правило
    private enum RuleType
    {
        None = 0,
        // Выбрал вариант поделиться впечатлениями о программе
        Update,
        // Нажал ignore или закрыл окно, cancel. (повторный показ этого варианта был бы назойлив)
        Ignore,
        // Нажал на like, Like
        Like,
        // Нажал feedback, Feedback
        Feedback,
        // Нажал no-thanks, NoFeedback
        NoFeedback,
        // NativeRate
        Native,
    }

    // {sync} Условия для каждого правила
    private class Condition : Dictionary<ConditionType, long>
    {
    }

    // {sync} Правило, содержит список условий и список отображения
    private class Rule
    {
        // условия выполнения правила -- любое из них
        public Condition[] conditions;
        // Идентификатор заголовка показа
        public string[] whereToShow;
    }

    // {sync} Состояние обновляется при показах, запуске
    private Condition currentState = CreateNowCondition();

    // {sync} Правило обновляется при загрузке нового правила с сервера
    private Dictionary<RuleType, Rule> rules = new Dictionary<RuleType, Rule>();
    // Правило обновляется при выборе пользователя, Like, Feedback, ...
    private RuleType activeRuleType = RuleType.Update;

    private readonly string rulesFileName = "RateRules.json";
    private readonly string currentStateFileName = "RateState.json";

    private bool? _availableToShow;
    // Доступно ли для показа
    public bool AvailableToShow()
    {
        if (!_availableToShow.HasValue)
        {
            _availableToShow = false;
            if (rules.TryGetValue(activeRuleType, out Rule rule))
            {
                _availableToShow = CheckRule(currentState, rule);
            }
        }

        return _availableToShow.Value;
    }
    // Доступно ли для показа id
    public bool AvailableToShow(string identifier)
    {
        if (!AvailableToShow()) return false;

        var rule = rules[activeRuleType];

        return rule.whereToShow.Any(x => x == identifier);
    }

    // Показать, если возможно
    public bool TryShow(string identifier, Action action)
    {
        if (action != null && AvailableToShow(identifier))
        {
            action();
            return true;
        }
        return false;
    }

    private bool? _nativeRateSupported;
    public bool IsNativeRateSupported
    {
        get
        {
#if UNITY_IOS
            if (!_nativeRateSupported.HasValue)
                _nativeRateSupported = true;
#else
            if (!_nativeRateSupported.HasValue)
                _nativeRateSupported = false;
#endif
            return _nativeRateSupported.Value;
        }
    }
    // Попытаться запустить нативный рейтинг приложения
    public bool TryShowNativeRate(string identifier, Action action)
    {
        bool nativeRateSupported = IsNativeRateSupported;
        if (action != null && nativeRateSupported)
        {
            var canShow = false;
            if (rules.TryGetValue(RuleType.Native, out var rule))
            {
                canShow = CheckRule(currentState, rule);
            }

            if (canShow && rule.whereToShow.Any(x => x == identifier))
            {
                action();
                ChangeState(UserActionType.Native);
                return true;
            }
        }

        return false;
    }

    // {+} действия тем же способом отмечаются, но все равно правило меняется в зависимости что выбрал пользователь, нажал like или не
    public void ChangeState(UserActionType type)
    {
        var newActiveRuleType = (RuleType)type;
        Debug.Log(string.Format("RateNotificationCenter.ChangeState: from: {0} to: {1}", activeRuleType, newActiveRuleType));
        // это правило которое сейчас актуально для пользователя
        activeRuleType = newActiveRuleType;
        // сбрасываем флаг числа показов
        currentState[ConditionType.OpenContentCount] = 0;
        // сбрасываем время последнего показа
        currentState[ConditionType.LaunchAfterLastShow] = 0;
        currentState[ConditionType.TimeAfterLastShow] = new TimeSpan(DateTime.UtcNow.Ticks).Days;
        currentState[ConditionType.IsNewVersion] = 0;

        Save();

        _availableToShow = false;
    }

    // {+} Проверка очереди правил, True -- какое то из них выполнилось
    private bool CheckRule(Condition state, Rule rule)
    {
        return rule.conditions.Any(x => CheckCondition(state, x));
    }

    private bool CheckCondition(Condition state, Condition condition)
    {
        bool ret = true;
        // TimeAfterUpdate - Если приложение обновилось, то показать через n дней после этого
        var nowDays = new TimeSpan(DateTime.UtcNow.Ticks).Days;
        if (condition.TryGetValue(ConditionType.TimeAfterUpdate, out var conditionValue))
        {
            ret &= (state[ConditionType.TimeAfterUpdate] + conditionValue) < nowDays;
        }

        // TimeAfterLastShow - Время после последнего показа
        if (condition.TryGetValue(ConditionType.TimeAfterLastShow, out conditionValue))
        {
            ret &= (state[ConditionType.TimeAfterLastShow] + conditionValue) < nowDays;
        }

        // LaunchAfterUpdateCount - Показать через n запусков приложения
        if (condition.TryGetValue(ConditionType.LaunchAfterUpdateCount, out conditionValue))
        {
            ret &= state[ConditionType.LaunchAfterUpdateCount] > conditionValue;
        }

        // LaunchAfterLastShow - Показать через n запусков после последнего показа
        if (condition.TryGetValue(ConditionType.LaunchAfterLastShow, out conditionValue))
        {
            ret &= state[ConditionType.LaunchAfterLastShow] > conditionValue;
        }

        // OpenContentCount - Оставить отзыв после n открытия контента
        if (condition.TryGetValue(ConditionType.OpenContentCount, out conditionValue))
        {
            ret &= state[ConditionType.OpenContentCount] > conditionValue;
        }

        if (condition.TryGetValue(ConditionType.IsNewVersion, out conditionValue))
        {
            ret &= state[ConditionType.IsNewVersion] == conditionValue;
        }

        return ret;
    }

    #region Actions

    public string ActiveRuleString => activeRuleType.ToString();

    // Увеличиваем счетчик показа контента
    public void ShowContent()
    {
        currentState[ConditionType.OpenContentCount]++;
        _availableToShow = null;
        Save();
    }

    #endregion

    public bool? filteringEnabled { get; private set; } = null;

    #region Load & Save

    public RateNotificationCenter(string applicationIdentifier, string serverURL)
    {
        Load();
        if (!string.IsNullOrEmpty(applicationIdentifier))
        {
            RequestNewRules(applicationIdentifier, serverURL);
        }

        Save();
    }

    private static Condition CreateNowCondition()
    {
        var referenceCondition = new Condition();
        var nowDays = new TimeSpan(DateTime.UtcNow.Ticks).Days;

        foreach (ConditionType val in Enum.GetValues(typeof(ConditionType)))
        {
            referenceCondition[val] = 0;
        }
        referenceCondition[ConditionType.TimeAfterUpdate] = nowDays;
        referenceCondition[ConditionType.TimeAfterLastShow] = nowDays;
        referenceCondition[ConditionType.IsNewVersion] = 1;

        return referenceCondition;
    }

    private void Load()
    {
        LoadState();
        UpdateState();
        LoadRules();
    }

    private void LoadState()
    {
        var path = Path.Combine(Utils.persistentDataPath, currentStateFileName);

        if (!File.Exists(path))
        {
            Debug.Log("RateNotificationCenter.LoadState error: File doesn't exist");
            return;
        }

        var text = Utils.ReadAllTextSafe(path);
        if (string.IsNullOrEmpty(text))
        {
            PrintError("LoadState", "Can't load file");
            return;
        }

        var json = Json.Deserialize(text) as Dictionary<string, object>;
        if (json == null)
        {
            PrintError("LoadState", "Can't parce file");
            return;
        }

        try
        {
            var ruleName = json["ruleType"] as string;
            var ruleFromFile = Enum.GetValues(typeof(RuleType)).Cast<RuleType>()
                .Where(x => Enum.GetName(typeof(RuleType), x) == ruleName)
                .FirstOrDefault();

            if (ruleFromFile == default(RuleType))
            {
                return;
            }

            activeRuleType = ruleFromFile;

            var stateJson = json["state"] as Dictionary<string, object>;
            currentState = ParseCondition(stateJson, false);
        }
        catch (Exception e)
        {
            PrintError("LoadState", e.Message);
        }
    }

    private void UpdateState()
    {
        currentState[ConditionType.LaunchAfterUpdateCount]++;
        currentState[ConditionType.LaunchAfterLastShow]++;

        // Обработка первого запуска после обновления, счетчик обновлений
        if (Versions.IsNewVersionLaunch)
        {
            currentState[ConditionType.LaunchAfterUpdateCount] = 1;
            currentState[ConditionType.TimeAfterUpdate] = new TimeSpan(DateTime.UtcNow.Ticks).Days;
            currentState[ConditionType.IsNewVersion] = 1;
        }
    }

    private void LoadRules()
    {
        var path = Path.Combine(Utils.persistentDataPath, rulesFileName);

        if (!File.Exists(path))
        {
            Debug.Log("RateNotificationCenter.LoadRules error: File doesn't exist");
            return;
        }

        var text = Utils.ReadAllTextSafe(path);

        if (string.IsNullOrEmpty(text))
        {
            PrintError("LoadRules", "Can't load file");
            return;
        }

        var json = Json.Deserialize(text) as Dictionary<string, object>;
        if (json == null)
        {
            PrintError("LoadRules", "Can't parce file");
            return;
        }

        try
        {
            foreach (var val in json)
            {
                var typeName = val.Key;
                var rule = ParseRule(val.Value as Dictionary<string, object>);
                if (rule != null)
                {
                    var ruleType = Enum.GetValues(typeof(RuleType)).Cast<RuleType>()
                        .Where(x => Enum.GetName(typeof(RuleType), x) == typeName)
                        .FirstOrDefault();
                    if (ruleType != default(RuleType))
                    {
                        rules[ruleType] = rule;
                    }
                }
            }

            object filteringResult = null;
            filteringEnabled = null;
            if (json.TryGetValue("filtering", out filteringResult))
            {
                filteringEnabled = Convert.ToBoolean(filteringResult);
            }
        }
        catch (Exception e)
        {
            PrintError("LoadRules", e.Message);
        }
    }

    private void Save()
    {
        SaveState();
    }

    private void SaveState()
    {
        var conditionJson = new Dictionary<string, long>();
        foreach (var val in currentState)
        {
            conditionJson[Enum.GetName(typeof(ConditionType), val.Key)] = val.Value;
        }

        var json = new Dictionary<string, object>
        {
            {"ruleType", Enum.GetName(typeof(RuleType), activeRuleType)},
            {"state", conditionJson},
        };

        var text = Json.Serialize(json);
        if (text == null)
        {
            PrintError("SateState", "Can't save state");
            return;
        }

        var path = Path.Combine(Utils.persistentDataPath, currentStateFileName);
        Utils.WriteAllTextSafe(path, text);
    }

    private void RequestNewRules(string applicationIdentifier, string serverURL)
    {
        var rel = "rate-rules-" + applicationIdentifier;
        var url = new Uri(serverURL + "/" + rel);
        var path = Path.Combine(Utils.persistentDataPath, rulesFileName);

        DownloadFile.LoadWithEtag(url, path, (status) =>
        {
            if (status == DownloadFile.DownloadStatus.OK)
            {
                LoadRules();
            }
            else if (status == DownloadFile.DownloadStatus.NotModified)
            {
                return;
            }
            else
            {
                PrintError("RequestNewRules", "can't load new rules");
            }
        });
    }

    #endregion

    private void PrintError(string name, string message)
    {
        Debug.LogError(string.Format("RateNotificationCenter.{0}: {1}", name, message));
    }

    #region Parsing

    private Condition ParseCondition(Dictionary<string, object> json, bool ignoreFileds = true)
    {
        var result = ignoreFileds
            ? new Condition()
            : CreateNowCondition();

        if (json == null)
        {
            return result;
        }

        foreach (ConditionType val in Enum.GetValues(typeof(ConditionType)))
        {
            var key = Enum.GetName(typeof(ConditionType), val);
            if (json.TryGetValue(key, out var value))
            {
                var intValue = value as long?;
                if (intValue != null)
                {
                    result[val] = intValue.Value;
                }
            }
        }

        return result;
    }

    private Rule ParseRule(Dictionary<string, object> json)
    {
        if (json == null)
        {
            return null;
        }

        var whereToShowRules = json["whereToShow"] as List<object>;
        if (whereToShowRules == null)
        {
            PrintError("ParseRule", "Can't find whereToShow tag");
            return null;
        }

        var conditionListRules = json["conditions"] as List<object>;
        if (conditionListRules == null)
        {
            PrintError("ParseRule", "Can't find conditions");
            return null;
        }

        var conditionsList = new List<Condition>();
        foreach (var conditionObj in conditionListRules)
        {
            var conditionJSON = conditionObj as Dictionary<string, object>;
            var result = ParseCondition(conditionJSON);
            if (result.Count > 0)
            {
                conditionsList.Add(result);
            }
        }

        return new Rule
        {
            whereToShow = whereToShowRules.Cast<string>().ToArray(),
            conditions = conditionsList.ToArray(),
        };
    }
    #endregion
}
}
