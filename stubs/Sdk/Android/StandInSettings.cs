// Stand-in helper for the device's Java side: reading list and number values of the player settings (EngineSettings).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;
using UnityEngine;

namespace SdkStandIns.Android
{
    public static class StandInSettings
    {
        // A JSON array of strings, or names separated by commas, semicolons or white space.
        public static List<string> GetList(string key)
        {
            List<string> result = new List<string>();
            string s = EngineSettings.Get(key, null);
            if (string.IsNullOrWhiteSpace(s))
            {
                return result;
            }
            s = s.Trim();
            if (s.StartsWith("[", StringComparison.Ordinal))
            {
                try
                {
                    using (JsonDocument doc = JsonDocument.Parse(s))
                    {
                        foreach (JsonElement e in doc.RootElement.EnumerateArray())
                        {
                            string item = e.ValueKind == JsonValueKind.String ? e.GetString() : e.GetRawText();
                            if (!string.IsNullOrWhiteSpace(item))
                            {
                                result.Add(item.Trim());
                            }
                        }
                    }
                    return result;
                }
                catch (JsonException)
                {
                    Debug.LogError("Settings key " + key + " is not a valid JSON array: " + s);
                    return result;
                }
            }
            foreach (string part in s.Split(new[] { ',', ';', ' ', '\t', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries))
            {
                result.Add(part.Trim());
            }
            return result;
        }

        // A number, or null when the key is unset or not a number.
        public static double? GetDouble(string key)
        {
            string s = EngineSettings.Get(key, null);
            double d;
            if (s != null && double.TryParse(s.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out d))
            {
                return d;
            }
            return null;
        }
    }
}
