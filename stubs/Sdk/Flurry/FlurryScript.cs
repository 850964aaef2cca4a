// Stand-in for Flurry's Unity session component (FlurryScript): holds the API key and starts a session in the Flurry Java stand-in; nothing is sent.
using SdkStandIns.Android;
using UnityEngine;

public class FlurryScript : MonoBehaviour
{
    public string ApiKey;

    protected virtual void Start()
    {
        FlurryStandIn.ApiKey = ApiKey;
        FlurryStandIn.onStartSession(ActivityStandIn.Current);
    }

    protected virtual void OnApplicationQuit()
    {
        FlurryStandIn.onEndSession(ActivityStandIn.Current);
    }
}
