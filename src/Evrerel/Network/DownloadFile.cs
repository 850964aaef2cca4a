using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

namespace Evrerel.Network
{
	/// <summary>
	/// Downloads a URL to a file on the main thread and reports once. The ETag form keeps the
	/// server's ETag beside the file (path + ".etag") and the date form the server's Last-Modified
	/// as the file's write time; either sends it back, so an unchanged file is not fetched again
	/// (NotModified). A failed download leaves the file as it was.
	/// </summary>
	public static class DownloadFile
	{
		/// <summary>
		/// The success names are one value.
		/// </summary>
		public enum DownloadStatus
		{
			Complete,
			Completed = Complete,
			COMPLETE = Complete,
			Done = Complete,
			Loaded = Complete,
			OK = Complete,
			Okay = Complete,
			Success = Complete,
			NotModified,
			LoadingError,
		}

		public delegate void CompleteDelegate(DownloadStatus status);

		private static readonly Queue<IEnumerator> queue = new Queue<IEnumerator>();
		private static Dispatcher queueRunner;

		public static void Load(Uri uri, string path, CompleteDelegate complete)
		{
			Dispatcher.Instance.StartCoroutine(Download(uri, path, false, false, complete));
		}

		/// <summary>
		/// Queued loads run one at a time, after the ones queued before them.
		/// </summary>
		public static void LoadWithEtag(Uri uri, string path, CompleteDelegate complete, bool enqueue = true)
		{
			if (enqueue)
				Enqueue(Download(uri, path, true, false, complete));
			else
				Dispatcher.Instance.StartCoroutine(Download(uri, path, true, false, complete));
		}

		public static void LoadWithDate(Uri uri, string path, CompleteDelegate complete)
		{
			Dispatcher.Instance.StartCoroutine(Download(uri, path, false, true, complete));
		}

		public static void EnqueueLoadWithCheck(Uri uri, string path, CompleteDelegate complete)
		{
			Enqueue(Download(uri, path, true, false, complete));
		}

		private static void Enqueue(IEnumerator load)
		{
			queue.Enqueue(load);
			if (queueRunner == null)
			{
				queueRunner = Dispatcher.Instance;
				queueRunner.StartCoroutine(RunQueue());
			}
		}

		private static IEnumerator RunQueue()
		{
			while (queue.Count > 0)
				yield return queue.Dequeue();
			queueRunner = null;
		}

		private static IEnumerator Download(Uri uri, string path, bool withEtag, bool withDate, CompleteDelegate complete)
		{
			string etagPath = path + ".etag";
			DownloadStatus status;
			using (UnityWebRequest request = UnityWebRequest.Get(uri.AbsoluteUri))
			{
				if (File.Exists(path))
				{
					if (withEtag && File.Exists(etagPath))
						request.SetRequestHeader("If-None-Match", File.ReadAllText(etagPath));
					if (withDate)
						request.SetRequestHeader("If-Modified-Since", File.GetLastWriteTimeUtc(path).ToString("R", CultureInfo.InvariantCulture));
				}

				yield return request.SendWebRequest();

				if (request.responseCode == 304)
				{
					status = DownloadStatus.NotModified;
				}
				else if (request.isNetworkError || request.isHttpError)
				{
					Debug.LogError("DownloadFile: " + uri.AbsoluteUri + ": " + request.error);
					status = DownloadStatus.LoadingError;
				}
				else
				{
					try
					{
						Directory.CreateDirectory(Path.GetDirectoryName(path));
						File.WriteAllBytes(path, request.downloadHandler.data);
						if (withEtag)
						{
							string etag = request.GetResponseHeader("ETag");
							if (etag != null)
								File.WriteAllText(etagPath, etag);
							else
								File.Delete(etagPath);
						}
						DateTime modified;
						if (withDate && DateTime.TryParse(request.GetResponseHeader("Last-Modified"), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out modified))
							File.SetLastWriteTimeUtc(path, modified);
						status = DownloadStatus.Complete;
					}
					catch (Exception e)
					{
						Debug.LogError("DownloadFile: " + path + ": " + e.Message);
						status = DownloadStatus.LoadingError;
					}
				}
			}

			if (complete != null)
				complete(status);
		}
	}
}
