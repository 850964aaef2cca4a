/*
 * Wraps a Java permission plugin so Unity code can check and request Android runtime permissions.
 * The Java plugin object and the callback proxy are each created on first use and then cached in
 * static fields. RequestPermissions passes the permission strings, the request code as an int, and
 * the proxy. When the Java side calls OnPermissionsResult on the proxy, the two ints go to
 * permissionsResultHandler. That handler queues work through Dispatcher.Add which casts the ints
 * back to RequestCode and Result and raises OnPermissionResult.
 */
using System;
using UnityEngine;
using Evrerel;

public static class AndroidPermissions
{
	private static AndroidPermissionsCallback callback;
	private static AndroidJavaObject permissionPlugin;

	/// <summary>
	/// The event is checked inside the queued lambda, not here, so the subscribers present when the
	/// queued work runs are the ones notified.
	/// </summary>
	private static System.Action<int, int> permissionsResultHandler = (int requestCode, int resultCode) =>
	{
		Dispatcher.Add(() =>
		{
			if (OnPermissionResult != null)
			{
				// Plain casts from int keep any value the plugin sends, even one with no named
				// enum member.
				OnPermissionResult((RequestCode)requestCode, (Result)resultCode);
			}
		});

		return;
	};

	public static string[] CONTACT = { "android.permission.READ_CONTACTS", "android.permission.WRITE_CONTACTS" };
	public static string[] CAMERA = { "android.permission.CAMERA" };
	public static string[] PHONE = { "android.permission.READ_PHONE_STATE" };
	public static string[] LOCATION_COARSE = { "android.permission.ACCESS_COARSE_LOCATION" };
	public static string[] LOCATION_FINE = { "android.permission.ACCESS_FINE_LOCATION" };
	public static string[] READ_STORAGE = { "android.permission.READ_EXTERNAL_STORAGE" };
	public static string[] WRITE_STORAGE = { "android.permission.WRITE_EXTERNAL_STORAGE" };
	/// <summary>
	/// Lists both storage permissions so one HasPermissions or RequestPermissions call covers
	/// reading and writing.
	/// </summary>
	public static string[] STORAGE = { "android.permission.READ_EXTERNAL_STORAGE", "android.permission.WRITE_EXTERNAL_STORAGE" };
	public static string[] RECORD_AUDIO = { "android.permission.RECORD_AUDIO" };

	private static AndroidPermissionsCallback Callback
	{
		get
		{
			if (callback == null)
			{
				callback = new AndroidPermissionsCallback(permissionsResultHandler);
			}
			return callback;
		}
	}

	private class AndroidPermissionsCallback : AndroidJavaProxy
	{
		/// <summary>
		/// The base string names the Java interface this proxy implements; calls on that interface
		/// reach the matching C# method by name.
		/// </summary>
		public AndroidPermissionsCallback(Action<int, int> onPermisssionsResult) : base("com.vitotechnology.common.PermissionPlugin$IPermissionsRequestResult")
		{
			if (onPermisssionsResult != null)
			{
				OnPermissionsResultAction = onPermisssionsResult;
			}

		}

		public virtual void OnPermissionsResult(int requestCode, int resultCode)
		{
			// Reached only through the proxy; the action stays unset when the constructor was
			// given null.
			OnPermissionsResultAction.Raise(requestCode, resultCode);
		}

		private Action<int, int> OnPermissionsResultAction;
	}

	private static AndroidJavaObject PermissionPlugin
	{
		get
		{
			if (permissionPlugin == null)
			{
				permissionPlugin = new AndroidJavaObject("com.vitotechnology.common.PermissionPlugin");
			}
			return permissionPlugin;
		}
	}

	public static event PermissionResult OnPermissionResult = null;

	public static bool HasPermissions(string[] permissionsIDs)
	{
		if (PermissionPlugin == null)
		{
			return false;
		}

		// The string array is passed to the Java method hasPermissions as its argument list.
		bool hasPermission = PermissionPlugin.Call<bool>("hasPermissions", permissionsIDs);
		return hasPermission;
	}

	public static void RequestPermissions(string[] permissionsIDs, RequestCode code)
	{
		if (PermissionPlugin == null)
		{
			return;
		}
		// The int request code goes to Java and comes back unchanged in the callback, which lets
		// subscribers tell requests apart.
		PermissionPlugin.Call("requestPermissions", permissionsIDs, (int)code, Callback);
	}

	public delegate void PermissionResult(RequestCode permissionCode, Result resultCode);

	public enum RequestCode
	{
		CONTACT = 0,
		CAMERA = 1,
		PHONE = 2,
		LOCATION_COARSE = 5,
		LOCATION_FINE = 6,
		STORAGE = 10,
		RECORD_AUDIO = 11
	}
	public enum Result
	{
		Granted,
		UserCancelled,
		Denied,
		/// <summary>
		/// These aliases all equal Granted, so comparing against any of them matches the same
		/// result code 0.
		/// </summary>
		ACCESS_GRANTED = Granted,
		PERMISSION_GRANTED = Granted,
		PermissionGranted = Granted,
		SUCCESS = Granted
	}
}
