// Stand-in for the app's Android camera plugins (com.renranix.cameraviewplugin.CameraViewPlugin, com.vitotechnology.plugin.Camera): no picture is shown.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace SdkStandIns.Android
{
    // The field of view of the named camera, in degrees: the settings key cameraFieldOfView,
    // 0 (unknown) when unset.
    [JavaClass("com.vitotechnology.plugin.Camera")]
    public class CameraFovStandIn
    {
        public CameraFovStandIn()
        {
        }

        public float FieldOfView(string deviceName)
        {
            return EngineSettings.GetFloat("cameraFieldOfView", 0f);
        }
    }

    // A camera preview over the player's view, with manual ISO, exposure and focus. After Init(id)
    // the plugin sends CameraViewPlugin_OnParamsReady to the GameObject named id; CaptureStillImage
    // writes a 1x1 PNG under Application.temporaryCachePath and sends its path with
    // CameraViewPlugin_OnCaptureStillPicture.
    [JavaClass("com.renranix.cameraviewplugin.CameraViewPlugin")]
    public class CameraViewPluginStandIn : OverlayPluginStandIn
    {
        static readonly byte[] s_Png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAACklEQVR4nGMAAQAABQABDQottAAAAABJRU5ErkJggg==");
        static int s_Captures;

        // For tests: the plugins made, in order.
        public static readonly List<CameraViewPluginStandIn> Instances = new List<CameraViewPluginStandIn>();

        public static int MinIso = 100;
        public static int MaxIso = 3200;
        public static long MinExposure = 100000L;
        public static long MaxExposure = 1000000000L;
        public static float MinFocus = 0f;
        public static float MaxFocus = 10f;

        public string Id;
        public float Alpha = 1f;
        public bool AutoMode = true;
        public bool Mirrored;
        public int Iso = 400;
        public long Exposure = 16666666L;
        public float Focus;

        public CameraViewPluginStandIn()
        {
            Instances.Add(this);
        }

        public void Init(string id)
        {
            Id = id;
            UnityPlayerStandIn.UnitySendMessage(id, "CameraViewPlugin_OnParamsReady", "ready");
        }

        public void SetAlpha(float alpha)
        {
            Alpha = alpha;
        }

        public void SetIsAutoModeEnabled(bool enabled)
        {
            AutoMode = enabled;
        }

        public void SetIso(int iso)
        {
            Iso = Math.Max(MinIso, Math.Min(MaxIso, iso));
        }

        public void SetExposure(long nanoseconds)
        {
            Exposure = Math.Max(MinExposure, Math.Min(MaxExposure, nanoseconds));
        }

        public void SetFocus(float diopters)
        {
            Focus = Math.Max(MinFocus, Math.Min(MaxFocus, diopters));
        }

        public void SetIsMirrored(bool mirrored)
        {
            Mirrored = mirrored;
        }

        public int GetMinIso()
        {
            return MinIso;
        }

        public int GetMaxIso()
        {
            return MaxIso;
        }

        public long GetMinExposure()
        {
            return MinExposure;
        }

        public long GetMaxExposure()
        {
            return MaxExposure;
        }

        public float GetMinFocus()
        {
            return MinFocus;
        }

        public float GetMaxFocus()
        {
            return MaxFocus;
        }

        public int GetActualIso()
        {
            return Iso;
        }

        public long GetActualExposure()
        {
            return Exposure;
        }

        public float GetActualFocus()
        {
            return Focus;
        }

        public void CaptureStillImage()
        {
            string path = Path.Combine(Application.temporaryCachePath, "camera_still_" + (++s_Captures) + ".png");
            File.WriteAllBytes(path, s_Png);
            UnityPlayerStandIn.UnitySendMessage(Id, "CameraViewPlugin_OnCaptureStillPicture", path);
        }

        static void ResetStandIn()
        {
            Instances.Clear();
            s_Captures = 0;
            MinIso = 100;
            MaxIso = 3200;
            MinExposure = 100000L;
            MaxExposure = 1000000000L;
            MinFocus = 0f;
            MaxFocus = 10f;
        }
    }
}
