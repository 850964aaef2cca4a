/*
 * Composites the sky scene, and in AR mode the camera-reality feed, into one output just before
 * this object's camera renders each frame. Registered main cameras are disabled and rendered
 * manually in depth order, either into a temporary sky texture or, when blur is off, straight into
 * the output. In AR mode the AR cameras, the reality camera and a quarter-size horizon mask camera
 * render instead, and simpleMat blends them. Update refreshes blur support and the
 * BLUR_ON/BLUR_OFF global keywords ahead of OnPreRender. When blur is active, a downsampled
 * blurred copy is published as a global shader texture.
 */
using Evrerel.MathLib;
using Evrerel.Sky;

namespace Evrerel.StarWalk
{
    using System;
    using System.Collections.Generic;
    using UnityEngine;
    using UnityStandardAssets.ImageEffects;

    public class SkyBlendManager : MonoBehaviour
    {
        /// <summary>
        /// Nullable so that the first frame always sets the keywords, because there is no previous
        /// state to compare with.
        /// </summary>
        bool? prevARMode;
        bool? prevBlurMode;
        
        public float blendLimit;

        /// <summary>
        /// Temporary texture owned by this component, reallocated through ChangeTempRTSizeIfNeeded
        /// whenever the output size changes.
        /// </summary>
        public RenderTexture skyTexture;
        public RenderTexture maskTexture;
        public RenderTexture realityTexture;
        public RenderTexture blurRT;
        
        /// <summary>
        /// Null means the screen, so blits to it land on the backbuffer unless ScreenshotMode
        /// supplies a target.
        /// </summary>
        public RenderTexture ContentOutputRenderTexture;
        
        private BlurOptimized blurEffect;
        private FastBlurOptimized fastBlurEffect;
        private bool isVisualEffectsActiveBlur;
        private bool canUseBlurEffect;
        public List<Camera> mainCameras = new List<Camera>();
        public List<Camera> arCameras = new List<Camera>();
        
        /// <summary>
        /// Assigned in Awake, so the last component to wake becomes the instance.
        /// </summary>
        private static SkyBlendManager instance;

        public void CheckVisualEffectSupport()
        {
            // Requires fastBlurEffect, so Awake fetches the component before calling this; the
            // result is cached for UpdateVisualEffectSupport.
            canUseBlurEffect = fastBlurEffect.CheckResources();
        }

        public void UpdateVisualEffectSupport()
        {
            // Quality 3 or higher gives SupportInterfaceBlur 4, so blur is active only if the
            // shader resources were also supported; below that it gives 0 and blur is off.
            var flag = FeatureAvailability.SupportInterfaceBlur > 0  && canUseBlurEffect;
            // The first call disables every registered main camera so that Unity stops rendering
            // them on its own.
            EnableEffects();
            isVisualEffectsActiveBlur = flag;
            if (flag)
            {
                // Global keywords are only switched when the mode changes, or on the first frame.
                if (!prevBlurMode.HasValue || !prevBlurMode.Value)
                {
                    Shader.EnableKeyword("BLUR_ON");
                    Shader.DisableKeyword("BLUR_OFF");
                }
            }
            else
            {
                if (!prevBlurMode.HasValue || prevBlurMode.Value)
                {
                    Shader.EnableKeyword("BLUR_OFF");
                    Shader.DisableKeyword("BLUR_ON");
                }
            }

            prevBlurMode = flag;
        }

        public static SkyBlendManager Instance
        {
            get { return instance; }
        }

        private bool _screenshotMode;

        public bool ScreenshotMode
        {
            get { return _screenshotMode; }
            set { _screenshotMode = value; Debug.Log("Set screenshotMode: " + _screenshotMode); }
        }

        private Camera _realityCamera;
        private Camera _horizonMaskCamera;

        private void Awake()
        {
            instance = this;
            blurEffect = gameObject.GetComponent<BlurOptimized>();
            fastBlurEffect = gameObject.GetComponent<FastBlurOptimized>();

            CheckVisualEffectSupport();
            // RemoveMainCamera re-enables the camera, so the next line must disable it again; the
            // reality camera then renders only through the manual AR path.
            RemoveMainCamera(RealityCamera);
            RealityCamera.enabled = false;
        }

        private RenderTexture GetRealityTexture()
        {
            var w = Screen.width;
            var h = Screen.height;
            ChangeTempRTSizeIfNeeded(ref realityTexture, w, h, 24);
            return realityTexture;
        }

        private RenderTexture GetHorizonMaskTexture()
        {
            // Quarter resolution in each axis, for example 1920x1080 gives 480x270.
            var w = Screen.width >> 2;
            var h = Screen.height >> 2;
            ChangeTempRTSizeIfNeeded(ref maskTexture, w, h, 24);
            return maskTexture;
        }

