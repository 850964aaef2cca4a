/// <summary>
/// Read-only properties return fixed base URLs for the static file server and two CouchDB servers.
/// </summary>
public static class Paths {
	public static string ServerURL { get { return "http://static.game-host.example"; } }
	public static string CouchServerURL { get { return "http://couchdb.game-host.example"; } }
	public static string SatellitesCouchServerURL { get { return "http://satellites.couchdb.game-host.example"; } }
}
