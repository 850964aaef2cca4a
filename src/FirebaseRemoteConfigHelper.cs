/*
 * Singleton that records the real time in lastUpdateTime when FetchAsync is called, and declares
 * an OnFetchCompleted event.
 */
using System;
using UnityEngine;

public class FirebaseRemoteConfigHelper : Singleton<FirebaseRemoteConfigHelper> {
	private const float UpdateInterval = 12 * 60 * 60; // 12 hours
	private float lastUpdateTime = -12 * 60 * 60;

	public event Action OnFetchCompleted;

	public void FetchAsync () {
		lastUpdateTime = Time.realtimeSinceStartup;
	}
}
