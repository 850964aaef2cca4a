/*
 * Controls a native Android camera preview through a plugin object and keeps it in step with a UI
 * Control. Start checks the SDK version and the camera permission before Init creates the plugin
 * and a child receiver whose events carry native callbacks back here. Each setter stores its value
 * in a p* field and forwards it only once the plugin exists, so Init can replay visibility, alpha,
 * mirroring and rect. When the plugin reports its parameter ranges, the stored ISO, exposure and
 * focus are reapplied. OnLayout turns the control's centered layout into screen margins.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Evrerel.Interface
{

	/// <summary>
	/// View with camera preview
	/// </summary>
	public class CameraView : Control {

		public enum UnavailableReason  {
			NoPermission          = 0,
			AndroidLessThan5      = 1,
		}

		/// <summary>
		/// Native callbacks reach this component by method name, and it only relays them as events
		/// to the owning CameraView.
		/// </summary>
		private class UnityMessageReceiver : MonoBehaviour {
			/// must have exactly one string parameter for AndroidJavaObject.Call
			public event System.Action<string> ParamsReady;
			public event System.Action<string> CaptureStillPicture;

			// called from native code
			void CameraViewPlugin_OnParamsReady(string message) {
				Debug.Log("CameraView.UnityMessageReceiver.CameraViewPlugin_OnParamsReady: " + message);
				if (ParamsReady != null) {
					ParamsReady(message);
				}
			}

			// called from native code
			void CameraViewPlugin_OnCaptureStillPicture(string message) {
				Debug.Log("CameraView.UnityMessageReceiver.CameraViewPlugin_OnCaptureStillPicture: " + message);
				if (CaptureStillPicture != null) {
					CaptureStillPicture(message);
				}
			}
		}

		private string cameraViewId;
		private bool initDone = false;
		private int pLeft       = 0;
		private int pTop        = 0;
		private int pWidth;
		private int pHeight;
		private bool pVisibility = true;
		private bool pIsMirrored = false;
		private bool pIsTelephotoCameraEnabled = false;

		private AndroidJavaObject cameraView;
		private UnityMessageReceiver _unityMessageReceiver;
		private float _lastAppliedAlpha = -1;

		/// is auto mode enabled, by default AutoMode is true
		private bool pIsAutoModeEnabled = true;
		/// iso value passed to SetIso (-1 if not set)
		private float pDesiredIso = -1;
		/// exposure value passed to SetExposure (-1 if not set)
		private float pDesiredExposure = -1;
		/// focus value passed to SetFocus (-1 if not set)
		private float pDesiredFocus = -1;

		public FloatRange? IsoRange { get; private set; }
		public FloatRange? ExposureRange { get; private set; }
		private FloatRange? FocusRange { get; set; }


		/// <summary>
		/// Android only. Called when camera is not available.
		/// </summary>
		public event System.Action<CameraView, UnavailableReason> CameraUnavailable;
		protected void OnCameraUnavailable(UnavailableReason reason)
		{
			if (CameraUnavailable != null)
				CameraUnavailable(this, reason);
		}

		/// <summary>
		/// Called after min/max values has been initialised.
		/// </summary>
		public event System.Action<CameraView> ParamsReady;

		protected void OnParamsReady()
		{
			if (ParamsReady != null) {
				ParamsReady(this);
			}
		}

		public event System.Action<CameraView, string> StillImageCaptured;

		void CameraViewPlugin_OnParamsReady(string message) {
			if (cameraView == null)
				return;

			var minIso = cameraView.Call<int>("GetMinIso");
			var maxIso = cameraView.Call<int>("GetMaxIso");
			var minExposure = cameraView.Call<long>("GetMinExposure");
			var maxExposure = cameraView.Call<long>("GetMaxExposure");
			float minFocus = cameraView.Call<float>("GetMinFocus");
			float maxFocus = cameraView.Call<float>("GetMaxFocus");
			
			// A -1 from any getter means the ranges are not available; the method then returns,
			// leaving all three ranges null and ParamsReady unraised.
			if(minIso == -1 || maxIso == -1 ||
			   minExposure == -1L || maxExposure == -1L ||
			   minFocus == -1f || maxFocus == -1f)
				return;

			IsoRange = new FloatRange(minIso, maxIso);
			ExposureRange = new FloatRange(ConvertFromAndroidExposure(minExposure), ConvertFromAndroidExposure(maxExposure));
			FocusRange = FloatRange.CreateFromBounds(minFocus, maxFocus);
			
			// Desired values are copied before the handlers run, because a value a handler changes
			// was already forwarded by its own setter and is not sent again; -1 means the value
			// was never set.
			float desIso = pDesiredIso;
			float desExp = pDesiredExposure;
			float focus = pDesiredFocus;
			
			bool autoMode = pIsAutoModeEnabled;

			OnParamsReady();

			// check whether users set something during callbacks
			if(pIsAutoModeEnabled == autoMode)
				SetIsAutoModeEnabled(pIsAutoModeEnabled);

			if(pDesiredIso != -1f && pDesiredIso == desIso)
				SetIso(pDesiredIso);
			if(pDesiredExposure != -1f && pDesiredExposure == desExp)
				SetExposure(pDesiredExposure);
			if(pDesiredFocus != -1f && pDesiredFocus == focus)
				SetFocus(pDesiredFocus);
		}

		void CameraViewPlugin_OnCaptureStillPicture(string message) {
			OnStillImageCaptured(message);
		}
		
		protected void OnStillImageCaptured(string path)
		{
			if (StillImageCaptured != null)
				StillImageCaptured(this, path);
		}

		void Start() {
			var sdkInt = Device.GetAndroidSDKInt();
			
			// A null SDK value skips the version check. Below 21 the camera is reported
			// unavailable and Init never runs.
			if (sdkInt != null && sdkInt < 21) {
				OnCameraUnavailable(UnavailableReason.AndroidLessThan5);
			}
			else if (!AndroidPermissions.HasPermissions(AndroidPermissions.CAMERA))
           	{
				AndroidPermissions.OnPermissionResult += AndroidCameraPermissionCallback;
				AndroidPermissions.RequestPermissions(AndroidPermissions.CAMERA, AndroidPermissions.RequestCode.CAMERA);
			}
			else
				Init();
		}

		void Init () {
			if (initDone) return;
			initDone = true;
			// The instance ID names the child receiver object and is also passed to the plugin's
			// Init.
			cameraViewId = GetInstanceID().ToString();
			Debug.Log("CameraView init " + cameraViewId);

			var handler = new GameObject(cameraViewId);
			handler.transform.parent = transform;
			_unityMessageReceiver = handler.AddComponent<UnityMessageReceiver>();
			_unityMessageReceiver.ParamsReady += CameraViewPlugin_OnParamsReady;
			_unityMessageReceiver.CaptureStillPicture += CameraViewPlugin_OnCaptureStillPicture;

			cameraView = new AndroidJavaObject("com.renranix.cameraviewplugin.CameraViewPlugin");
			cameraView.Call("Init", cameraViewId);
			SetVisibility(pVisibility);
			SetAlpha(alpha);
			SetIsMirrored(pIsMirrored);
			// force bypasses SetRect's unchanged-value check, because the cached rect can equal
			// what callers set before the plugin existed.
			SetRect(pLeft, pTop, pWidth, pHeight, force: true);
		}
		
		void OnDestroy () {
			if (cameraView == null)
				return;
			// The plugin is released and nulled so the setters stop forwarding; the receiver is a
			// child object and goes away with this one.
			cameraView.Call("Destroy");
			cameraView = null;
			if (_unityMessageReceiver != null) {
				_unityMessageReceiver.ParamsReady -= CameraViewPlugin_OnParamsReady;
				_unityMessageReceiver.CaptureStillPicture -= CameraViewPlugin_OnCaptureStillPicture;
			}
		}

		protected override void OnEnable() {
			base.OnEnable();
			// The native view follows the component's enabled state; before Init the flag is only
			// cached.
			SetVisibility(true);
		}

		protected override void OnDisable() {
			base.OnDisable();
			SetVisibility(false);
		}

		public void SetRect (int left, int top, int width, int height, bool force = false) {
			if (!force && left == pLeft && top == pTop && width == pWidth && height == pHeight)
				return;
			
			pLeft   = left;
			pTop    = top;
			pWidth  = width;
			pHeight = height;
			if (cameraView == null) return;
			// Margins are the space left on each side: on a 1080×1920 screen, left 40, top 100,
			// width 1000 and height 800 give 40, 100, 40 and 1020.
			cameraView.Call("SetMargins", left, top, Screen.width - left - width, Screen.height - top - height);
		}
		
		public void SetVisibility (bool v) {
			pVisibility = v;
			if (cameraView == null) return;
			cameraView.Call("SetVisibility", v);
		}

		public void SetAlpha (float alphaArg) {
			alpha = alphaArg;
			var parentControl = parent;
			// The alpha sent is this control's alpha times the parent's FinalAlpha, so 0.5 × 0.8
			// sends 0.4.
			var parentAlpha = parentControl != null ? alpha * parentControl.FinalAlpha : alpha;
			_lastAppliedAlpha = parentAlpha;
			
			if (cameraView == null) return;
			cameraView.Call("SetAlpha", parentAlpha);
		}

		public void SetIsAutoModeEnabled(bool autoMode) {
			pIsAutoModeEnabled = autoMode;
			if (cameraView == null) return;
			cameraView.Call("SetIsAutoModeEnabled", autoMode);
		}

		public void SetIso (float iso) {
			pDesiredIso = iso;
			if (cameraView == null) return;
			cameraView.Call("SetIso", (int)iso);
		}

		public void SetExposure (float exposure) {
			pDesiredExposure = exposure;
			if (cameraView == null) return;
			cameraView.Call("SetExposure", ConvertToAndroidExposure(exposure));
		}
		
		public void SetFocus (float focus) {
			pDesiredFocus = focus;
			// Focus needs FocusRange to map its value, so before the parameters arrive it is only
			// stored, and the params callback sends it later.
			if (cameraView == null || !FocusRange.HasValue) return;
			cameraView.Call("SetFocus", ConvertToAndroidFocus(focus, FocusRange.Value));
		}

		public void SetIsMirrored(bool isMirrored) {
			pIsMirrored = isMirrored;
			if (cameraView == null) return;
			cameraView.Call("SetIsMirrored", isMirrored);
		}

		public bool GetIsTelephotoCameraAvailable() {
			bool res = false;

			Debug.LogWarning("CameraView.GetIsTelephotoCameraAvailable: Not implemented. ");

			return res;
		}

		public void SetIsTelephotoCameraEnabled (bool isTelephotoCameraEnabled) {
			pIsTelephotoCameraEnabled = isTelephotoCameraEnabled;

			if (cameraView != null) {
				Debug.LogWarning("CameraView.SetIsTelephotoCameraEnabled: Not implemented. ");
			}
		}

		public float? GetActualIso() {
			float actual = -1;
			if (cameraView != null) { 
				actual = cameraView.Call<int>("GetActualIso");
			}

			// A non-positive reading, including the -1 default when there is no plugin, returns
			// null; focus also accepts 0.
			return actual > 0 ? actual : (float?)null;
		}		
		
		public float? GetActualExposure() {
			float actual = -1;
			if (cameraView != null) {
				var exp = cameraView.Call<long>("GetActualExposure"); 
				actual = ConvertFromAndroidExposure(exp);
			}
			return actual > 0 ? actual : (float?)null;
		}
		
		public float? GetActualFocus() {
			float actual = -1;
			if (cameraView != null && FocusRange.HasValue) {
				actual = cameraView.Call<float>("GetActualFocus");
				actual = ConvertFromAndroidFocus(actual, FocusRange.Value);
			}
			return actual >= 0 ? actual : (float?)null;
		}
		
		public void CaptureStillImage()
		{
			if (cameraView == null)
				return;
			cameraView.Call("CaptureStillImage");
		}

		public override void OnLayout() {
			base.OnLayout();
			// Layout positions are centered with y pointing up. On a 1080×1920 screen, a 1000×800
			// control at the origin gives left 40 and top 960 - 400 = 560, and width and height
			// are at least 1.
			var pos = position - size/2;
			var end = position + size/2;
			int w = System.Math.Max(1, (int)size.x);
			int h = System.Math.Max(1, (int)size.y);
			SetRect((int)(pos.x + Screen.width / 2f), (int)(Screen.height / 2f - end.y), w, h);

			// update transparency
			float currentAlpha = FinalAlpha;
			// A change in inherited alpha shows up only here, so SetAlpha runs again to send the
			// new combined value.
			if (_lastAppliedAlpha != currentAlpha) {
				_lastAppliedAlpha = currentAlpha;
				SetAlpha(alpha); // force recalculate alpha
			}
		}

		/// <summary> 
		/// converts from seconds to nanosec
		/// </summary>
		private long ConvertToAndroidExposure(float exp) {
			// Converts seconds to nanoseconds with truncation, so 0.5 becomes 500,000,000.
			var time = (long)(exp * 1e9f);
			return time;
		}

		/// <summary>
		/// converts from nanosec to seconds
		/// </summary>
		private float ConvertFromAndroidExposure(long exp) {
			var time = exp * 1e-9f;
			return time;
		}

		/// <summary>
		/// converts from zoom to focus
		/// </summary>
		private float ConvertToAndroidFocus(float focus, FloatRange range) {
			// Zoom 0 maps to Low + Length and zoom 1 maps to Low; with Low 0 and Length 10, 0.25
			// becomes 7.5.
			focus = 1f - focus; // set low for close objects and high for far and infinity objects
			float diopter = focus * range.Length + range.Low;
			return diopter;
		}

		/// <summary>
		/// converts from focus to zoom
		/// </summary>
		private float ConvertFromAndroidFocus(float focus, FloatRange range) {
			// Reverses ConvertToAndroidFocus, so 7.5 in a range with Low 0 and Length 10 returns
			// 0.25.
			focus = (focus - range.Low) / range.Length;
			focus = 1f - focus; // set low for close objects and high for far and infinity objects
			return focus;
		}

		void AndroidCameraPermissionCallback(AndroidPermissions.RequestCode permissionCode, AndroidPermissions.Result resultCode)
		{          
			if(resultCode == AndroidPermissions.Result.SUCCESS)
			{
				Init();
			}
			else
			{
				//show there is no sense in entering the interface: no permission
				OnCameraUnavailable(UnavailableReason.NoPermission);
			}
			
			// The handler removes itself after the first result, so a later request needs a new
			// subscription.
			AndroidPermissions.OnPermissionResult -= AndroidCameraPermissionCallback;           
		}
	}
}
