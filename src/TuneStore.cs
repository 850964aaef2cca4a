using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

using Object = UnityEngine.Object;

public static class TuneStore
{
	#region Public Store Settings

	/// <summary>
	/// Gets the user settings file name.
	/// </summary>
	/// <value>The name of the store prefs.</value>
	public static string StorePrefsName
	{
		// Every public accessor initializes the store first, so the bundled JSON is read on first
		// use.
		get
		{
			if (!_storeInitialized) 
				InitStore();

			// The name is built once and cached, with the shape ProductName + suffix +
			// "_StorePrefs_" + platform + ".json", e.g. "App_StorePrefs_android.json" for product
			// "App" and no suffix.
			if (string.IsNullOrEmpty(_storePrefsName))
			{				
				// Platform-dependent prefs
				_storePrefsName = _productName;

				if (!string.IsNullOrEmpty(_productNameSuffix))
					_storePrefsName += _productNameSuffix;

				_storePrefsName += "_StorePrefs";
				
				_storePrefsName += "_" + PlatformSuffix;

				_storePrefsName += ".json";
			}

			return _storePrefsName;
		}
	}

	/// <summary>
	/// Gets the store file name.
	/// </summary>
	/// <value>The name of the store file.</value>
	public static string StoreFileName
	{
		get
		{
			if (!_storeInitialized) 
				InitStore();

			if (string.IsNullOrEmpty(_storeFileName))
			{	
				// Platform-dependent store
				_storeFileName = _productName;

				if (!string.IsNullOrEmpty(_productNameSuffix))
					_storeFileName += _productNameSuffix;

				// Same shape as the prefs name, with "_Store" instead of "_StorePrefs".
				_storeFileName += "_Store";

				_storeFileName += "_" + PlatformSuffix;

				_storeFileName += ".json";
			}

			return _storeFileName;
		}
	}

	/// <summary>
	/// Gets the store server URL.
	/// </summary>
	/// <value>The store server URL.</value>
	public static string StoreServerURL
	{
		get
		{
			if (!_storeInitialized) 
				InitStore();
			return _storeFilesURL;
		}
	}	
	
	/// <summary>
	/// Gets the product purchase storage server URL.
	/// </summary>
	/// <value>The store server URL.</value>
	public static string StorageURL
	{
		get
		{
			if (!_storeInitialized) 
				InitStore();
			return _storageURL;
		}
	}

	#endregion
	#region Private methods
	
	/// <summary>
	/// Gets the product version.
	/// </summary>
	/// <returns>The product version.</returns>
	/// <param name="productID">Product ID.</param>
	public static int GetProductVersion(string productID)
	{
		if (!_storeInitialized) 
			InitStore();
		
		// Unknown product IDs return -1, so callers can tell them from a listed version 0.
		int version = 0;
		
		if (!productVersions.TryGetValue(productID, out version))
		{
			version = -1;
		}
		
		return version;
	}

	/// <summary>
	/// Inits the store information.
	/// </summary>
	public static void InitStore()
	{
		// If parsing fails the flag stays false, so every later accessor retries reading and
		// parsing the file.
		if (_storeInitialized) 
			return;
		
		string filename = string.Format("TuneStore_{0}.json", PlatformSuffix);
		string path = Path.Combine(Application.streamingAssetsPath, Path.Combine("Store", filename));
		string storeInfo = Utils.LoadTextFromStreamingAssets(path);
		
		IDictionary ht = MiniJSON.Json.Deserialize(storeInfo) as Dictionary<string, object>;
		
		if (ht == null)
		{
			Debug.LogError("Error parsing " + filename);
			return;
		}
				
		// These keys are required: a missing key throws from the dictionary indexer. SpecialSuffix
		// is optional and stays empty when absent.
		_productName = ht["ProductName"] as string;
		_productNameSuffix = ht["ProductNameSuffix"] as string;
		_storageURL= ht["StorageURL"] as string;
		_storeFilesURL = ht["StoreFilesURL"] as string;
		
		if (ht.Contains("SpecialSuffix"))
		{
			_specialSuffix = ht["SpecialSuffix"] as string;
		}

		// The "versions" object is required; each value is converted to int, and a duplicate key
		// makes Add throw.
		IDictionary versioningHash = ht["versions"] as Dictionary<string, object>;
		productVersions = new Dictionary<string, int>();

		foreach (string id in versioningHash.Keys)
		{
			int version = Convert.ToInt32(versioningHash[id]);
			productVersions.Add(id, version);
		}
		
		// Set only after every field is filled, so a throw above leaves the store uninitialized.
		_storeInitialized = true;
	}

	/// <summary>
	/// Gets the platform suffix.
	/// </summary>
	/// <value>The platform suffix.</value>
	private static string PlatformSuffix
	{
		get
		{
			// This is the only platform value, used for both the store file name and the generated
			// prefs and store names.
			return ("android");
		}
	}

	#endregion

	#region Private store fields
	
	private static bool _storeInitialized;
	private static string _storePrefsName = string.Empty;
	private static string _storeFileName = string.Empty;
	
	private static string _storeFilesURL = string.Empty;
	private static string _storageURL = string.Empty;
	
	private static string _productName = string.Empty;
	private static string _productNameSuffix = string.Empty;
	
	private static string _specialSuffix = string.Empty;
	
	private static Dictionary<string, int> productVersions = null;
	
	#region Public Store Fields

	/// <summary>
	/// Gets a value indicating whether this instance has special suffix in the store file.
	/// </summary>
	/// <value><c>true</c> if this instance has special suffix; otherwise, <c>false</c>.</value>
	public static bool HasSpecialSuffix
	{
		get
		{
			InitStore();
			return !string.IsNullOrEmpty(_specialSuffix);
		}
	}

	/// <summary>
	/// Gets the special suffix.
	/// </summary>
	/// <value>The special suffix.</value>
	public static string SpecialSuffix
	{
		get
		{
			InitStore();
			return _specialSuffix;
		}
	}

	#endregion

	#endregion
}
