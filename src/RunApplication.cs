using System.Collections;
using System.IO;
using Facebook.Unity;
using UnityEngine;
using Evrerel;
using Evrerel.Service;
using Evrerel.StarWalk;
using Evrerel.Interface;

public class RunApplication : MonoBehaviour
{
	private static RunApplication instance = null;

	private int stepsCount = 2;
	private bool isTelescopeFeatureAvailable;
	private int currentStep;

	private string levelToLoad = "Sky";

	#region Permission
	bool permissionsReady = true;

    bool permissionRequested = false;
	bool secondPermissionsRequested = false;
    AndroidPermissions.PermissionResult onPermissionResultDelegate;
	#endregion

	#region License
	GooglePlay googlePlay = null;
	GameObject googlePlayGameObject;
	#endregion

	LoadingCamera loadingCamera;
	LoadingIndicator loadIndicator;

	bool loading = false;
	bool licenseReady = false;
	string broadcastShortcutMessage;
	bool? needToShowGreetingScreen = null;

	private void Awake()
	{
		// Awake performed before all objects instantiated, but after all the references are set
		Singleton<Dispatcher>.Instance.Ensure();

		// The sky's look follows the styles and what the device can draw.
		Evrerel.Sky.VisualState.GetColorByKey = Styles.Instance.ColorByKey;
		Styles.Instance.OnModeChanged += Evrerel.Sky.VisualState.StyleChanged;
		Evrerel.Sky.VisualState.SupportStarTwinkle = () => FeatureAvailability.SupportStarTwinkle;
		Evrerel.Sky.VisualState.SupportStarTrails = () => FeatureAvailability.SupportStarTrails;
		Evrerel.Sky.VisualState.SupportSunEffect = () => FeatureAvailability.SupportSunEffect;
		Evrerel.Sky.VisualState.SupportPreloadSelectedObject = () => FeatureAvailability.SupportPreloadSelectedObject;

		// Initialize localization first
		Localization.LocalizationMapper = new LocalizationExperimentMapper(
			string.Format("https://text-experiments.example/TextExperiments/{0}.json", AppIdentifier.ApplicationIdentifier));
		OpenGreetingScreenExperiment.InitializeInstance(AppIdentifier.ApplicationIdentifier, "http://couchdb.example/evrerel-app-experiments");
		
		// Initialize remote configuration settings
		Singleton<RemoteConfig>.Instance.Init();

		Singleton<CrashlyticsSingleton>.Instance.Create();
		Fabric.Crashlytics.Crashlytics.SetKeyValue("systemLanguage", Localization.systemLanguage);
		
		// Initialize external activity subscribing
		Singleton<ExternalActivity>.Instance.Subscribe(ExternalActivity.Type.Shortcut, OnShortcutCall);
		// A link that opens the program is kept from the start until the Sky scene listens
		Singleton<OpenURLManager>.Instance.Ensure();

		loadIndicator = new LoadingIndicator(new Color(170 / 255.0f, 200 / 255.0f, 1.0f));

		CheckLicense();
		
		InitAppsFlyer();

		InitStore();

		InitAdWords();

#if !UNITY_EDITOR && !UNITY_TVOS
		InitFacebook();
#endif

		UnityEngine.Object loadingCameraObject = null;
		loadingCameraObject = Resources.Load("LoadingScreen/LoadingCamera");
		GameObject copyCamera = null;
		if (loadingCameraObject == null) {
                    Debug.LogError("LoadingScreen/LoadingCamera prefab is null");
#if !EVREREL_MODERN
    #if !(UNITY_WEBGL || UNITY_TVOS)
        Debug.LogError("Application.dataPath : " + Application.dataPath);
        Debug.LogError("Utils.persistentDataPath : " + Utils.persistentDataPath);
        var dir = new DirectoryInfo(Application.dataPath);
        if (dir.Exists) {
            foreach (var file in dir.GetFiles()) {
                Debug.LogError("file : " + file.FullName);
            }

            foreach (var subdir in dir.GetDirectories()) {
                Debug.LogError("subdir : " + subdir.FullName);
            }
        }
    #endif
#endif

                } else {
			copyCamera = (GameObject)Instantiate(loadingCameraObject);
			copyCamera.transform.parent = null;
			copyCamera.name = "LoadingCamera";
			loadingCamera = copyCamera.GetComponent<LoadingCamera>();
		}

		Screen.autorotateToPortrait = true;
		Screen.autorotateToPortraitUpsideDown = true;
		Screen.autorotateToLandscapeLeft = true;
		Screen.autorotateToLandscapeRight = true;

		if (Utils.autorotateActive)
		{
			Screen.orientation = ScreenOrientation.AutoRotation;
		}
		else
		{
			Screen.orientation = Screen.orientation;
		}

		InterfaceScript.InitAccountManager();

		isTelescopeFeatureAvailable = AccountManager.Instance.IsInappActive("Eldebex.Telescope");
	}

