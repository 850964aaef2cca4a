/*
 * Wraps Unity PlayerPrefs behind one shared instance. Doubles are stored as strings in round-trip
 * "R" format and parsed back, while ints and strings use the matching PlayerPrefs calls. Double
 * and string reads that throw log a warning and return the caller's default. OnValueChanged is
 * raised with a key by UpdateValueForKey.
 */
using System;
using UnityEngine;
using Evrerel;

/// <summary>
/// Singleton for reading and writing stored preference values.
/// </summary>
public class CloudManager
{
	/// <summary>
	/// Invoked with the changed key by UpdateValueForKey, and skipped while it has no subscribers.
	/// </summary>
	public Action<string> OnValueChanged;

	// singleton
	private static readonly CloudManager instance = new CloudManager ();

	public static CloudManager Instance {
		get {
			return instance;
		}
	}

	//construction
	public CloudManager ()
	{
		NativeLog.Log ("CloudManager configured");

		Finish ();
	}

	public static void Finish ()
	{
	}

	public static void CleanPrefs ()
	{
	}

	void UpdateValueForKey (string key)
	{
		NativeLog.Log ("CloudManager.UpdateValueForKey(string) " + key);

		if (OnValueChanged != null)
			OnValueChanged (key);
	}

	//Function for reading a double value
	public double ReadLocalKeyDoubleValue (string keyString, double defaultValue)
	{
		try {
			return Convert.ToDouble (PlayerPrefs.GetString (keyString, defaultValue.ToString ("R")));
		} catch (Exception e) {
			Debug.LogWarning (e);
			return defaultValue;
		}
	}

	public double ReadCloudKeyDoubleValue (string keyString, double defaultValue)
	{
		try {
			return Convert.ToDouble (PlayerPrefs.GetString (keyString, defaultValue.ToString ("R")));
		} catch (Exception e) {
			Debug.LogWarning (e);
			return defaultValue;
		}
	}

	//Function for writing a double value
	public void WriteDoubleValue (string keyString, double doubleValue)
	{
		// "R" formatting keeps every bit of the double, so WriteDoubleValue("k", 0.1) stores "0.1"
		// and the double readers return 0.1.
		PlayerPrefs.SetString (keyString, doubleValue.ToString ("R"));
	}

	public int ReadLocalKeyIntegerValue (string keyString, int defaultValue)
	{
		return PlayerPrefs.GetInt (keyString, defaultValue);
	}

	public int ReadCloudKeyIntegerValue (string keyString, int defaultValue)
	{
		// Returns the caller's default without reading storage.
		return defaultValue;
	}

	public void WriteIntegerValue (string keyString, int intValue)
	{
		PlayerPrefs.SetInt (keyString, intValue);
	}

	public string ReadLocalKeyStringValue (string keyString, string defaultValue)
	{
		try {
			return PlayerPrefs.GetString (keyString, defaultValue);
		} catch (Exception e) {
			Debug.LogWarning (e);
			return defaultValue;
		}
	}

	public string ReadCloudKeyStringValue (string keyString, string defaultValue)
	{
		try {
			// A null defaultValue makes the ToString call throw a NullReferenceException, and the
			// catch then returns null.
			return PlayerPrefs.GetString (keyString, defaultValue.ToString ());
		} catch (Exception e) {
			Debug.LogWarning (e);
			return defaultValue;
		}
	}

	public void WriteStringValue (string keyString, string stringValue)
	{
		PlayerPrefs.SetString (keyString, stringValue);
	}
}
