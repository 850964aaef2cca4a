/*
 * Looks up a key, returning the given default (the type's default if omitted) when absent.
 */
using System.Collections.Generic;

public static class DictionaryExtensions
{
	public static Value GetOrElse<Key, Value>(this IDictionary<Key, Value> dictionary, Key key, Value defaultValue = default(Value))
	{
		Value value;

		return dictionary.TryGetValue(key, out value) ? value : defaultValue;
	}
}