	private void CheckLicense()
	{
#if UNITY_ANDROID && !UNITY_EDITOR
		// Initialize google play component
		googlePlayGameObject = new GameObject();
		googlePlayGameObject.name = "GooglePlay";
		googlePlayGameObject.transform.parent = null;
		googlePlay = googlePlayGameObject.AddComponent<GooglePlay>();
		googlePlayGameObject.hideFlags = HideFlags.HideAndDontSave;
		DontDestroyOnLoad(googlePlayGameObject);

		// Check license for current installed build
		googlePlay.PublicKey_Modulus_Base64 = GooglePublicKeys.ModulusBase64;
		googlePlay.PublicKey_Exponent_Base64 = GooglePublicKeys.ExponentBase64;
#endif
		licenseReady = true;
	}

	private void InitAppsFlyer() {
	}

	private void InitStore() {
		LimitedTimeOfferLayoutProvider.Instance.Init(AppIdentifier.ApplicationIdentifier, "http://couchdb.example/evrerel-offers");
		LimitedTimeOfferEngine.Init(AppIdentifier.ApplicationIdentifier, "http://couchdb.example/evrerel-offers", () => true, () => !StoreProvider.Instance.ItemBought(StoreStrings.UnlockAndSkypackStoreID), id => StoreProvider.Instance.GetStoreEntryByInAppID(id).PerformBasicAction(), id => { var e = StoreProvider.Instance.GetStoreEntryByInAppID(id); return e != null && e.SellPriceAvailable ? e.SellPrice : null; });
		// The sky's content gates follow the store's item states.
		System.Func<string, bool> unlocked = id => StoreProvider.Instance.GetStoreEntryByInAppID(id).State != StoreItemState.Stored;
		Evrerel.Sky.Unlocker.SatellitesUnlocked = () => unlocked("SWStore.Satellites");
		Evrerel.Sky.Unlocker.ConstellationsUnlocked = () => unlocked("SWStore.Constellations");
		Evrerel.Sky.Unlocker.LoadDefaultAssets = () => !unlocked("SWStore.PlanetsUpgrade");
	}

	private void InitAdWords() {}

	private void InitFacebook() {

		FB.Init(delegate ()
		{
			FB.ActivateApp();
		});
	}

	public static bool IsActive()
	{
		return instance != null;
	}

	public void AddStepsCount(int count)
	{
		stepsCount += count;
	}

	public static void Step()
	{
		if (instance != null)
		{
            instance.currentStep++;

            if (instance.currentStep == instance.stepsCount && instance.isTelescopeFeatureAvailable) {
                instance.ShowTelescopeLogo();
            } else if (instance.currentStep >= instance.stepsCount) {
                CloseScene();
            }
        }
	}

