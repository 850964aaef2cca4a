/*
 * Lazily created component that checks connectivity by pinging a fixed address. It starts a ping
 * only when more than timeLimit seconds have passed since the last check and the device reports
 * reachability. If the ping finishes within waitingTime seconds, it invokes
 * InternetAvailableAction. ForceCheck, and resuming the app, make the next Update start a check.
 */
using System;
using UnityEngine;

using Evrerel.Network;

public class InternetChecker : MonoBehaviour
{
	private const float timeLimit = 60f;
	private const float waitingTime = 2f;
	private const string pingAddress = "8.8.8.8";

	private static InternetChecker _instance = null;
	private Ping ping;
	private float pingStartTime;
	/// <summary>
	/// Starting at timeLimit means the first Update adds deltaTime, exceeds 60 and pings at once if
	/// reachable.
	/// </summary>
	private float lastTimeCheck = 60f;

	public Action InternetAvailableAction;

	public static InternetChecker Instance 
	{
		get
		{
			if (_instance == null)
			{
				var go = new GameObject();
				_instance = go.AddComponent<InternetChecker>();
				go.name = "InternetChecker";
			}
			return _instance;
		}
	}

	private bool InternetAvailable 
	{
		get 
		{
			return Reachability.NetworkReachability != NetworkReachability.NotReachable;
		}
	}

	private void Update()
	{
		lastTimeCheck += Time.deltaTime;

		if (lastTimeCheck > timeLimit && ping == null && InternetAvailable)
		{
			ping = new Ping(pingAddress);
			pingStartTime = Time.time;
		}

		if (ping != null)
		{
			bool disposeMe = true;
			if (ping.isDone)
			{
				lastTimeCheck = 0.0f;
				if (InternetAvailableAction != null)
				{
					InternetAvailableAction();
				}
			}
			else if (Time.time - pingStartTime >= waitingTime)
			{
				lastTimeCheck = 0.0f;
			}
			else
			{
				// Still within waitingTime, so the ping is kept and polled again next frame.
				disposeMe = false;
			}

			if (disposeMe)
			{
				ping.DestroyPing();
				ping = null;
			}
		}
	}

	public void ForceCheck()
	{
		// Update adds deltaTime before comparing, so the next frame goes past timeLimit.
		lastTimeCheck = timeLimit;
	}

	public void OnApplicationPause(bool pause)
	{
		if (!pause)
		{
			ForceCheck();
		}
	}
}
