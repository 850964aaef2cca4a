/*
 * Wraps Unity's PlayerPrefs with typed getters and setters, storing bools as ints and giving the
 * one-argument getters fixed defaults; each call goes straight to the matching PlayerPrefs method.
 */
using UnityEngine;

public static class PlayerPrefsEx
{
	/// <summary>
	/// true is stored as 1 and false as 0, under the same key that SetInt would use.
	/// </summary>
	public static void SetBool(string key, bool value, string appGroup = null)
	{
		PlayerPrefs.SetInt(key, value ? 1 : 0);
	}

	public static bool GetBool(string key, bool defaultValue, string appGroup = null)
	{
		// Only a stored 1 reads as true. Any other stored int, such as 2, reads as false, and a
		// missing key returns defaultValue.
		return PlayerPrefs.GetInt(key, defaultValue ? 1 : 0) == 1;
	}

	/// <summary>
	/// A missing key reads as false; the other one-argument getters likewise fall back to zero.
	/// </summary>
	public static bool GetBool(string key)
	{
		return GetBool(key, false);
	}

	public static void SetInt(string key, int value, string appGroup = null)
	{
		PlayerPrefs.SetInt(key, value);
	}

	public static int GetInt(string key, int defaultValue, string appGroup = null)
	{
		return PlayerPrefs.GetInt(key, defaultValue);
	}

	public static int GetInt(string key)
	{
		return GetInt(key, 0);
	}

	public static void SetFloat(string key, float value, string appGroup = null)
	{
		PlayerPrefs.SetFloat(key, value);
	}

	public static float GetFloat(string key, float defaultValue, string appGroup = null)
	{
		return PlayerPrefs.GetFloat(key, defaultValue);
	}

	public static float GetFlot(string key)
	{
		return GetFloat(key, 0.0f);
	}

	public static void SetString(string key, string value, string appGroup = null)
	{
		PlayerPrefs.SetString(key, value);
	}

	public static string GetString(string key, string defaultValue, string appGroup = null)
	{
		return PlayerPrefs.GetString(key, defaultValue);
	}

	public static string GetString(string key)
	{
		return GetString(key, string.Empty);
	}

	public static bool HasKey(string key, string appGroup = null)
	{
		return PlayerPrefs.HasKey(key);
	}

	public static void DeleteKey(string key, string appGroup = null)
	{
		PlayerPrefs.DeleteKey(key);
	}

	public static void DeleteAll(string appGroup = null)
	{
		PlayerPrefs.DeleteAll();
	}

	public static void Save(string appGroup = null)
	{
		PlayerPrefs.Save();
	}
}
