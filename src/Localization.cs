/*
 * Turns keys into text in the user's language from string tables kept under Resources. The active
 * language is chosen once: the saved choice first, then the device language or its short form,
 * then English. Each table is parsed on first use and cached per language and table. Localize
 * tries a mapper hook first, then the active language's table, then English, and finally returns
 * the key itself. ParseStrings drives NextToken as a small state machine over the .strings syntax.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

/// <summary>
/// String tables in the .strings form ("key" = "value"; with // and /* */ comments), read from
/// Resources/Localization/&lt;language&gt;/&lt;table&gt; (an empty table name is the default one). A key
/// missing from the active language is looked up in English, then the key itself is given.
/// </summary>
public static class Localization
{
    public const string DefaultTable = "Localizable";
    const string FallbackLanguage = "en";
    /// <summary>
    /// PlayerPrefs key under which the chosen language is saved.
    /// </summary>
    const string LanguageKey = "Language";

    /// <summary>
    /// Parsed tables keyed by "language/table"; a table whose asset is missing is cached as empty,
    /// so its asset is looked up only once.
    /// </summary>
    static readonly Dictionary<string, Dictionary<string, string>> tables = new Dictionary<string, Dictionary<string, string>>();
    static string _activeLanguage;

    /// <summary>
    /// When set, and when MapTag accepts a key, the mapped text is returned ahead of any table
    /// lookup.
    /// </summary>
    public static ILocalizationMapper LocalizationMapper;

    /// <summary>
    /// The device's language, as "en" or "pt_BR".
    /// </summary>
    public static string systemLanguage
    {
        get { return LanguageCode(Application.systemLanguage); }
    }

    /// <summary>
    /// The language the user chose, else the device's one when a table exists for it, else English.
    /// </summary>
    public static string activeLanguage
    {
        get
        {
            // Computed once and kept until the setter runs. A device language that has a table
            // only under its short code falls back to that code, e.g. "pt_BR" with only a "pt"
            // table gives "pt".
            if (_activeLanguage == null)
            {
                var chosen = PlayerPrefs.GetString(LanguageKey, null);
                if (!string.IsNullOrEmpty(chosen))
                    _activeLanguage = chosen;
                else if (HasLanguage(systemLanguage))
                    _activeLanguage = systemLanguage;
                else if (HasLanguage(ShortCode(systemLanguage)))
                    _activeLanguage = ShortCode(systemLanguage);
                else
                    _activeLanguage = FallbackLanguage;
            }
            return _activeLanguage;
        }
        set
        {
            _activeLanguage = value;
            // Cached tables are dropped on any change, so no text of the previous language is
            // served; the choice is saved for later runs.
            tables.Clear();
            PlayerPrefs.SetString(LanguageKey, value);
        }
    }

    public static string activeLanguageShort
    {
        get { return ShortCode(activeLanguage); }
    }

    public static CultureInfo RegionCultureInfo
    {
        get
        {
            try
            {
                // Codes use '_' but culture names use '-', so "pt_BR" becomes "pt-BR"; a name the
                // platform does not know gives the invariant culture.
                return new CultureInfo(activeLanguage.Replace("_", "-"));
            }
            catch (CultureNotFoundException)
            {
                return CultureInfo.InvariantCulture;
            }
        }
    }

    public static string Localize(string key)
    {
        return Localize(key, DefaultTable);
    }

    public static string Localize(string key, string table)
    {
        if (key == null)
            return null;
        string mapped;
        if (LocalizationMapper != null && LocalizationMapper.MapTag(key, out mapped))
            return mapped;
        if (table == string.Empty)
            table = DefaultTable;
        string value;
        // Lookup order is mapper, active language, English, then the key itself, so a missing
        // entry shows its key rather than nothing.
        if (Table(activeLanguage, table).TryGetValue(key, out value))
            return value;
        if (Table(FallbackLanguage, table).TryGetValue(key, out value))
            return value;
        return key;
    }

    static string ShortCode(string language)
    {
        // Cuts off the part after '_': "zh_Hans" gives "zh", and a code without '_' is returned
        // unchanged.
        int i = language.IndexOf('_');
        return i < 0 ? language : language.Substring(0, i);
    }

    static bool HasLanguage(string language)
    {
        // A language counts as present when its default table asset exists.
        return Resources.Load("Localization/" + language + "/" + DefaultTable) != null;
    }

    static Dictionary<string, string> Table(string language, string table)
    {
        var name = language + "/" + table;
        Dictionary<string, string> result;
        if (!tables.TryGetValue(name, out result))
        {
            var asset = Resources.Load("Localization/" + name) as TextAsset;
            result = new Dictionary<string, string>();
            // A missing asset leaves an empty table; on a parse fault, the pairs read before it
            // stay in the table and the fault is logged.
            if (asset != null)
            {
                var status = ParseStrings(asset.text, result);
                if (status != StringHelperStatusCode.Success)
                    Debug.LogError("Localization: " + name + ": " + status);
            }
            tables[name] = result;
        }
        return result;
    }

