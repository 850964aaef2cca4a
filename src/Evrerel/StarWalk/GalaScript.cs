/*
 * Shows six child quads, each with a galaxy texture for the chosen spectral mode, and can
 * cross-fade to a second mode. Visible mode uses the texture each child's material had at start,
 * mapped with the wider UV rectangle. Other modes take inspector-assigned textures through a
 * face-index table, mapped with the narrower rectangle. Blending sets a second texture on uv2
 * under a two-texture shader with a blend factor. Start builds every array and mesh, so SetMode
 * and SetBlendedMode work only after it has run. Update fixes the rotation, re-applies the mode
 * when the viewer scale changes and pushes the fading color each frame.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Evrerel.StarWalk {
    public class GalaScript : MonoBehaviour {

        public Shader blendTexColor;
        public Shader blend2TexsColorShader;

        private GalaModes galaMode;
        private float blendCoef;
        private GalaModes? blendedGalaMode;

        public float infoFade = 1f;
        private float fadeScale = 1f;

        static float galacticToElliptic = 60.1923f;
        private SkyViewerScript skyViewer;
        /// <summary>
        /// Built once from three fixed axis rotations and reassigned to localRotation every frame
        /// in Update.
        /// </summary>
        static Quaternion GalaRotation =
            Quaternion.AngleAxis(270 - galacticToElliptic, new Vector3(0, 0, 1)) *
            Quaternion.AngleAxis(180, new Vector3(1, 0, 0)) *
            Quaternion.AngleAxis(-3.5f, new Vector3(1, 0, 0));

        public Texture[] smallGammaRayTextures, smallXRayTextures, smallHAlphaTextures, smallInfraredTextures, smallMicrowaveTextures, smallRadioTextures;

        /// <summary>
        /// Keyed by every mode except Visible, so a Visible lookup here would throw.
        /// </summary>
        private Dictionary<GalaModes, Texture[]> smallGalaTextures;
        private Texture[] visibleGalaTextures;

        private Texture[] unloadableTextures;

        public static int Count = 7;
        public static string[] GalaNames = { "spectrumGammaRay", "spectrumXRay", "spectrumVisible", "spectrumHydrohenAlpha",
        "spectrumFarIR", "spectrumMicrowave", "spectrumRadio"};

        /// <summary>
        /// Maps child position to an index in the small texture arrays: child 0 takes element 5,
        /// child 1 takes element 4, and so on.
        /// </summary>
        int[] faceIndices;

        Mesh[] meshes;
        Vector2[] smallUVs, bigUVs;
        /// <summary>
        /// Record whether uv (isFromBig) and uv2 (isToBig) currently hold bigUVs, so meshes are
        /// rewritten only when a mode crosses between Visible and the others.
        /// </summary>
        bool[] isFromBig, isToBig;
        MeshFilter[] meshFilters;
        Renderer[] childRenderers;

        public GalaModes GalaMode {
            get {
                return galaMode;
            }
        }

        /// <summary>
        /// Re-applies whichever state is current, plain or blended, so the color tracks a changed
        /// fadeScale.
        /// </summary>
        void UpdateModes() {
            if (blendedGalaMode == null) {
                SetMode(galaMode);
            } else {
                SetBlendedMode((GalaModes)blendedGalaMode, blendCoef);
            }
        }

        /// <summary>
        /// Leaving blend state also restores the single-texture shader on every child.
        /// </summary>
        public void SetMode(GalaModes mode) {
            galaMode = mode;
            blendedGalaMode = null;
            blendCoef = 0;

            for (int i = 0; i < unloadableTextures.Length; ++i) {
                if (unloadableTextures[i] != null) {
                    Resources.UnloadAsset(unloadableTextures[i]);
                    unloadableTextures[i] = null;
                }
            }

            int num = 0;
            foreach (Renderer ren in childRenderers) {
                Texture tex = null;

                bool updateUVs = false;
                // Children are walked in transform order, which matches the order of meshFilters
                // and visibleGalaTextures filled in Start.
                if (galaMode != GalaModes.Visible) {
                    tex = smallGalaTextures[galaMode][faceIndices[num]];

                    if (isFromBig[num]) {
                        isFromBig[num] = false;
                        updateUVs = true;
                    }
                } else {
                    tex = visibleGalaTextures[num];

                    if (!isFromBig[num]) {
                        isFromBig[num] = true;
                        updateUVs = true;
                    }
                }

                ren.material.shader = blendTexColor;
                ren.material.SetTexture("_MainTex", tex);
                if (updateUVs) {
                    meshFilters[num].mesh.uv = isFromBig[num] ? bigUVs : smallUVs;
                }
                ++num;
            }
        }

        public GalaModes? BlendedMode {
            get {
                return blendedGalaMode;
            }
        }

        public float? BlendCoef {
            get {
                return (blendedGalaMode == null) ? (float?)null : blendCoef;
            }
        }

        

        /// <summary>
        /// Alpha is (1 - fadeScale) * infoFade, scaled by 1 + (log10(mag*25) - 1) *
        /// visibleSpectreFade, clamped, then halved outside night mode. Example: fadeScale 0.2,
        /// non-Visible mode (mag 1), fade 1 gives 0.8 * 1.398 ≈ 1.12, clamped to 1, or 0.5 by day.
        /// </summary>
        Color GalaColor() {
            Color color = Styles.Instance.ColorByKey("gala");
            color.a = (1f - fadeScale) * infoFade;
            float mag = (galaMode == GalaModes.Visible) ? States.magnitude : 1f;
            color.a *=
                1f - (1f - Mathf.Log10(mag * 25f) / Mathf.Log10(10)) * States.visibleSpectreFade;
            color.a = Mathf.Clamp01(color.a);
            if (!States.IsNightMode) {
                color.a *= 0.5f;
            }
            return color;
        }

        /// <summary>
        /// Only the second texture and uv2 change here; _MainTex and uv stay as the last SetMode
        /// left them, and _Blend mixes the two.
        /// </summary>
        public void SetBlendedMode(GalaModes mode, float blendCoef) {
            blendedGalaMode = mode;
            this.blendCoef = blendCoef;

            int num = 0;
            foreach (Renderer ren in childRenderers) {

                Texture tex = null;
                bool updateUVs = false;
                if (blendedGalaMode != GalaModes.Visible || blendedGalaMode == null) {
                    tex = smallGalaTextures[(GalaModes)blendedGalaMode][faceIndices[num]];
                    if (isToBig[num]) {
                        isToBig[num] = false;
                        updateUVs = true;
                    }
                } else {
                    tex = visibleGalaTextures[num];
                    if (!isToBig[num]) {
                        isToBig[num] = true;
                        updateUVs = true;
                    }
                }

                ren.material.shader = blend2TexsColorShader;
                ren.material.SetColor("_Color", GalaColor());
                ren.material.SetFloat("_Blend", blendCoef);
                ren.material.SetTexture("_Texture2", tex);
                if (updateUVs) {
                    meshFilters[num].mesh.uv2 = isToBig[num] ? bigUVs : smallUVs;
                }
                ++num;
            }
        }

        

        void Start() {
            skyViewer = SkyCore.skyViewer;

            galaMode = GalaModes.Visible;
            blendedGalaMode = null;
            blendCoef = 0f;

            unloadableTextures = new Texture[6];

            // Fixed permutation used by both SetMode and SetBlendedMode.
            faceIndices = new int[] { 5, 4, 0, 2, 3, 1 };

            visibleGalaTextures = new Texture2D[6];

            // Sized for exactly six children; the foreach below indexes past the array if there
            // are more.
            childRenderers = new Renderer[6];
            int num = 0;
            foreach (Transform tr in transform) {
                childRenderers[num] = tr.GetComponent<Renderer>();
                // Read before any SetMode call, so the Visible textures are whatever the scene
                // assigned.
                visibleGalaTextures[num] = childRenderers[num].material.mainTexture;
                ++num;
            }

            smallGalaTextures = new Dictionary<GalaModes, Texture[]>();
            smallGalaTextures[GalaModes.GammaRay] = smallGammaRayTextures;
            smallGalaTextures[GalaModes.HAlpha] = smallHAlphaTextures;
            smallGalaTextures[GalaModes.Infrared] = smallInfraredTextures;
            smallGalaTextures[GalaModes.Microwave] = smallMicrowaveTextures;
            smallGalaTextures[GalaModes.Radio] = smallRadioTextures;
            smallGalaTextures[GalaModes.XRay] = smallXRayTextures;

            CreateDefaultMeshes();
        }

        private void UpdateMeshes() {

        }

        /// <summary>
        /// Insets the unit square on every side by koef. For 1/32 the corners run from 0.03125 to
        /// 0.96875; uv0 to uv3 pair with the vertices in CreateDefaultMeshes.
        /// </summary>
        private Vector2[] CreateUVs(float koef) {
            Vector2[] result = {
                Vector2.zero + new Vector2(koef, koef),
                Vector2.right + new Vector2(-koef, koef),
                Vector2.up + new Vector2(koef, -koef),
                Vector2.one + new Vector2(-koef, -koef),
            };
            return result;
        }

        private void CreateDefaultMeshes() {
            float scale = 1024;
            meshes = new Mesh[6];

            // Starting flags match the defaults set below, uv = bigUVs and uv2 = smallUVs, which
            // keeps the UV-change checks correct from the first call.
            isFromBig = new bool[] { true, true, true, true, true, true };
            isToBig = new bool[6];


            // A flat 2048-unit square in the XZ plane, with corner order matching CreateUVs.
            Vector3[] vertices = {
                new Vector3(-1,0,-1) * scale,
                new Vector3(1,0,-1) * scale,

                new Vector3(-1,0,1) * scale,
                new Vector3(1,0,1) * scale,
            };
            int[] indices = { // Each index counted in triangle direction (so it is CCW facing up)
                2,1,0,
                1,2,3
            };

            // Smaller rectangle: inset by 1/32
            smallUVs = CreateUVs(1f / 32);
            // Larger rectangle: inset by 1/128
            bigUVs = CreateUVs(1f / 128);

            for (int i = 0; i != 6; ++i) {
                Mesh m = new Mesh();

                // All six meshes share one vertex and index array but each is its own Mesh, so
                // per-child UV edits stay separate.
                m.vertices = vertices;
                m.triangles = indices;
                //We should define default state to avoid warnings;
                m.uv = bigUVs;
                m.uv2 = smallUVs;

                meshes[i] = m;
            }

            meshFilters = new MeshFilter[6];
            int num = 0;
            foreach (Transform tr in transform) {
                meshFilters[num] = tr.gameObject.GetComponent<MeshFilter>();
                // Uses the same child order as childRenderers, so index num refers to the same
                // child in both arrays.
                meshFilters[num].mesh = meshes[num];
                ++num;
            }
        }

        void Update() {
            transform.localRotation = GalaRotation;
            // Exact float comparison, so any scale change re-applies the mode; a blended state
            // also refreshes its color there.
            if (skyViewer.Scale != fadeScale) {
                fadeScale = skyViewer.Scale;
                UpdateModes();
            }

            // Pushed every frame because GalaColor reads global state that can change without a
            // scale change.
            foreach (Renderer renderer in childRenderers) {
                renderer.material.SetColor("_Color", GalaColor());
            }
        }
    }
}
