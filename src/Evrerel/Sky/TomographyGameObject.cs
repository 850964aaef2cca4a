/*
 * Shows a nebula's volumetric tomography view in info mode, on top of the deep-space image.
 * Entering info mode starts an async load of a tomography material and grid mesh. Once those
 * arrive, the tomography camera is configured with a fresh render texture; when the camera reports
 * ready, that texture is shown on infoBody and faded in. Leaving info mode, or losing support,
 * fades it out, and resources are released and the render texture destroyed only once fade is zero
 * and the view is hidden. fade also drives the crossfade in UpdateColor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Evrerel.MathLib;

namespace Evrerel.Sky
{
    public class TomographyGameObject : DeepSpaceImageGameObject
    {
        /// <summary>
        /// These are set only by the load callback and cleared on release. A non-null lodMaterial
        /// means loading has finished.
        /// </summary>
        private LodResource<Material> lodMaterial;
        private LodResource<Mesh> lodMesh;
        /// <summary>
        /// This holds the info-mode state from the previous frame, so mode changes are handled
        /// once.
        /// </summary>
        private bool lastIsInfoMode;

        public DSONebulaInfo info;
        public TomographyCamera tomographyCamera;
        public GameObject infoBody;
        public Renderer infoBodyRenderer;
        public RenderTexture renderTexture;

        /// <summary>
        /// The rotation reaches the shader as the inverse matrix in _Rotation.
        /// </summary>
        private Quaternion tomographyRotation;
        private bool showTomography;
        /// <summary>
        /// fade ranges from 0 to 1: 0 shows only the image and 1 only the tomography.
        /// </summary>
        public float fade = 0;

        // Full grid + "Full" version may be disabled in Settings because of heavy gpu load
        private bool useFullGrid;

        protected override void Start()
        {
            base.Start();
        }

        protected override void Update()
        {
            // fade steps toward 1 while tomography is shown and supported, and toward 0 otherwise,
            // with Time.deltaTime / 2 as the step.
            MathEx.go_to(ref fade, (showTomography && TomographyAvailability.SupportTomography ? 1 : 0), Time.deltaTime / 2f);

            // Info-body state is settled before the base update and the matrix work below.
            CheckInfoBody();

            base.Update();

            if (infoBody.gameObject.activeSelf)
            {
                SkyCoreBase.UpdateMatrix(ref mvp1, Vector3D.zero, infoBody.transform.localToWorldMatrix, 0.5, 1.0);
                UpdateTransform(infoBodyRenderer);
                UpdateTomographyRotation();
            }
        }

        public override void Rotate(QuaternionD rotation)
        {
            if (info != null)
            {
                // The rotation is taken relative to this object's transform and has the nebula's
                // base rotation removed through its conjugate.
                tomographyRotation = Quaternion.Inverse(transform.rotation) * (Quaternion)rotation * Mathfx.Conjugate(info.BaseRotation);
            }
        }

        private void UpdateTomographyRotation()
        {
            if (tomographyCamera.material != null)
            {
                // Should inverse this
                Matrix4x4 _rotation = Matrix4x4.TRS(Vector3.zero, Quaternion.Inverse(tomographyRotation), Vector3.one);
                tomographyCamera.material.SetMatrix("_Rotation", _rotation);
            }
        }

        private void CheckInfoBody()
        {
            if (InfoState.isInfoMode != lastIsInfoMode)
            {
                lastIsInfoMode = InfoState.isInfoMode;
                if (InfoState.isInfoMode)
                {
                    // The grid setting is recorded at entry, so a later settings change is
                    // detected below and triggers a reload.
                    useFullGrid = TomographyAvailability.SupportFullTomographyGrid;
                    LoadInfoResources();
                    // Info mode was re-entered during a fade-out, so the view only fades back in.
                    if (infoBody.gameObject.activeSelf)
                        showTomography = true;
                }
            }
            if (InfoState.isInfoMode)
            {
                // A reload happens only while tomography is supported; otherwise the stale grid
                // setting is kept.
                if (useFullGrid != TomographyAvailability.SupportFullTomographyGrid)
                {
                    if (TomographyAvailability.SupportTomography)
                    {
                        useFullGrid = TomographyAvailability.SupportFullTomographyGrid;
                        LoadInfoResources();
                    }
                }
            }
            // When a reload delivers a new mesh, it is swapped in by comparing asset names.
            if (tomographyCamera.mesh != null && lodMesh != null && lodMesh.Asset != null && tomographyCamera.mesh.name != lodMesh.Asset.name)
            {
                tomographyCamera.mesh = lodMesh.Asset;
            }

            // Configure and show
            if (InfoState.isInfoMode && lodMaterial != null && !tomographyCamera.gameObject.activeSelf && TomographyAvailability.SupportTomography)
            {
                // This may look like a better place but we do not need nebula ObjectInfo while we are far away
                if (info == null)
                    info = ObjectsDB.GetDSONebulaInfo(dso.id);

                // The initial rotation is only the conjugate base rotation, until Rotate supplies
                // a view rotation.
                tomographyRotation = Mathfx.Conjugate(info.BaseRotation);

                // The render texture is square, 256 or 128 pixels, with no depth buffer.
                var texSize = TomographyAvailability.SupportFullTomographyTexture ? 256 : 128;
                renderTexture = new RenderTexture(texSize, texSize, 0);

                tomographyCamera.material = lodMaterial.Asset;
                tomographyCamera.mesh = lodMesh.Asset;
                tomographyCamera.renderTexture = renderTexture;
                // isReady is cleared, so the show step below waits until the camera has rendered
                // into the new texture.
                tomographyCamera.isReady = false;

                // With the full grid, the nebula's fade value is halved.
                tomographyCamera.material.SetFloat("_Fade", TomographyAvailability.SupportFullTomographyGrid ? info.fade / 2 : info.fade);

                UpdateTomographyRotation();

                tomographyCamera.gameObject.SetActive(true);
            }

            // Second and third checks to hide it smoothly
            if (InfoState.isInfoMode && lodMaterial != null && tomographyCamera.gameObject.activeSelf && !infoBody.gameObject.activeSelf && tomographyCamera.isReady && TomographyAvailability.SupportTomography)
            {
                infoBodyRenderer.material.SetTexture("_MainTex", renderTexture);
                infoBody.transform.localScale = Vector3.one * info.scale;
                infoBody.transform.position = info.position;
                // infoBody starts fully transparent. UpdateColor then raises its alpha along with
                // fade.
                infoBodyRenderer.material.SetColor("_Color", Color.clear);
                infoBody.gameObject.SetActive(true);
                showTomography = true;
            }
            if (!InfoState.isInfoMode || !TomographyAvailability.SupportTomography)
            {
                // The fade-out starts only once fade has left zero; the release step below needs
                // fade back at zero with showTomography false.
                if (fade != 0 && showTomography)
                    showTomography = false;
            }

            // Totally free resources
            if (!InfoState.isInfoMode || !TomographyAvailability.SupportTomography)
            {
                // Release waits until the fade-out is complete, so nothing disappears abruptly.
                if (fade == 0 && !showTomography)
                {
                    lodMaterial = null;
                    lodMesh = null;
                    infoBody.gameObject.SetActive(false);
                    infoBodyRenderer.material.SetTexture("_MainTex", null);
                    tomographyCamera.gameObject.SetActive(false);
                    tomographyCamera.material = null;
                    tomographyCamera.mesh = null;
                    tomographyCamera.renderTexture = null;
                    if (renderTexture != null)
                        UnityEngine.Object.Destroy(renderTexture);
                    renderTexture = null;
                }
            }
        }

        public override void UpdateColor(Color color, float pointAlpha, float bodyAlpha)
        {
            base.UpdateColor(color, pointAlpha, bodyAlpha);

            if (tomographyCamera.material != null 
                && infoBodyRenderer.material != null
                && tomographyCamera.gameObject.activeSelf)
            {
                tomographyCamera.material.SetColor("_Color", color);
                // This is a crossfade with the base image. For example, fade 0.25 shows the
                // tomography at 25% alpha and, once the camera is ready, the image at 75%.
                infoBodyRenderer.material.SetColor("_Color", new Color(1, 1, 1, fade) * color);

                // Prevent overdraw before tomography
                if (tomographyCamera.isReady)
                {
                    meshRenderer.material.SetColor("_Color", new Color(1, 1, 1, 1 - fade) * color);
                }
            }
        }

        private void LoadInfoResources()
        {
            string main_resource = PathManager.DSOPathPrefix();
            string tomographyPath = Path.Combine("DSOTomography/Main", dso.name);
            // The mesh path resolves to "Grid" or "GridFull", depending on the current grid
            // setting.
            string meshPath = Path.Combine("DSOTomography/Mesh", "Grid" + (TomographyAvailability.SupportFullTomographyGrid ? "Full" : string.Empty));
            string materialName = "TomographyModel";

            var materialTextureLoadParams = new Dictionary<string, LodMaterialTextureLoadParams>();
            materialTextureLoadParams["Main"] = new LodMaterialTextureLoadParams()
            {
                CustomFullName = Path.Combine(main_resource, tomographyPath),
            };
            var meshLoadParams = new LodMeshLoadParams()
            {
                CustomFullName = Path.Combine(main_resource, meshPath)
            };

            Action<LodMeshAndMaterial> loadCallback = meshAndMatRes =>
            {
                // Results that arrive after info mode ended, or after point became null, are
                // ignored.
                if (meshAndMatRes != null && point != null && InfoState.isInfoMode)
                {
                    lodMaterial = meshAndMatRes.LodMaterial;
                    lodMesh = meshAndMatRes.LodMesh;
                }
            };

            var loadWork = LodResourceLoader.MainLoader.EnqueueLoadMeshAndMaterialAsyncWithParams(materialName, ResourceSourceType.LocalAssetBundle, meshLoadParams, new LodMaterialLoadParams()
            {
                MaterialTextureNameToParams = materialTextureLoadParams,
                Name = dso.name
            }, loadCallback);

            // A load that finished immediately is applied now. The callback only assigns fields,
            // so running it more than once gives the same state.
            if (loadWork.IsCompleted)
                loadCallback(loadWork.LoadedResource);
        }
    }
}
