/*
 * Shows a cut-away view of a body's interior using two child objects, o1 and o2, which start from
 * the owner surface's material. Show and Hide animate o2's Y rotation between 0 and angle degrees.
 * They also move the lighting direction between the Sun direction and the camera direction, and
 * finish through OnShowDone or OnHideDone. LoadResources asynchronously fetches two meshes and one
 * texture and counts the arrivals, and IsReady turns true once all three are in. Each Update
 * applies the rotation animation and refreshes materials. UpdateTransformation scrolls detail and
 * clouds textures and sets each child renderer's mvp1 matrix.
 */
using UnityEngine;
using System;
using System.IO;
using Evrerel.Lib;

namespace Evrerel.StarWalk
{
    public class InteriorSurface : BaseSurface
    {
        /// <summary>
        /// Y rotation in degrees that o2 reaches when the interior is shown.
        /// </summary>
        public float angle = 100.0f;
        /// <summary>
        /// Duration of the rotation animation, measured in the deltaTime seconds fed to the
        /// animators. The light-direction animation takes half of it.
        /// </summary>
        public float animationTime = 2.0f;
        public BaseSurface owner;
        public GameObject o1;
        public GameObject o2;
        protected LODMesh mesh1, mesh2;
        protected LODTexture tex1, tex2;

        /// <summary>
        /// True between Show and Hide. While set, the light animation's target follows the camera
        /// every frame.
        /// </summary>
        private bool shown;
        private bool hasEffect;
        private AnimatedQuaternion rotAnim = new AnimatedQuaternion();
        private AnimatedVector3 posAnim = new AnimatedVector3();

        /// <summary>
        /// −1 means unloaded. LoadResources sets it to 0, and each successful callback adds one, so
        /// 3 means both meshes and the texture have arrived.
        /// </summary>
        int countLoaded = -1;
        /// <summary>
        /// Increased once per load request, so callbacks from an earlier request detect that they
        /// are stale and drop their result.
        /// </summary>
        int loadGeneration = 0;

        public InteriorSurface() : base()
        {
        }

        private void InitSurfaces()
        {
            // Both objects start from the owner's shared material. The reads of renderer.material
            // that follow make Unity give each renderer its own copy, so the settings below do not
            // reach the owner's material.
            o1.renderer.material = owner.meshRenderer.sharedMaterial;
            o2.renderer.material = owner.meshRenderer.sharedMaterial;

            float offset = 1000;
            // Only o2's copy gets these offset values; o1 keeps whatever the owner's material had.
            o2.renderer.material.SetFloat("_OffsetFactor", 1);
            o2.renderer.material.SetFloat("_OffsetUnits", offset);

            if (FeatureAvailability.SupportSunEffect) {
                // The Sun effect is used only when the owner has an EffectSun component. When the
                // feature is supported, o1 must carry an EffectSun, because it is enabled or
                // disabled here to match.
                hasEffect = owner.GetComponent<EffectSun>() != null;
                if (hasEffect) {
                    o2.renderer.material.shader = Shader.Find("SunSurface2");
                }

                var effect = o1.GetComponent<EffectSun>();
                effect.enabled = hasEffect;
            }

            // Clears any shadow texture carried over from the owner's material.
            o1.renderer.material.SetTexture("shadowTexture", null);
            o2.renderer.material.SetTexture("shadowTexture", null);
        }

        public override void Init(SolarObject solarObject)
        {
            base.Init(solarObject);

            if (this.owner == null) {
                var planet = transform.parent.GetComponent<BaseBody>();
                if (planet != null) {
                    this.owner = planet.GetSurface(planet.mainSurfaceNames[0]);
                    InitSurfaces();
                }
            }

            // Runs even when owner was assigned beforehand, so owner must be non-null by this
            // point.
            mainColor = owner.mainColor;
        }

        public Vector2 LocalPointToScreenCentered(Vector3 w)
        {
            // Places the local point in the world using the body's double-precision position and
            // this transform's rotation and scale. It then projects the point relative to the
            // observer camera.
            Vector3D worldPos = MathEx.TransformPoint(w, solarObject.position, transform.rotation, transform.lossyScale);
            return (Vector3) MathEx.WorldToScreenCenteredPoint(worldPos - SkyCore.skyViewer.ObserverCameraPosition, SkyCore.skyViewer.Rotation, SkyCore.skyViewer.Tan);
        }

        public Vector3D TransformPoint(Vector3 w)
        {
            return MathEx.TransformPoint(w, solarObject.position, transform.rotation, transform.lossyScale);
        }

        public Vector3D InverseTransformPoint(Vector3 w)
        {
            return MathEx.InverseTransformPoint(w, solarObject.position, transform.rotation, transform.lossyScale);
        }

