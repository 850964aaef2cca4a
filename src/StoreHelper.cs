/*
 * Static store helpers: converting a parsed RGBA list to a Color, copying a text file out of
 * streaming assets, and a tablet check. IsLight and IsTablet both return one value, computed when
 * the class is first initialised from the Android screen width in dp.
 */
using System.Collections.Generic;
using System;

using UnityEngine; 
using Evrerel;
using Evrerel.Interface;

using Path = System.IO.Path;
using File = System.IO.File;

public class StoreHelper
{
	public StoreHelper()
	{

	}
	
	public static Color ToColor(object obj)
	{
		// Expects at least four Int64 values 0-255 in r, g, b, a order; anything that is not a
		// list gives white. Example: [255, 128, 0, 255] gives (1, 0.502, 0, 1).
		var list = obj as List<object>;
		if (list == null) return Color.white;
		
		float r = (Int64)list[0] / 255f;    
		float g = (Int64)list[1] / 255f;
		float b = (Int64)list[2] / 255f;        
		float a = (Int64)list[3] / 255f;
		
		Color color = new Color(r, g, b, a);
		return color;
	}

	public static void CopyFileFromStreamingAssets(string src_path, string dst_path) {
		try {
			string filename = src_path;

			byte[] data = Utils.LoadBinaryFromStreamingAssets(Path.Combine(Application.streamingAssetsPath, filename));
			// A null result means nothing is read and dst_path is left untouched.
			if (data == null) return; // no file 

			using(System.IO.MemoryStream reader = new System.IO.MemoryStream(data))
			{
				System.IO.StreamReader sr = new System.IO.StreamReader(reader);
				// The whole file is decoded as text and replaces dst_path; any exception is
				// logged, not thrown.
				File.WriteAllText (dst_path, sr.ReadToEnd());
			}
		} catch (Exception ex) {
			
			Debug.LogError(ex);
		}
	} // of CopyFileFromStreamingAssets

	private static float AndroidScreenWidthDP {
		get{
			AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			AndroidJavaObject activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
			AndroidJavaObject resources = activity.Call<AndroidJavaObject>("getResources");
			AndroidJavaObject metrics = resources.Call<AndroidJavaObject>("getDisplayMetrics");
			// Pixels divided by density: 1200 px at density 2.0 gives 600 dp.
			float dp = metrics.Get<int>("widthPixels") / metrics.Get<float>("density");
			Debug.Log("AndroidScreenWidthDP "+dp);
			return dp;
		}
	}

	/// <summary>
	/// At or above 600 dp the device counts as a tablet.
	/// </summary>
	private static bool isLight = AndroidScreenWidthDP >= 600;
	public static bool IsLight { get { return isLight; } }
	public static bool IsTablet { get { return IsLight; } }
}
