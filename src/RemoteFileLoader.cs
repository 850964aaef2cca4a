/*
 * Lazily created component that survives scene loads and keeps one RemoteFile per local path.
 * Several requesters, named by in-app IDs, can share that RemoteFile. Callers first get or
 * register the file with CreateRemoteFile, then call RegisterDelegates and StartFileProcessing.
 * The download runs as a coroutine on this component. StopFileProcessing drops a requester and
 * stops loading only once none remain.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Net;

using Evrerel;
using Evrerel.IO;
using ICSharpCode.SharpZipLib.Zip;

public class RemoteFileLoader : MonoBehaviour {
	private static RemoteFileLoader _instance;
	private Dictionary<string, RemoteFile> processingFiles = new Dictionary<string, RemoteFile>();
	public static Action<string> RemoteFileAdded;
	/// <summary>
	/// Sets process-wide ServicePointManager options, including at most four concurrent connections
	/// per host, each time a component is constructed.
	/// </summary>
	public RemoteFileLoader() {
		ServicePointManager.UseNagleAlgorithm = true;
		ServicePointManager.Expect100Continue = true;
		ServicePointManager.DefaultConnectionLimit = 4;
	}
	public static RemoteFileLoader Instance {
		get {
			if (_instance == null) {
				var go = new GameObject();
				_instance = go.AddComponent<RemoteFileLoader>();
				go.name = "RemoteFileLoader";
				go.hideFlags = HideFlags.HideInInspector;
				DontDestroyOnLoad(go);
			}
			return _instance;
		}
	}
	void Awake() {
	}
	public RemoteFile CreateRemoteFile(string remoteFileURL, string localFilePath) {
		// Entries are keyed by local path, so a later call with the same path returns the existing
		// file and ignores the new URL.
		if (!processingFiles.ContainsKey(localFilePath)) {
			var sending = new RemoteFile(remoteFileURL, localFilePath);
			// A failed status returns null without storing the file or raising RemoteFileAdded.
			if (!sending.StatusCodeOK) {
				return null;
			}
			processingFiles.Add(localFilePath, sending);

			// Raised only when a new entry is added, not when an existing one is returned.
			if (RemoteFileLoader.RemoteFileAdded != null) {
				RemoteFileLoader.RemoteFileAdded(localFilePath);
			}
		}

		return processingFiles[localFilePath];
	}

	public bool IsLoadingAnyFile(string inappID) {
		foreach (var file in processingFiles.Values) {
			if (file.loaderIDs.Contains(inappID)) {
				return true;
			}
		}
		return false;
	}

	public void RegisterDelegates(string inappID, string localFilePathKey, RemoteFile.ProgressDelegate progress, RemoteFile.CompleteDelegate complete) {
		// The indexer throws KeyNotFoundException unless CreateRemoteFile stored this key first.
		var sending = processingFiles[localFilePathKey];
		sending.RegisterDelegates(progress, complete);
	}

	public void StartFileProcessing(string localFilePathKey, string inappid) {
		var sending = processingFiles[localFilePathKey];

		if (!sending.loaderIDs.Contains(inappid)) {
			sending.loaderIDs.Add(inappid);
		}
		// Each call starts another Download coroutine, even when the requester was already listed.
		StartCoroutine(sending.Download());
	}

	public void StopFileProcessing(string localFilePathKey, string inappid) {
		if (processingFiles.ContainsKey(localFilePathKey)) {
			var sending = processingFiles[localFilePathKey];

			if (sending.loaderIDs.Contains(inappid)) {
				sending.loaderIDs.Remove(inappid);

				// Loading stops only when the last requester leaves.
				if (sending.loaderIDs.Count == 0) {
					sending.StopLoading();
				}
			}
		}
	}
}