        protected override void Show()
        {
            // Already active with no rotation running means there is nothing to animate, so
            // completion is reported immediately.
            if (gameObject.activeSelf && !rotAnim.Processing) {
                OnShowDone();
                return;
            }

            gameObject.SetActive(true);
            shown = true;
            InitSurfaces();

            // Turns o2 from its current rotation toward angle degrees about Y.
            rotAnim.StartAnimation(Quaternion.Euler(0, angle, 0), o2.transform.localRotation, Curve.NonLinear, animationTime);

            Vector3 normLight, normCamera;
            Vector3D vectorLight = SkyCore.navigator.Sun.position - solarObject.position;
            normLight = vectorLight.normalized;
            normCamera = (SkyCore.skyViewer.ObserverCameraPosition - solarObject.position).normalized;

            // If a light animation is still running, the new one starts from its current value, so
            // the direction does not jump.
            if (posAnim.Processing) {
                posAnim.StartAnimation(normCamera, posAnim.Update(Time.deltaTime), Curve.NonLinear, animationTime / 2);
            } else {
                posAnim.StartAnimation(normCamera, normLight, Curve.NonLinear, animationTime / 2);
            }

            // OnFinish is reassigned by every Show and Hide, so only the latest request's
            // completion handler is kept.
            rotAnim.OnFinish = () => {
                OnShowDone();
            };

            // Applies the texture offsets and matrices right after activation.
            UpdateTransformation();
        }

        protected override void Hide()
        {
            // Already inactive with no rotation running means the hide is complete at once.
            if (!gameObject.activeSelf && !rotAnim.Processing) {
                OnHideDone();
                return;
            }

            shown = false;
            // Rotates o2 back to zero and sends the light direction back toward the Sun, starting
            // from wherever it currently is.
            rotAnim.StartAnimation(Quaternion.Euler(0, 0, 0), o2.transform.localRotation, Curve.NonLinear, animationTime);
        
        Vector3D vectorLight = SkyCore.navigator.Sun.position - solarObject.position;
        Vector3 normLight = vectorLight.normalized;
            posAnim.StartAnimation(normLight, posAnim.Update(Time.deltaTime), Curve.NonLinear, animationTime / 2);            
            rotAnim.OnFinish = OnHideDone;
        }

        protected override void UpdateMaterial()
        {
            // The selected object uses MaxDefaultSize instead of its pixel size. Materials get the
            // size as a fraction of screen height, so 540 px on a 1080 px screen gives 0.5.
            float dsize = SkyCore.selection.GetSelectedObject != solarObject ? solarObject.PixelSize : solarObject.MaxDefaultSize;
            Color c = mainColor;
            c.a *= opacity;

            if (SkyCore.infoCamera.skyObject != solarObject) 
                c.a *= SolarScript.infoFade;

            // While shown, the target keeps following the camera as it moves. After Hide it stays
            // on the Sun direction that Hide set.
            if (shown)
                posAnim.target = (SkyCore.skyViewer.ObserverCameraPosition - solarObject.position).normalized;
            Vector3 dir = posAnim.Update(Time.deltaTime);

            foreach (MeshRenderer ren in this.GetComponentsInChildren<MeshRenderer>()) {
                // The light direction is converted into each renderer's local space, because o2 is
                // rotated differently from o1.
                Vector3 o = ren.gameObject.transform.InverseTransformDirection(dir);
                foreach (Material material in ren.sharedMaterials) {
                    material.SetFloat("_Scale", dsize / Screen.height);
                    material.SetColor("_Color", c);
                    material.SetVector("_LightDir", o);
                }
            }
        }

        protected override void Update()
        {
            base.Update();
            // The rotation is applied before UpdateMaterial, so the light direction is computed
            // against o2's new orientation.
            o2.transform.localRotation = rotAnim.Update(Time.deltaTime);
            UpdateMaterial();
        }

        public override bool IsReady
        {
            get {
                return countLoaded == 3;
            }
            protected set {}
        }