        public Camera RealityCamera
        {
            get
            {
                // Looked up by name once and cached, so an object named RealityCamera with a
                // Camera must exist.
                if (_realityCamera == null)
                {
                    _realityCamera = GameObject.Find("RealityCamera").GetComponent<Camera>();
                }

                return _realityCamera;
            }
        }

        public Camera HorizonMaskCamera
        {
            get
            {
                if (_horizonMaskCamera == null)
                {
                    _horizonMaskCamera = GameObject.Find("HorizonMaskCamera").GetComponent<Camera>();
                }

                return _horizonMaskCamera;
            }
        }

        private void Update()
        {
        
            UpdateVisualEffectSupport();
        }

        private bool effectsEnabled;
        private void EnableEffects()
        {
            if (effectsEnabled) return;
            foreach (var camera in mainCameras)
            {
                camera.enabled = false;
            }

            // Ascending depth, so lower-depth cameras render first and later ones draw over them.
            mainCameras.Sort((x, y) => x.depth.CompareTo(y.depth));
            effectsEnabled = true;
        }

        private void DisableBlurEffects()
        {
            if (skyTexture != null)
            {
                RenderTexture.ReleaseTemporary(skyTexture);
                skyTexture = null;
            }
        }

        private void DisableAllEffects()
        {
            foreach (var camera in mainCameras)
            {
                if (camera != null)
                {
                    camera.enabled = true;
                    camera.targetTexture = null;
                }
            }

            Shader.DisableKeyword("BLUR_ON");
        }
        private bool IsARMode => States.isARMode;

        public bool clearSky;

        private void RenderCamerasOnlyBlur()
        {
            // In screenshot mode the output goes to this camera's target texture; otherwise null
            // sends the final blits to the screen.
            if (ScreenshotMode)
            {
                ContentOutputRenderTexture = GetComponent<Camera>().targetTexture;
            }else
            {
                ContentOutputRenderTexture = null;
            }

            if (IsARMode)
            {
                if (!prevARMode.HasValue || !prevARMode.Value)
                {
                    Shader.EnableKeyword("AR_ON");
                    Shader.DisableKeyword("AR_OFF");
                }
            }
            else
            {
                if (!prevARMode.HasValue || prevARMode.Value)
                {
                    Shader.DisableKeyword("AR_ON");
                    Shader.EnableKeyword("AR_OFF");
                }
            }

            prevARMode = IsARMode;

            // Either 4 or 0, used as a right shift on the blur texture size.
            fastBlurEffect.downsample = FeatureAvailability.SupportInterfaceBlur;
            
            var outRendTex = ContentOutputRenderTexture;
            var screenW = Screen.width;
            var screenH = Screen.height;
            var w = outRendTex != null ? outRendTex.width : screenW;
            var h = outRendTex != null ? outRendTex.height : screenH;
            ChangeTempRTSizeIfNeeded(ref skyTexture, w, h, 24);
            // Cleared to transparent so that the AR cameras draw over transparency, which
            // simpleMat can then blend against reality.
            if (clearSky || IsARMode)
            {
                skyTexture.DiscardContents();
                // The active target is restored so that the clear does not redirect later
                // rendering.
                var prevRT = RenderTexture.active;
                RenderTexture.active = skyTexture;
                GL.Clear(true, true, Color.clear);
                RenderTexture.active = prevRT;
            }

            if (IsARMode)
            {
                // Each helper camera gets its texture only for its own render and is reset to null
                // afterwards.
                RealityCamera.targetTexture = GetRealityTexture();
                RealityCamera.targetTexture.DiscardContents();
                RealityCamera.Render();
                RealityCamera.targetTexture = null;

                HorizonMaskCamera.targetTexture = GetHorizonMaskTexture();
                HorizonMaskCamera.targetTexture.DiscardContents();
                HorizonMaskCamera.Render();
                HorizonMaskCamera.targetTexture = null;
            }
            
            if (IsARMode)
            {
                foreach (var arCamera in arCameras)
                {
                    arCamera.targetTexture = skyTexture;
                    arCamera.Render(); 
                }
            }else
            {
                // Without blur the main cameras render straight into the output, which skips the
                // intermediate copy; skyTexture is restored afterwards so the pooled texture is
                // not lost.
                var prevSkyTexture = skyTexture;
                if (!isVisualEffectsActiveBlur)
                {
                    skyTexture = ContentOutputRenderTexture;
                }

                foreach (var camera in mainCameras)
                {
                    camera.targetTexture = skyTexture;
                    camera.Render();
                }
                
                RenderTexture.active = null;
                if (!isVisualEffectsActiveBlur)
                {
                    skyTexture = prevSkyTexture;
                }
            }

            if (IsARMode)
            {
                simpleMat.SetTexture("_RealTex", realityTexture);
                simpleMat.SetTexture("_MaskTex", maskTexture);
                // For example, States.blendLimit 0.3 gives 0.7.
                float blendLimit = Mathf.Clamp01(IsARMode ? 1f - States.blendLimit : 1f);
                simpleMat.SetFloat("_BlendLimit", blendLimit);
                // The sun's altitude is remapped with the night limit (-10 degrees) and the day
                // limit (0 degrees) as the source range and 0 to 1 as the target.
                float daynightValue = MathEx.RemapToRange((float)Objects.sun.GetAltitude(TimeManager.Instance.JD, SkyCore.navigator),
                    todNightLimitDegree, todDayLimitDegree, 0f, 1f);
                // With day value d and limit L, the maximum is d(1-L)+L and the minimum is d(1-L);
                // d=1 and L=0.3 give 1 and 0.7, while d=0 gives 0.3 and 0.
                simpleMat.SetFloat("_MaxBlendLimit",daynightValue*(1f-States.blendLimit)+States.blendLimit);
                simpleMat.SetFloat("_MinBlendLimit",daynightValue*(1f-States.blendLimit));

                simpleMat.SetFloat("_MaskLimit", IsARMode ? 0 : 1);
            }

            if (IsARMode)
            {
                // The blend goes through a scratch texture and back into realityTexture, so the
                // blur step below works on the composited AR image.
                var blendedTexture = RenderTexture.GetTemporary(realityTexture.width, realityTexture.height, 0);
                Graphics.Blit(skyTexture, blendedTexture, simpleMat);
                Graphics.Blit(blendedTexture, realityTexture);
                RenderTexture.ReleaseTemporary(blendedTexture);
                Graphics.Blit(realityTexture, ContentOutputRenderTexture);
            }
            else if (isVisualEffectsActiveBlur)
            {
                // With blur on, the cameras drew into skyTexture rather than the output, so the
                // result must be copied out.
                Graphics.Blit(skyTexture, ContentOutputRenderTexture);
            }

            if (isVisualEffectsActiveBlur)
            {
                // For example, a 1920x1080 source with downsample 4 gives a 120x67 blur texture.
                var skyTextureToBlur = IsARMode ? realityTexture : skyTexture;
                ChangeTempRTSizeIfNeeded(ref blurRT, skyTextureToBlur.width >> fastBlurEffect.downsample, 
                                                     skyTextureToBlur.height >> fastBlurEffect.downsample, 0);
                fastBlurEffect.OnRenderImage(skyTextureToBlur, blurRT);
                Shader.SetGlobalTexture("_BluredTargetTexture", blurRT);
            }
        }

