/*
 * Builds a prefix search against the satellite catalogue and runs it through the base pool's
 * SendRequest, which passes the response text to ParseRequest and then on to the caller's complete
 * delegate.
 */
using Evrerel.Network;
using System.Collections;
using System.Collections.Generic;
using System;
using MiniJSON;
using UnityEngine;

namespace Evrerel.StarWalk.Network {
    public class ConnectionPool : BaseConnectionPool
    {
		private static string serverURL = "skycatalog.example";
		
		public ConnectionPool ()
        {
        }
		
		public static IEnumerator FindSatellites(string findText, int limit, int skip, CompleteDelegate complete)
        {
			string upperCaseName = findText.ToUpper();
			// Range end for the prefix: "mars" becomes "MARS" and "MART", so keys from start to
			// end cover names beginning with "MARS".
			char charName = (char)(upperCaseName[upperCaseName.Length - 1] + 1);
			string nextFindText = string.Format("{0}{1}", upperCaseName.Substring(0, upperCaseName.Length-1), charName);

			string param = string.Format("http://satellites.couchdb.{0}/-/search?start_key=\"{1}\"&end_key=\"{2}\"&include_docs=true&limit={3}&skip={4}", serverURL, upperCaseName, nextFindText, limit, skip);

            return SendRequest(param, null, complete, ParseRequest);
        }
		
		protected static void ParseRequest(string message, CompleteDelegate complete)
        {
		        // If the JSON is not an object, the cast gives null and complete receives null.
		        IDictionary deserialize = Json.Deserialize(message) as Dictionary<string, object>;
		
            complete(RequestStatus.Received, deserialize);
        }
	}
}
