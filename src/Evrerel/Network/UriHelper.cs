using System;
using System.Collections.Specialized;
using System.Web;

namespace Evrerel.Network
{
	public static class UriHelper
	{
		/// <summary>
		/// "a=1&b=x%20y" as a=1, b="x y".
		/// </summary>
		public static NameValueCollection ParseQueryString(string query)
		{
			return HttpUtility.ParseQueryString(query);
		}

		/// <summary>
		/// Keeps escaped characters such as %2F in the path and query as they are when the request is
		/// made. This runtime already keeps them, so there is nothing to change.
		/// </summary>
		public static void ForceCanonicalPathAndQuery(Uri uri)
		{
		}
	}
}
