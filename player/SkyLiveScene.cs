using UnityEngine;

namespace Player
{
    /// <summary>
    /// The "SkyLive" scene (the Sky Live shortcut's start): its UI root "Interface" from its view,
    /// which opens the Sky Live panel and goes on to the Sky scene when the panel closes.
    /// </summary>
    public static class SkyLiveScene
    {
        public static void Build(string sceneName)
        {
            if (sceneName != "SkyLive")
            {
                return;
            }

            GameObject ui = (GameObject)Object.Instantiate(Resources.Load("Prefabs/Interface/SkyLiveInterface"));
            ui.name = "Interface";
        }
    }
}
