using System;
using System.Collections.Generic;

/// <summary>
/// Gives texts for tags before the string tables are asked.
/// </summary>
public interface ILocalizationMapper
{
    event Action OnMappingUpdated;

    bool MapTag(string tag, out string mappedString);

    IEnumerable<KeyValuePair<string, string>> AllKeys { get; }
}