    static string LanguageCode(SystemLanguage language)
    {
        // Chinese without a variant maps to the simplified tables, and any language not listed
        // here gets English.
        switch (language)
        {
            case SystemLanguage.Chinese: return "zh_Hans";
            case SystemLanguage.ChineseSimplified: return "zh_Hans";
            case SystemLanguage.ChineseTraditional: return "zh_Hant";
            case SystemLanguage.French: return "fr";
            case SystemLanguage.German: return "de";
            case SystemLanguage.Italian: return "it";
            case SystemLanguage.Japanese: return "ja";
            case SystemLanguage.Korean: return "ko";
            case SystemLanguage.Portuguese: return "pt_BR";
            case SystemLanguage.Russian: return "ru";
            case SystemLanguage.Spanish: return "es";
            default: return FallbackLanguage;
        }
    }

    /// <summary>
    /// Reads "key" = "value"; pairs into the table; stops at the first fault and says which.
    /// </summary>
    static StringHelperStatusCode ParseStrings(string text, Dictionary<string, string> table)
    {
        // Expects in turn a key string, '=', a value string and ';', and comments may sit between
        // any tokens. Example: "a" = "b"; reads String, Identity, String, Semicolon and stores a →
        // b.
        int pos = 0;
        var expect = StringListToken.String;
        string key = null, value = null;
        while (true)
        {
            string str;
            StringHelperStatusCode status;
            var token = NextToken(text, ref pos, out str, out status);
            if (status != StringHelperStatusCode.Success)
                return status;
            if (token == StringListToken.CommentLine || token == StringListToken.CommentMultiline)
                continue;
            // End of input is a success only between pairs; text that ends after a key or before
            // its ';' gives UnexpectedEoF.
            if (token == StringListToken.Eof)
                return expect == StringListToken.String && key == null ? StringHelperStatusCode.Success : StringHelperStatusCode.UnexpectedEoF;
            // Any token out of order, including Invalid for a stray character, is reported as
            // UnexpectedEoF.
            if (token != expect)
                return StringHelperStatusCode.UnexpectedEoF;
            switch (token)
            {
                case StringListToken.String:
                    if (key == null)
                    {
                        key = str;
                        expect = StringListToken.Identity;
                    }
                    else
                    {
                        value = str;
                        expect = StringListToken.Semicolon;
                    }
                    break;
                case StringListToken.Identity:
                    expect = StringListToken.String;
                    break;
                case StringListToken.Semicolon:
                    // A repeated key keeps its later value.
                    table[key] = value;
                    key = null;
                    expect = StringListToken.String;
                    break;
            }
        }
    }

    static StringListToken NextToken(string text, ref int pos, out string str, out StringHelperStatusCode status)
    {
        str = null;
        status = StringHelperStatusCode.Success;
        // Whitespace, including line ends, is skipped before every token.
        while (pos < text.Length && char.IsWhiteSpace(text[pos]))
            pos++;
        if (pos >= text.Length)
            return StringListToken.Eof;
        char c = text[pos];
        if (c == ';') { pos++; return StringListToken.Semicolon; }
        if (c == '=') { pos++; return StringListToken.Identity; }
        if (c == '/' && pos + 1 < text.Length && text[pos + 1] == '/')
        {
            // Stops at the newline without consuming it; the whitespace skip on the next call does
            // that.
            while (pos < text.Length && text[pos] != '\n')
                pos++;
            return StringListToken.CommentLine;
        }
        if (c == '/' && pos + 1 < text.Length && text[pos + 1] == '*')
        {
            int end = text.IndexOf("*/", pos + 2, StringComparison.Ordinal);
            if (end < 0)
            {
                status = StringHelperStatusCode.UnexpectedEoF;
                return StringListToken.Invalid;
            }
            pos = end + 2;
            return StringListToken.CommentMultiline;
        }
        // Any other character starts no token: this returns Invalid with a Success status and
        // leaves pos unchanged, for the caller to reject.
        if (c != '"')
            return StringListToken.Invalid;
        var sb = new StringBuilder();
        pos++;
        while (true)
        {
            if (pos >= text.Length)
            {
                status = StringHelperStatusCode.UnexpectedEoF;
                return StringListToken.Invalid;
            }
            c = text[pos++];
            if (c == '"')
                break;
            // Strings cannot span lines: a raw newline inside quotes gives UnexpectedNewLine,
            // while the escape \n puts a newline in the string.
            if (c == '\n')
            {
                status = StringHelperStatusCode.UnexpectedNewLine;
                return StringListToken.Invalid;
            }
            if (c != '\\')
            {
                sb.Append(c);
                continue;
            }
            if (pos >= text.Length)
            {
                status = StringHelperStatusCode.UnexpectedEoF;
                return StringListToken.Invalid;
            }
            c = text[pos++];
            switch (c)
            {
                case 'n': sb.Append('\n'); break;
                case 't': sb.Append('\t'); break;
                case 'r': sb.Append('\r'); break;
                case '"': sb.Append('"'); break;
                case '\\': sb.Append('\\'); break;
                case 'U':
                case 'u':
                    int len = 0;
                    while (len < 4 && pos + len < text.Length && Uri.IsHexDigit(text[pos + len]))
                        len++;
                    if (len < 4)
                    {
                        status = StringHelperStatusCode.TooShortEscapedChar;
                        return StringListToken.Invalid;
                    }
                    sb.Append((char)Convert.ToInt32(text.Substring(pos, 4), 16));
                    pos += 4;
                    break;
                default:
                    // Only n, t, r, a quote, a backslash, u or U may follow a backslash.
                    status = StringHelperStatusCode.UnknownEscapedChar;
                    return StringListToken.Invalid;
            }
        }
        str = sb.ToString();
        return StringListToken.String;
    }
}
