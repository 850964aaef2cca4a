/*
 * Renders a star as a mesh whose mesh and material are swapped by level of detail through
 * LODResourceLoader.MainLoader, while scale and animated material parameters are refreshed every
 * frame. LoadResources picks a LOD from apparent pixel size, queues one asynchronous load at a
 * time and installs the results in its callback. UnloadResources clears them again, but only while
 * the object is inactive. The object deactivates itself on Start, and currentLOD, targetLOD and
 * IsReady track what has been installed.
 */
using System;
using UnityEngine;

namespace Evrerel.StarWalk
{
    public class StarSurface : MonoBehaviour
    {

        public SkyObject skyObject;
        public MeshRenderer meshRenderer;
        public MeshFilter meshFilter;
        public Color color = Color.white;
        public float Size = 0.001f;
        public string meshPrefix;
        public string textureName;
        /// <summary>
        /// Shader names are indexed by LOD; empty slots fall back to the nearest lower LOD through
        /// ResourcesByLOD.
        /// </summary>
        public string[] shaders = new string[MAX_LODS];

        public float Speed = 0.3f;

        protected Matrix4x4 mvp1 = Matrix4x4.identity;

        protected int currentLOD = -1;
        protected int targetLOD = -1;
        private Texture2D gradientTexture;
        protected LODMesh lodMesh;
        protected LODMaterial lodMaterial;
        protected bool isLoading;

        public static int MAX_LODS = 4;

        public virtual void Start() {
            gameObject.SetActive(false);
        }

        void OnWillRenderObject() {
            // PixelSize as a fraction of screen height, clamped to 0..1, sets _AAFactor between 3
            // and 6; a star half the screen high gets 4.5.
            float aaFactor = Mathf.Clamp01(PixelSize / Screen.height);
            renderer.material.SetFloat("_AAFactor", Mathf.Lerp(3f, 6f, aaFactor));
        }

        void Update() {
            SurfaceUpdate();
        }

        protected virtual void SurfaceUpdate() {
            UpdateTransformation();
            UpdateMaterial();
        }


        protected virtual void UpdateMaterial() {
            if (null == gradientTexture) {
                gradientTexture = Resources.Load("Textures/Gradient") as Texture2D;
            }
            renderer.material.SetTexture("_LightTex", gradientTexture);

            // ripples effect
            double timer = Time.timeSinceLevelLoad / 20;
            // IEEERemainder keeps the offset within -0.5..0.5, so the two detail textures scroll
            // endlessly in opposite directions; with Speed 0.3 after 80 s the timer is 4, giving
            // 1.2 and an offset of 0.2.
            float factor = (float)Math.IEEERemainder(Speed * timer, 1.0);
            renderer.material.SetTextureOffset("_DetailLTex", new Vector2(factor, 0));
            renderer.material.SetTextureOffset("_DetailRTex", new Vector2(-factor, 0));
            renderer.material.SetColor("_Color", color * Styles.Instance.ColorByKey("starMultiplier"));
        }

        protected virtual void UpdateMesh(LODMesh newLodMesh)
        {

            lodMesh = newLodMesh;
            meshFilter.mesh = lodMesh.Asset;
        }

        public virtual float PixelSize {
            get {
                return (float)(Screen.height * Size / SkyCore.skyViewer.Tan);
            }
        }

        public virtual void LoadResources() {
            int lodNum = LODNumber;

            // isLoading allows only one queued request at a time; a LOD change seen while a load
            // is pending is picked up by a later call.
            if (lodNum != targetLOD && !isLoading) {
                isLoading = true;
                targetLOD = lodNum;
                Debug.Log("StarSurface LOD: " + targetLOD);
                // The request asks for the shader chosen for targetLOD plus two detail textures
                // whose LOD stops at 2, so targets 2 to 4 share the suffix 02.
                LODResourceLoader.MainLoader.EnqueueLoadMeshAndMaterialAsync(
                    ResourcesByLOD(targetLOD, shaders), textureName, meshPrefix, targetLOD,
                    (meshRes, matRes) => {
                        Debug.Log("StarSurface Loaded: " + meshRes + " " + matRes);
                        if (matRes != null && meshRes != null) {
                            // The material is installed only when its LOD matches the target; the
                            // mesh is still applied whenever some material is already in place,
                            // and isLoading is reset even if either result is null.
                            if (matRes.LOD == targetLOD) {
                                lodMaterial = matRes;
                                meshRenderer.material = lodMaterial.Asset;
                                UpdateTransformation();
                                UpdateMaterial();
                            }

                            if (lodMaterial != null) {
                                UpdateMesh(meshRes);
                                currentLOD = targetLOD;
                                IsReady = true;
                            }
                        }
                        isLoading = false;
                    }, LODResourceSourceTypes.StreamingAssetsAssetBundle, LODResourceSourceTypes.StreamingAssetsAssetBundle,
                        texturePaths: new System.Collections.Generic.Dictionary<string, LODMaterialTextureLoadParams>() {
                            {
                                "DetailL", new LODMaterialTextureLoadParams() {
                                    StreamingAssetsAssetBundlePath = LODResourceLoader.MainLoader.Helper.GetAssetBundleStreamingAssetsPath("Stars/Detail/StarDetailL" + Math.Min(2, targetLOD).ToString("00"), typeof(Texture))
                                }
                            },
                            {
                                "DetailR", new LODMaterialTextureLoadParams() {
                                    StreamingAssetsAssetBundlePath = LODResourceLoader.MainLoader.Helper.GetAssetBundleStreamingAssetsPath("Stars/Detail/StarDetailR" + Math.Min(2, targetLOD).ToString("00"), typeof(Texture))
                                }
                            }
                        }
                    );
            }
        }

        protected virtual int LODNumber {
            get {
                // With preloading supported, the star is sized as half the larger screen side: on
                // a 1920-wide screen that gives 960, doubled 1920, nearest power 2048, log2 11,
                // minus 6 is 5, clamped to MAX_LODS 4.
                var pixelSize = FeatureAvailability.SupportPreloadSelectedObject ? Mathf.Max(Screen.width, Screen.height) / 2 : PixelSize;

                var lodNum = pixelSize < 1 ? 0 : Mathf.Clamp((int)Mathf.Log(Mathf.ClosestPowerOfTwo((int)pixelSize * 2), 2) - 6, 0, MAX_LODS);
                return lodNum;
            }
        }

        public virtual void UnloadResources() {
            // An active star keeps its resources; only an inactive one is cleared and reset to LOD
            // -1, so the next LoadResources reloads from scratch.
            if (gameObject.activeSelf) {
                return;
            }
            meshRenderer.material = null;
            lodMaterial = null;
            meshFilter.mesh = null;
            lodMesh = null;
            gradientTexture = null;
            currentLOD = targetLOD = -1;
            IsReady = false;
        }

        protected string ResourcesByLOD(int lod, string[] resoures) {
            // The index is clamped into the array and then walked downward to the first non-empty
            // entry; if none is found, resoures[0] is returned as it is. For example, entries
            // {"a", null, "c", null} with lod 3 return "c".
            lod = Mathf.Clamp(lod, 0, resoures.Length - 1);
            while (lod >= 0) {
                if (resoures[lod] != null && resoures[lod] != string.Empty) {
                    return resoures[lod];
                }
                --lod;
            }
            return resoures[0];
        }

        public virtual bool IsReady {
            get;
            protected set;
        }

        /// <summary>
        /// Updates the transformation.
        /// </summary>
        public virtual void UpdateTransformation() {
            transform.localScale = Vector3.one * Size;
        }
    }
}
