/*
 * Groups static helpers used across the app. They estimate pixel scales from device DPI and screen
 * size, walk scene hierarchies, and build and check paths, sending "://" paths through WWW and
 * plain ones through System.IO. They also query Android through AndroidJavaClass, probe
 * render-texture formats and rewrite short labels. The pixel-scale and persistent-path members
 * share static caches in which 0 or an empty string means "not computed yet", so each value is
 * worked out once per run.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

public static class Utils
{
	/// <summary>
	/// Candidates RoundPixelScale snaps to. Index 0 is the starting choice, and later entries
	/// replace it only when closer by ratio.
	/// </summary>
	public static float[] SupportedScales = { 1, 1.5f, 2, 3, 4 };

	/// <summary>
	/// Cached values indexed by scale type, so type must be 0 or 1; a stored 0 means not computed
	/// yet.
	/// </summary>
	private static float[] notRoundedPixelScale = new float[2];
	private static float[] roundedPixelScale = new float[2];

	static AndroidJavaObject _filePlugin;
	static float DeviceDPI { get { return Evrerel.Device.dpi; } }

	/// <summary>
	/// Recomputed on every read. Indices 0 and 1 are two estimates from DeviceDPI and the screen's
	/// short side; the caches keep the first result.
	/// </summary>
	static float[] pixelScale
	{
		get
		{
			return new float[]{
				DeviceDPI == 0 ? 1 : ((DeviceDPI / 132 * 3 / 4) + (float)Mathf.Min(Screen.width, Screen.height) / 768 * 1 / 4), // for avoid problems with not detected dpi
				DeviceDPI == 0 ? 1.5f : ((0.375f + (Mathf.Min(Screen.width, Screen.height) / DeviceDPI * 2.54f - 4.987f) * 0.024512308f) / 2.54f * DeviceDPI / 24.0f)};
		}
	}

	public static void PrintPixelScale()
	{
		// The short side divided by DeviceDPI, or -1 when Screen.dpi is 0; it is only logged.
		float value = Screen.dpi == 0 ? -1 : ((float)Mathf.Min(Screen.width, Screen.height) / DeviceDPI);
		Debug.Log("PIXEL SCALES FOR " + SystemInfo.deviceModel + " are " + pixelScale[0] + " and " + pixelScale[1] +
				"\nRounded PIXEL SCALES FOR " + SystemInfo.deviceModel + " are " + RoundPixelScale(0) + " and " + RoundPixelScale(1) +
				"\nScreen DPI = " + Screen.dpi + ", Device DPI = " + Evrerel.Device.dpi +
				", Screen size = " + Mathf.Min(Screen.width, Screen.height) +
				"\nIs tablet = " + Evrerel.Device.IsTablet + ", tablet value = " + value);
	}

	public static float NotRoundedPixelScale(int type = 1)
	{
		if (notRoundedPixelScale[type] == 0)
		{
			notRoundedPixelScale[type] = pixelScale[type];
		}
		
		return notRoundedPixelScale[type];
	}
	
	/// <summary>
	/// Picks the supported scale whose ratio to the raw scale, larger over smaller, is least. For a
	/// raw 1.7, 1.5 gives 1.133, which beats the start value 1.7; 2 gives 1.176 and 3 gives 1.76,
	/// so 1.5 is returned.
	/// </summary>
	private static float RoundPixelScale(int type = 1)
	{
		float scale = NotRoundedPixelScale(type);
		float testValue = scale;
		int minIndex = 0;
		for(int i = 1; i < SupportedScales.Length; i++)
		{
			float testScale = scale > SupportedScales[i] ? scale / SupportedScales[i] : SupportedScales[i] / scale;
			if (testValue > testScale)
			{
				testValue = testScale;
				minIndex = i;
			}
		}
		
		return SupportedScales[minIndex];
	}
	
	public static float PixelScale(int type = 1)
	{
		if (roundedPixelScale[type] == 0)
		{
			roundedPixelScale[type] = RoundPixelScale(type);
		}

		return roundedPixelScale[type];
	}

	/// <summary>
	/// Maps exact screen sizes, in either orientation, to a scale; any size not listed gives 2.
	/// </summary>
	static float EditorPixelScale
	{
		get
		{
			int maxSide = Mathf.Max(Screen.width, Screen.height);
			int minSide = Mathf.Min(Screen.width, Screen.height);
			if ((maxSide == 1334 && minSide == 750) || (maxSide == 1136 && minSide == 640) || (maxSide == 960 && minSide == 640) || (maxSide == 1792 && minSide == 828))
			{
				return 2;
			}

			if ((maxSide == 1920 && minSide == 1080) || (maxSide == 2436 && minSide == 1125) || (maxSide == 2688 && minSide == 1242) || (maxSide == 2048 && minSide == 1536))
			{
				return 3;
			}

			if (maxSide == 1024 && minSide == 768)
			{
				return 1.5f;
			}

			if (maxSide == 3072 && minSide == 2048)
			{
				return 4;
			}

			return 2;
		}
	}

	/// <summary>
	/// Asks a Java helper class for the rotation setting through the current Unity activity; only
	/// the value 1 counts as enabled.
	/// </summary>
	public static bool autorotateActive
	{
		get
		{
			int value = 0;
			using(AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			{
				using(AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
				{
					using(AndroidJavaClass unityUtils = new AndroidJavaClass("com.unityutils.RotationLockUtil"))
					{
						value = unityUtils.CallStatic<Int32>("GetAutorotateSetting", currentActivity);
					}
				}
			}

			return value == 1;
		}
	}

	/// <summary>
	/// Matches search at the start of text or right after whitespace, ignoring case: "dip" matches
	/// "Big Dipper" but not "Bigdipper". search goes into the pattern unescaped, so characters such
	/// as '.' keep their regex meaning.
	/// </summary>
	public static bool SearchFunction(string text, string search)
	{
        string pattern = "(\\s|^)" + search;
		return Regex.IsMatch(text, pattern, RegexOptions.IgnoreCase);
	}

	/// <summary>
	/// Sets the layer on obj and every descendant, depth first.
	/// </summary>
	public static void SetLayerRecursively(GameObject obj, int newLayer)
	{
		if (null == obj)
		{
			return;
		}
		
		obj.layer = newLayer;

		foreach (Transform child in obj.transform)
		{
			if (null == child)
			{
				continue;
			}
			SetLayerRecursively(child.gameObject, newLayer);
		}
	}

	/// <summary>
	/// Depth-first search of tr's descendants in child order, returning the first match; tr itself
	/// is not compared, and null means none.
	/// </summary>
	public static Transform FindChildRecursively(Transform tr, string name)
	{
		for (int i = 0; i < tr.childCount; ++i)
		{
			var child = tr.GetChild(i);
			if (child.name == name)
			{
				return child;
			}

			if (child.childCount == 0)
			{
				continue;
			}

			var target = FindChildRecursively(child, name);
			if (target != null)
			{
				return target;
			}
		}

		return null;
	}
	
	/// <summary>
	/// Visits every Renderer under currentTransform, inactive ones and the root included.
	/// Renderer.materials gives each renderer its own instances, so changes stay on these objects.
	/// </summary>
	public static void UpdateMaterialRecursively(Transform currentTransform, Action<Material> materialAction)
	{
		if (materialAction == null)
		{
			return;
		}
		
		var renderers = currentTransform.GetComponentsInChildren<Renderer>(true);
		
		foreach (var r in renderers)
		{
			foreach (var m in r.materials)
			{
				materialAction(m);
			}
		}
	}

	/// <summary>
	/// Same walk over sharedMaterials, so changes reach the material assets and every object using
	/// them.
	/// </summary>
	public static void UpdateSharedMaterialRecursively(Transform currentTransform, Action<Material> materialAction)
	{
		if (materialAction == null)
		{
			return;
		}
		
		var renderers = currentTransform.GetComponentsInChildren<Renderer>(true);
		
		foreach (var r in renderers)
		{
			foreach (var m in r.sharedMaterials)
			{
				materialAction(m);
			}
		}
	}

	/// <summary>
	/// Pre-order walk: the action runs on a transform before its children, and the child count is
	/// read after that call.
	/// </summary>
	public static void UpdateTransformRecursively(Transform currentTransform, Action<Transform> transformAction)
	{
		if (transformAction == null)
		{
			return;
		}

		transformAction(currentTransform);

		var childCount = currentTransform.childCount;
		for (int cur = 0; cur != childCount; ++cur)
		{
			var ch = currentTransform.GetChild(cur);
			Utils.UpdateTransformRecursively(ch, transformAction);
		}
	}
	
	/// <summary>
	/// Walks up to the root, e.g. "Lamp" under "Room" under root "World" gives "/World/Room/Lamp".
	/// </summary>
	public static string GetGameObjectPath(GameObject obj)
	{
		string path = "/" + obj.name;
		while (obj.transform.parent != null)
		{
			obj = obj.transform.parent.gameObject;
			path = "/" + obj.name + path;
		}
		return path;
	}
	
	private static readonly string[] SIZE_NAMES = { "b", "kb", "mb", "gb", "tb" };
    /// <summary>
    /// Shifts 10 bits per step until the shifted size is at most 1024, then divides the value one
    /// unit lower by 1024. For 5000, step 0 gives 5000 and step 1 gives 4, so it prints "4.9 kb";
    /// 500 prints "500.0 b". Negative sizes print as zero, and tb is the largest unit.
    /// </summary>
    public static string GetSizeString(long size)
    {
        if (size < 0)
        {
            size = 0;
        }

        int i = 0;
        for (; i < SIZE_NAMES.Length - 1; ++i)
        {
            if (size >> 10 * i <= 1024)
            {
                break;
            }
        }

        var value = i != 0 ? (size >> 10 * (i - 1)) / 1024f : size;
        return String.Format("{0:0.0} {1}", value, SIZE_NAMES[i]);
    }

    /// <summary>
    /// Loads a prefab from Resources by name and instantiates it; the loaded object must be a
    /// GameObject for the cast to succeed.
    /// </summary>
    public static T CreateComponent<T>(String prefabName) where T : Component
    {
        return CreateComponent<T>(Resources.Load(prefabName));
    }

    public static T CreateComponent<T>(this UnityEngine.Object prefab) where T : Component
    {
        return ((GameObject) UnityEngine.Object.Instantiate(prefab)).GetComponent<T>();
    }

    /// <summary>
    /// GameObject.Find sees only active objects. The result is null when nothing is found or the
    /// object lacks T.
    /// </summary>
    public static T FindComponent<T>(String name) where T : Component
    {
        var obj = GameObject.Find(name);
        return (obj == null) ? null : obj.GetComponent<T>();
    }

    private static Dictionary<RenderTextureFormat, bool> supportedTex = new Dictionary<RenderTextureFormat, bool>();
    /// <summary>
    /// Caches only formats SystemInfo reports as supported; for others it returns false unstored,
    /// so later calls ask again.
    /// </summary>
    public static bool SupportsRenderTextureFormat(UnityEngine.RenderTextureFormat fmt)
    {
        if (supportedTex.ContainsKey(fmt))
            return supportedTex[fmt];
 
        bool retVal = false;
 
        if (SystemInfo.SupportsRenderTextureFormat(fmt))
        {
            // Clears a 2x2 temporary target to half-intensity gray and reads it into an RGBA32
            // texture. The previous active target is restored before both textures are freed.
            var t = RenderTexture.GetTemporary(2, 2, 0, fmt);
            t.wrapMode = TextureWrapMode.Clamp;
            var oldRT = RenderTexture.active;
            RenderTexture.active = t;
            GL.Clear (true, true, new Color (0.5f,0.5f,0.5f,0.5f));
            var tex = new Texture2D(2, 2, TextureFormat.RGBA32, false);
            tex.ReadPixels(new Rect(0, 0, 2, 2), 0, 0);
            RenderTexture.active = oldRT;
            var px = tex.GetPixel(0, 0);
            RenderTexture.ReleaseTemporary (t);
            UnityEngine.Object.DestroyImmediate(tex);
 
            retVal = true;
 
            // A channel is checked only when the format's name contains its letter. Reading below
            // 0.1 instead of about 0.5 marks the format unsupported.
            string fName = fmt.ToString();
            if (fName.Contains("R") && (px.r < 0.1f))
                retVal = false; // red was not written
            if (fName.Contains("G") && (px.g < 0.1f))
                retVal = false; // green was not written
            if (fName.Contains("B") && (px.b < 0.1f))
                retVal = false; // blue was not written
            if (fName.Contains("A") && (px.a < 0.1f))
                retVal = false; // alpha was not written
 
            supportedTex[fmt] = retVal;
        }
 
        return retVal;
    }

    private static bool IsFilePath(string path)
    {
        return path.StartsWith("file:") || path.StartsWith("jar:file:");
    }

    public static string AddAssetBundlePrefix(string path)
    {
        return IsFilePath(path) ? path : "file://" + path;
    }

    public static string AddFileScheme(string path)
    {
        return IsFilePath(path) ? path : "file://" + path;
    }

    /// <summary>
    /// A null or empty ext returns path unchanged, where Path.ChangeExtension would otherwise alter
    /// the extension.
    /// </summary>
    public static string ChangeExtension(string path, string ext)
    {
        return string.IsNullOrEmpty(ext) ? path : Path.ChangeExtension(path, ext);
    }

    private static readonly Dictionary<Char, String> greeks = new Dictionary<Char, String>()
    {
        {'α', "Alpha"},
        {'β', "Beta"},
        {'γ', "Gamma"},
        {'δ', "Delta"},
        {'ε', "Epsilon"},
        {'ζ', "Zeta"},
        {'η', "Eta"},
        {'θ', "Theta"},
        {'ι', "Iota"},
        {'κ', "Kappa"},
        {'λ', "Lambda"},
        {'μ', "Mu"},
        {'ν', "Nu"},
        {'ξ', "Xi"},
        {'ο', "Omicron"},
        {'π', "Pi"},
        {'ρ', "Rho"},
        {'σ', "Sigma"},
        {'τ', "Tau"},
        {'υ', "Upsilon"},
        {'φ', "Phi"},
        {'χ', "Chi"},
        {'ψ', "Psi"},
        {'ω', "Omega"}
    };

    private static readonly Dictionary<Char, String> digits = new Dictionary<Char, String>()
    {
        {'¹', "1"},
        {'²', "2"},
        {'³', "3"},
        {'⁴', "4"},
        {'⁵', "5"},
        {'⁶', "6"},
        {'⁷', "7"},
        {'⁸', "8"},
        {'⁹', "9"}
    };

    public static bool IsGreek(Char c)
    {
        return 'α' <= c && c <= 'ω';
    }

    /// <summary>
    /// ¹, ² and ³ sit apart from ⁴ to ⁹ in Unicode, hence the separate checks beside the range.
    /// </summary>
    public static bool IsSuperscript(Char c)
    {
        return c == '¹' || c == '²' || c == '³' || '⁴' <= c && c <= '⁹';
    }

    /// <summary>
    /// Rewrites only the first two characters. For "β³x" it returns Localize("Beta", "name") + "3"
    /// + "x"; "a²" gives "a2"; other text comes back unchanged.
    /// </summary>
    public static string LocalizeGreekAndSuperscore(string text)
    {
        String greek = null;
        String digit = null;

        if (text.Length > 0 && IsGreek(text[0]))
        {
            greek = Localization.Localize(greeks[text[0]], "name");
        }

        if (text.Length > 1 && IsSuperscript(text[1]))
        {
            digit = digits[text[1]];
        }

        if (greek != null || digit != null)
        {
            return (greek ?? text.Substring(0, 1))
                   + (digit ?? String.Empty)
                   + text.Substring(1 + (digit != null ? 1 : 0));
        }

        return text;
    }

    private static string persistentDataPathAndroid = string.Empty;
    private static string otherPersistentDataPathAndroid = string.Empty;

    /// <summary>
    /// Uses the activity's external files directory. An empty cache means the value has not been
    /// computed yet.
    /// </summary>
    public static string persistentDataPath
    {
        get
        {
            if (String.IsNullOrEmpty(persistentDataPathAndroid))
            {
                using(AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
                {
                    using(AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
                    {
                        AndroidJavaObject extObj = currentActivity.Call<AndroidJavaObject>("getExternalFilesDir", null);
                        if (extObj != null)
                            persistentDataPathAndroid = extObj.Call<string>("getCanonicalPath");
                        else
                            persistentDataPathAndroid = Application.persistentDataPath; // Не подключена внешняя карта памяти
                    }
                }
            }

            return persistentDataPathAndroid;
        }
    }

    /// <summary>
    /// Uses the activity's internal files directory instead, cached the same way.
    /// </summary>
    public static string otherPersistentDataPath {
        get {
            if (String.IsNullOrEmpty(otherPersistentDataPathAndroid))
            {
                using(AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
                {
                    using(AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
                    {
                        otherPersistentDataPathAndroid = currentActivity.Call<AndroidJavaObject>("getFilesDir").Call<string>("getCanonicalPath");
                    }
                }
            }

            return otherPersistentDataPathAndroid;
        }
    }

    /// <summary>
    /// Under the macOS and Windows editors, bundles come from the project's RawData folder rather
    /// than streaming assets.
    /// </summary>
    public static string StreamingAssetBundlePath
    {
        get
        {
            switch (Application.platform)
            {
                case RuntimePlatform.OSXEditor:
                case RuntimePlatform.WindowsEditor:
                    {
                        return EditorAssetBundlesPath();
                    }

                default:
                    return Application.streamingAssetsPath;
            }
        }
    }

    /// <summary>
    /// Resolves the same base folder and appends ".unity3d": on a device "ui/main" becomes
    /// "&lt;streaming assets&gt;/ui/main.unity3d".
    /// </summary>
    public static string GetAssetBundlesPath(string path)
    {
        switch (Application.platform)
        {
            case RuntimePlatform.OSXEditor:
            case RuntimePlatform.WindowsEditor:
                {
                    string assetBundlesPath = EditorAssetBundlesPath();
                    path = Path.Combine(assetBundlesPath, path);
                    break;
                }
			
            default:
                path = Path.Combine(Application.streamingAssetsPath, path);
                break;
        }

        return path + ".unity3d";
    }

    /// <summary>
    /// One level above Application.dataPath, then RawData/AssetBundles/MacOSX; both editors use
    /// this folder.
    /// </summary>
    public static string EditorAssetBundlesPath()
    {
        string persistentStorage = GetParentDirectory(Application.dataPath, 1);
        persistentStorage = Path.Combine(persistentStorage, "RawData");
        persistentStorage = Path.Combine(persistentStorage, "AssetBundles");
        persistentStorage = Path.Combine(persistentStorage, "MacOSX");
        return persistentStorage;
    }

    public static string EditorAssetsPath()
    {
        string persistentStorage = GetParentDirectory(Application.dataPath, 1);
        persistentStorage = Path.Combine(persistentStorage, "RawData");
        persistentStorage = Path.Combine(persistentStorage, "AssetBundles");
        persistentStorage = Path.Combine(persistentStorage, "MacOSX");
        return persistentStorage;
    }

    /// <summary>
    /// Applies Path.GetDirectoryName parentCount times: ("/a/b/c", 2) gives "/a". A null or empty
    /// path, or a count of zero or less, returns path as is.
    /// </summary>
    public static string GetParentDirectory(string path, int parentCount)
    {
        if(String.IsNullOrEmpty(path) || parentCount <= 0)
        {
            return path;
        }

        string result = Path.GetDirectoryName(path);
        if((--parentCount) > 0)
        {
            return GetParentDirectory(result, parentCount);
        }
		
        return result;
    }

    /// <summary>
    /// Three-way result: null for file: and jar:file: URLs, which are not tested. False for an
    /// empty or missing path, and only then falseAction runs. True otherwise.
    /// </summary>
    public static bool? IsFileExists(string path, Action falseAction)
    {
        if (IsFilePath(path))
            return null;

        bool result = !String.IsNullOrEmpty(path);
        if (result && !IsFileExists(path))
        {
            result = false;
        }

        if(!result)
        {
            falseAction();
        }
        return result;
    }

    public static bool IsFileExists(string path)
    {
        if (String.IsNullOrEmpty(path))
        {
            return false;
        }

        // jar:file: paths go to a Java plugin's Exists method; the plugin instance is fetched on
        // first use and kept in _filePlugin.
        if (path.StartsWith("jar:file:"))
        {
            if (_filePlugin == null)
            {
                using (var fileClass = new AndroidJavaClass("com.vitotechnology.common.FilePlugin"))
                {
                    _filePlugin = fileClass.CallStatic<AndroidJavaObject>("getInstance");
                }
            }
            return _filePlugin.Call<bool>("Exists", path);
        }

        return File.Exists(path);
    }

    /// <summary>
    /// On Android the bytes are loaded with LoadBinaryFromStreamingAssets, so a URL source works.
    /// Elsewhere File.Copy throws if destFilePath already exists.
    /// </summary>
    public static void CopyFileFromStreamingAssets(String sourceFilePath, String destFilePath)
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            var bytes = Utils.LoadBinaryFromStreamingAssets(sourceFilePath);
            Utils.WriteAllBytes(destFilePath, bytes);
            return;
        }

        File.Copy(sourceFilePath, destFilePath);
    }

    public static string ReadAllText(string path)
    {
        return File.ReadAllText(path);
    }

    /// <summary>
    /// Each Safe variant catches any exception and returns null or false instead.
    /// </summary>
    public static string ReadAllTextSafe(string path)
    {
        try
        {
            return ReadAllText(path);
        }
        catch
        {
            return null;
        }
    }

    public static string ReadAllText(string path, System.Text.Encoding encoding)
    {
        return File.ReadAllText(path, encoding);
    }

    public static string ReadAllTextSafe(string path, System.Text.Encoding encoding)
    {
        try
        {
            return ReadAllText(path, encoding);
        }
        catch
        {
            return null;
        }
    }

    public static byte[] ReadAllBytes(string path)
    {
        return File.ReadAllBytes(path);
    }

    public static byte[] ReadAllBytesSafe(string path)
    {
        try
        {
            return ReadAllBytes(path);
        }
        catch
        {
            return null;
        }
    }

    public static void WriteAllText(string path, string contents)
    {
        File.WriteAllText(path, contents);
    }

    public static bool WriteAllTextSafe(string path, string contents)
    {
        try
        {
            WriteAllText(path, contents);
            return true;
        }
        catch
        {
            return false;
        }
    }

    public static void WriteAllBytes(string path, byte[] bytes)
    {
        File.WriteAllBytes(path, bytes);
    }

    public static bool WriteAllBytesSafe(string path, byte[] bytes)
    {
        try
        {
            WriteAllBytes(path, bytes);
            return true;
        }
        catch
        {
            return false;
        }
    }

    public static string LoadTextFromStreamingAssets(this string path)
    {
        if (path.Contains("://"))
        {
            var loader = new WWW(new Uri(path).AbsoluteUri);
            while (!loader.isDone)
            {
            }

            return String.IsNullOrEmpty(loader.error) ? loader.text : null;
        }

        return Utils.ReadAllTextSafe(path);
    }

    public static byte[] LoadBinaryFromStreamingAssets(String path)
    {
        if (path.Contains("://"))
        {
            var loader = new WWW(new Uri(path).AbsoluteUri);
            while (!loader.isDone)
            {
            }

            return String.IsNullOrEmpty(loader.error) ? loader.bytes : null;
        }

        return Utils.ReadAllBytesSafe(path);
    }

    /// <summary>
    /// Copies files into destDirName, overwriting existing ones, then recurses into subdirectories
    /// when copySubDirs is set.
    /// </summary>
    public static void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs)
    {
        DirectoryInfo dir = new DirectoryInfo(sourceDirName);
        DirectoryInfo[] dirs = dir.GetDirectories();
        if (!dir.Exists)
        {
            throw new DirectoryNotFoundException("Source directory does not exist or could not be found: " + sourceDirName);
        }

        // If the destination directory doesn't exist, create it.
        if (!Directory.Exists(destDirName))
        {
            Directory.CreateDirectory(destDirName);
        }

        FileInfo[] files = dir.GetFiles();
        foreach (FileInfo file in files)
        {
            string tempPath = Path.Combine(destDirName, file.Name);
            file.CopyTo(tempPath, true);
        }

        if (copySubDirs)
        {
            foreach (DirectoryInfo subdir in dirs)
            {
                string tempPath = Path.Combine(destDirName, subdir.Name);
                DirectoryCopy(subdir.FullName, tempPath, copySubDirs);
            }
        }
    }

    /// <summary>
    /// Lists matches in targetDirectory first, then those of each subdirectory depth first, in the
    /// order Directory returns them.
    /// </summary>
    public static string[] GetAllFiles(string targetDirectory, string template = "*")
    {
        List<string> files = new List<string>(Directory.GetFiles(targetDirectory, template));
        string[] subdirectoryEntries = Directory.GetDirectories(targetDirectory);
        foreach (string subdirectory in subdirectoryEntries)
        {
            string[] list = GetAllFiles(subdirectory, template);
            files.AddRange(list);
        }
        return files.ToArray();
    }
}
