/*
 * Shows the rear camera feed on a four-vertex quad that fills the screen behind an orthographic
 * camera. Setting Opened to true checks the Android camera permission and requests it when it is
 * missing, and TurnCameraOn then starts a WebCamTexture and activates this object and
 * realityCamera. Setting Opened to false stops the texture and deactivates both. While active,
 * each frame rebuilds the quad size and applies the feed's rotation and mirroring. realityChanged
 * reports true only once the feed has started, and false on close; a missing rear camera or
 * refused permission shows an alert instead.
 */
using System.Runtime.CompilerServices;
using UnityEngine;
using Evrerel.Interface;
using Evrerel.MathLib;
using Evrerel.Sky;


namespace Evrerel.StarWalk
{
    public class RealityPlane : MonoBehaviour {
        public Camera realityCamera;
        private WebCamDevice[] devices;
        private string deviceName = null;
        private WebCamTexture wct = null;
        private MeshFilter meshFilter = null;
        private MeshRenderer meshRenderer = null;
        public System.Action<bool> realityChanged;
        private float? fieldOfView = null;
        private readonly float DefaultFieldOfView = 55.8f;

        void Awake()
        {
            meshRenderer = gameObject.GetComponent<MeshRenderer>();
            if (meshRenderer == null)
                meshRenderer = gameObject.AddComponent<MeshRenderer>();

            meshFilter = gameObject.GetComponent<MeshFilter>();
            if (meshFilter == null)
                meshFilter = gameObject.AddComponent<MeshFilter>();

            if (meshFilter.sharedMesh == null)
                meshFilter.sharedMesh = new Mesh();

            // Four placeholder vertices are set first so the uv, normal and triangle arrays
            // assigned next match the vertex count, and UpdateState fills in the real corners
            // later. The order is lower-left, upper-left, lower-right, upper-right, matching the
            // uv corners.
            meshFilter.sharedMesh.vertices = new Vector3[4];
            meshFilter.sharedMesh.uv = new Vector2[]{new Vector2(0, 0), new Vector2(0,1), new Vector2(1,0), new Vector2(1,1)};
            meshFilter.sharedMesh.normals = new Vector3[]{-Vector3.forward, -Vector3.forward, -Vector3.forward, -Vector3.forward};
            // Triangles (0,1,2) and (2,1,3) cover the quad, and the -Z normals face a camera
            // looking along +Z.
            meshFilter.sharedMesh.triangles = new int[]{0, 1, 2, 2, 1, 3};
            meshFilter.sharedMesh.RecalculateBounds();
            
            meshRenderer.material = Resources.Load("Materials/SimpleColored") as Material;
        }

        public float FieldOfView
        {
            get
            {
                // The plugin is asked once and the answer is cached, with a zero or negative
                // answer replaced by DefaultFieldOfView. The call passes deviceName, which stays
                // null until TurnCameraOn has picked a camera.
                if(!fieldOfView.HasValue)
                {
                    float fov = 0.0f;
                    AndroidJavaObject camera;
                    camera = new AndroidJavaObject("com.vitotechnology.plugin.Camera");
                    fov = camera.Call<float>("FieldOfView", new object[]{deviceName});
                    fieldOfView = fov <= 0 ? DefaultFieldOfView : fov;
                }
                return fieldOfView.Value;
            }
        }

        public bool Opened
        {
            get { return wct != null; }
            set {
                // Assigning the current state does nothing, so repeated assignments neither
                // re-request permission nor restart the feed.
                if(value == (wct != null))
                    return;

                if(value)
                {
                    if(!AndroidPermissions.HasPermissions(AndroidPermissions.CAMERA))
                    {
                        AndroidPermissions.OnPermissionResult += new AndroidPermissions.PermissionResult(AndroidCameraPermissionCallback);
                        AndroidPermissions.RequestPermissions(AndroidPermissions.CAMERA, AndroidPermissions.RequestCode.CAMERA);
                    }
                    else
                    {
                        TurnCameraOn();
                    }
                }
                else
                {
                    // Dropping the handler here means a permission result that arrives after
                    // closing will not turn the camera back on.
                    AndroidPermissions.OnPermissionResult -= new AndroidPermissions.PermissionResult(AndroidCameraPermissionCallback);

                    if(wct != null)
                    {
                        wct.Stop();
                        wct = null;
                    }
                    meshRenderer.material.mainTexture = null;
                    realityCamera.gameObject.SetActive(false);
                    // Deactivating this object stops Update, so UpdateState no longer reads the
                    // stopped feed.
                    gameObject.SetActive(false);

                    if(realityChanged != null)
                        realityChanged(false);
                }
            }
        }

