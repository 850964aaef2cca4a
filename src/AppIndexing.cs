using UnityEngine;

/// <summary>
/// Tells the platform's app indexing which screen of the app the user has viewed, so that a search
/// on the device can lead back to it. The indexing service itself is the platform's.
/// </summary>
public static class AppIndexing
{
    public enum Action
    {
        VIEW_ACTION
    }

    public static void EndAction(Action action, string title, string url)
    {
        Debug.Log("AppIndexing.EndAction: " + action + " " + title + " " + url);
    }
}