    private static void CloseScene() {
        GameObject camera = GameObject.Find("/LoadingCamera");
        if (camera != null)
            camera.SetActive(false);

        instance.BroadcastShortcut();
        DestroyImmediate(instance.gameObject);
        instance = null;
        DestroyImmediate(camera);
    }

    private void ShowTelescopeLogo() {
        var loadingCam = Utils.FindComponent<LoadingCamera>("/LoadingCamera");
        if (loadingCam != null && loadingCam.splashImage != null) {
            var splashImage = Resources.Load("LoadingScreen/TelescopeSplashImage") as GameObject;
            if (splashImage != null) {
                var telescopeSplashImage = Instantiate(splashImage);
                if (telescopeSplashImage != null) {
                    var telescopeControl = telescopeSplashImage.GetComponent<Control>();
                    if (telescopeControl != null) {
                        telescopeControl.transform.parent = loadingCam.splashImage.transform.parent;
                        Destroy(loadingCam.splashImage.gameObject);
                        loadingCam.splashImage = telescopeControl;
                        loadingCam.ResetTimer(() => {
                            StartCoroutine(Wait(() => {
                                Step();
                            }));
                        }, 3);
                        return;
                    }
                }
            }
        }
        Step();
    }

    IEnumerator Start() {
        NativeLog.Log("RunApplication Start");

		instance = this;

		Application.backgroundLoadingPriority = ThreadPriority.High;

		#if UNITY_TVOS
			Application.targetFrameRate = 60;
		#else
			Application.targetFrameRate = 10;
		#endif

        yield break;
    }

    IEnumerator LoadLevel()
	{
        NativeLog.Log("RunApplication.LoadLevel: " + levelToLoad);
		
		loadIndicator.Add();
		
		AsyncOperation operation = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(levelToLoad, UnityEngine.SceneManagement.LoadSceneMode.Additive);
		while (operation.isDone == false)
		{
			loadIndicator.SetProgress(operation.progress);
			yield return operation.isDone;
		}
		
		loadIndicator.SetProgress(operation.progress);
		loadIndicator.Remove();
	}

	void Update()
	{
		bool stepsReady = true;

        if (loading == false && stepsReady && permissionsReady && licenseReady)
        {
            loading = true;
            Step();

            Singleton<ExternalActivity>.Instance.Unsubscribe(ExternalActivity.Type.Shortcut, OnShortcutCall);

            int waitSeconds = NeedToShowGreetingScreen ? 1 : 0;
            StartCoroutine(Wait(() =>
            {
                StartCoroutine(LoadLevel());
            }, waitSeconds));
        }
	}

	void OnDestroy()
	{
		loadIndicator.Remove();
	}

    IEnumerator Wait(System.Action action, float seconds = 0)
    {
        if (seconds == 0)
            yield return new WaitForEndOfFrame();
        else 
            yield return new WaitForSeconds(seconds);
        
        action.Raise();
    }

    private void BroadcastShortcut()
    {
        if (string.IsNullOrEmpty(broadcastShortcutMessage)) return;

        GameObject interfaceObject = GameObject.Find("Interface");
        if (interfaceObject == null) return;

        interfaceObject.BroadcastMessage("OnShortcutBroadcastCall", broadcastShortcutMessage);
    }

	private void OnShortcutCall(string type)
	{
		NativeLog.Log("RunApplication.OnShortcutCall: " + type);

		if (type.StartsWith(Application.identifier) == false) return;

        if (NeedToShowGreetingScreen)
        {
            return;
        }

		if (type.EndsWith("openskylive"))
		{
			levelToLoad = "SkyLive";
		}
		else
		{
            broadcastShortcutMessage = type;
		}
	}

    private bool NeedToShowGreetingScreen
    {
        get
        {
            if (needToShowGreetingScreen == null)
            {
                needToShowGreetingScreen = PlayerPrefsEx.GetBool("ShowTutorialRED", true);
            }

            return (bool)needToShowGreetingScreen;
        }
    }

}
