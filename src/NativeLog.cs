using UnityEngine;

/// <summary>
/// Writes to the device log.
/// </summary>
public static class NativeLog
{
	public static void Log(string message)
	{
		Debug.Log(message);
	}
}
