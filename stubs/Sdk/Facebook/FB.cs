// Stand-in for Facebook's Unity SDK (Facebook.Unity.FB, Facebook.MiniJSON): Init succeeds at the next frame, app events are counted, nothing is sent.
using SdkStandIns.Android;

namespace Facebook.Unity
{
    public delegate void InitDelegate();

    public delegate void HideUnityDelegate(bool isUnityShown);

    public static class FB
    {
        // For tests.
        public static int ActivateAppCount;

        public static bool IsInitialized { get; private set; }

        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
        {
            MainThreadQueue.Post(() =>
            {
                IsInitialized = true;
                if (onInitComplete != null)
                {
                    onInitComplete();
                }
            });
        }

        public static void ActivateApp()
        {
            ActivateAppCount++;
        }

        internal static void ResetStandIn()
        {
            IsInitialized = false;
            ActivateAppCount = 0;
        }
    }
}

namespace Facebook.MiniJSON
{
    // The SDK's copy of MiniJSON, same behaviour.
    public static class Json
    {
        public static object Deserialize(string json)
        {
            return global::MiniJSON.Json.Deserialize(json);
        }

        public static string Serialize(object obj)
        {
            return global::MiniJSON.Json.Serialize(obj);
        }
    }
}
