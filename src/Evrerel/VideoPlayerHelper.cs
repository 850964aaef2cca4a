/*
 * Decides whether Unity's VideoPlayer can play and render a bundled test clip on this device,
 * keeps the answer in PlayerPrefs and hands it to every waiting caller. CheckIsSupported queues
 * callbacks in a shared static delegate: the first call starts a check, and calls made while it is
 * pending only add themselves. The answer comes from the stored value, from an Android SDK level
 * below 21, or from preparing and playing the clip and sampling its colours with SampleCoroutine.
 * Each path invokes the queue with the result and a flag that is false only for the stored answer,
 * then clears the queue.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Video;
using Evrerel.Metrics;

namespace Evrerel
{
    public class VideoPlayerHelper : MonoBehaviour
    {
        /// <summary>
        /// Null until a check finishes in this run.
        /// </summary>
        public static bool? IsSupported { get; private set; }
        private static readonly string PlayerPrefsIsSupportedKey = "Evrerel.VideoPlayerHelper.IsSupported";
        /// <summary>
        /// Non-null while a check is pending; each completion path invokes it and then sets it to
        /// null, so a later call starts afresh.
        /// </summary>
        private static Action<bool, bool> checkCompletions;

        public static void CheckIsSupported(Action<bool,bool> completion)
        {
            // Taken before the += below, after which the delegate is never null.
            bool isCheckingNow = (checkCompletions != null);

            // Every queued callback logs the result to analytics before calling the caller's
            // completion.
            checkCompletions += (isSupported,isAsync) => {
                Analytics.LogEvent("Settings", "UnityVideoPlayerSupported", isSupported.ToString(), true);

                if (completion != null)
                    completion(isSupported, isAsync);
            };

            if (isCheckingNow)
                return;

            if (PlayerPrefs.HasKey(PlayerPrefsIsSupportedKey))
            {
                // Any non-zero stored int counts as supported.
                bool isSupported = (PlayerPrefs.GetInt(PlayerPrefsIsSupportedKey, 0) != 0) ? true : false;
                Debug.Log("VideoPlayerHelper.CheckIsSupported: RESULT: " + isSupported);
                IsSupported = isSupported;
                checkCompletions(IsSupported.Value, false);
                checkCompletions = null;
                return;
            }

            int? sdk_int = Device.GetAndroidSDKInt();
            // With no SDK value, the level test is skipped and the playback test decides.
            if (sdk_int.HasValue && sdk_int.Value < 21) {
                IsSupported = false;
                PlayerPrefs.SetInt(PlayerPrefsIsSupportedKey, (IsSupported.Value) ? (1) : (0));
                PlayerPrefs.Save();
                checkCompletions(IsSupported.Value, true);
                checkCompletions = null;
                return;
            }

            GameObject go = new GameObject("VideoPlayerHelper_CheckIsSupported");
            VideoPlayer vp = AddVideoPlayer(go);
            // Once preparation succeeds, later errors are ignored so that the colour sampling
            // alone decides.
            bool prepared = false;
            // A clip that cannot be prepared is the answer: the check ends as unsupported.
            vp.errorReceived += (VideoPlayer source, string message) =>
            {
                if (prepared)
                    return;
                UnityEngine.GameObject.Destroy(go);
                IsSupported = false;
                PlayerPrefs.SetInt(PlayerPrefsIsSupportedKey, 0);
                PlayerPrefs.Save();
                checkCompletions(IsSupported.Value, true);
                checkCompletions = null;
            };
            vp.prepareCompleted += (VideoPlayer source) =>
            {
                prepared = true;
                vp.Play();
                // The sampling callback destroys the helper object, then stores and reports the
                // result.
                Dispatcher.Add(SampleCoroutine(vp, (isSupported) =>
                {
                    UnityEngine.GameObject.Destroy(go);

                    Debug.Log("VideoPlayerHelper.CheckIsSupported: RESULT: " + isSupported);
                    IsSupported = isSupported;
                    PlayerPrefs.SetInt(PlayerPrefsIsSupportedKey, (IsSupported.Value)?(1):(0));
                    PlayerPrefs.Save();
                    checkCompletions(IsSupported.Value, true);
                    checkCompletions = null;
                }));
            };
            vp.Prepare();
        }

        private static VideoPlayer AddVideoPlayer(GameObject go)
        {
            // Resolves to StreamingAssets/Video/Test_Color.mp4, played as a URL into a render
            // texture with no audio.
            string path = System.IO.Path.Combine(Application.streamingAssetsPath, System.IO.Path.Combine("Video", "Test_Color.mp4"));
            VideoPlayer player = go.AddComponent<VideoPlayer>();
            player.audioOutputMode = VideoAudioOutputMode.None;
            player.renderMode = VideoRenderMode.RenderTexture;
            player.source = VideoSource.Url;
            player.url = path;
            // This logging handler runs alongside the one CheckIsSupported attaches.
            player.errorReceived += (VideoPlayer sender, string message) =>
            {
                Debug.LogError("VideoPlayerHelper.AddVideoPlayer: errorReceived: " + message);
            };
            return player;
        }
        
        private static IEnumerator SampleCoroutine(VideoPlayer vp, Action<bool> completion)
        {
            // Without a completion there is no one to report to, so nothing is sampled.
            if (completion == null)
                yield break;

            bool res = false;

            float step = 0.5f;
            float allTime = 4f;
            // Samples every 0.5 s at times 0, 0.5 … 3.5, so up to eight reads over about 4
            // seconds, stopping at the first match.
            for (float time = 0; time < allTime; time += step)
            {
                yield return new WaitForSeconds(step);

                // Copies the frame into a temporary Texture2D through ReadPixels, restoring the
                // previously active render texture afterwards.
                RenderTexture rt = vp.texture as RenderTexture;
                Texture2D t2d = new Texture2D(rt.width, rt.height, TextureFormat.RGB24, false);
                RenderTexture prevActiveRt = RenderTexture.active;
                RenderTexture.active = rt;
                t2d.ReadPixels(new Rect(0, 0, rt.width, rt.height), 0, 0);
                RenderTexture.active = prevActiveRt;
                // Texture2D coordinates start at the bottom left, so the clip must show blue
                // bottom-left, white top-left, green bottom-right and red top-right; for 640x480
                // the points are (160,120), (160,360), (480,120) and (480,360).
                Color cb = t2d.GetPixel(t2d.width / 4, t2d.height / 4);
                Color cw = t2d.GetPixel(t2d.width / 4, t2d.height * 3 / 4);
                Color cg = t2d.GetPixel(t2d.width * 3 / 4, t2d.height / 4);
                Color cr = t2d.GetPixel(t2d.width * 3 / 4, t2d.height * 3 / 4);
                UnityEngine.Object.Destroy(t2d);

                res = InexactEqual(cb, Color.blue)
                    && InexactEqual(cw, Color.white)
                    && InexactEqual(cg, Color.green)
                    && InexactEqual(cr, Color.red);

                if (res)
                    break;
            }

            // False when no sample matched within the time allowed.
            completion(res);
        }

        private static bool InexactEqual(Color l, Color r)
        {
            float inexact = 0.2f;
            // Alpha is ignored; each channel must differ by less than 0.2, so (0.9,0.1,0.1)
            // matches red but (0.75,0,0) does not.
            return (Mathf.Abs(l.r - r.r) < inexact && Mathf.Abs(l.g - r.g) < inexact && Mathf.Abs(l.b - r.b) < inexact);
        }
    }
}
