using UnityEngine;
using UnityEngine.Networking;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace Evrerel.IO {
	/// <summary>
	/// One content file fetched from the server into a local path, resuming after the bytes already
	/// on disk. The ids of the store items waiting for it are kept in loaderIDs.
	/// </summary>
	public class RemoteFile {
		public enum LoadStatus {
			Success,
			Interrupted
		}

		public delegate void ProgressDelegate(long progress, string datapath);
		public delegate void CompleteDelegate(LoadStatus status, string datapath);

		public List<string> loaderIDs = new List<string>();

		private string url;
		private string localPath;
		private UnityWebRequest request;
		private event ProgressDelegate OnProgress;
		private event CompleteDelegate OnComplete;

		/// <summary>
		/// Asks the server for the first byte, so a file the server does not have is refused before
		/// any loading starts.
		/// </summary>
		public RemoteFile(string remoteFileURL, string localFilePath) {
			url = remoteFileURL;
			localPath = localFilePath;
			var www = new WWW(url, null, new Dictionary<string, string> { { "Range", "bytes=0-0" } });
			while (!www.isDone) {
				System.Threading.Thread.Sleep(5);
			}
			StatusCodeOK = www.error == null;
		}

		public bool StatusCodeOK {
			get;
			private set;
		}

		public void RegisterDelegates(ProgressDelegate progress, CompleteDelegate complete) {
			OnProgress += progress;
			OnComplete += complete;
		}

		/// <summary>
		/// A second call while loading returns at once. The received part is appended to the bytes
		/// already on disk; a server that ignores the range sends the whole file, which replaces them.
		/// </summary>
		public IEnumerator Download() {
			if (request != null) {
				yield break;
			}
			long offset = File.Exists(localPath) ? new FileInfo(localPath).Length : 0L;
			request = UnityWebRequest.Get(url);
			if (offset > 0) {
				request.SetRequestHeader("Range", "bytes=" + offset + "-");
			}
			request.SendWebRequest();
			var current = request;
			while (!current.isDone && !current.isNetworkError) {
				if (OnProgress != null) {
					OnProgress(offset + (long)current.downloadedBytes, localPath);
				}
				yield return null;
			}
			request = null;
			loaderIDs.Clear();

			LoadStatus status = LoadStatus.Interrupted;
			if (current.isDone && !current.isNetworkError && !current.isHttpError) {
				using (var stream = new FileStream(localPath, current.responseCode == 206 ? FileMode.Append : FileMode.Create)) {
					byte[] data = current.downloadHandler.data;
					stream.Write(data, 0, data.Length);
				}
				status = LoadStatus.Success;
			} else if (current.responseCode == 416) {
				// Nothing is left past the bytes on disk.
				status = LoadStatus.Success;
			}
			current.Dispose();
			if (OnProgress != null && File.Exists(localPath)) {
				OnProgress(new FileInfo(localPath).Length, localPath);
			}
			if (OnComplete != null) {
				OnComplete(status, localPath);
			}
		}

		public void StopLoading() {
			if (request != null) {
				request.Abort();
			}
		}
	}
}
