/*
 * Searches a CouchDB satellite catalog by key prefix and passes the deserialized JSON back through
 * the completion callback.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using Evrerel.MathLib;
using Evrerel.Network;
using UnityEngine;

namespace Evrerel.Sky.Network
{
public class SatellitesLoader : BaseConnectionPool {
        private static string serverURL = "catalog.example";

	    public static IEnumerator FindSatellites(string findText, int limit, int skip, CompleteDelegate complete)
	    {
		
            // The key range starts at the upper-cased search text. Empty text makes the index
            // startKey.Length - 1 negative and throws.
            string startKey = findText.ToUpper();
            char lastChar = (char) ((int) (startKey[startKey.Length - 1] + 1));
            string endKey = startKey + "\\uefff";

            string url = "http://satellites.couchdb." + serverURL + "/-/search?start_key=" + '"' + startKey + '"' + "&" +
                         "end_key=" + '"' + endKey + '"' + "&" + "include_docs=" + "true" + "&" + "limit=" + limit +
                         "&" + "skip=" + skip;

            // ParseRequest is passed as the handler for the response text.
            return SendRequest(url, null, complete, ParseRequest);
	    }
	    
	    protected static void ParseRequest(string message, CompleteDelegate complete) {
	        // A response that is not a JSON object yields null, which is still reported as
	        // Received.
	        IDictionary res = MiniJSON.Json.Deserialize(message) as Dictionary<string,object>;
	        complete(RequestStatus.Received, res);

	    }
    }
}