        public override void LoadResources()
        {
            // Loading starts only from the unloaded state. Repeated calls while loading or loaded
            // do nothing.
            if (countLoaded < 0) {
                countLoaded = 0;
                int generation = ++loadGeneration;

                bool is_mac_editor = Application.platform == RuntimePlatform.OSXEditor;
                string assets_subdir = "SWStore.PlanetsUpgrade";
                string resources_subdir = "PlanetsUpgrade";
                string parentDir = is_mac_editor ? resources_subdir : Path.Combine(StoreEntry.StorageDirName, assets_subdir);
                // Uses one flag bit in the macOS editor and two combined bits elsewhere, matching
                // the parentDir choice.
                LODResourceSourceTypes type = (LODResourceSourceTypes)(is_mac_editor ? 1 << 1 : 1 << 1 | 1 << 2);

                // Mesh paths are the object name with suffix 0 for o1 and 1 for o2, such as name0
                // and name1, inside an Interiors folder.
                LODResourceLoader.MainLoader.EnqueueLoadMeshAsync(Path.Combine(parentDir, Path.Combine("Interiors", solarObject.name + "0")), null, (meshRes) => {
                    // The result is ignored after UnloadResources, when a newer load has started,
                    // or when it is null. A null result is never counted, so IsReady then stays
                    // false.
                    if (countLoaded < 0 || generation != loadGeneration || meshRes == null)
                        return;

                    this.mesh1 = meshRes;
                    o1.GetComponent<MeshFilter>().mesh = meshRes.Asset;

                    countLoaded++;
                }, type, null);

                LODResourceLoader.MainLoader.EnqueueLoadMeshAsync(Path.Combine(parentDir, Path.Combine("Interiors", solarObject.name + "1")), null, (meshRes) => {
                    if (countLoaded < 0 || generation != loadGeneration || meshRes == null)
                        return;

                    this.mesh2 = meshRes;
                    o2.GetComponent<MeshFilter>().mesh = meshRes.Asset;

                    countLoaded++;
                }, type, null);

                // The one texture goes into material slot 1 on both objects, and into slot 2 on o1
                // when o1 has a third material.
                LODResourceLoader.MainLoader.LoadTextureAsync(Path.Combine(parentDir, Path.Combine("Interiors/Textures", solarObject.name)), null, (textureRes) => {
                    if (countLoaded < 0 || generation != loadGeneration || textureRes == null)
                        return;

                    this.tex1 = textureRes;
                    o1.renderer.materials[1].mainTexture = textureRes.Asset;
                    o2.renderer.materials[1].mainTexture = textureRes.Asset;

                    if (o1.renderer.materials.Length > 2)
                        o1.renderer.materials[2].mainTexture = textureRes.Asset;

                    countLoaded++;
                }, type, null, null);
            }
        }

        public override void UnloadResources()
        {
            // Resetting to −1 lets a later LoadResources start again and makes any pending
            // callback from the old load drop its result.
            countLoaded = -1;
            this.mesh1 = null;
            this.mesh2 = null;
            this.tex1 = null;
            this.tex2 = null;
        }

        /// <summary>
        /// The given matrix is ignored, because each child renderer computes its own.
        /// </summary>
        public override void UpdateTransformation(Matrix4x4 mvp)
        {
            UpdateTransformation();
        }

        protected override void UpdateTransformation()
        {
            // o2's Y rotation as a negated fraction of a turn: at 100 degrees this gives about
            // −0.278. The offset shifts o2's textures opposite to its rotation.
            float startAngle2 = o2.transform.localRotation.eulerAngles.y / -360.0f;
            o2.renderer.materials[0].mainTextureOffset = new Vector2(startAngle2, 0);

            if (this.hasEffect) {
                float mult = 0.3f;
                // The detail textures drift at 0.3 per 20 s in opposite directions, wrapped into
                // [−0.5, 0.5] by IEEERemainder.
                double rem = mult * (Time.timeSinceLevelLoad / 20d);
                float offset = (float)Math.IEEERemainder(rem, 1);
                o2.renderer.materials[0].SetTextureOffset("_DetailLTex", new Vector2(startAngle2 + offset, 0));
                o2.renderer.materials[0].SetTextureOffset("_DetailRTex", new Vector2(startAngle2 - offset, 0));
                o1.renderer.materials[0].SetTextureOffset("_DetailLTex", new Vector2(offset, 0));
                o1.renderer.materials[0].SetTextureOffset("_DetailRTex", new Vector2(-offset, 0));
            }

            // Clouds scroll at 0.07 per 20 s, the same rate CloudsSurface uses.
            float mult2 = 0.07f;
            double rem2 = mult2 * (Time.timeSinceLevelLoad / 20d);
            float offset2 = (float)Math.IEEERemainder(rem2, 1);
            o2.renderer.materials[0].SetTextureOffset("_CloudsTex", new Vector2(startAngle2 + offset2, 0));
            o1.renderer.materials[0].SetTextureOffset("_CloudsTex", new Vector2(offset2, 0));

            foreach (MeshRenderer ren in this.GetComponentsInChildren<MeshRenderer>()) {
                // mvp1 is recomputed for each renderer and written to all of its materials, so
                // afterwards the field holds the last renderer's matrix.
                BaseBody.CalculateMatrix(ref mvp1, solarObject, ren.gameObject.transform, Vector3D.zero, false);

                foreach (Material material in ren.materials)
                    material.SetMatrix("mvp1", mvp1);
            }
        }
    }
}
