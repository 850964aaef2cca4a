/*
 * Switches an Android log writer on or off by broadcasting an intent from the current Unity
 * activity. The broadcast carries the enabled flag and a log.txt path under
 * Utils.persistentDataPath, and is sent only when WriteLogs actually changes.
 */
using UnityEngine;
using System;

public static class Logger
{
	static bool _writeLogs;
	public static bool WriteLogs
	{
		get { return _writeLogs; }
		set
		{
			if(_writeLogs != value)
			{
				_writeLogs = value;
				SendBroadcast(value);
			}
		}
	}
	
	static void SendBroadcast(bool enable)
	{
		// The intent action and extra names are read from a Java constants class. Any failure is
		// logged instead of thrown.
		try {
			using(var constants = new AndroidJavaClass("com.renranix.logwriter.Constants"))
			using (var pluginClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			using (var cls = pluginClass.GetStatic<AndroidJavaObject>("currentActivity"))
			using (var intent = new AndroidJavaObject("android.content.Intent", new object[] { constants.GetStatic<string>("ACTION_COMMAND") }))
			{
				intent.Call<AndroidJavaObject>("putExtra", new object[] { constants.GetStatic<string>("EXTRA_ENABLED"), enable });
				intent.Call<AndroidJavaObject>("putExtra", new object[] { constants.GetStatic<string>("EXTRA_PATH"), Utils.persistentDataPath + "/log.txt" });
				cls.Call("sendBroadcast", new object[] { intent } );
			}
		}
		catch(Exception ex) { Debug.LogError(ex); }
	}
}
