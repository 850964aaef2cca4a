using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Evrerel.Network
{
	/// <summary>
	/// One request as a coroutine: a reply goes to parse, which reports through complete; a failed
	/// request reports Failed with {"error": "401 Unauthorized"} and the like.
	/// </summary>
	public class BaseConnectionPool
	{
		public enum RequestStatus
		{
			Received,
			Failed,
		}

		public delegate void CompleteDelegate(RequestStatus status, IDictionary dict);
		public delegate void ParseDelegate(string text, CompleteDelegate complete);

		public static IEnumerator SendRequest(string url, Dictionary<string, string> headers, CompleteDelegate complete, ParseDelegate parse)
		{
			return SendRequest(url, headers, (byte[])null, complete, parse);
		}

		/// <summary>
		/// An empty body sends a GET.
		/// </summary>
		public static IEnumerator SendRequest(string url, Dictionary<string, string> headers, string body, CompleteDelegate complete, ParseDelegate parse)
		{
			return SendRequest(url, headers, string.IsNullOrEmpty(body) ? null : Encoding.UTF8.GetBytes(body), complete, parse);
		}

		public static IEnumerator SendRequest(string url, Dictionary<string, string> headers, byte[] body, CompleteDelegate complete, ParseDelegate parse)
		{
			WWW www = new WWW(url, body, headers ?? new Dictionary<string, string>());
			yield return www;

			if (!string.IsNullOrEmpty(www.error))
			{
				Debug.LogError("BaseConnectionPool.SendRequest: " + url + ": " + www.error);
				if (complete != null)
					complete(RequestStatus.Failed, new Dictionary<string, string> { { "error", www.error } });
				yield break;
			}

			if (parse != null)
				parse(www.text, complete);
		}
	}
}