        void TurnCameraOn()
        {
            // The first device that is not front-facing is used, and if there is none only
            // ShowAlert runs.
            devices = WebCamTexture.devices;
            deviceName = null;
            foreach(var device in devices)
            {
                if(!device.isFrontFacing)
                {
                    deviceName = device.name;
                    break;
                }
            }

            if(string.IsNullOrEmpty(deviceName))
            {
                ShowAlert();
                return;
            }

            // 1280x720 at 30 fps are only requests. ScreenQuad reads wct.width and wct.height, so
            // it follows the size the device actually delivers.
            wct = new WebCamTexture(deviceName, 1280, 720);
            Debug.Log(deviceName);
            wct.requestedFPS = 30;
            wct.Play();
            meshRenderer.material.mainTexture = wct;

            realityCamera.gameObject.SetActive(true);
            gameObject.SetActive(true);
            UpdateState();

            if (realityChanged != null)
                realityChanged(true);
        }

        void AndroidCameraPermissionCallback(AndroidPermissions.RequestCode permissionCode, AndroidPermissions.Result resultCode)
        {
            if (resultCode == AndroidPermissions.Result.PERMISSION_GRANTED)
            {
                TurnCameraOn();
            }
            else
            {
                ShowAlert();
            }
            AndroidPermissions.OnPermissionResult -= new AndroidPermissions.PermissionResult(AndroidCameraPermissionCallback);
        }

        void ShowAlert()
        {
            // If settings can't be opened, a single OK alert is shown. Otherwise both buttons
            // clear States.shouldShowAugmentedReality, and only ButtonOk opens settings.
            if (!Singleton<OpenURLManager>.Instance.CanOpenSettings())
            {
                SkyCore.interfaceScript.AlertManager.ShowAlertOk("CameraUnavailable", null, Localization.Localize("CameraUnavaliableTextShort"), null);
            }
            else
            {
                SkyCore.interfaceScript.AlertManager.ShowAlertOkCancel("CameraUnavailable", null, Localization.Localize("CameraUnavaliableTextShort"), alert =>
                {
                    States.shouldShowAugmentedReality = false;
                    if (alert == "ButtonOk")
                    {
                        Singleton<OpenURLManager>.Instance.OpenSettings();
                    }
                });
            }

        }

        void Update()
        {
            UpdateState();
        }
        
        Vector3[] ScreenQuad()
        {
            // This is a cover-fit that compares long side to long side, so it ignores any rotation
            // of the feed. For example, a 1280x720 feed on a 1080x2340 screen gives 2340*720 =
            // 1684800 > 1080*1280 = 1382400. That makes scale = 2340/1280 = 1.828125, with
            // half-extents 1170 by 658.125, so the short side (1316) still exceeds 1080.
            float minSize = Mathf.Min(wct.width, wct.height);
            float maxSize = Mathf.Max(wct.width, wct.height);
            float minScreen = Mathf.Min(Screen.width, Screen.height);
            float maxScreen = Mathf.Max(Screen.width, Screen.height);
            float scale = maxScreen * minSize > minScreen * maxSize ? maxScreen / maxSize : minScreen / minSize;
            float scaleW = wct.width * scale / 2;
            float scaleH = wct.height * scale / 2;
            return new Vector3[] {new Vector3(-scaleW, -scaleH, 0),
                                 new Vector3(-scaleW,  scaleH, 0),
                                 new Vector3(scaleW, -scaleH, 0),
                                 new Vector3(scaleW, scaleH, 0)};
        }

        float CameraAngle
        {
            get { 
                return wct.videoRotationAngle; 
            }
        }

        void UpdateState() {
            // An orthographic size of half the screen height makes one world unit equal one pixel,
            // which is why ScreenQuad returns pixel sizes as positions.
            realityCamera.orthographicSize = Screen.height/2f;

            if(wct != null)
            {
                float angle = CameraAngle;
                meshFilter.sharedMesh.vertices = ScreenQuad();
                // The quad is rotated by the negative videoRotationAngle about Z, and a -1 Y scale
                // counters a vertically mirrored feed.
                transform.rotation = Quaternion.AngleAxis(-angle, Vector3.forward);
                float mirrored = wct.videoVerticallyMirrored ? -1 : 1;
                transform.localScale = new Vector3(1, mirrored, 1);
            }
        }
    }
}
