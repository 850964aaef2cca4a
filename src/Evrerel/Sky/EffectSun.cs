using UnityEngine;

namespace Evrerel.Sky {
    public class EffectSun : MonoBehaviour {
        public int border;

        // Public shaders
        public Shader maskShader;
        public Shader effectShader;

        // Public options
        public int downsample = 2;
        public int depthBuffer = 24;
        public int blurIterations = 2;
        public float blurSize = 0.01f;

        // Private objects
        Material effectMaterial;
        Camera maskCamera;
        RenderTexture maskTexture;

        // Effect variables
        Rect effectRect;

        // External world observer camera
        Camera observerCamera;

        // Static variables
        public static bool needExternalRendering = false;

        // Initialize
        void OnEnable() {
            // Initialize material
            effectMaterial = new Material(effectShader);

            // Initialization mask camera
            maskCamera = new GameObject("MaskCamera", typeof(Camera)).GetComponent<Camera>();
            maskCamera.enabled = false;
            maskCamera.name = "MaskCamera";

            // Initialization reference
            observerCamera = GameObject.Find("ObserverCamera").GetComponent<Camera>();
        }

        // Terminate
        void OnDisable() {
            // Delete mask texture
            if (maskTexture != null) {
                RenderTexture.ReleaseTemporary(maskTexture);
                maskTexture = null;
            }

            // Delete effect material
            Object.DestroyImmediate(effectMaterial);

            // Delete mask camera
            if (maskCamera != null) {
                Object.DestroyImmediate(maskCamera.gameObject);
                maskCamera = null;
            }
        }

        // Prepare effect
        void LateUpdate() {
            // Builds a small mask of the sun's screen rect each frame, blurs it, then draws it as
            // a glow in OnRenderObject.
            if (!VisualState.SupportSunEffect())
                return;

            Camera worldCamera = this.observerCamera;

            // Calculate effect parameters
            effectRect = gameObject.GetObjectScreenRect(worldCamera, border);
            Vector2 center = effectRect.center;
            // Mask size is the rect divided by downsample, with a 64 pixel floor on both sides.
            // For example, a 100×300 rect with downsample 2 gives 50×150, which becomes 64×64.
            int width = (int)(effectRect.width / downsample);
            int height = (int)(effectRect.height / downsample);

            // Mask texture cannot be too small
            if (width < 64 || height < 64) {
                width = height = 64;
            }

            // Controle mask texture size
            if (maskTexture != null) {
                // The temporary texture is reused while its size holds and swapped only when the
                // rect size changes.
                if (maskTexture.width != width || maskTexture.height != height) {
                    RenderTexture.ReleaseTemporary(maskTexture);
                    maskTexture = null;
                }
            }

            // Create mask texture
            if (maskTexture == null) {
                maskTexture = RenderTexture.GetTemporary(width, height, depthBuffer, RenderTextureFormat.DefaultHDR);
            }

            // Create new projection matrix for mask camera
            // Need shift, scale and rotate 3D camera projection by parameters rect
            Vector3 shiftToCenter = new Vector3(
                                       -2 * center.x / worldCamera.pixelWidth + 1, // Horizontal shift
                                       -2 * center.y / worldCamera.pixelHeight + 1, // Vertical shift
                                       0 // Must be 0
                                   );
            // Scaling by screen size over rect size makes the rect fill the whole mask. For
            // example, a 1920 wide screen with a 192 wide rect gives a scale of 10.
            Vector3 scaleFromRect = new Vector3(
                                       worldCamera.pixelWidth / effectRect.width, // Horizontal scale
                                       worldCamera.pixelHeight / effectRect.height, // Vertical scale
                                       1 // Must be 1
                                   );

            // Prepare mask camera
            maskCamera.CopyFrom(worldCamera);
            maskCamera.backgroundColor = new Color(0, 0, 0, 0);
            maskCamera.clearFlags = CameraClearFlags.Color;
            maskCamera.targetTexture = maskTexture;

            // Make additional camera transformation matrices
            Matrix4x4 shiftMatrix = Matrix4x4.TRS(shiftToCenter, Quaternion.identity, Vector3.one);
            Matrix4x4 scaleMatrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, scaleFromRect);

            // Set camera projection matrix
            maskCamera.projectionMatrix = scaleMatrix * shiftMatrix * worldCamera.projectionMatrix;

            // Rendering mask
            maskCamera.RenderWithShader(maskShader,"RenderType");

            // Blur mask
            Blur(maskTexture);

            // Release any target texture
            maskCamera.targetTexture = null;
        }

        // Perform effect
        void OnRenderObject() {
            if (!VisualState.SupportSunEffect())
                return;

            Camera current = Camera.current;
            // Drawn only for the observer camera, so other cameras show no glow.
            if (current.name != "ObserverCamera")
                return;

            // The active target is saved and restored, so other rendering is unaffected.
            RenderTexture temp = RenderTexture.active;

            // Prepare render target
            RenderTexture.active = current.targetTexture;
            GL.PushMatrix();
            GL.LoadPixelMatrix(0, current.pixelWidth, 0, current.pixelHeight);

            // Start effect
            effectMaterial.mainTexture = maskTexture;
            // Pass 2 composites the glow. Passes 0 and 1 are the two blur directions.
            effectMaterial.SetPass(2);

            // Draw render texture to target texture
            GLExt.DrawQuad(effectRect);

            // Restore original render target
            GL.PopMatrix();
            RenderTexture.active = temp;
        }

        // Blur effect
        void Blur(RenderTexture source) {
            RenderTexture sourceTempo = source;
            RenderTexture blurTempo = RenderTexture.GetTemporary(source.width, source.height, 0, RenderTextureFormat.DefaultHDR);

            for (int i = 0; i < blurIterations; i++) {
                // Setup parameters
                effectMaterial.SetVector("_Parameter", new Vector4(blurSize * sourceTempo.width + i, blurSize * sourceTempo.height + i, 0, 1));

                // Blur pass one
                effectMaterial.mainTexture = sourceTempo;
                Graphics.Blit(sourceTempo, blurTempo, effectMaterial, 0);
                // Both textures are rendered into again without clearing, which this call marks as
                // expected.
                sourceTempo.MarkRestoreExpected();

                // Blur pass two
                effectMaterial.mainTexture = blurTempo;
                Graphics.Blit(blurTempo, sourceTempo, effectMaterial, 1);
                blurTempo.MarkRestoreExpected();
            }

            // Release blur target texture
            RenderTexture.ReleaseTemporary(blurTempo);
        }
    }
}
