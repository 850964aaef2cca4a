using UnityEngine;

/// <summary>
/// Starts crash reporting once per run; reports carry the build's version.
/// </summary>
public class CrashlyticsSingleton : Singleton<CrashlyticsSingleton>
{
	private bool created;

	public void Create()
	{
		if (created)
			return;
		created = true;
		Fabric.Crashlytics.Crashlytics.SetKeyValue("version", Versions.Version.ToString());
	}
}