        public Material simpleMat;

        /// <summary>
        /// Runs each frame before this object's camera renders, after Update has set the blur
        /// state.
        /// </summary>
        private void OnPreRender()
        {
            RenderCamerasOnlyBlur();
        }

        public void AddMainCamera(Camera camera)
        {
            // Disabled so that the camera renders only through the manual loop, kept sorted by
            // depth.
            camera.enabled = false;
            mainCameras.Add(camera);
            mainCameras.Sort((x, y) => x.depth.CompareTo(y.depth));
        }

        public void RemoveMainCamera(Camera camera)
        {
            camera.enabled = true;
            mainCameras.Remove(camera);
        }

        private static bool FixScreenAspectRatioIfNeeded(RenderTexture src, RenderTexture dst)
        {
            var screenW = Screen.width;
            var screenH = Screen.height;
            var w = src != null ? src.width : screenW;
            var h = src != null ? src.height : screenH;
            var screenAspectRatio = (float) screenW / screenH;
            var aspectRatio = (float) w / h;
            var diff = aspectRatio - screenAspectRatio;
            if (src != null && Math.Abs(diff) > 0.001f)
            {
                var prevRT = RenderTexture.active;
                RenderTexture.active = dst;
                GL.PushMatrix();
                GL.LoadPixelMatrix(0, w, h, 0);
                var rect = diff > 0
                               ? new Rect((1f - screenAspectRatio / aspectRatio) * 0.5f, 0, screenAspectRatio / aspectRatio, 1)
                               : new Rect(0, (1f - aspectRatio / screenAspectRatio) * 0.5f, 1, aspectRatio / screenAspectRatio);
                Graphics.DrawTexture(new Rect(0, 0, w, h), src, rect, 0, 0, 0, 0);
                GL.PopMatrix();
                RenderTexture.active = prevRT;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Reallocates only on a size change; the depth argument matters only when a new texture is
        /// taken, and the old one returns to the pool.
        /// </summary>
        private static void ChangeTempRTSizeIfNeeded(ref RenderTexture rt, int w, int h, int depth)
        {
            if (rt != null)
            {
                if (rt.width != w || rt.height != h)
                {
                    RenderTexture.ReleaseTemporary(rt);
                    rt = RenderTexture.GetTemporary(w, h, depth);
                }
            }
            else
            {
                rt = RenderTexture.GetTemporary(w, h, depth);
            }
        }

        private const float todDayLimitDegree = 0F;
        private const float todNightLimitDegree = -10.0F;
    }
}
